/*
 * Decodes a received frame in two steps. ReadHeader checks the three header values at index 4
 * against the stored sequence indices and copies the rest of the payload into a buffer. Assemble
 * then feeds that buffer byte by byte into a frame receiver until a complete frame yields a
 * message from the factory. The three indices are shared state: callers set them through the
 * public properties, and they are cleared to -1 after each assembled message.
 */
using System;
using System.IO;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

internal sealed class FrameDecoder
{
    #region Constructor
    public FrameDecoder()
    {
        // -1 means no payload has been read and no sequence is in progress. If Assemble is called
        // before ReadHeader, commandData is null, so the resulting exception is caught and logged
        // and null is returned.
        dataCounter = -1;
        firstIndex = -1;
        secondIndex = -1;
        thirdIndex = -1;
        dcolFrame = new FrameReceiver();
        commandBuilder = new ReceivedDataFactory();
        processFrame = false;
    }
    #endregion

    #region Public methods
    public bool ReadHeader(IFrameSource frame)
    {
        // Header values are read from offset 4 onward, in the order frame ID, size, type.
        frame.Index = 4;

        byte frameID = frame.GetValue();

        byte data_size = frame.GetValue();

        int type_ID = frame.GetValue();

        // Check validity of the Frame
        if (ValidateHeader(frameID, data_size, type_ID, this.firstIndex, this.secondIndex, this.thirdIndex) == false)
            return false;

        // Update property for new bytes
        int byteRequired = frame.PayloadLength - 3;
        // The three header values count toward PayloadLength, so a payload length of 10 leaves 7
        // bytes to copy. A length below 3 gives a negative array size, which throws out of this
        // method.
        this.commandData = new byte[byteRequired];

        int cmptr = 0;

        while (cmptr < byteRequired)
        {
            this.commandData[cmptr] = frame.GetValue();
            cmptr += 1;
        }

        // Resetting the counter makes Assemble start at the first copied byte. A rejected header
        // leaves the previous buffer and counter unchanged.
        this.dataCounter = 0;
        return true;
    }

    /// <summary>
    /// Assemble the received message from the collected bytes
    /// </summary>
    /// <returns>The received message</returns>
    public IReceivedMessage Assemble()
    {
        IReceivedMessage resultCommand = null;
        bool loop = true;
        try
        {
            while (loop)
            {
                // dataCounter persists between calls, so a later call resumes after the bytes used
                // by the previous message. Once every byte is consumed, the result is null.
                if (this.dataCounter >= commandData.Length)
                {
                    loop = false;
                    continue;
                }

                // The receiver is dropped after each complete frame, so the next byte starts a
                // fresh one here.
                if (this.dcolFrame == null)
                {
                    this.dcolFrame = new FrameReceiver();
                }
                FrameReceivedState state = this.dcolFrame.Build(commandData[dataCounter]);
                dataCounter += 1;
                switch (state)
                {
                    case FrameReceivedState.ID_FRAME_RECEIVED:
                        // A received ID that does not complete the frame just lets the loop keep
                        // feeding bytes.
                        if (this.dcolFrame.IsComplete)
                        {
                            if (this.commandBuilder != null)
                            {
                                resultCommand = commandBuilder.Create(dcolFrame);

                                // With the indices at -1, the next header is checked as the start
                                // of a new sequence unless a caller sets them again.
                                this.firstIndex = -1;
                                this.secondIndex = -1;
                                this.thirdIndex = -1;
                                loop = false;
                            }
                            this.dcolFrame = null;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception e)
        {
            /* Print exception System-Error-Fehlermeldung */
            Log.Instance<FrameDecoder>(this).Error(e.Message, e);
        }
        return resultCommand;
    }

    /// <summary>
    /// Make sure the IDs of the new frame are valid
    /// </summary>
    /// <param name="frame">The first header value of the new frame</param>
    /// <param name="data_size">The second header value of the new frame</param>
    /// <param name="type_ID">The third header value of the new frame</param>
    /// <param name="size">The current first index</param>
    /// <param name="type">The current second index</param>
    /// <param name="id">The current third index</param>
    /// <returns>true if parameter are consistent</returns>
    public bool ValidateHeader(int frame, int data_size, int type_ID, int size, int type, int id)
    {
        // processFrame stays false on every rejection and becomes true only when all checks pass.
        this.processFrame = false;

        // For the same frame as the stored first index, the size must follow the stored second
        // index; for example, a stored second index of 3 requires size 4.
        if (frame == size)
        {
            // Check framesize
            if (data_size != type + 1)
            {
                Log.Instance<FrameDecoder>(this).ErrorFormat("Invalid new framesize for frame sequence! Current frame={0},val={1},type={2},curr_fr={3},curr_size={4},curr_type={5}",
                    frame, data_size, type_ID, size, type, id);
                return false;
            }
        }
        // Check frame ID
        else if (data_size != 0 && (data_size != 1 || type_ID != 1))
        {
            // A different frame must open a sequence: size 0, or size 1 with type 1. Size 2 on a
            // new frame is rejected.
            Log.Instance<FrameDecoder>(this).ErrorFormat("Invalid new frameID for frame sequence! Current frame={0},val={1},type={2},curr_fr={3},curr_size={4},curr_type={5}",
               frame, data_size, type_ID, size, type, id);
            return false;
        }

        // Size may not exceed type, so size 4 with type 3 fails even after the sequence check
        // passed.
        if (data_size > type_ID)
        {
            Log.Instance<FrameDecoder>(this).ErrorFormat("Current frame ID Frame must be greater than current id for frame sequence! Current frame={0},val={1},type={2},curr_fr={3},curr_size={4},curr_type={5}",
                frame, data_size, type_ID, size, type, id);
            return false;
        }

        this.processFrame = true;

        return true;
    }
    #endregion

    #region Private properties
    /// <summary>
    /// Determine if the frame needs to be processed
    /// </summary>
    private bool ProcessFrame
    {
        get { return processFrame; }
        set { processFrame = value; }
    }
    #endregion

    #region Public properties
    public int FirstIndex
    {
        get { return firstIndex; }
        set { firstIndex = value; }
    }

    public int SecondIndex
    {
        get { return secondIndex; }
        set { secondIndex = value; }
    }

    public int ThirdIndex
    {
        get { return thirdIndex; }
        set { thirdIndex = value; }
    }

    private byte[] CommandData
    {
        get { return commandData; }
        set { commandData = value; }
    }

    private FrameSource DcolCommandFrame
    {
        get { return dcolFrame; }
        set { dcolFrame = value; }
    }
    
    private ReceivedDataFactory DcolFrame
    {
        get { return commandBuilder; }
        set { commandBuilder = value; }
    }
    #endregion

    #region Private variables
    /// <summary>
    /// Read position in commandData used by Assemble; it stays -1 until the first accepted header.
    /// </summary>
    private int dataCounter;

    private int firstIndex;

    private int secondIndex;

    private int thirdIndex;

    private byte[] commandData;

    /// <summary>
    /// Recreated on demand in Assemble after each completed frame.
    /// </summary>
    private FrameSource dcolFrame;

    /// <summary>
    /// Turns a completed receiver into the returned message; if it is null, complete frames are
    /// discarded without a result.
    /// </summary>
    private ReceivedDataFactory commandBuilder;

    private bool processFrame;
    #endregion
}

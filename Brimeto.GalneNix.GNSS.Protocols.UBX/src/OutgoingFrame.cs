using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Base class of all frames sent to the device
/// </summary>
internal abstract class OutgoingFrame : BasicSendDataBase, IBasicData, ISendableFrame, IBasicSendData
{
    #region Public static methods

    /// <summary>
    /// Read the command code from an input array of bytes
    /// </summary>
    /// <param name="rawFrameData">Input data</param>
    /// <returns></returns>
    public static FrameCode ReadCommand(Byte[] rawFrameData)
    {
        // Falls back to a default code when the array is too short to hold the command byte,
        // rather than indexing out of range.
        Byte data = (Byte)BitReader.bas(2);
        if (BitReader.bas(16) < rawFrameData.Length)
        {
            data = rawFrameData[BitReader.bas(23)];
        }
        return (FrameCode)data;
    }

    #endregion

    /// <summary>
    /// Frame header code
    /// </summary>
    public FrameCode Header { get; private set; }

    #region Constructor

    public OutgoingFrame()
    {
    }

    /// <summary>
    /// Every sent frame gets its header code and a fresh timestamp at construction. The
    /// parameterless constructor leaves both unset.
    /// </summary>
    protected OutgoingFrame(FrameCode header)
    {
        Header = header;
        base.Timestamp = new Timestamp();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Builds a new writer on each call, so calling it twice produces two independent frames.
    /// </summary>
    public override IFrameSendData ConstructFrame()
    {
        FrameWriter frameData = new FrameWriter(Header);
        WritePayload(frameData);
        return frameData;
    }

    /// <summary>
    /// Creates a writer of type T with the frame header, so a derived T is returned as itself.
    /// </summary>
    public T ConstructFrame<T>() where T : FrameWriter, new()
    {
        T frameData = (T)Activator.CreateInstance(typeof(T), Header);
        WritePayload(frameData);
        return frameData;
    }

    #endregion

    #region Protected methods

    /// <summary>
    /// Add frame specific data - abstract method to be implemented at each child class
    /// </summary>
    /// <param name="frameData">Frame data</param>
    protected abstract void WritePayload(BitFrame frameData);

    #endregion
}

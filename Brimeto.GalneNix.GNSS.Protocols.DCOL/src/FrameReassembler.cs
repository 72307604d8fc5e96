/*
 * Rebuilds whole frames from fragments that arrive one per ReceiveFrame call. Each header holds a
 * source id and a control byte packing fragment number and count. ValidateSequence checks these
 * against the Last values kept from the previous call. Payload bytes collect in Gather until the
 * last fragment, when Extract builds the frame and the Last values reset to -1.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

internal sealed class FrameReassembler
{
    /// <summary>
    /// Source id of the last accepted fragment while a frame is incomplete, or -1 when idle, which
    /// no byte-sized id can match.
    /// </summary>
    public int LastSequence { get; set; }
    public int LastFragment { get; set; }
    public int LastChunk { get; set; }
    /// <summary>
    /// Gets the gather.
    /// </summary>
    /// <value>
    /// The gather.
    /// </value>
    private IFrameMessage Gather { get; set; }
    /// <summary>
    /// Gets the extract.
    /// </summary>
    /// <value>
    /// The extract.
    /// </value>
    private FrameFactory Extract { get; set; }

    private bool IsNewAssembleIteration { get; set; }

    /// <summary>
    /// False only while all three Last values are -1, so rejections that break no running assembly
    /// are not logged.
    /// </summary>
    private bool AssemblyIsValid
    {
        get
        {
            return (LastFragment == -1 && LastSequence == -1 && LastChunk == -1) ? false : true;
        }
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="FrameReassembler"/> class.
    /// </summary>
    public FrameReassembler()
    {
        LastSequence = -1;
        LastFragment = -1;
        LastChunk = -1;
        Gather = new ReceivedFrame();
        Extract = new FrameFactory();
        IsNewAssembleIteration = false;
    }

    /// <summary>
    /// Determines whether the reassembler can continue.
    /// </summary>
    /// <returns>Always true.</returns>
    public bool CanContinue()
    {
        return true;
    }

    /// <summary>
    /// Takes the necessary steps to assemble a frame.
    /// </summary>
    /// <param name="frame">The frame.</param>
    /// <returns>The assembled frame, or null while fragments are still missing.</returns>
    public IDeviceDataReceiver ReceiveFrame(IFrameSource frame)
    {
        IDeviceDataReceiver result = null;
        try
        {
            // Header fields start at offset 4 and are read in order: sequence byte, control byte,
            // source id.
            frame.Index = 4;
            byte seq = frame.GetValue();
            byte control = frame.GetValue();
            int sourceId = frame.GetValue();

            // High nibble is the 1-based fragment number and low nibble the count, so control 0x23
            // means fragment 2 of 3.
            int fragment = (control & 0xF0) >> 4;
            int fragmentCount = control & 0x0F;

            // A rejected fragment discards any partial frame, so assembly must restart at fragment
            // 1.
            if (!ValidateSequence(sourceId, fragment, fragmentCount, LastSequence, LastFragment, LastChunk))
            {
                LastSequence = -1;
                LastFragment = -1;
                LastChunk = -1;
                Gather = new ReceivedFrame();
                return null;
            }
            bool isFirst = (fragment == 1 && fragmentCount > 1) ? true : false;
            if (fragment == 1)
            {
                Gather = new ReceivedFrame();
            }
            // With PayloadLength 10, the first fragment of a multi-fragment frame adds 7 bytes to
            // Gather and any other fragment adds 8.
            int length = isFirst ? frame.PayloadLength - 3 : frame.PayloadLength - 2;

            for (int i = 0; i < length; i++)
            {
                Gather.Add(frame.GetValue());
            }
            // Completes on the final fragment of a chain from one source id, or on a lone fragment
            // 1 of 1; otherwise the header is stored so the next call can check continuity.
            if (((LastSequence == sourceId && fragment == fragmentCount) || (fragment == 1 && fragment == fragmentCount)) && Extract != null)
            {
                Gather.SetFrameType(seq);
                result = Extract.CreateFrame(Gather);
                Gather = new ReceivedFrame();
                LastSequence = -1;
                LastFragment = -1;
                LastChunk = -1;
            }
            else
            {
                LastSequence = sourceId;
                LastFragment = fragment;
                LastChunk = fragmentCount;
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged and null is returned, while Gather and the Last values keep
            // what they held when the error occurred.
            Log.Instance<FrameReassembler>(this).Error(ex.Message, ex);
        }
        return result;
    }

    /// <summary>
    /// Determines whether [has valid values] [the specified source identifier].
    /// </summary>
    /// <param name="sourceIdentifier">The source identifier.</param>
    /// <param name="fragment">The fragment.</param>
    /// <param name="fragmentCount">The fragment count.</param>
    /// <param name="expectedSourceId">The expected source id.</param>
    /// <param name="expectedFragment">The previous fragment.</param>
    /// <param name="expectedFragmentCount">The previous fragment count.</param>
    /// <returns></returns>
    public bool ValidateSequence(int sourceIdentifier, int fragment, int fragmentCount, int expectedSourceId, int expectedFragment, int expectedFragmentCount)
    {
        // A fragment with the expected id must follow the previous number, one with a new id must
        // be fragment 1, and no number may exceed the count. With state 5/1/3, id 5 fragment 2
        // passes, id 5 fragment 3 fails, and id 7 fragment 1 of 2 passes and starts a new frame.
        IsNewAssembleIteration = false;
        if (sourceIdentifier == expectedSourceId)
        {
            if (fragment != expectedFragment + 1)
            {
                if (AssemblyIsValid)
                {
                    Log.Instance<FrameReassembler>(this).ErrorFormat("Secuencia de fragment {0} en los paquetes es invalido: {1}/{2}/{3}/{4}/{5}/{6}", sourceIdentifier, fragment, fragmentCount, expectedSourceId, expectedFragment, expectedFragmentCount);
                }
                return false;
            }
        }
        else if (fragment != 1)
        {
            if (AssemblyIsValid)
            {
                Log.Instance<FrameReassembler>(this).ErrorFormat("Secuencia de identificador en los paquetes es invalido. {0}/{1}/{2}/{3}/{4}/{5}", sourceIdentifier, fragment, fragmentCount, expectedSourceId, expectedFragment, expectedFragmentCount);
            }
            return false;
        }
        if (fragment > fragmentCount)
        {
            if (AssemblyIsValid)
            {
                Log.Instance<FrameReassembler>(this).ErrorFormat("Secuencia de fragment {0} en los paquetes es invalido. fragment debe ser menor o igual a fragmentCount: {1}/{2}/{3}/{4}/{5}/{6}", sourceIdentifier, fragment, fragmentCount, expectedSourceId, expectedFragment, expectedFragmentCount);
            }
            return false;
        }
        IsNewAssembleIteration = true;
        return true;
    }
}

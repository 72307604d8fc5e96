/*
 * Reassembles one incoming frame byte by byte with a three-stage state machine kept in _stage. The
 * first accepted byte becomes the frame ID and the next is the payload length. Payload bytes are
 * then added until the count after the header matches that length, which completes the frame.
 * Consistency checks only log, and only once a frame has been completed, so they never stop
 * parsing.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Assembles a received frame byte by byte.
/// </summary>
internal class FrameReceiver : FrameReceivedDataBase, FrameSource
{
    #region Types

    public const int HeaderSize = 2;
    public const int LengthSize = 2;
    public const int TrailerSize = 2;

    private enum ParseStage
    {
        Sync = 0,
        Length = 1,
        Payload = 2,
    }

    #endregion Types

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public FrameReceiver() : base((ByteOrderType)ConstantTable.Get(5))
    {
    }

    #endregion Constructors

    #region Overrides

    public override FrameReceivedState Build(byte data)
    {
        // The returned state keeps this initial value unless a byte is rejected in the sync stage
        // or the stage is unrecognised.
        FrameReceivedState state = (FrameReceivedState)ConstantTable.Get(0);

        switch (_stage)
        {
        case ParseStage.Sync:
            RequireCondition(ConstantTable.Get(1) == Count, StringTable.GetString2(29402));
            if (data >= ConstantTable.Get(0))
            {
                ID = data;
                this.Add(data);
                _stage = ParseStage.Length;
            }
            else
            {
                // A rejected first byte clears the buffer and reports a different state instead of
                // storing an ID.
                Reset();
                state = (FrameReceivedState)ConstantTable.Get(5);
            }
            break;

        case ParseStage.Length:
            RequireCondition((ConstantTable.Get(1) == Count ? 1 : 0) == ConstantTable.Get(1), StringTable.GetString2(29435));
            this.Add(data);
            // The length comes from a single byte, so a declared payload is at most 255 bytes.
            PayloadLength = data;
            _stage = ParseStage.Payload;
            // A zero length completes here, because no Payload-stage byte will arrive to trigger
            // the check there.
            if (PayloadLength == 0)
            {
                Complete();
            }
            break;

        case ParseStage.Payload:
            RequireCondition((ConstantTable.Get(1) == Count ? 1 : 0) == ConstantTable.Get(1), StringTable.GetString2(32572));
            this.Add(data);
            // The frame completes exactly when the bytes past the header equal the declared
            // length; a zero length completes as soon as the length byte is read.
            if (Count - ConstantTable.Get(5) == PayloadLength)
            {
                Complete();
            }
            break;

        // This branch is reached only if _stage holds a value outside the three enum members.
        default:
            state = (FrameReceivedState)ConstantTable.Get(5);
            RequireCondition(ConstantTable.Get(1) != 0, StringTable.GetString2(31911));
            break;
        }

        return state;
    }

    #endregion Overrides

    #region Protected methods

    /// <summary>
    /// Logs the message when the condition fails once frames have been completed.
    /// </summary>
    protected void RequireCondition(bool condition, string message)
    {
        // This method never throws; a failed condition produces at most one debug log line.
        if (condition)
        {
            return;
        }

        if (CompletedFramesCount != 0)
        {
            Log.Instance(this).Debug(StringTable.GetString2(29333) + message);
        }
    }

    #endregion Protected methods

    #region Fields

    private ParseStage _stage;

    #endregion Fields
}

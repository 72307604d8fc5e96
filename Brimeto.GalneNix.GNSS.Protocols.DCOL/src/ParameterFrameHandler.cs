/*
 * Parses a parameter reply from a frame. The constructor reads a kind value, then reads the value
 * bytes with a width chosen by that kind. It stores both in a nested ParameterState and finally
 * copies the frame timestamp.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

internal sealed class ParameterFrameHandler : FrameDataBase
{
    private ParameterState state;

    public ParameterState State
    {
        get { return state; }
        private set { state = value; }
    }

    /// <summary>
    /// Build the parameter state from a Frame
    /// </summary>
    /// <param name="i">A Frame</param>
    public ParameterFrameHandler(IFrameSource i)
        : base(i, (ReplyCode)(ushort)ConstantTable.Get(182))
    {
        // Fill data Structure
        try
        {
            State = new ParameterState();
            // The kind is read first because it decides how much data follows.
            State.Kind = (ParameterKind)FrameAccessor.GetValue(i);
            // A kind outside the four listed leaves Value null, and the timestamp is still set.
            switch (State.Kind)
            {
                case ParameterKind.Alpha:
                    // Alpha and Delta take their width from the constant table; Beta and Gamma
                    // pass a fixed 3.
                    State.Value = FrameAccessor.GetValue(i, ConstantTable.Get(17));
                    break;
                case ParameterKind.Beta:
                    State.Value = FrameAccessor.GetValue(i, 3);
                    break;
                case ParameterKind.Gamma:
                    State.Value = FrameAccessor.GetValue(i, 3);
                    break;
                case ParameterKind.Delta:
                    State.Value = FrameAccessor.GetValue(i, ConstantTable.Get(18));
                    break;
            }
            // Any exception while reading skips this step and is only logged, leaving a State that
            // may have a Kind but no Value or timestamp.
            SetTimestamp(i.Timestamp);
        }
        catch (Exception e)
        {
            /* Print exception System-Error-Fehlermeldung */
            Log.Instance<ParameterFrameHandler>(this).Error(e.Message, e);
        }
    }

    /// <summary>
    /// The numbers match the raw kind read from the frame; values in the gaps, such as 2 or 4, fall
    /// to no case.
    /// </summary>
    public enum ParameterKind : int
    {
        Alpha = 1,
        Beta = 3,
        Gamma = 5,
        Delta = 6
    }

    public enum Phase : int
    {
        Idle = 0,
        Started = 1,
        Finished = 2
    }

    /// <summary>
    /// Holds the parsed kind and the raw value bytes; neither is checked on assignment.
    /// </summary>
    public class ParameterState
    {
        private ParameterKind kind;
        private byte[] value;

        public ParameterKind Kind
        {
            get { return kind; }
            set { kind = value; }
        }

        public byte[] Value {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}

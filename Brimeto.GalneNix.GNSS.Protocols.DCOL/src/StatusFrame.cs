/*
 * Parses a status reply by skipping two values and then reading two flag bytes into Status, each
 * true only when the byte is exactly 0x01; the frame takes its timestamp from the source.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

internal sealed class StatusFrame : FrameDataBase
{
    public StatusFlags Status { get; private set; }

    public StatusFrame(IFrameSource frame) : base(frame, (ReplyCode)(ushort)(ConstantTable.Get(10) + 2))
    {
        try
        {
            FrameAccessor.GetValue(frame);
            FrameAccessor.GetValue(frame);

            this.Status = new StatusFlags();
            this.Status.HasFirstFlag = (FrameAccessor.GetValue(frame) == 0x01 ? 1 : 0) == 1;
            this.Status.HasSecondFlag = (FrameAccessor.GetValue(frame) == 0x01 ? 1 : 0) == 1;

            this.SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            // A read failure is only logged, and if it happens before Status is assigned, Status
            // stays null.
            Log.Instance<StatusFrame>(this).Error(ex.Message, ex);
        }
    }

    public class StatusFlags
    {
        public bool HasFirstFlag { get; set; }
        public bool HasSecondFlag { get; set; }
    }
}

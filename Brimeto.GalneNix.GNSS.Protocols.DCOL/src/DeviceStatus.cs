/*
 * Decodes a frame holding a serial number, a code, a revision and a mode byte into one value-type
 * snapshot. The constructor reads the four fields in a fixed order and exposes the result through
 * Data. It then sets the timestamp. Errors are logged and swallowed, so on failure Data stays at
 * its all-zero default.
 */
using System;

using Brimeto.GalneNix.Core;

using Brimeto.GalneNix.Core.Framing;

internal sealed class DeviceStatus : TypedReceivedMessage
{
    /// <summary>
    /// Mutable value type. Each read of DeviceStatus.Data hands out a copy, and writing a property
    /// on that copy leaves the message unchanged.
    /// </summary>
    public struct DeviceStatusData
    {
        private uint serial;
        private ushort code;
        private ushort revision; 
        private byte mode;

        public uint Serial
        {
            get
            {
                return serial;
            }
            set
            {
                serial = value;
            }
        }
        public ushort Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }
        public ushort Revision
        {
            get
            {
                return revision;
            }
            set
            {
                revision = value;
            }
        }
        public byte Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
            }
        }
    }

    /// <summary>
    /// Returns the struct by value; assigning a member directly on the result, as in Data.Serial =
    /// x, does not compile.
    /// </summary>
    public DeviceStatusData Data
    {
        get
        {
            return data;
        }
        private set
        {
            data = value;
        }
    }
    private DeviceStatusData data;

    public DeviceStatus(FrameSource data) : base(data, EpochSubtype.EPVTTIME)
    {
        try
        {
            // Filled as a local and assigned to Data only at the end, so a read that throws
            // partway never exposes a half-filled struct.
            DeviceStatusData data_ = new DeviceStatusData();

            // Field order in the frame is Serial, Code, Revision, then Mode; each read advances
            // the source past the previous field.
            data_.Serial = FrameAccessor.GetUInt32Value(data);
            data_.Code = FrameAccessor.GetUInt16Value(data);
            data_.Revision = FrameAccessor.GetUInt16Value(data);
            data_.Mode = FrameAccessor.GetValue(data);
            Data = data_;

            // Skipped when any earlier read throws, so the timestamp is set only for a fully
            // decoded frame.
            SetTimestamp(data.Timestamp);

            Log.Instance<DeviceStatus>(this).DebugFormat("Time EpvtTime: {0} Fepvt: {1} Week: {2}", data_.Code, data_.Serial, data_.Revision);

        }
        catch (Exception e)
        {
            // Logs and swallows the error; the object is still constructed, with default Data.
            Log.Instance<DeviceStatus>(this).Error(e.Message, e);
        }
    }
}

/*
 * Decodes a sensor message of varying length: altitude is read first with no check, then each of
 * five further groups is read only while the reader's payload still extends past its current index
 * less a fixed offset. A group that is not read leaves its fields at the struct default, except
 * the trailing checksum, which is preset to a constant. The result is stored in Sensor and the
 * frame is timestamped from the reader, and read errors are logged, not thrown.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

#region SensorFrame

internal sealed class SensorFrame : TypedReceivedMessage
{
    public struct SensorData
    {
        float altitude;
        byte quality;
        byte satellites;
        float heading;
        byte fix;
        byte mode;
        byte status;
        short offset;
        byte reserved;
        Int32 count;
        byte channel;
        float pitch;
        /// <summary>
        /// This comes from the last optional byte, or from a preset constant when the payload ends
        /// before it.
        /// </summary>
        byte checksum;
        public float Altitude
        {
            get { return altitude; }
            set { altitude = value; }
        }
        public byte Quality
        {
            get { return quality; }
            set { quality = value; }
        }
        public byte Satellites
        {
            get { return satellites; }
            set { satellites = value; }
        }
        public float Heading
        {
            get { return heading; }
            set { heading = value; }
        }
        public byte Fix
        {
            get { return fix; }
            set { fix = value; }
        }
        public byte Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        public byte Status
        {
            get { return status; }
            set { status = value; }
        }
        public short Offset
        {
            get { return offset; }
            set { offset = value; }
        }
        public byte Reserved
        {
            get { return reserved; }
            set { reserved = value; }
        }
        public Int32 Count
        {
            get { return count; }
            set { count = value; }
        }
        public byte Channel
        {
            get { return channel; }
            set { channel = value; }
        }
        public float Pitch
        {
            get { return pitch; }
            set { pitch = value; }
        }
        public byte Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

    }

    public SensorFrame(FrameSource reader)
        : base(reader, (EpochSubtype)ConstantTable.Get(40))
    {
        try
        {
            SensorData data = new SensorData();
            data.Altitude = FrameAccessor.GetSingleValue(reader);
            // Index advances with each read, so it is recomputed before every group, and a group
            // is read only when PayloadLength exceeds Index minus the offset. For example, with an
            // offset of k and Index equal to PayloadLength + k, the test is false and the group is
            // skipped.
            int index = ((IFrameData)reader).Index - ConstantTable.Get(5);
            if (((IFrameReceivedData)reader).PayloadLength > index)
            {
                // The reads within a group run back to back without further checks, so the whole
                // group is taken once its test passes.
                data.Quality = FrameAccessor.GetValue(reader);
                data.Satellites = FrameAccessor.GetValue(reader);
                data.Heading = FrameAccessor.GetSingleValue(reader);
                data.Fix = FrameAccessor.GetValue(reader);
            }
            index = ((IFrameData)reader).Index - ConstantTable.Get(5);
            if (((IFrameReceivedData)reader).PayloadLength > index)
            {
                data.Mode = FrameAccessor.GetValue(reader);
            }
            index = ((IFrameData)reader).Index - ConstantTable.Get(5);
            if (((IFrameReceivedData)reader).PayloadLength > index)
            {
                data.Status = FrameAccessor.GetValue(reader);
                // Offset is a signed 16-bit value and Count a signed 32-bit value, and both belong
                // to the same group as status.
                data.Offset = FrameAccessor.GetInt16Value(reader);
                data.Reserved = FrameAccessor.GetValue(reader);
                data.Count = FrameAccessor.GetInt32Value(reader);
            }
            index = ((IFrameData)reader).Index - ConstantTable.Get(5);
            if (((IFrameReceivedData)reader).PayloadLength > index)
            {
                data.Channel = FrameAccessor.GetValue(reader);
                data.Pitch = FrameAccessor.GetSingleValue(reader);
            }
            index = ((IFrameData)reader).Index - ConstantTable.Get(5);
            // It is set before the test so that a missing checksum byte still leaves this defined
            // value instead of the struct default.
            data.Checksum = (byte)ConstantTable.Get(1);
            if (((IFrameReceivedData)reader).PayloadLength > index)
            {
                data.Checksum = FrameAccessor.GetValue(reader);
            }
            // Sensor is assigned only here, after every read, so an exception anywhere above
            // leaves Sensor at its default and skips SetTimestamp.
            Sensor = data;

            SetTimestamp(((IPublishable)reader).Timestamp);
            Log.Instance<SensorFrame>(this).DebugFormat(StringTable.GetString2(28865), data.Heading);
        }
        catch (Exception ex)
        {
            Log.Instance<SensorFrame>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Names the byte values 0 through 42, one member per value.
    /// </summary>
    public enum SensorCode : byte
    {
        Value0 = 0,
        Value1 = 1,
        Value2 = 2,
        Value3 = 3,
        Value4 = 4,
        Value5 = 5,
        Value6 = 6,
        Value7 = 7,
        Value8 = 8,
        Value9 = 9,
        Value10 = 10,
        Value11 = 11,
        Value12 = 12,
        Value13 = 13,
        Value14 = 14,
        Value15 = 15,
        Value16 = 16,
        Value17 = 17,
        Value18 = 18,
        Value19 = 19,
        Value20 = 20,
        Value21 = 21,
        Value22 = 22,
        Value23 = 23,
        Value24 = 24,
        Value25 = 25,
        Value26 = 26,
        Value27 = 27,
        Value28 = 28,
        Value29 = 29,
        Value30 = 30,
        Value31 = 31,
        Value32 = 32,
        Value33 = 33,
        Value34 = 34,
        Value35 = 35,
        Value36 = 36,
        Value37 = 37,
        Value38 = 38,
        Value39 = 39,
        Value40 = 40,
        Value41 = 41,
        Value42 = 42
    }

    /// <summary>
    /// Each member is a distinct power of two from 1 to 16, so the values fill the low five bits,
    /// but the enum does not carry the Flags attribute.
    /// </summary>
    public enum SensorOptions : int
    {
        Option1 = 1,
        Option2 = 2,
        Option3 = 4,
        Option4 = 8,
        Option5 = 16
    }

    /// <summary>
    /// Received sensor data
    /// </summary>
    public SensorData Sensor { get; private set; }
}
#endregion

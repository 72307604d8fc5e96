/*
 * Decodes one observation datagram by reading its fields in sequence from the frame, with no
 * explicit offsets, so the order of the reads must match the wire layout. The blocks come in a
 * fixed order: a leading version byte, the header, the measurements, an optional extension,
 * optional tracking and satellite blocks, and then the channel list. Values in the header decide
 * which later blocks are read: Kind gates the extension, bits of FeatureFlags[0] gate tracking and
 * satellites, and ChannelCount sets how many channel entries follow. Each block is decoded in its
 * own try; the first exception is logged and ends construction, so Result and the timestamp are
 * set only when every block decodes. On success, scaled latitude, longitude and height are written
 * to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Represents a DCOL datagram sub-frame of GPS Position Data.
/// </summary>
internal sealed class ObservationMessage
    : ReceivedFrameData
{
    /// <summary>
    /// Stays null unless the constructor reaches the end without an exception, so callers must
    /// check it for null before use.
    /// </summary>
    private ObservationData m_Result;

    /// <summary>
    /// Gets the decoded data associated with this datagram.
    /// </summary>
    public ObservationData Result
    {
        get { return m_Result; }
        private set { m_Result = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ObservationMessage"/> class.
    /// </summary>
    /// <param name="frameData">Array of bytes that make up the contents of this detail.</param>
    public ObservationMessage(IFrameMessage frameData)
        : base(frameData, (DataSourceKind)ConstantTable.Get(10))
    {
        // Set by any catch below; the check after each try stops decoding so that later blocks are
        // not read from a misaligned position.
        Boolean hasErrors = false;
        // Receives the length byte that precedes each block; only the satellite block compares
        // against it, and the other blocks read it just to move past it.
        Byte blockLength = 0;
        ObservationData data = new ObservationData();
        Byte versionOfInformation = 0;

        // The leading version byte is read first so that the header reads that follow start at the
        // next field.
        try
        {
            FrameAccessor.GetValue(frameData, out versionOfInformation);
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        try
        {
            data.Header = new ObservationHeader();
            FrameAccessor.GetValue(frameData, out blockLength);
            // The header fields are read in declaration order; each field's type chooses the
            // GetValue overload that reads it.
            FrameAccessor.GetValue(frameData, out data.Header.Version);
            FrameAccessor.GetValue(frameData, out data.Header.SerialNumber);
            FrameAccessor.GetValue(frameData, out data.Header.Mode);
            FrameAccessor.GetValue(frameData, out data.Header.ChannelCount);
            FrameAccessor.GetValue(frameData, out data.Header.Quality);
            FrameAccessor.GetValue(frameData, out data.Header.Source);
            // FeatureFlags[0] is tested later to decide whether the tracking and satellite blocks
            // are present.
            frameData.FillPayload(ref data.Header.FeatureFlags);
            FrameAccessor.GetValue(frameData, out data.Header.Sequence);
            FrameAccessor.GetValue(frameData, out data.Header.Kind);
            FrameAccessor.GetValue(frameData, out data.Header.Revision);
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        try
        {
            data.Measurements = new Measurements();
            FrameAccessor.GetValue(frameData, out blockLength);
            // Latitude and longitude are read with an explicit byte count in little-endian order
            // into Int64, unlike the neighbouring fields, which are read by type alone.
            FrameAccessor.GetValue(frameData, out data.Measurements.Latitude, ConstantTable.Get(9), ByteOrderType.LE);
            FrameAccessor.GetValue(frameData, out data.Measurements.Longitude, ConstantTable.Get(9), ByteOrderType.LE);
            FrameAccessor.GetValue(frameData, out data.Measurements.Height);
            FrameAccessor.GetValue(frameData, out data.Measurements.Speed);
            FrameAccessor.GetValue(frameData, out data.Measurements.Heading);
            FrameAccessor.GetValue(frameData, out data.Measurements.VelocityNorth);
            FrameAccessor.GetValue(frameData, out data.Measurements.VelocityEast);
            FrameAccessor.GetValue(frameData, out data.Measurements.VelocityUp);
            FrameAccessor.GetValue(frameData, out data.Measurements.Hdop);
            FrameAccessor.GetValue(frameData, out data.Measurements.Vdop);
            FrameAccessor.GetValue(frameData, out data.Measurements.Pdop);
            FrameAccessor.GetValue(frameData, out data.Measurements.Tdop);
            FrameAccessor.GetValue(frameData, out data.Measurements.CorrectionAge);
            FrameAccessor.GetValue(frameData, out data.Measurements.Residual);
            FrameAccessor.GetValue(frameData, out data.Measurements.Rms);
            FrameAccessor.GetValue(frameData, out data.Measurements.Fidelity);
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        /* Decode the extension block, which some source kinds do not carry */
        try
        {
            Boolean hasExtension = true;
            // Byte minus Int32 is computed as Int32, so the case labels match only four
            // consecutive Kind values starting at the table constant; a Kind below that constant
            // gives a negative value and keeps the extension.
            switch (data.Header.Kind - ConstantTable.Get(6))
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    hasExtension = false;
                    break;
            }

            if (hasExtension)
            {
                data.Extension = new ExtensionBlock();
                FrameAccessor.GetValue(frameData, out blockLength);
                FrameAccessor.GetValue(frameData, out data.Extension.Mode);
                FrameAccessor.GetValue(frameData, out data.Extension.Offset);
                frameData.FillPayload(ref data.Extension.Payload);
            }
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        try
        {
            // Both sides use the same mask, so the test passes only when every bit in the mask is
            // set in the first feature byte.
            if ((data.Header.FeatureFlags[0] & ConstantTable.Get(5)) == ConstantTable.Get(5))
            {
                data.Tracking = new TrackingBlock();
                FrameAccessor.GetValue(frameData, out blockLength);
                FrameAccessor.GetValue(frameData, out data.Tracking.Start);
                FrameAccessor.GetValue(frameData, out data.Tracking.Length);
                frameData.FillPayload(ref data.Tracking.Data);

                // The low bit of the first tracking byte says whether a checksum follows; if Data
                // is empty, the index throws and the catch abandons the message.
                if ((data.Tracking.Data[0] & 1) == 1)
                {
                    FrameAccessor.GetValue(frameData, out data.Tracking.Checksum);
                }
            }
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        try
        {
            if ((data.Header.FeatureFlags[0] & ConstantTable.Get(18)) == ConstantTable.Get(18))
            {
                data.Satellites = new SatelliteBlock();
                FrameAccessor.GetValue(frameData, out blockLength);
                frameData.FillPayload(ref data.Satellites.Preamble);

                // Counts the block's own length byte plus the preamble. For example, a 3-byte
                // preamble gives consumed = 4, so with blockLength 10 the entries loop runs.
                Int32 consumed = 1 + data.Satellites.Preamble.Length;
                // When the preamble already fills the block, no entries are read and Entries stays
                // null.
                if (consumed < blockLength)
                {
                    List<SatelliteEntry> entries = new List<SatelliteEntry>();
                    SatelliteEntry entry = null;
                    Int32 valueLength = 0;
                    Boolean reading = true;

                    while (reading)
                    {
                        entry = new SatelliteEntry();
                        frameData.FillPayload(ref entry.Raw);
                        // Masks and shifts the first raw byte of each entry to get how many bytes
                        // the entry's value occupies.
                        valueLength = (entry.Raw[0] & ConstantTable.Get(240)) >> ConstantTable.Get(7);
                        FrameAccessor.GetValue(frameData, out entry.Value, valueLength, ByteOrderType.LE);
                        // Adds the raw bytes plus the value bytes; for example, a 1-byte Raw with
                        // a 4-byte value moves consumed from 4 to 9.
                        consumed += entry.Raw.Length + valueLength;
                        entries.Add(entry);

                        // Uses >= rather than == so that an entry that runs past blockLength still
                        // ends the loop instead of reading beyond the block.
                        if (consumed >= blockLength)
                        {
                            reading = false;
                        }
                    }
                    data.Satellites.Entries = entries.ToArray();
                }
            }
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        try
        {
            // The channel block's length byte is skipped; the number of entries comes from the
            // header's ChannelCount.
            FrameAccessor.GetValue(frameData, out blockLength);

            Int32 channelCount = data.Header.ChannelCount;
            // With a ChannelCount of zero, Channels is left null rather than set to an empty
            // collection.
            if (channelCount > 0)
            {
                List<ChannelEntry> channels = new List<ChannelEntry>(channelCount);
                ChannelEntry channel = null;

                for (Int32 index = 0; index < channelCount; index += 1)
                {
                    channel = new ChannelEntry();
                    FrameAccessor.GetValue(frameData, out channel.Channel);
                    FrameAccessor.GetValue(frameData, out channel.Signal);
                    frameData.FillPayload(ref channel.Extra);
                    channels.Add(channel);
                }
                // Wrapped so that consumers of Result cannot add or remove channel entries.
                data.Channels = new ReadOnlyCollection<ChannelEntry>(channels);
            }
        }
        catch (Exception x)
        {
            hasErrors = true;
            Log.Instance<ObservationMessage>(this).Error(x.Message, x);
        }
        if (hasErrors)
        {
            return;
        }

        // Reached only when every block decoded without an exception, so a non-null Result always
        // has a header and measurements.
        this.Result = data;

        /* Set aside the Timestamp value */
        SetTimestamp(frameData.Timestamp);

        // The scaled values feed only the debug log; Result keeps the raw integers. Latitude,
        // longitude and height are divided by different powers taken from the table.
        Double latitude = Result.Measurements.Latitude / System.Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(8)) * ConstantTable.GetDouble(2);
        Double longitude = Result.Measurements.Longitude / System.Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(9)) * ConstantTable.GetDouble(2);
        Double height = Result.Measurements.Height / System.Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(10));
        Log.Instance<ObservationMessage>(this).DebugFormat(StringTable.GetString2(29063), latitude, longitude, height);
    }

    /// <summary>
    /// Holds the raw header values as read; the order of the reads in the constructor, not the
    /// order of these fields, defines the wire layout.
    /// </summary>
    public class ObservationHeader
    {
        public Int16 Version;
        public Int32 SerialNumber;
        public Byte Mode;
        public Byte ChannelCount;
        public Byte Quality;
        public Byte Source;
        public Byte[] FeatureFlags;
        public Byte Sequence;
        public Byte Kind;
        public Byte Revision;

        public enum SessionState : int
        {
            Unknown = 0,
            Starting = 1,
            Running = 2,
            Paused = 3,
            Stopping = 4,
            Stopped = 5,
        }

        public enum SourceKind : byte
        {
            Unspecified = 0,
            Gps = 1,
            Glonass = 2,
            Galileo = 3,
            Beidou = 4,
            Sbas = 5,
            Qzss = 6,
            Irnss = 7,
            Lband = 8,
            Rtk = 9,
            Dgps = 10,
            Float = 11,
            Fixed = 12,
            Sensor = 13,
            Camera = 14,
            Lidar = 15,
            Radar = 16,
            Sonar = 17,
            Manual = 26,
            Test = 27,
            Replay = 29,
            Simulated = 30,
            Diagnostic = 31,
        }

        /// <summary>
        /// Two sets of names share the values 0 to 5 (Off and Idle are both 0, Penta and Released
        /// are both 5), so such pairs compare equal and cannot be told apart once cast; only
        /// Overflow and Underflow have values of their own.
        /// </summary>
        public enum ChannelMode : int
        {
            Off = 0,
            Single = 1,
            Dual = 2,
            Triple = 3,
            Quad = 4,
            Penta = 5,
            Idle = 0,
            Ready = 1,
            Busy = 2,
            Waiting = 3,
            Locked = 4,
            Released = 5,
            Overflow = 6,
            Underflow = 7,
        }

        [Flags]
        public enum QualityFlags : byte
        {
            Valid = 1,
            Stale = 2,
            Corrupt = 16,
        }

        [Flags]
        public enum ValidityFlags : byte
        {
            Present = 1,
            Enabled = 2,
            Inverted = 4,
            Held = 8,
            Flagged = 16,
        }
    }

    /// <summary>
    /// Values are stored unscaled exactly as read; only Latitude and Longitude use a table-defined
    /// byte count rather than their type's size.
    /// </summary>
    public class Measurements
    {
        public Int64 Latitude;
        public Int64 Longitude;
        public Int32 Height;
        public Int32 Speed;
        public Int32 Heading;
        public Int32 VelocityNorth;
        public Int32 VelocityEast;
        public Int32 VelocityUp;
        public UInt16 Hdop;
        public UInt16 Vdop;
        public UInt16 Pdop;
        public UInt16 Tdop;
        public UInt16 CorrectionAge;
        public UInt16 Residual;
        public UInt16 Rms;
        public UInt16 Fidelity;
    }

    public class ExtensionBlock
    {
        public Byte Mode;
        public Int16 Offset;
        public Byte[] Payload;
    }

    /// <summary>
    /// Checksum is filled only when the low bit of Data[0] is set, and otherwise stays 0.
    /// </summary>
    public class TrackingBlock
    {
        public Int32 Start;
        public Int32 Length;
        public Byte[] Data;
        public Int16 Checksum;

        [Flags]
        public enum TrackingFlags : byte
        {
            Present = 1,
        }
    }

    /// <summary>
    /// Entries stays null when the preamble takes up the whole block.
    /// </summary>
    public class SatelliteBlock
    {
        public Byte[] Preamble;
        public SatelliteEntry[] Entries;
    }

    /// <summary>
    /// The high bits of Raw[0] give the byte length of Value.
    /// </summary>
    public class SatelliteEntry
    {
        public Byte[] Raw;
        public Int64 Value;
    }

    public class ChannelEntry
    {
        public Byte Channel;
        public Byte Signal;
        public Byte[] Extra;

        [Flags]
        public enum ChannelFlags : byte
        {
            Tracked = 1,
            Locked = 2,
            Reserved = 4,
            Invalid = 8,
            Spare = 16,
        }
    }

    /// <summary>
    /// Holds one property for each decoded block; a property stays null when its block is absent,
    /// when decoding stopped before reaching it, or, for Channels, when ChannelCount is zero.
    /// </summary>
    public class ObservationData
    {
        private ObservationHeader m_Header;
        private Measurements m_Measurements;
        private ExtensionBlock m_Extension;
        private TrackingBlock m_Tracking;
        private SatelliteBlock m_Satellites;
        private ReadOnlyCollection<ChannelEntry> m_Channels;

        public ObservationHeader Header
        {
            get { return m_Header; }
            set { m_Header = value; }
        }

        public Measurements Measurements
        {
            get { return m_Measurements; }
            set { m_Measurements = value; }
        }

        public ExtensionBlock Extension
        {
            get { return m_Extension; }
            set { m_Extension = value; }
        }

        public TrackingBlock Tracking
        {
            get { return m_Tracking; }
            set { m_Tracking = value; }
        }

        public SatelliteBlock Satellites
        {
            get { return m_Satellites; }
            set { m_Satellites = value; }
        }

        public ReadOnlyCollection<ChannelEntry> Channels
        {
            get { return m_Channels; }
            set { m_Channels = value; }
        }
    }
}

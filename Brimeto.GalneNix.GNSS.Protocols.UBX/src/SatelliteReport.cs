/*
 * Decodes a measurement epoch frame into an EpochData record holding header fields and a read-only
 * list of per-satellite observations. The constructor passes the frame to FrameMessageBase under
 * the identifier from BitReader.bas(22) and reads the header. It then reads one fixed block per
 * satellite, with the loop bound taken from the header's count byte, and finally stamps the
 * message with the frame's time. A failure at any point is logged and leaves Data null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Satellite measurement report received from the device
/// </summary>
internal sealed class SatelliteReport : FrameMessageBase
{
    /// <summary>
    /// Decoded epoch content
    /// </summary>
    public EpochData Data { get; private set; }


    public SatelliteReport(ReceivedFrame rawFrameData)
        : base(rawFrameData, (FrameId)(UInt16)BitReader.bas(22))
    {
        // Exceptions from a short or malformed frame are caught and logged here. The constructor
        // still returns, with no timestamp set.
        try
        {
            Double time = rawFrameData.GetDoubleValue();
            UInt16 recordCount = rawFrameData.GetUInt16Value();
            Byte quality = rawFrameData.GetValue();
            // count, not recordCount, bounds the loop below. It is not stored in EpochData, though
            // Satellites.Count reflects the loop's result after a full decode.
            Byte count = rawFrameData.GetValue();
            Byte status = rawFrameData.GetValue();
            // These three reads skip bytes that are not kept, which leaves the cursor at the first
            // satellite block.
            rawFrameData.GetValue();
            rawFrameData.GetValue();
            rawFrameData.GetValue();

            List<EpochData.SatelliteObservation> satellites = new List<EpochData.SatelliteObservation>(count);

            // The loop starts at BitReader.bas(2) and advances by BitReader.bas(3) until it
            // reaches count, so the number of blocks read follows from those values and count.
            for (byte index = (byte)BitReader.bas(2); index < count; index = (byte)(index + BitReader.bas(3)))
            {
                // Within each block, phase is read before range, but the constructor takes range
                // first. The argument list below swaps them back, so keep the reads and the
                // arguments in step when editing either.
                Double phase = rawFrameData.GetDoubleValue();
                Double range = rawFrameData.GetDoubleValue();
                Single doppler = rawFrameData.GetSingleValue();
                Byte signal = rawFrameData.GetValue();
                Byte lockState = rawFrameData.GetValue();
                // Discarded reads (this byte, a UInt16 and a trailing byte further on) only
                // advance past fields the observation does not keep.
                rawFrameData.GetValue();
                Byte flags = rawFrameData.GetValue();
                rawFrameData.GetUInt16Value();
                Byte elevation = rawFrameData.GetValue();
                Byte azimuth = rawFrameData.GetValue();
                Byte health = rawFrameData.GetValue();
                Byte satStatus = rawFrameData.GetValue();
                Byte satQuality = rawFrameData.GetValue();
                rawFrameData.GetValue();

                satellites.Add(new EpochData.SatelliteObservation(range, phase, doppler, signal, lockState, flags,
                                                                  elevation, azimuth, health, satStatus, satQuality));
            }

            // The list is wrapped in a ReadOnlyCollection so callers cannot add or remove
            // observations through Data.
            Data = new EpochData(time, recordCount, quality, status,
                                 new ReadOnlyCollection<EpochData.SatelliteObservation>(satellites));
            this.SetTimestamp(rawFrameData.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance<SatelliteReport>(this).Error(ex.Message, ex);
        }
    }

    public class EpochData
    {
        public Double Time { get; private set; }

        public UInt16 RecordCount { get; private set; }

        public Byte Quality { get; private set; }

        public Byte Status { get; private set; }

        public ReadOnlyCollection<SatelliteObservation> Satellites { get; private set; }

        public EpochData(Double time, UInt16 recordCount, Byte quality, Byte status,
                         ReadOnlyCollection<SatelliteObservation> satellites)
        {
            Time = time;
            RecordCount = recordCount;
            Quality = quality;
            Status = status;
            Satellites = satellites;
        }

        public class SatelliteObservation
        {
            public Double Range { get; private set; }

            public Double Phase { get; private set; }

            public Single Doppler { get; private set; }

            public Byte Signal { get; private set; }

            public Byte LockState { get; private set; }

            public Byte Flags { get; private set; }

            public UInt16 Code { get; private set; }

            public Byte Elevation { get; private set; }

            public Byte Azimuth { get; private set; }

            public Byte Health { get; private set; }

            public Byte SatStatus { get; private set; }

            public Byte SatQuality { get; private set; }

            public SatelliteObservation(Double range, Double phase, Single doppler, Byte signal, Byte lockState,
                                        Byte flags, Byte elevation, Byte azimuth, Byte health, Byte satStatus,
                                        Byte satQuality)
            {
                Range = range;
                Phase = phase;
                Doppler = doppler;
                Signal = signal;
                LockState = lockState;
                Flags = flags;
                Elevation = elevation;
                Azimuth = azimuth;
                Health = health;
                SatStatus = satStatus;
                SatQuality = satQuality;
            }
        }
    }

    /// <summary>
    /// Each member is a single bit, so values combine; for example, Primary | Valid gives 0x09.
    /// </summary>
    [Flags]
    public enum EpochFlags : byte
    {
        None = 0x00,
        Primary = 0x01,
        Secondary = 0x02,
        Tracking = 0x04,
        Valid = 0x08,
    }
}

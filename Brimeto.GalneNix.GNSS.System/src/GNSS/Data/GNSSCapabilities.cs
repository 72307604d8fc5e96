/*
 * Describes what a GNSS receiver can do as a cloneable set of boolean flags, a connected port plus
 * a list of ports, a reset wait interval in seconds, and unsigned bitmask fields for
 * constellations, frequency bands and L-band. LBandType and the nested constant classes give
 * single-bit values that combine with bitwise OR.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
    public interface IReceiverCapabilities : ICloneable, IDeviceCapabilities
    {
        bool PowerLevelCapable { get; }
        bool HasSmartBattery { get; }
        bool HasInternalAntenna { get; }
        bool HasExternalAntenna { get; }
        bool BluetoothCapable { get; }
        bool ResetCapable { get; }
        bool ResetRequiresReconnect { get; }
        uint ResetWaitIntervalSecs { get; }
        bool ConfigurationCapable { get; }
        ReceiverPort ConnectedPort { get; }
        ReadOnlyCollection<ReceiverPort> ReceiverPorts { get; }
        uint SupportedGNSS { get; }
        uint SupportedFrequencyBands { get; }
        bool MultiHzPositionsCapable { get; }
        bool RTXCapable { get; }
        uint SupportedLBand { get; }

        /// <summary>
        /// Unlike the read-only flags above, these eight capabilities have setters, so they can be
        /// changed after the object is created.
        /// </summary>
        bool InternetRealtimeCapable { get; set; }
        bool RTXInternetCapable { get; set; }
        bool NTRIPInternetCapable { get; set; }
        bool DirectInternetCapable { get; set; }
        bool LBandSettingsCapable { get; set; }
        bool DualRTXCapable { get; set; }
        bool NMEAPortConfigCapable { get; set; }
        bool InstallOptionCapable { get; set; }

        bool LBandCapable { get; }
        bool OmniSTARLBandCapable { get; }
        bool RTXLBandCapable { get; }
    }

    /// <summary>
    /// This is a flags enum: None is 0, OmniSTAR is 1, RTX is 2, and Both is 1|2 = 3.
    /// </summary>
    [Flags]
    public enum LBandType
    {
        None = 0,
        OmniSTAR = (1 << 0),
        RTX = (1 << 1),
        Both = (OmniSTAR | RTX)
    }

    public static class ReceiverCapabilitiesConstants
    {
        public static class GNSS
        {
            public const int GPS = (1 << 0);
            public const int SBAS = (1 << 1);
            public const int GLONASS = (1 << 2);
            public const int Galileo = (1 << 3);
            public const int BeiDou = (1 << 4);
            public const int QZSS = (1 << 5);
            public const int Luch = (1 << 6);
            /// <summary>
            /// Default is GPS|SBAS = 1|2 = 3.
            /// </summary>
            public const int Default = (GPS | SBAS);
        }

        public static class FrequencyBands
        {
            public const int L1 = (1 << 0);
            public const int L2 = (1 << 1);
            public const int L5 = (1 << 2);
            public const int G1 = (1 << 3);
            public const int G2 = (1 << 4);
            public const int G3 = (1 << 5);
            public const int E1 = (1 << 6);
            public const int E5B = (1 << 7);
            public const int E5AB = (1 << 8);
            /// <summary>
            /// Bit 9 (512) has no name here, so B1 is 1024, B2 is 2048 and B3 is 4096; code that
            /// walks these masks must not assume the bits are contiguous.
            /// </summary>
            public const int B1 = (1 << 10);
            public const int B2 = (1 << 11);
            public const int B3 = (1 << 12);
        }
    }
}

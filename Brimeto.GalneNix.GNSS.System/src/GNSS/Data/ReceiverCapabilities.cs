/*
 * Holds a receiver's capability flags, counts and bit masks as settable properties, and derives
 * the L-band flags from the SupportedLBand mask. The default constructor sets every flag to false,
 * every number to zero and both port properties to null. Clone calls the protected copy
 * constructor, which assigns each property from the source. The port values are assigned rather
 * than rebuilt, so a clone and its source share the same ReceiverPort and ReadOnlyCollection
 * instances.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
    /// <summary>
    /// This class holds information about the capabilities of a device.
    /// </summary>
    public class ReceiverCapabilities : ICloneable, IReceiverCapabilities
    {
        /// <inheritdoc />
        public bool PowerLevelCapable { get; set; }

        /// <inheritdoc />
        public bool HasSmartBattery { get; set; }

        /// <inheritdoc />
        public bool HasInternalAntenna { get; set; }

        /// <inheritdoc />
        public bool HasExternalAntenna { get; set; }

        /// <inheritdoc />
        public bool BluetoothCapable { get; set; }

        /// <inheritdoc />
        public bool ResetCapable { get; set; }

        /// <inheritdoc />
        public bool ResetRequiresReconnect { get; set; }

        /// <inheritdoc />
        public uint ResetWaitIntervalSecs { get; set; }

        /// <inheritdoc />
        public bool ConfigurationCapable { get; set; }

        /// <inheritdoc />
        public ReceiverPort ConnectedPort { get; set; }

        /// <inheritdoc />
        public ReadOnlyCollection<ReceiverPort> ReceiverPorts { get; set; }

        /// <inheritdoc />
        public uint SupportedGNSS { get; set; }

        /// <inheritdoc />
        public uint SupportedFrequencyBands { get; set; }

        /// <inheritdoc />
        public bool MultiHzPositionsCapable { get; set; }

        /// <inheritdoc />
        public bool RTXCapable { get; set; }

        /// <inheritdoc />
        public uint SupportedLBand { get; set; }

        /// <inheritdoc />
        public bool InternetRealtimeCapable { get; set; }

        /// <inheritdoc />
        public bool RTXInternetCapable { get; set; }

        /// <inheritdoc />
        public bool NTRIPInternetCapable { get; set; }

        /// <inheritdoc />
        public bool DirectInternetCapable { get; set; }

        /// <inheritdoc />
        public bool LBandSettingsCapable { get; set; }

        /// <inheritdoc />
        public bool DualRTXCapable { get; set; }

        /// <inheritdoc />
        public bool NMEAPortConfigCapable { get; set; }

        /// <inheritdoc />
        public bool InstallOptionCapable { get; set; }

        /// <inheritdoc />
        public bool LBandCapable
        {
            get
            {
                // Any nonzero mask counts as L-band capable, including bits that neither
                // per-service property below checks. For example, a value of 4 gives true here but
                // false for both of those properties.
                if (SupportedLBand == 0) return false;
                return true;
            }
        }

        /// <inheritdoc />
        public bool OmniSTARLBandCapable
        {
            get
            {
                // Only bit 0 decides this: 1 and 3 give true, while 2 gives false.
                if ((SupportedLBand & (1 << 0)) != (1 << 0)) return false;
                return true;
            }
        }

        /// <inheritdoc />
        public bool RTXLBandCapable
        {
            get
            {
                // True when bit 1 is set. For example, values 2 and 3 give true, while 1 or 4
                // gives false.
                if ((SupportedLBand & (1 << 1)) != (1 << 1)) return false;
                return true;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ReceiverCapabilities()
        {
            // Every property is set explicitly, and the values match the runtime defaults, so each
            // capability counts as absent until a caller sets it.
            PowerLevelCapable = false;
            HasSmartBattery = false;
            HasInternalAntenna = false;
            HasExternalAntenna = false;
            BluetoothCapable = false;
            ResetCapable = false;
            ResetRequiresReconnect = false;
            ResetWaitIntervalSecs = 0;
            ConfigurationCapable = false;
            ConnectedPort = null;
            ReceiverPorts = null;
            SupportedGNSS = 0;
            SupportedFrequencyBands = 0u;
            MultiHzPositionsCapable = false;
            RTXCapable = false;
            SupportedLBand = 0u;
            InternetRealtimeCapable = false;
            RTXInternetCapable = false;
            NTRIPInternetCapable = false;
            DirectInternetCapable = false;
            LBandSettingsCapable = false;
            DualRTXCapable = false;
            NMEAPortConfigCapable = false;
            InstallOptionCapable = false;
        }

        /// <summary>
        /// Being protected, it can be called from the constructors of derived types, so a subclass
        /// can chain to it when it overrides Clone. A null source is rejected with
        /// ArgumentNullException.
        /// </summary>
        protected ReceiverCapabilities(ReceiverCapabilities other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            PowerLevelCapable = other.PowerLevelCapable;
            HasSmartBattery = other.HasSmartBattery;
            HasInternalAntenna = other.HasInternalAntenna;
            HasExternalAntenna = other.HasExternalAntenna;
            BluetoothCapable = other.BluetoothCapable;
            ResetCapable = other.ResetCapable;
            ResetRequiresReconnect = other.ResetRequiresReconnect;
            ResetWaitIntervalSecs = other.ResetWaitIntervalSecs;
            ConfigurationCapable = other.ConfigurationCapable;
            // These two lines copy references, so a change made through a shared port object shows
            // in both instances.
            ConnectedPort = other.ConnectedPort;
            ReceiverPorts = other.ReceiverPorts;
            SupportedGNSS = other.SupportedGNSS;
            SupportedFrequencyBands = other.SupportedFrequencyBands;
            MultiHzPositionsCapable = other.MultiHzPositionsCapable;
            RTXCapable = other.RTXCapable;
            // Copying the mask also carries over LBandCapable, OmniSTARLBandCapable and
            // RTXLBandCapable, since those have no storage of their own.
            SupportedLBand = other.SupportedLBand;
            InternetRealtimeCapable = other.InternetRealtimeCapable;
            RTXInternetCapable = other.RTXInternetCapable;
            NTRIPInternetCapable = other.NTRIPInternetCapable;
            DirectInternetCapable = other.DirectInternetCapable;
            LBandSettingsCapable = other.LBandSettingsCapable;
            DualRTXCapable = other.DualRTXCapable;
            NMEAPortConfigCapable = other.NMEAPortConfigCapable;
            InstallOptionCapable = other.InstallOptionCapable;
        }

        /// <summary>
        /// Returns a plain ReceiverCapabilities, even when called on a derived instance, unless a
        /// subclass overrides this virtual method.
        /// </summary>
        public virtual object Clone()
        {
            return new ReceiverCapabilities(this);
        }
    }
}

using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;

namespace Brimeto.GalneNix.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// Provides facilities for the use of the UBX protocol
    /// </summary>
    public sealed class UBXProtocol : IGNSSProtocol
    {
        /// <summary>
        /// Gets the value used to identify this protocol implementation
        /// </summary>
        public string ID
        {
            // This identifier is the key other code uses to pick this protocol, so changing it
            // breaks any stored or configured selection.
            get { return "UBX"; }
        }

        /// <summary>
        /// Creates a new recogniser for the detection of UBX GNSS devices
        /// </summary>
        /// <returns>A recogniser for UBX GNSS devices</returns>
        public IDeviceRecogniser CreateRecogniser()
        {
            return new DeviceRecogniser();
        }

        /// <summary>
        /// Creates a receiver for obtaining data from  UBX GNSS devices
        /// </summary>
        /// <returns>A receiver UBX protocol GNSS devices</returns>
        public IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine)
        {
            // Each call builds a new receiver around the given correction engine; receivers do not
            // share state.
            return new UBXReceiver(correctionEngine);
        }
    }
}

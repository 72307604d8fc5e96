using System;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;

namespace Brimeto.GalneNix.GNSS.System.Protocols.DCOL
{
    /// <summary>
    /// Factory for the binary data-collector protocol; hands out a recogniser to detect the device
    /// and a receiver bound to a correction engine.
    /// </summary>
    public sealed class DCOLProtocol : IGNSSProtocol
    {
        #region IGNSSProtocol Members

        /// <summary>
        /// Gets the unique ID of the device.
        /// </summary>
        public String ID
        {
            // Fixed identifier for this protocol; changing it breaks any lookup keyed on this
            // value.
            get { return @"F8C9447C-88D0-4809-9F19-099490138BC2"; }
        }

        #endregion

        #region IGNSSProtocol Methods

        /// <summary>
        /// Creates Device recogniser.
         /// </summary>
        /// <returns>Instance of a class that implements <see cref="IDeviceRecogniser"/> interface.</returns>
        public DeviceDetection.IDeviceRecogniser CreateRecogniser()
        {
            return new BasicDeviceRecogniser();
        }

        /// <summary>
        /// Creates the GNSS receiver.
        /// </summary>
        /// <param name="correctionEngine">Correction engine used by the receiver.</param>
        /// <returns>The GNSS receiver.</returns>
        public GNSS.Device.IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine)
        {
            // Each call builds a new receiver sharing the given correction engine.
            return new GnssReceiver(correctionEngine);
        }

        #endregion
    }
}

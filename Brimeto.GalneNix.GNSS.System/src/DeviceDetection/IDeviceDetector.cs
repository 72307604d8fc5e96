using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Detects which device answers on a connection, with the recognisers installed in it.
    /// </summary>
    public interface IDeviceDetector
    {
        /// <summary>
        /// Raised once per run with the result and the details of the device.
        /// </summary>
        event ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> DetectionCompleted;

        /// <summary>
        /// Adds a recogniser; ignored while the detector is open.
        /// </summary>
        void InstallRecogniser(IDeviceRecogniser recogniser);

        /// <summary>
        /// Removes every recogniser; ignored while the detector is open.
        /// </summary>
        void RemoveAllRecognisers();

        /// <summary>
        /// Starts detection on the connection.
        /// </summary>
        void Start(IConnection connection);
    }
}

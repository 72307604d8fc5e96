using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Recognises one kind of receiver on a connection and reports whether it is recognised or not
    /// supported.
    /// </summary>
    public interface IDeviceRecogniser
    {
        event ProtectedEventHandler<IDeviceInfo> Recognised; // Used to publish detected device as Recognised.
        event ProtectedEventHandler<IDeviceInfo> NotSupported; // Used to publish detected device as NotSupported.

        string Description { get; } // Provides description of the device (like model name for a device)
        ReadOnlyCollection<IBasicInputConverter> InputConverters { get; } // The set of input converters that this device detector can be used with
        IConnection Connection { get; } // The connection associate with the detector
        /// <summary>
        /// The lower bound for each attempt, in milliseconds, so a slow device is not given up on
        /// too early.
        /// </summary>
        int MinAttemptTimeMS { get; } // The minimum time the detector will use for each attempt, in milli-seconds

        /// <summary>
        /// Sets the connection that the recogniser reads from; Connection returns it.
        /// </summary>
        void SetConnection(IConnection connection);
        /// <summary>
        /// Called when the recogniser is installed, before any OnStart.
        /// </summary>
        void OnInstalled();
        /// <summary>
        /// OnStart and OnStop bracket a detection attempt.
        /// </summary>
        void OnStart();
        void OnStop();
        /// <summary>
        /// Receives a value that no known frame matched, so the recogniser can still inspect it.
        /// </summary>
        void OnUnknownDataReceived(int value);
    }
}

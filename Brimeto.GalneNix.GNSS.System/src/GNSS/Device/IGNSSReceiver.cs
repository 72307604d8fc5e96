/*
 * Combines the epoch, receiver status and realtime status event sets with the basic and frame
 * device contracts into one disposable GNSS receiver. Two events report initialisation:
 * Initialised carries receiver info and capabilities, and InitialiseFailed carries no payload.
 * Configure takes send data, and Request takes a request object.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Device
{
    public interface IGNSSReceiver : global::System.IDisposable,
                                              IEpochDataEvents,
                                              IReceiverStatusEvents,
                                              IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents,
                                              IBasicDevice, IFrameDevice
    {
        /// <summary>See also IDevice.Configured</summary>
        event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Initialised;
        event ProtectedEventHandler InitialiseFailed;

        void Configure(IGNSSSendData configData);
        void Request(IGNSSRequest requestData);
    }
}

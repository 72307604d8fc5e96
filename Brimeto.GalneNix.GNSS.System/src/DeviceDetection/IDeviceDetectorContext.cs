/*
 * Defines the context a device recogniser runs in: a detection state, five outcome events each
 * paired with a Publish method that takes device info, and an attempt timer that is started with a
 * timeout period and stopped explicitly. The context is disposable.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>The public interface that describes the context in which a particular device recogniser operates </summary>
    public interface IDeviceDetectorContext : IDisposable
    {
        event ProtectedEventHandler<IDeviceInfo> Detected;
        event ProtectedEventHandler<IDeviceInfo> NotDetected;
        event ProtectedEventHandler<IDeviceInfo> NotSupported;
        event ProtectedEventHandler<IDeviceInfo> FailedFirmwareCheck;
        event ProtectedEventHandler<IDeviceInfo> Aborted;

        /// <summary>
        /// State can be set directly, while Change also takes a DeviceDetectorStateData argument
        /// alongside the new state.
        /// </summary>
        DeviceDetectorState State { get; set; }
        void Change(DeviceDetectorState newState, DeviceDetectorStateData param);

        void PublishDetected(IDeviceInfo deviceInfo);
        void PublishNotDetected(IDeviceInfo deviceInfo);
        void PublishNotSupported(IDeviceInfo deviceInfo);
        void PublishFailedFirmwareCheck(IDeviceInfo deviceInfo);
        void PublishAborted(IDeviceInfo deviceInfo);

        void StartAttemptTimer(int timeoutPeriod);
        void StopAttemptTimer();
    }
}

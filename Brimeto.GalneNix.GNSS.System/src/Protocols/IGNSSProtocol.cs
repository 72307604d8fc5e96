/*
 * Names a GNSS protocol by ID and acts as its factory: CreateRecogniser builds the device
 * recogniser used during detection, and CreateReceiver builds the receiver around a supplied
 * correction engine.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData.Types;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;

namespace Brimeto.GalneNix.GNSS.System.Protocols
{
    public interface IGNSSProtocol
    {
        /// <summary>
        /// ID is a plain string; this interface does not check it for uniqueness across protocols.
        /// </summary>
        string ID { get; }
        IDeviceRecogniser CreateRecogniser();
        IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine);
    }
}

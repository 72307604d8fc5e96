using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

namespace Brimeto.GNSSDirect.Server.v2
{
    public partial class RestrictedPacketConverter
    {
        /// <summary>
        /// Sets the flag under which ToPacket(IPositionSolution) writes each part of the solution
        /// that is present.
        /// </summary>
        private WireNMEASettingFlags GetWireNMEASettings(IPositionSolution dataObject)
        {
            WireNMEASettingFlags flags = 0;
            if (dataObject.Position != null) flags |= WireNMEASettingFlags.lat_lon_pos;
            if (dataObject.Velocity2D != null) flags |= WireNMEASettingFlags.utm_pos;
            if (dataObject.Velocity3D != null) flags |= WireNMEASettingFlags.ecef_pos;
            if (dataObject.Heading != null) flags |= WireNMEASettingFlags.enu_pos;
            if (dataObject.DOPInfo != null) flags |= WireNMEASettingFlags.hllh_pos;
            if (dataObject.QAQCInfo != null) flags |= WireNMEASettingFlags.xyz_vel;
            if (dataObject.CEA != null) flags |= WireNMEASettingFlags.enu_vel;
            if (dataObject.Augmentation != null) flags |= WireNMEASettingFlags.corr_svid;
            if (dataObject.Satellites != null) flags |= WireNMEASettingFlags.noncorr_svid;
            return flags;
        }

        /// <summary>
        /// The reverse of MapConnectionType(WireConnectionType, ...): gives the wire type of a
        /// port and its capabilities, or false for a port that has no wire type.
        /// </summary>
        private bool MapConnectionType(ReceiverPort port, out WireConnectionType type, out WireReceiverPortCapabilities portType)
        {
            type = WireConnectionType.BluetoothBD;
            portType = WireReceiverPortCapabilities.None;
            if ((port.PortCapabilities & ReceiverPort.PortCapabilitiesType.Connected) != 0)
            {
                portType |= WireReceiverPortCapabilities.Connected;
            }
            if ((port.PortCapabilities & ReceiverPort.PortCapabilitiesType.NMEAOutput) != 0)
            {
                portType |= WireReceiverPortCapabilities.NMEAOutput;
            }

            int index = port.PortIndex;
            if (port is SerialReceiverPort && index >= 0 && index <= 3)
            {
                type = index == 0 ? WireConnectionType.BluetoothHC : WireConnectionType.Serial0 + (index - 1);
            }
            else if (port is USBReceiverPort && index == 0)
            {
                type = WireConnectionType.PhoneViaNTRIP;
            }
            else if (port is NetworkSocketReceiverPort && index >= 0 && index <= 9)
            {
                type = WireConnectionType.Network + index;
            }
            else if (port is BluetoothReceiverPort && index >= 1 && index <= 3)
            {
                type = WireConnectionType.Bluetooth1 + (index - 1);
            }
            else if (port is IAP2ReceiverPort && index >= 0 && index <= 2)
            {
                type = WireConnectionType.Bluetooth_LE + index;
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}

/*
 * Encodes server-side receiver objects into byte packets and decodes one incoming request back
 * into an object. Each encoder writes its payload into a MemoryStream in a fixed field order and
 * passes the bytes to the inherited ToPacket with a packet ID, so any change to that order must be
 * matched on the reading side. Encoding a ConnectedResponse stores the receiver capabilities in
 * rCaps, and decoding an NMEA output settings request looks its port up in them. That means the
 * connected packet must be built on the same instance first. Exceptions raised inside a conversion
 * are logged and then rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server.v2
{
    /// <summary>
    /// Class to convert for Restricted Packets
    /// </summary>
    public partial class RestrictedPacketConverter : GNSSPacketConverter
    {
        #region Wire ReceiverCaps enum

        /// <summary>
        /// Written as a uint after each port's connection-type byte in the connected packet. The
        /// values are fixed explicitly because they travel as numbers.
        /// </summary>
        protected enum WireReceiverPortCapabilities
        {
            None = 0,
            Connected = 1,
            NMEAOutput = 2
        }

        #endregion

        #region Wire ConnectionType enum

        /// <summary>
        /// Unlisted members count on from the previous explicit value. Serial2 is 4, Network3 is
        /// 34, IAP1 is 40, Bluetooth3 is 43 and Socket0 is 52. Values are cast to byte when
        /// written, so every member must stay below 256.
        /// </summary>
        private enum WireConnectionType : int
        {
            BluetoothBD = 0,
            BluetoothHC,
            Serial0,
            Serial1,
            Serial2,
            PhoneViaNTRIP = 20,
            Network = 30,
            Network0,
            Network1,
            Network2,
            Network3,
            Network4,
            Network5,
            Network6,
            IAP,
            IAP0,
            IAP1,
            Bluetooth1,
            Bluetooth2,
            Bluetooth3,

            Bluetooth_LE = 50,
            UDPIP0,
            Socket0,
        }

        #endregion

        #region Measurement Types
        /// <summary>
        /// Sent as a ushort in the position solution packet. Each set bit announces one optional
        /// block that follows, in ascending bit order. Nine of the sixteen bits are defined.
        /// </summary>
        [Flags]
        enum WireNMEASettingFlags : ushort
        {
            lat_lon_pos = 1 << 0,
            utm_pos = 1 << 1,
            ecef_pos = 1 << 2,
            enu_pos = 1 << 3,
            hllh_pos = 1 << 4,
            xyz_vel = 1 << 5,
            enu_vel = 1 << 6,
            corr_svid = 1 << 7,
            noncorr_svid = 1 << 8,
        }

        /// <summary>
        /// Members number from 0 to 10 in declaration order and are read from a single byte per
        /// settings entry. Reordering them would change how received bytes are interpreted.
        /// </summary>
        private enum WireNMEAType
        {
            PositionllhNMEA,
            PositionECEFNMEA,
            PositionENUNMEA,
            PositionUTMNMEA,
            VelocityNMEA,
            DOPQAQCInfoNMEA,
            PPSNMEA,
            RTCMRawDataNMEA,
            RawPositionNMEA,
            RTCMStatusNMEA,
            ReferencePositionNMEA
        }
        #endregion
        /// <summary>
        /// Set only when a ConnectedResponse is encoded, and read when an NMEA output settings
        /// request is decoded. It holds the capabilities of the most recent connected response
        /// built on this instance.
        /// </summary>
        private Brimeto.GalneNix.GNSS.System.GNSS.Data.IReceiverCapabilities rCaps;

        public RestrictedPacketConverter()
        {
        }

        #region To Packet

        /// <summary>
        /// Payload layout: the base response fields, then one count byte, then that many pairs of
        /// connection-type byte and port-capability uint, then the NMEAPortConfigCapable value. For
        /// example, three ports of which two map give a count of 2 followed by two pairs.
        /// </summary>
        public override Byte[] ToPacket(ConnectedResponse dataObject)
        {
            // Runs before the try block, so an argument failure here propagates without being
            // logged.
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The base response fields come first, and the port section is appended after
                    // them in the same stream.
                    ToPacket(stream, dataObject);
                    // Stored before the port loop so that later request decoding resolves wire
                    // connection types against these same ports.
                    rCaps = dataObject.Capabilities;
                    // The count covers only the ports that map; ports that fail to map write
                    // nothing and are not counted.
                    byte mappedCount = 0;
                    // Entries go into a separate buffer because the count must precede them on the
                    // wire and is only known after the loop.
                    MemoryStream portStream = new MemoryStream();

                    WireConnectionType type = 0;

                    WireReceiverPortCapabilities portType;
                    foreach (ReceiverPort rp in dataObject.Capabilities.ReceiverPorts)
                    {
                        // A port for which MapConnectionType returns false adds neither an entry
                        // nor a count.
                        if (MapConnectionType(rp, out type, out portType))
                        {
                            StreamAccessor.Write(portStream, (byte)type);
                            StreamAccessor.Write(portStream, (uint)portType);
                            mappedCount++;
                        }
                    }
                    // Being a byte, the count would wrap in an unchecked context if more than 255
                    // ports mapped.
                    StreamAccessor.Write(stream, mappedCount);
                    // Appends the buffered entries directly after the count, in port enumeration
                    // order.
                    portStream.WriteTo(stream);
                    // This trailing value sits after all entries, so a reader reaches it only
                    // after consuming count pairs.
                    StreamAccessor.Write(stream, dataObject.Capabilities.NMEAPortConfigCapable);
                    return ToPacket(GNSSPacketID.Connected, stream.ToArray());
                }
            }
            catch (Exception restrictedPacketExc)
            {
                // The bare throw rethrows the same exception with its original stack trace after
                // logging.
                Log.Instance(typeof(GNSSPacketConverter)).Error(restrictedPacketExc.Message, restrictedPacketExc);
                throw;
            }
        }
        /// <summary>
        /// Payload is a single byte. Each known reason is translated explicitly to its wire value
        /// rather than cast, so the wire numbering does not depend on how DisconnectedReason is
        /// numbered. No argument check is made, since the parameter is a value type.
        /// </summary>
        public override Byte[] ToPacket(DisconnectedReason reason)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    byte discReason;
                    switch (reason)
                    {
                        case DisconnectedReason.None: discReason = (byte)WireDisconnectedReason.None; break;
                        case DisconnectedReason.InactivityTimeout: discReason = (byte)WireDisconnectedReason.InactivityTimeout; break;
                        case DisconnectedReason.LostConnection: discReason = (byte)WireDisconnectedReason.LostConnection; break;
                        case DisconnectedReason.RequestedDisconnect: discReason = (byte)WireDisconnectedReason.RequestedDisconnect; break;
                        case DisconnectedReason.BluetoothException: discReason = (byte)WireDisconnectedReason.BluetoothException; break;
                        case DisconnectedReason.ConnectHandshakeFailed: discReason = (byte)WireDisconnectedReason.ConnectHandshakeFailed; break;
                        // An unlisted reason still yields a packet carrying byte 0, after
                        // AssertFail is called.
                        default: discReason = 0; AssertFail("RestrictedPacketConverter", "Unexpected disconnected reason {0}", reason); break;
                    }

                    StreamAccessor.Write(stream, discReason);
                    return ToPacket(GNSSPacketID.Disconnected, stream.ToArray());
                }
            }
            catch (Exception restrictedPacketExc)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(restrictedPacketExc.Message, restrictedPacketExc);
                throw;
            }
        }

        /// <summary>
        /// Seven status fields are written in this fixed order, each using the Write overload for
        /// its property type. There are no optional fields, so the reader must consume all seven in
        /// the same order.
        /// </summary>
        public override Byte[] ToPacket(IHardwareStatus dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    StreamAccessor.Write(stream, dataObject.IsCharging);
                    StreamAccessor.Write(stream, dataObject.PowerPercent);
                    StreamAccessor.Write(stream, dataObject.BatteryLowPercent);
                    StreamAccessor.Write(stream, dataObject.BatteryDeadPercent);
                    StreamAccessor.Write(stream, dataObject.AntennaConnected);
                    StreamAccessor.Write(stream, dataObject.ExternalAntenna);
                    StreamAccessor.Write(stream, dataObject.HighAccuracyEnabled);
                    return ToPacket(GNSSPacketID.HardwareStatusReceived, stream.ToArray());
                }
            }
            catch (Exception restrictedPacketExc)
            {
                Log.Instance(typeof(RestrictedPacketConverter)).Error(restrictedPacketExc.Message, restrictedPacketExc);
                throw;
            }
        }

        /// <summary>
        /// Payload layout: week time, solution mode as one byte, a ushort mask, then only the
        /// blocks whose bits are set, in ascending bit order.
        /// </summary>
        public override Byte[] ToPacket(IPositionSolution dataObject)
        {
            CheckArgument(dataObject);

            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    ToPacket(stream, dataObject.WeekTime);
                    // Cast to byte, so only the low eight bits of the solution mode value reach
                    // the wire.
                    StreamAccessor.Write(stream, (byte)dataObject.SolutionMode);
                    // The mask is written before any block so the reader knows which blocks
                    // follow.
                    WireNMEASettingFlags settings = GetWireNMEASettings(dataObject);
                    StreamAccessor.Write(stream, (ushort)settings);
                    // Bit 0 gates Position, bit 1 Velocity2D, bit 2 Velocity3D, bit 3 Heading, bit
                    // 4 DOPInfo, bit 5 QAQCInfo, bit 6 CEA, bit 7 Augmentation and bit 8
                    // Satellites. With a mask of 0x0005, Position is written followed by
                    // Velocity3D, and nothing else.
                    if ((settings & WireNMEASettingFlags.lat_lon_pos) == WireNMEASettingFlags.lat_lon_pos)
                    {
                        ToPacket(stream, dataObject.Position);
                    }
                    if ((settings & WireNMEASettingFlags.utm_pos) == WireNMEASettingFlags.utm_pos)
                    {
                        ToPacket(stream, dataObject.Velocity2D);
                    }
                    if ((settings & WireNMEASettingFlags.ecef_pos) == WireNMEASettingFlags.ecef_pos)
                    {
                        ToPacket(stream, dataObject.Velocity3D);
                    }
                    if ((settings & WireNMEASettingFlags.enu_pos) == WireNMEASettingFlags.enu_pos)
                    {
                        ToPacket(stream, dataObject.Heading);
                    }
                    if ((settings & WireNMEASettingFlags.hllh_pos) == WireNMEASettingFlags.hllh_pos)
                    {
                        ToPacket(stream, dataObject.DOPInfo);
                    }
                    if ((settings & WireNMEASettingFlags.xyz_vel) == WireNMEASettingFlags.xyz_vel)
                    {
                        ToPacket(stream, dataObject.QAQCInfo);
                    }
                    if ((settings & WireNMEASettingFlags.enu_vel) == WireNMEASettingFlags.enu_vel)
                    {
                        ToPacket(stream, dataObject.CEA);
                    }
                    if ((settings & WireNMEASettingFlags.corr_svid) == WireNMEASettingFlags.corr_svid)
                    {
                        ToPacket(stream, dataObject.Augmentation);
                    }
                    if ((settings & WireNMEASettingFlags.noncorr_svid) == WireNMEASettingFlags.noncorr_svid)
                    {
                        ToPacket(stream, dataObject.Satellites);
                    }
                    // When the mask is zero the payload ends after the mask itself.
                    return ToPacket(GNSSPacketID.PositionSolutionReceived, stream.ToArray());
                }
            }
            catch (Exception restrictedPacketExc)
            {
                Log.Instance(typeof(RestrictedPacketConverter)).Error(restrictedPacketExc.Message, restrictedPacketExc);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Expected layout: one connection-type byte, one count byte, then count pairs of
        /// output-type byte and time byte. A count of 2 therefore consumes 2 + 2×2 = 6 bytes.
        /// Depends on rCaps having been set by an earlier ConnectedResponse encoding on this
        /// instance.
        /// </summary>
        public ApplyNMEAOutputSettingsRequest ToApplyNMEAOutputSettingsRequest(Byte[] data)
        {
            CheckArgument(data);

            try
            {
                int index = 0;
                // The first byte is cast to WireConnectionType and matched against the ports
                // captured in rCaps. connType is null when no port matches, and that null is
                // passed on into the settings.
                ReceiverPort connType = MapConnectionType((WireConnectionType)ByteAccessor.GetByte(data, ref index), rCaps.ReceiverPorts);

                // Ranges from 0 to 255. Zero produces an empty settings list, and the loop below
                // is skipped.
                byte settingsCount = ByteAccessor.GetByte(data, ref index);
                byte count = 0;
                WireNMEAType wirenmeaType = 0;
                NMEAOutputSettingsItem.NMEAOutputType innmeaOutputType = 0;
                byte time = 0;
                // Capacity is preset to the announced count, since exactly that many entries are
                // added.
                List<NMEAOutputSettingsItem> settings = new List<NMEAOutputSettingsItem>(settingsCount);

                // Each iteration consumes two bytes, the type byte and then the time byte,
                // advancing index by two.
                for (; count < settingsCount; count++)
                {
                    wirenmeaType = (WireNMEAType)(ByteAccessor.GetByte(data, ref index));
                    time = ByteAccessor.GetByte(data, ref index);
                    // The switch has no default. A type byte above 10 leaves innmeaOutputType at
                    // the previous entry's value, or at 0 for the first entry, and the entry is
                    // still added.
                    switch (wirenmeaType)
                    {
                        case WireNMEAType.PositionllhNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.Positionllh; break;
                        case WireNMEAType.PositionECEFNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.PositionECEF; break;
                        case WireNMEAType.PositionENUNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.PositionENU; break;
                        case WireNMEAType.PositionUTMNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.PositionUTM; break;
                        case WireNMEAType.VelocityNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.Velocity; break;
                        case WireNMEAType.DOPQAQCInfoNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.DOPQAQCInfo; break;
                        case WireNMEAType.PPSNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.PPS; break;
                        case WireNMEAType.RTCMRawDataNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.RTCMRawData; break;
                        case WireNMEAType.RawPositionNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.RawPosition; break;
                        case WireNMEAType.RTCMStatusNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.RTCMStatus; break;
                        case WireNMEAType.ReferencePositionNMEA: innmeaOutputType = NMEAOutputSettingsItem.NMEAOutputType.ReferencePosition; break;
                    }
                    settings.Add(new NMEAOutputSettingsItem(innmeaOutputType, time));
                }

                // Settings keep the order in which their entries appeared on the wire.
                return new ApplyNMEAOutputSettingsRequest(new NMEAOutputSettings(connType, settings));
            }
            catch (Exception restrictedPacketExc)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(restrictedPacketExc.Message, restrictedPacketExc);
                throw;
            }
        }

        /// <summary>
        /// Only InitializingServices is encoded here, as a single byte. Every other operation falls
        /// through to the base encoding, so the base class decides how those are written.
        /// </summary>
        protected override void ToOperationType(IReceiverOperation operation, MemoryStream stream)
        {
            try
            {
                switch (operation.Operation)
                {
                    case ReceiverOperationType.InitializingServices:
                        StreamAccessor.Write(stream, (byte)WireReceiverOperationType.InitializingServices);
                        break;
                    default:
                        base.ToOperationType(operation, stream);
                        break;
                }
            }
            catch (Exception restrictedPacketExc)
            {
                Log.Instance(typeof(GNSSPacketConverter)).Error(restrictedPacketExc.Message, restrictedPacketExc);
                throw;
            }
        }

        #region Private Methods
        /// <summary>
        /// Returns the first port in collection order whose subclass and PortIndex match the wire
        /// value, or null when none does, including for an empty collection. BluetoothHC through
        /// Serial2 match serial indexes 0 to 3, so Serial0 is index 1. PhoneViaNTRIP matches USB
        /// index 0. Network through IAP0 match network socket indexes 0 to 9. Bluetooth1 to
        /// Bluetooth3 match Bluetooth indexes 1 to 3. Bluetooth_LE, UDPIP0 and Socket0 match IAP2
        /// indexes 0 to 2. BluetoothBD and IAP1 have no case and always yield null.
        /// </summary>
        private ReceiverPort MapConnectionType(WireConnectionType connection, ReadOnlyCollection<ReceiverPort> connections)
        {
            ReceiverPort connectiontype = null;
            foreach (var port in connections)
            {
                switch (connection)
                {
                    case WireConnectionType.BluetoothHC:
                        if (port is SerialReceiverPort && port.PortIndex == 0)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Serial0:
                        if (port is SerialReceiverPort && port.PortIndex == 1)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Serial1:
                        if (port is SerialReceiverPort && port.PortIndex == 2)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Serial2:
                        if (port is SerialReceiverPort && port.PortIndex == 3)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.PhoneViaNTRIP:
                        if (port is USBReceiverPort && port.PortIndex == 0)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 0)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network0:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 1)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network1:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 2)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network2:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 3)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network3:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 4)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network4:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 5)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network5:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 6)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Network6:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 7)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.IAP:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 8)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.IAP0:
                        if (port is NetworkSocketReceiverPort && port.PortIndex == 9)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Bluetooth1:
                        if (port is BluetoothReceiverPort && port.PortIndex == 1)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Bluetooth2:
                        if (port is BluetoothReceiverPort && port.PortIndex == 2)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Bluetooth3:
                        if (port is BluetoothReceiverPort && port.PortIndex == 3)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Bluetooth_LE:
                        if (port is IAP2ReceiverPort && port.PortIndex == 0)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.UDPIP0:
                        if (port is IAP2ReceiverPort && port.PortIndex == 1)
                        {
                            connectiontype = port;
                        }
                        break;
                    case WireConnectionType.Socket0:
                        if (port is IAP2ReceiverPort && port.PortIndex == 2)
                        {
                            connectiontype = port;
                        }
                        break;
                }

                // Stops at the first match, so a later port with the same subclass and index is
                // never returned.
                if (connectiontype != null)
                {
                    break;
                }
            }
            return connectiontype;
        }
        #endregion

        #region Enums
        /// <summary>
        /// On is encoded as 4 rather than 1, so a boolean converted to an integer would not give
        /// the wire value.
        /// </summary>
        enum WireOnOffSatelliteCorrections : int
        {
            Off = 0,
            On = 4,

        }

        /// <summary>
        /// Values 0 to 5 are all explicit, so reordering the members leaves their encoded numbers
        /// unchanged.
        /// </summary>
        enum WireBasicIMUBodyMountingMode : int
        {
            None = 0,
            FreeOrientation = 1,
            FixedOrientation = 2,
            ManhattanOrientation = 3,
            HandheldOrientation = 4,
            SensorHousing = 5,
        }
        #endregion
    }

}

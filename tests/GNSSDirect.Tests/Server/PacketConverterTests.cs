using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Brimeto.GNSSDirect.Server;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Xunit;

namespace GNSSDirect.Tests.Server
{
    public class PacketConverterTests
    {
        private static byte[] ToPacket(byte version, IWeekTime weekTime)
        {
            return version == 1 ? new Brimeto.GNSSDirect.Server.v1.GNSSPacketConverter().ToPacket(weekTime)
                                : new Brimeto.GNSSDirect.Server.v2.GNSSPacketConverter().ToPacket(weekTime);
        }

        private static byte[] ToPacket(byte version, IPositionSolution solution)
        {
            return version == 1 ? new Brimeto.GNSSDirect.Server.v1.GNSSPacketConverter().ToPacket(solution)
                                : new Brimeto.GNSSDirect.Server.v2.GNSSPacketConverter().ToPacket(solution);
        }

        private static byte[] Unframe(byte[] packet, byte version, ushort id)
        {
            var reader = new BinaryReader(new MemoryStream(packet));
            Assert.Equal(new byte[] { 0xA0, 0xAF, version }, reader.ReadBytes(3));
            ushort length = reader.ReadUInt16();
            Assert.Equal(id, reader.ReadUInt16());
            byte[] payload = reader.ReadBytes(length);
            Assert.Equal(new byte[] { 0xE0, 0xEF }, reader.ReadBytes(2));
            Assert.Equal(packet.Length, (int)reader.BaseStream.Position);
            return payload;
        }

        private static void WriteTime(BinaryWriter writer)
        {
            writer.Write((ushort)2210);
            writer.Write(345678900u);
            writer.Write((ushort)18);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void WeekTimeIsWeekTimeOfWeekAndUTCOffset(byte version)
        {
            var expected = new MemoryStream();
            WriteTime(new BinaryWriter(expected));

            byte[] packet = ToPacket(version, new WeekTime(new GPSDateTime(2210, 345678900, 18)));

            Assert.Equal(expected.ToArray(), Unframe(packet, version, 7001));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void PositionCarriesFlaggedBlocksWithDOPBeforeCEA(byte version)
        {
            var solution = new PositionSolution
            {
                WeekTime = new GPSDateTime(2210, 345678900, 18),
                SolutionMode = PositionSolutionModeType.Position2D,
                Position = new Position3D(0.75, -2.0, 123.5, true),
                DOPInfo = new DOPInfo { PDOP = 1.5, HDOP = 0.9, VDOP = 1.2, TDOP = 0.8 },
                RawCEA = new Axis2D(0.25, 0.5),
            };
            var expected = new MemoryStream();
            var writer = new BinaryWriter(expected);
            WriteTime(writer);
            writer.Write((byte)PositionSolutionModeType.Position2D);
            writer.Write((ushort)(0x01 | 0x10 | 0x20));
            writer.Write(0.75); writer.Write(-2.0); writer.Write(123.5); writer.Write(true);
            writer.Write(1.5); writer.Write(0.9); writer.Write(1.2); writer.Write(0.8);
            writer.Write(0.25); writer.Write(0.5);

            Assert.Equal(expected.ToArray(), Unframe(ToPacket(version, solution), version, 7003));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void NotAuthorizedConnectFailureCarriesAReasonByte(byte version)
        {
            byte[] packet = version == 1 ? new Brimeto.GNSSDirect.Server.v1.GNSSPacketConverter().ToPacket(UriConnectFailedReason.NotAuthorized)
                                         : new Brimeto.GNSSDirect.Server.v2.GNSSPacketConverter().ToPacket(UriConnectFailedReason.NotAuthorized);

            Assert.Equal(new byte[] { 0 }, Unframe(packet, version, 6007));
        }

        [Fact]
        public void RestrictedConnectedCountsOnlyThePortsWritten()
        {
            var capabilities = new ReceiverCapabilities
            {
                NMEAPortConfigCapable = true,
                ReceiverPorts = new ReadOnlyCollection<ReceiverPort>(new ReceiverPort[] { new SerialReceiverPort(9), new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.Connected) }),
            };
            var response = new Brimeto.GNSSDirect.Server.v2.ConnectedResponse(new ReceiverInfo { ProductVersion = new VersionInfo(1, 0) }, capabilities);

            byte[] payload = Unframe(new Brimeto.GNSSDirect.Server.v2.RestrictedPacketConverter().ToPacket(response), 2, 6001);

            // Count, then a type byte (Serial0) and a uint capability per written port, then the NMEA config flag.
            Assert.Equal(new byte[] { 1, 2, 1, 0, 0, 0, 1 }, payload.Skip(payload.Length - 7).ToArray());
        }
    }
}

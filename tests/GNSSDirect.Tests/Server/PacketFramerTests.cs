/*
 * Tests PacketFramer, which builds frames with CreatePacket and rebuilds them one byte at a time
 * with ReadPacket. Feed pushes the chunks through byte by byte and collects every completed
 * packet, so a test can mix good frames, garbage and damaged frames in one stream.
 */
using System.Collections.Generic;
using Brimeto.GNSSDirect.Server;
using Xunit;

namespace GNSSDirect.Tests.Server
{
    public class PacketFramerTests
    {
        private static List<(ushort Id, byte Version, byte[] Data)> Feed(PacketFramer framer, params byte[][] chunks)
        {
            var packets = new List<(ushort, byte, byte[])>();
            foreach (byte[] chunk in chunks)
            {
                foreach (byte b in chunk)
                {
                    // Each byte gets fresh out values; ReadPacket fills them only when it returns
                    // true.
                    ushort id = 0;
                    byte version = 0;
                    byte[] data = null;
                    if (framer.ReadPacket(b, ref id, ref version, ref data))
                        packets.Add((id, version, data));
                }
            }
            return packets;
        }

        [Fact]
        public void PacketRoundTripsInTheDocumentedFrame()
        {
            byte[] frame = PacketFramer.CreatePacket(1000, 2, new byte[] { 0x12, 0x34, 0x56 });

            // Worked: length 3 is written 03 00 and id 1000 (0x03E8) as E8 03, both little-endian,
            // between the version byte and the payload.
            Assert.Equal(new byte[] { 0xA0, 0xAF, 0x02, 0x03, 0x00, 0xE8, 0x03, 0x12, 0x34, 0x56, 0xE0, 0xEF }, frame);
            using (var framer = new PacketFramer())
            {
                // CreatePacket without data gives a frame whose payload comes back as an empty
                // array, not null.
                var packets = Feed(framer, frame, PacketFramer.CreatePacket(1, 2));
                Assert.Equal(2, packets.Count);
                Assert.Equal((ushort)1000, packets[0].Id);
                Assert.Equal((byte)2, packets[0].Version);
                Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, packets[0].Data);
                Assert.Equal((ushort)1, packets[1].Id);
                Assert.Empty(packets[1].Data);
            }
        }

        [Fact]
        public void FramerResyncsAfterGarbageAndABrokenFooter()
        {
            byte[] good = PacketFramer.CreatePacket(7001, 1, new byte[] { 1, 2 });
            byte[] broken = (byte[])good.Clone();
            // Corrupting the last footer byte makes the framer drop this whole frame.
            broken[broken.Length - 1] = 0x00;

            using (var framer = new PacketFramer())
            {
                // The leading garbage holds a lone A0 that is not followed by AF, and a stray 0x55
                // sits between the frames; the framer must skip all of it and still find the good
                // frame.
                var packets = Feed(framer, new byte[] { 0x00, 0xA0, 0x13, 0xFF }, broken, new byte[] { 0x55 }, good);
                var packet = Assert.Single(packets);
                Assert.Equal((ushort)7001, packet.Id);
                Assert.Equal(new byte[] { 1, 2 }, packet.Data);
            }
        }

        [Fact]
        public void FramesOfASecondVersionAreDropped()
        {
            using (var framer = new PacketFramer())
            {
                var packets = Feed(framer,
                    PacketFramer.CreatePacket(3, 2, new byte[] { 9 }),
                    PacketFramer.CreatePacket(4, 1, new byte[] { 8 }),
                    PacketFramer.CreatePacket(5, 2));
                // After a version 2 frame, the version 1 frame that follows is not returned, while
                // the next version 2 frame is.
                Assert.Equal(new ushort[] { 3, 5 }, packets.ConvertAll(p => p.Id));
            }
        }
    }
}

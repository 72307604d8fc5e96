extern alias ubx;

using System.Collections.Generic;
using System.Linq;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Xunit;
using UBXProtocol = ubx::Brimeto.GalneNix.GNSS.System.Protocols.UBX.UBXProtocol;

// The UBX protocol assembly is referenced under the alias "ubx": its classes are in the global namespace and share
// names with the DCOL part.
namespace GNSSDirect.Tests.UBX
{
    public class UBXTests
    {
        // Class 0x01, id 0x07, four payload bytes that include the two sync characters, then the
        // Fletcher checksum over class, id, length and payload.
        private static readonly byte[] Frame = { 0xB5, 0x62, 0x01, 0x07, 0x04, 0x00, 0x01, 0x02, 0xB5, 0x62, 0x26, 0x27 };

        private static FrameBuildState Feed(IFrameInputConverter converter, IEnumerable<byte> bytes)
        {
            FrameBuildState state = FrameBuildState.None;
            foreach (byte b in bytes)
            {
                state = converter.Process(b);
            }
            return state;
        }

        private static List<IFrameReceivedData> Frames(IFrameInputConverter converter)
        {
            var frames = new List<IFrameReceivedData>();
            converter.FrameDataReceived += frames.Add;
            return frames;
        }

        [Fact]
        public void FrameSplitAcrossReadsIsJoinedAndDelivered()
        {
            var converter = new ubx::InputConverter(new ubx::ReceivedDataFactory());
            var frames = Frames(converter);

            // Bytes before the first sync character are dropped.
            Feed(converter, new byte[] { 0x00, 0x24 }.Concat(Frame.Take(7)));
            Assert.Empty(frames);

            Assert.Equal(FrameBuildState.Complete, Feed(converter, Frame.Skip(7)));
            IFrameReceivedData frame = Assert.Single(frames);
            Assert.Equal(0x0107, frame.ID);
            Assert.Equal(4, frame.PayloadLength);
            Assert.Equal(new byte[] { 0x01, 0x02, 0xB5, 0x62 }, frame.Store.Skip(frame.PayloadStartIndex).Take(4));
        }

        [Fact]
        public void FrameWithBadChecksumIsDroppedAndTheNextIsDelivered()
        {
            var converter = new ubx::InputConverter(new ubx::ReceivedDataFactory());
            var frames = Frames(converter);
            byte[] bad = (byte[])Frame.Clone();
            bad[bad.Length - 1] ^= 0xFF;

            Assert.Equal(FrameBuildState.InvalidData, Feed(converter, bad));
            Assert.Empty(frames);

            Feed(converter, Frame);
            Assert.Equal(0x0107, Assert.Single(frames).ID);
        }

        [Fact]
        public void StraySyncByteDoesNotSwallowTheNextFrame()
        {
            var converter = new ubx::InputConverter(new ubx::ReceivedDataFactory());
            var frames = Frames(converter);

            Assert.Equal(FrameBuildState.Complete, Feed(converter, new byte[] { 0xB5 }.Concat(Frame)));
            Assert.Equal(0x0107, Assert.Single(frames).ID);
        }

        [Fact]
        public void OutgoingFramesAreReadBackByTheFraming()
        {
            // A message rate for port 0 is the third payload byte, after the two message id bytes
            // and ahead of five more port bytes; the restart command has no payload.
            var configuration = new ubx::ConfigurationCommand(0, 0x0107, 7);
            var restart = new ubx::RestartCommand();

            foreach (var command in new ubx::OutgoingFrame[] { configuration, restart })
            {
                IFrameSendData sent = command.ConstructFrame();
                Assert.True(sent.IsValid);

                var frame = new ubx::UBXFrameReceiver();
                foreach (byte b in sent.Store)
                {
                    frame.Build(b);
                }

                Assert.True(frame.IsValid);
                Assert.Equal((int)(ushort)command.Header, frame.ID);
                Assert.Equal(command == configuration ? 8 : 0, frame.PayloadLength);
                Assert.Equal(frame.PayloadLength + 8, sent.Store.Length);
            }
            Assert.Equal(7, configuration.ConstructFrame().Store[6 + 2]);
        }

        [Fact]
        public void ProtocolHandsOutItsRecogniserAndReceiver()
        {
            var protocol = new UBXProtocol();
            Assert.Equal("UBX", protocol.ID);

            IDeviceRecogniser recogniser = protocol.CreateRecogniser();
            var converter = Assert.Single(recogniser.InputConverters);
            Assert.Equal(FrameBuildState.Complete, Feed(converter, Frame));

            // The receiver is a licensed device: without a licence it refuses to be built.
            Assert.Throws<AuthorizationException>(() => protocol.CreateReceiver(null));
        }

        [Fact]
        public void StartStepPollsWhileItsBudgetLastsAndStopsWhenSpent()
        {
            var host = new ubx::PollingHost();
            int started = 0;
            host.Started += () => started++;

            // The host starts a poller on the first step; with no timer the step polls once.
            host.Start(false);
            Assert.Equal(1, started);

            // With its budget spent the step polls no more and ends the run through StopStep.
            var poller = new ubx::Poller();
            int finished = 0;
            poller.Tick += () => started++;
            poller.Finished += () => finished++;
            poller.Schedule(new ubx::ReceiverStartStep(), new ubx::PollRequest(false) { Owner = host, Interval = 0 });
            Assert.Equal(1, started);
            Assert.Equal(1, finished);
        }
    }
}

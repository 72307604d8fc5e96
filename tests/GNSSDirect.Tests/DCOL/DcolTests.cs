using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Brimeto.GalneNix.GNSS.System.Protocols.DCOL;
using Xunit;

namespace GNSSDirect.Tests.DCOL
{
    public class DcolFramingTests
    {
        // 02, status, id, length, payload, checksum (low byte of the sum of status to payload), 03.
        private static byte[] Frame(byte status, byte id, params byte[] payload)
        {
            var bytes = new List<byte> { 0x02, status, id, (byte)payload.Length };
            bytes.AddRange(payload);
            bytes.Add((byte)bytes.Skip(1).Sum(b => b));
            bytes.Add(0x03);
            return bytes.ToArray();
        }

        // Feeds each read through the input handler of a device, with the converter of the DCOL
        // recogniser installed, and returns the frames it completed.
        private static List<IFrameReceivedData> Receive(params byte[][] reads)
        {
            IDeviceRecogniser recogniser = new DCOLProtocol().CreateRecogniser();
            IFrameInputConverter converter = recogniser.InputConverters.Single();
            var frames = new List<IFrameReceivedData>();
            converter.FrameDataReceived += frames.Add;
            using (var handler = new FrameInputHandler())
            {
                handler.InstallConverter(converter);
                handler.Start();
                foreach (byte[] read in reads)
                {
                    foreach (byte b in read)
                    {
                        handler.OnConnectionDataReceived(b);
                    }
                }
            }
            return frames;
        }

        private static byte[] Payload(IFrameReceivedData frame)
        {
            return frame.Store.Skip(frame.PayloadStartIndex).Take(frame.PayloadLength).ToArray();
        }

        [Fact]
        public void WellFormedFrameIsDeliveredWithItsIdAndPayload()
        {
            var frames = Receive(Frame(0x20, 0x42, 0xF0, 0x81, 0x7F));

            var frame = Assert.Single(frames);
            Assert.Equal(0x42, frame.ID);
            Assert.Equal(new byte[] { 0xF0, 0x81, 0x7F }, Payload(frame));
        }

        [Fact]
        public void FrameWithBadChecksumIsDroppedAndTheNextFrameIsStillRead()
        {
            byte[] bad = Frame(0x20, 0x42, 0x01, 0x02);
            bad[bad.Length - 2]++;

            var frames = Receive(bad, Frame(0x00, 0x43, 0x05));

            var frame = Assert.Single(frames);
            Assert.Equal(0x43, frame.ID);
            Assert.Equal(new byte[] { 0x05 }, Payload(frame));
        }

        [Fact]
        public void FrameSplitAcrossReadsIsJoined()
        {
            byte[] whole = Frame(0x20, 0x42, 0x10, 0x11, 0x12, 0x13);

            var frames = Receive(whole.Take(5).ToArray(), whole.Skip(5).ToArray());

            var frame = Assert.Single(frames);
            Assert.Equal(new byte[] { 0x10, 0x11, 0x12, 0x13 }, Payload(frame));
        }

        [Fact]
        public void SubRecordWithZeroLengthIsCompleteAtItsLengthByte()
        {
            var record = new FrameReceiver();
            record.Build(0x10);
            record.Build(0x00);

            Assert.True(record.IsComplete);
        }
    }

    public class DcolReceiverReportTests
    {
        [Fact]
        public void ReportItemsAreReadWhateverTheirOrderAndTagCase()
        {
            var report = new ReceiverReport(
                "rcvropt:2:5:7:1:3:A:B, IF:M1,SER:R10,STOREV:4.20:03/07/2015:5.1:04/08/2016," +
                "OSC:Maker,OPTION:S123,CHANGE:L1,BVER:1.25,BUILD:3.5");

            Assert.Equal("R10", report.ProductName);
            Assert.Equal("M1", report.Model);
            Assert.Equal("Maker", report.Manufacturer);
            Assert.Equal("S123", report.SerialNumber);
            Assert.Equal("L1", report.Label);
            Assert.Equal(new object[] { 2, 5, 7, 1, 3, 'A', 'B' },
                new object[] { report.Details.Major, report.Details.Minor, report.Details.Build, report.Details.Revision, report.Details.Patch, report.Details.Prefix, report.Details.Suffix });
            // Dates are month first.
            Assert.Equal(4.2, report.FirmwareVersion.DoubleValue, 9);
            Assert.Equal(new DateTime(2015, 3, 7), report.FirmwareVersion.Date);
            Assert.Equal(5.1, report.HardwareVersion.DoubleValue, 9);
            Assert.Equal(new DateTime(2016, 4, 8), report.HardwareVersion.Date);
            Assert.Equal(1.25, report.BootVersion.DoubleValue, 9);
            Assert.Equal(3.5, report.CoreVersion.DoubleValue, 9);
        }

        [Fact]
        public void HardwareVersionDefaultsToTheFirmwareNumberAndDate()
        {
            var report = new ReceiverReport("STOREV:4.20:03/07/2015");

            Assert.Equal(4.2, report.HardwareVersion.DoubleValue, 9);
            Assert.Equal(new DateTime(2015, 3, 7), report.HardwareVersion.Date);
            Assert.Null(report.BootVersion);
            Assert.Null(report.CoreVersion);
        }

        [Fact]
        public void ABadItemEndsTheParseAndKeepsWhatCameBefore()
        {
            var report = new ReceiverReport("SER:R10,RCVROPT:x,IF:M1");

            Assert.Equal("R10", report.ProductName);
            Assert.Null(report.Details);
            Assert.Null(report.Model);
        }

        [Fact]
        public void AnEmptyPrefixKeepsItsDefaultAndTheLaterItems()
        {
            var report = new ReceiverReport("RCVROPT:2:5:7:1:3::B,IF:M1");

            Assert.Equal('\0', report.Details.Prefix);
            Assert.Equal('B', report.Details.Suffix);
            Assert.Equal("M1", report.Model);
        }
    }

    public class DcolProtocolTests
    {
        [Fact]
        public void ProtocolHandsOutItsRecogniserAndRefusesAReceiverWithoutLicence()
        {
            var protocol = new DCOLProtocol();

            IDeviceRecogniser recogniser = protocol.CreateRecogniser();
            Assert.Single(recogniser.InputConverters);
            Assert.NotSame(recogniser, protocol.CreateRecogniser());

            // The receiver is a device, and devices are made only under a licence.
            Assert.Throws<AuthorizationException>(() => protocol.CreateReceiver(null));
        }
    }
}

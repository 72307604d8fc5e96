/*
 * Drives the frame input path with a minimal line-based frame. FrameInputHandler passes each fed
 * byte to the installed BasicInputConverter, which builds LineFrame objects. Each finished frame
 * goes to LineFactory, and the LineData it publishes reaches BasicDataReceived. One test feeds two
 * lines byte by byte and expects both texts in order with no bytes counted as unknown. The other
 * checks how the frame's typed readers treat byte order.
 */
using System.Collections.Generic;
using System.Text;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;
using Xunit;

// Not "...Tests.System": a namespace of that name would hide System in every test namespace.
namespace GNSSDirect.Tests.DeviceSystem
{
    public class FrameInputTests
    {
        // A frame of text up to '\n'; like the protocol parsers it reports WaitingData for every
        // byte it takes, also for the byte that completes it.
        internal sealed class LineFrame : FrameReceivedDataBase
        {
            public LineFrame() { }
            /// <summary>
            /// Loads the bytes as frame content, then sets Index back to 0 so that reads such as
            /// GetUInt16Value begin at the first byte.
            /// </summary>
            public LineFrame(ByteOrderType order, params byte[] bytes) : base(order) { Add(bytes, 0, bytes.Length); Index = 0; }

            public override FrameReceivedState Build(byte data)
            {
                Add(data);
                if (data == (byte)'\n')
                {
                    Complete();
                }
                return FrameReceivedState.WaitingData;
            }
        }

        internal sealed class LineData : PublishableBase, IBasicReceivedData<LineFrame>
        {
            public string Text;
        }

        internal sealed class LineFactory : BasicReceivedDataFactoryBase<LineFrame, LineData>
        {
            public override event ProtectedEventHandler<LineData> DataReceived;

            public override void OnDataReceived(LineFrame frame)
            {
                // Only the first Count bytes of Store belong to the frame, so just that span is
                // decoded; the first test line gives "ID:SIM-1\n" with its newline kept.
                DataReceived.Publish(new LineData { Text = Encoding.ASCII.GetString(frame.Store, 0, frame.Count), IsValid = true });
            }

            public override void Reset()
            {
            }
        }

        [Fact]
        public void FinishedFrameIsDeliveredAndItsBytesAreNotUnknown()
        {
            var converter = new BasicInputConverter<LineFrame, LineData>(new LineFactory());
            var lines = new List<string>();
            int unknown = 0;
            converter.BasicDataReceived += data => lines.Add(((LineData)data).Text);

            using (var handler = new FrameInputHandler())
            {
                // Bytes that no converter takes would be counted here; the test expects the total
                // to stay 0.
                handler.UnknownDataReceived += count => unknown += count;
                handler.InstallConverter(converter);
                handler.Start();
                foreach (byte b in Encoding.ASCII.GetBytes("ID:SIM-1\nID:SIM-2\n"))
                {
                    handler.OnConnectionDataReceived(b);
                }
            }

            Assert.Equal(new[] { "ID:SIM-1\n", "ID:SIM-2\n" }, lines);
            Assert.Equal(0, unknown);
        }
    
        [Fact]
        public void TypedReadersReturnValuesInTheFrameByteOrder()
        {
            // Little-endian takes 0x34 as the low byte and 0x12 as the high byte, giving 0x1234;
            // big-endian reads 0x12, 0x34 high byte first, also giving 0x1234.
            Assert.Equal(0x1234, new LineFrame(ByteOrderType.LittleEndian, 0x34, 0x12).GetUInt16Value());
            Assert.Equal(0x1234, new LineFrame(ByteOrderType.BigEndian, 0x12, 0x34).GetUInt16Value());
            // Passing true swaps the result for the same big-endian bytes, giving 0x3412.
            Assert.Equal(0x3412, new LineFrame(ByteOrderType.BigEndian, 0x12, 0x34).GetUInt16Value(true));
        }
    }
}

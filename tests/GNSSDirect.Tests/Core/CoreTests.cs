using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Core.SettingsManager;
using Xunit;

namespace GNSSDirect.Tests.Core
{
    public class CoreTests
    {
        [Fact]
        public void WorkQueueRunsQueuedCallbacksInOrderAndSurvivesAThrowingOne()
        {
            var seen = new List<int>();
            using (var queue = new WorkQueue("test"))
            using (var done = new ManualResetEvent(false))
            {
                Assert.True(queue.Start());
                queue.Enqueue(() => seen.Add(1));
                queue.Enqueue(() => { throw new InvalidOperationException("bad item"); });
                queue.Enqueue<int>(v => seen.Add(v), 2);
                queue.Enqueue<int, int>((a, b) => seen.Add(a + b), 1, 2);
                queue.Enqueue(() => seen.Add(4), done);
                Assert.True(done.WaitOne(5000));
                queue.Stop();
            }
            Assert.Equal(new[] { 1, 2, 3, 4 }, seen);
        }

        [Fact]
        public void WorkQueueStopRightAfterStartInterruptsTheWorker()
        {
            using (var queue = new WorkQueue("test"))
            {
                queue.Start();
                queue.Stop();
                Assert.True(queue.IsInterrupted);
            }
        }

        [Fact]
        public void WorkQueueDisposedBeforeAnItemRunsReleasesItsWaiter()
        {
            var queue = new WorkQueue("test");
            using (var done = new ManualResetEvent(true))
            {
                queue.Enqueue(() => { }, done);
                queue.Dispose();
                Assert.True(done.WaitOne(0));
            }
        }

        [Fact]
        public void LockedWaitHandleSetReleasesAThreadWaitingWithoutTimeout()
        {
            var handle = new LockedWaitHandle(new ManualResetEvent(false));
            var waiter = new Thread(() => handle.WaitOne()) { IsBackground = true };
            waiter.Start();
            Thread.Sleep(100);
            new Thread(handle.Set) { IsBackground = true }.Start();
            Assert.True(waiter.Join(5000));
        }

        [Fact]
        public void PublishReachesEverySubscriberAndCollectsTheirExceptions()
        {
            var got = new List<string>();
            ProtectedEventHandler<string> handler = null;
            handler += s => got.Add("a" + s);
            handler += s => { throw new InvalidOperationException(s); };
            handler += s => got.Add("c" + s);

            var error = Assert.Throws<ReadOnlyExceptionCollection>(() => handler.Publish("x"));
            Assert.Equal(new[] { "ax", "cx" }, got);
            Assert.NotNull(error);

            ProtectedEventHandler none = null;
            none.Publish();
        }

        [Fact]
        public void StreamAccessorWritesAndReadsBackAndRefusesAShortRead()
        {
            var stream = new MemoryStream();
            StreamAccessor.Write(stream, (short)-2);
            StreamAccessor.Write(stream, 123456789u);
            StreamAccessor.Write(stream, 2.5);
            StreamAccessor.WriteOneByteCount(stream, "receiver");
            StreamAccessor.Write(stream, '\u20ac');
            StreamAccessor.Write(stream, (byte)7);
            stream.Position = 0;

            short s; uint u; double d; string text; int tooShort;
            Assert.True(StreamAccessor.Get(stream, out s));
            Assert.True(StreamAccessor.Get(stream, out u));
            Assert.True(StreamAccessor.Get(stream, out d));
            Assert.True(StreamAccessor.GetOneByteCount(stream, out text));
            Assert.Equal('\u20ac', StreamAccessor.GetChar(stream));
            Assert.Equal(-2, s);
            Assert.Equal(123456789u, u);
            Assert.Equal(2.5, d);
            Assert.Equal("receiver", text);
            Assert.False(StreamAccessor.Get(stream, out tooShort));

            int index = 0;
            byte[] bytes = stream.ToArray();
            Assert.Equal(-2, ByteAccessor.GetInt16(bytes, ref index));
            Assert.Equal(123456789u, ByteAccessor.GetUInt32(bytes, ref index));
            Assert.Equal(2.5, ByteAccessor.GetDouble(bytes, ref index));
            Assert.Equal("receiver", ByteAccessor.GetStringOneByteCount(bytes, ref index));
            Assert.Equal('\u20ac', ByteAccessor.GetChar(bytes, ref index));
        }

        private sealed class OneByteAtATimeStream : MemoryStream
        {
            public OneByteAtATimeStream(byte[] bytes) : base(bytes) { }
            public override int Read(byte[] buffer, int offset, int count) { return base.Read(buffer, offset, Math.Min(count, 1)); }
        }

        [Fact]
        public void StreamAccessorReadsNonAsciiTextAndBytesFromAStreamThatDeliversOneByteAtATime()
        {
            var stream = new MemoryStream();
            StreamAccessor.WriteFull(stream, "Z\u00fcrich");
            StreamAccessor.Write(stream, new byte[] { 1, 2, 3 });

            var trickle = new OneByteAtATimeStream(stream.ToArray());
            Assert.Equal("Z\u00fcrich", StreamAccessor.GetStringFull(trickle));
            Assert.Equal(new byte[] { 1, 2, 3 }, StreamAccessor.GetBytes(trickle, 3));
        }

        [Fact]
        public void PrettyPrintPutsTheTextRowAboveTheHexRow()
        {
            Assert.Equal("\n A  \\n\n41  0A", new byte[] { 0x41, 0x0A }.PrettyPrint());
        }

        [Fact]
        public void FrameAccessorReadsFramedFieldsInTheFrameByteOrder()
        {
            var big = new FrameData(new byte[] { 0x12, 0x34, 0x00, 0x00, 0x01, 0x00, 0x41, 0x42 }, ByteOrderType.BigEndian);
            Assert.Equal(0x1234, FrameAccessor.GetUInt16Value(big));
            Assert.Equal(256, FrameAccessor.GetInt32Value(big));
            Assert.Equal("AB", FrameAccessor.GetStringValue(big, 2));

            var little = new FrameData(new byte[] { 0x34, 0x12 }, ByteOrderType.LittleEndian);
            Assert.Equal(0x1234, FrameAccessor.GetUInt16Value(little));
            Assert.Throws<ArgumentException>(() => FrameAccessor.GetUInt16Value(little));
        }

        [Fact]
        public void XmlSettingsStoreSavesAndLoadsAndFallsBackToDefaults()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "settings.xml");
            var store = new XmlSettingsStore(path);
            store.Save("port", 5017);
            store.Save("name", "rover");
            store.Save("enabled", true);
            store.Save("list", new List<int> { 1, 2 });

            var reread = new XmlSettingsStore(path);
            Assert.Equal(5017, reread.Load("port", 0));
            Assert.Equal("rover", reread.Load("name", "none"));
            Assert.True(reread.Load("enabled", false));
            Assert.Equal(new[] { 1, 2 }, reread.Load("list", new List<int>()));
            Assert.Equal(9, reread.Load("missing", 9));

            File.WriteAllText(path, "not xml");
            Assert.Equal(3, new XmlSettingsStore(path).Load("port", 3));
            Assert.True(File.Exists(path + ".obsolete"));
        }

        private sealed class CountingState : StateMachineState
        {
            public readonly List<string> Log;
            private readonly string name;
            private readonly StateMachineState next;
            public CountingState(string name, StateMachineState next, List<string> log) { this.name = name; this.next = next; Log = log; }
            public override void OnFinished() { Log.Add("finished " + name); }
            public override void Change(IStateMachineContext context) { context.State = next; }
        }

        [Fact]
        public void StateMachineChangesStateAfterFinishingTheCurrentOne()
        {
            var log = new List<string>();
            var second = new CountingState("second", null, log);
            var first = new CountingState("first", second, log);
            var context = new StateMachineContext(first);
            context.Change();
            Assert.Same(second, context.State);
            Assert.Equal(new[] { "finished first" }, log);
        }
    }
}

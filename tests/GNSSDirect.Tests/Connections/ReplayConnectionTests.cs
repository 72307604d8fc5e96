/*
 * Writes a two-record replay file and plays it back through the replay factory. It checks that the
 * records come out in order, one buffer each, and that the second arrives no sooner than its
 * timestamp allows. It also checks that sending is refused and that the end of the file closes the
 * connection as an expected end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Brimeto.GalneNix.Connections.Replay;
using Brimeto.GalneNix.Core.Connections;
using Xunit;

namespace GNSSDirect.Tests.Connections
{
    public class ReplayConnectionTests
    {
        // One record as GNSSReplayConnection documents it: 2-byte little-endian length, 4-byte
        // little-endian timestamp in milliseconds, then the payload.
        private static void WriteRecord(Stream file, uint timestamp, string payload)
        {
            byte[] data = Encoding.ASCII.GetBytes(payload);
            // For the 13-byte payload $GPGGA,1*00\r\n the length bytes are 0x0D then 0x00, low
            // byte first.
            file.Write(new[] { (byte)data.Length, (byte)(data.Length >> 8) }, 0, 2);
            // A timestamp of 150 is written as 0x96, 0x00, 0x00, 0x00.
            file.Write(new[] { (byte)timestamp, (byte)(timestamp >> 8), (byte)(timestamp >> 16), (byte)(timestamp >> 24) }, 0, 4);
            file.Write(data, 0, data.Length);
        }

        [Fact]
        public void ReplayPlaysBackRecordsInOrderAndOnTime()
        {
            // GetTempFileName creates an empty file, which File.Create then overwrites.
            string path = Path.GetTempFileName();
            try
            {
                using (var file = File.Create(path))
                {
                    WriteRecord(file, 0, "$GPGGA,1*00\r\n");
                    WriteRecord(file, 150, "$GPRMC,2*00\r\n");
                }
                var records = new List<string>();
                var times = new List<long>();
                var clock = Stopwatch.StartNew();
                bool? unexpected = null;
                var closed = new ManualResetEvent(false);
                using (IConnection connection = new GNSSReplayConnectionFactory().Create(new Uri("replay:file=" + path)))
                {
                    connection.DataBufferReceived += data => { records.Add(Encoding.ASCII.GetString(data)); times.Add(clock.ElapsedMilliseconds); };
                    connection.EndOfConnection += u => unexpected = u;
                    connection.Closed += () => closed.Set();

                    Assert.True(connection.Open());
                    // A replay connection only plays data back, so SendData returns false.
                    Assert.False(connection.SendData(new byte[] { 1 }));
                    // Closed is awaited inside the using block, so playback has reached the end of
                    // the file before Dispose.
                    Assert.True(closed.WaitOne(5000));
                }
                Assert.Equal(new[] { "$GPGGA,1*00\r\n", "$GPRMC,2*00\r\n" }, records);
                // The clock starts before Create and Open. The 120 ms lower bound leaves room for
                // timer inaccuracy below the 150 ms stamp, and 4000 ms caps a slow run.
                Assert.InRange(times[1], 120, 4000);
                Assert.False(unexpected);
            }
            finally
            {
                // The temp file is removed even when an assert fails.
                File.Delete(path);
            }
        }
    }
}

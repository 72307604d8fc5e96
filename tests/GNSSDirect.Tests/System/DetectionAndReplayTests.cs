/*
 * Checks that no device detector can be built while the product is unlicensed. It also writes a
 * two-record replay file with GNSSReplayFileWriter and plays it back through a connection made
 * from a "replay:file=" URI. The playback must deliver the records in order and keep roughly the
 * pause between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Connections.Replay;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Xunit;

namespace GNSSDirect.Tests.DeviceSystem
{
    public class DetectionAndReplayTests
    {
        // Detection begins behind the licence check: no detector exists while the product is not
        // authorized, so the state machine cannot be run here.
        [Fact]
        public void DetectorIsRefusedWithoutLicence()
        {
            // The test depends on the run having no licence; with one present, this assert fails
            // before the constructor is ever tried.
            Assert.False(AuthorizationManager.IsAuthorized);
            Assert.Throws<AuthorizationException>(() => new DeviceDetector());
        }

        [Fact]
        public void ReplayFileWrittenHereReadsBackThroughReplayConnection()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var writer = new GNSSReplayFileWriter(path))
                {
                    writer.Write(Encoding.ASCII.GetBytes("$GPGGA,1*00\r\n"));
                    // This 150 ms pause is what the window of 100 to 2000 ms below checks: replay
                    // is expected to wait about this long between the two records.
                    Thread.Sleep(150);
                    writer.Write(Encoding.ASCII.GetBytes("$GPRMC,2*00\r\n"));
                }

                var records = new List<string>();
                var times = new List<long>();
                var clock = Stopwatch.StartNew();
                // Set from the Closed event; the asserts after the using block rely on Closed
                // being raised only after the last record has been delivered.
                var closed = new ManualResetEvent(false);
                using (IConnection connection = new GNSSReplayConnectionFactory().Create(new Uri("replay:file=" + path)))
                {
                    // Each record's arrival time is taken from one stopwatch, so times[1] -
                    // times[0] is the gap seen between the two deliveries.
                    connection.DataBufferReceived += data => { records.Add(Encoding.ASCII.GetString(data)); times.Add(clock.ElapsedMilliseconds); };
                    connection.Closed += () => closed.Set();
                    Assert.True(connection.Open());
                    Assert.True(closed.WaitOne(5000));
                }

                Assert.Equal(new[] { "$GPGGA,1*00\r\n", "$GPRMC,2*00\r\n" }, records);
                Assert.InRange(times[1] - times[0], 100, 2000);
            }
            finally
            {
                // Runs even when an assert fails, so the temporary file is always removed.
                File.Delete(path);
            }
        }
    }
}

/*
 * Checks that a StreamConnection whose underlying stream throws on every read reports the failure
 * through all three of its events: a status carrying ReadError, an end of connection flagged as
 * unexpected, and Closed.
 */
using System;
using System.IO;
using System.Threading;
using Brimeto.GalneNix.Connections.Streams;
using Brimeto.GalneNix.Core.Connections;
using Xunit;

namespace GNSSDirect.Tests.Connections
{
    public class StreamConnectionTests
    {
        /// <summary>
        /// Read always throws IOException, so the connection's first read after Open fails.
        /// </summary>
        private class FailingStream : MemoryStream
        {
            public override int Read(byte[] buffer, int offset, int count) { throw new IOException("line lost"); }
        }

        [Fact]
        public void ReadFailureReportsReadErrorThenUnexpectedEndAndClosed()
        {
            using (var connection = new StreamConnection(new FailingStream()))
            {
                ErrorStatus error = ErrorStatus.None;
                bool? unexpected = null;
                // The test waits on this event rather than assuming Closed has fired by the time
                // Open returns, and gives up after five seconds.
                var closed = new ManualResetEvent(false);
                connection.StatusChanged += status => error = status.ErrorStatus;
                connection.EndOfConnection += u => unexpected = u;
                connection.Closed += () => closed.Set();

                Assert.True(connection.Open());
                Assert.True(closed.WaitOne(5000));
                Assert.Equal(ErrorStatus.ReadError, error);
                Assert.True(unexpected);
            }
        }
    }
}

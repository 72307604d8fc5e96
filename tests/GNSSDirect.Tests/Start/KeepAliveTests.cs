using System;
using Xunit;

namespace GNSSDirect.Tests.Start
{
    /// <summary>
    /// Its own class, so that its half minute runs beside the other tests: the link goes idle after
    /// 10 s without data, the server pings 10 s later and closes 10 s after that without a reply;
    /// all three intervals are fixed in ClientConnection.
    /// </summary>
    public class KeepAliveTests
    {
        private const ushort Ping = StartTests.Ping, PingResponse = StartTests.PingResponse;

        [Fact]
        public void ClientThatStopsAnsweringPingsIsDropped()
        {
            using (var server = new StartTests.TestServer())
            {
                var answering = server.Connect();
                var silent = server.Connect();
                // A first frame gives each link its packet handler, which sends the pings.
                answering.Send(Ping, 2);
                silent.Send(Ping, 2);
                answering.ReadId(PingResponse);
                silent.ReadId(PingResponse);

                int pingsAnswered = 0, pingsToSilent = 0;
                DateTime end = DateTime.UtcNow.AddSeconds(45);
                while (!silent.Closed && DateTime.UtcNow < end)
                {
                    var packet = answering.Read(50);
                    if (packet != null && packet.Id == Ping)
                    {
                        answering.Send(PingResponse, 2);
                        pingsAnswered++;
                    }
                    packet = silent.Read(50);
                    if (packet != null && packet.Id == Ping)
                        pingsToSilent++;
                }

                Assert.True(silent.Closed, "the silent client was not dropped");
                Assert.Equal(1, pingsToSilent);
                Assert.Equal(1, pingsAnswered);
                Assert.False(answering.Closed);
                answering.Send(Ping, 2);
                answering.ReadId(PingResponse);
            }
        }
    }
}

/*
 * Runs one TCP connection from the network factory against a loopback listener. The connection
 * sends PING to the peer and reports idle while nothing arrives. It passes on the bytes the peer
 * writes and raises EndOfConnection with false when the peer shuts down its sending side. Each
 * wait is capped at 5 seconds, so a broken connection fails the test instead of hanging it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Core.Connections;
using Xunit;

namespace GNSSDirect.Tests.Connections
{
    public class NetworkConnectionTests
    {
        [Fact]
        public void TcpConnectionSendsReceivesGoesIdleAndReportsPeerClosing()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IConnection connection = null;
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                connection = new NetworkConnectionFactory().Create(new Uri("plgx:127.0.0.1=" + port));
                // Poll takes microseconds, so this waits up to 5 seconds for the connection Create
                // started to be pending before accepting it.
                Assert.True(listener.Server.Poll(5000000, SelectMode.SelectRead));
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    var received = new MemoryStream();
                    var idle = new ManualResetEvent(false);
                    var ended = new ManualResetEvent(false);
                    bool? unexpected = null;
                    // Handlers are added before Open so that no event is missed; the buffer is
                    // locked because the handler may run on another thread than the asserts.
                    connection.DataBufferReceived += data => { lock (received) received.Write(data, 0, data.Length); };
                    connection.StatusChanged += status => { if (status.IdleStatus == IdleStatus.Idle) idle.Set(); };
                    connection.EndOfConnection += u => { unexpected = u; ended.Set(); };
                    connection.Settings = new ConnectionSettings(50);

                    Assert.True(connection.Open());
                    Assert.True(connection.SendData(Encoding.ASCII.GetBytes("PING")));
                    NetworkStream stream = peer.GetStream();
                    stream.ReadTimeout = 5000;
                    var sent = new byte[4];
                    // Read can return fewer bytes than asked for, so the loop adds up the counts
                    // until all four bytes are in.
                    for (int n = 0; n < 4; n += stream.Read(sent, n, 4 - n)) { }
                    Assert.Equal("PING", Encoding.ASCII.GetString(sent));

                    // Nothing has come from the peer yet, so the connection reports itself idle.
                    Assert.True(idle.WaitOne(5000));

                    byte[] reply = Encoding.ASCII.GetBytes("$GPGGA,1*00\r\n");
                    stream.Write(reply, 0, reply.Length);
                    // Closing only the send side ends the stream the connection reads, which it
                    // reports as an expected end.
                    peer.Client.Shutdown(SocketShutdown.Send);

                    Assert.True(ended.WaitOne(5000));
                    // unexpected is a bool?, and Assert.False fails on null as well as on true.
                    Assert.False(unexpected);
                    lock (received) Assert.Equal(reply, received.ToArray());
                }
            }
            finally
            {
                // Dispose and Stop run even when an assert fails, releasing the socket and the
                // port.
                connection?.Dispose();
                listener.Stop();
            }
        }
    }
}

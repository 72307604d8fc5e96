using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GNSSDirect.Server;
using Xunit;

namespace GNSSDirect.Tests.Start
{
    /// <summary>
    /// The server as the program's start joins it (Program.CreateEngineManager and a started
    /// ShareableAPIHost), spoken to over TCP on 127.0.0.1 in frames built and read by the
    /// server's own PacketFramer. No key validates, so every path stops at a licence check.
    /// </summary>
    public class StartTests
    {
        internal const ushort Ping = 1, PingResponse = 2, RequestAuthorization = 3, AuthorizationResponse = 4;
        private const ushort ConnectRequest = 1000;
        private static readonly byte[] Refused = { (byte)Brimeto.GNSSDirect.Server.AuthorizationResponse.ResponseType.NotAuthorised };

        private static string MissingReplay(string name) => "replay:file=" + Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + name);

        [Fact]
        public void PingIsAnsweredByBothHandlers()
        {
            using (var server = new TestServer())
            {
                var v2 = server.Connect();
                var v1 = server.Connect();
                v2.Send(Ping, 2);
                v1.Send(Ping, 1);

                var answer = v2.ReadId(PingResponse);
                Assert.Equal(2, answer.Version);
                Assert.Empty(answer.Data);
                Assert.Equal(1, v1.ReadId(PingResponse).Version);
            }
        }

        [Fact]
        public void KeyThatDoesNotValidateIsRefusedAndGivesNoSession()
        {
            using (var server = new TestServer())
            {
                var v2 = server.Connect();
                var v1 = server.Connect();
                // Keys of 77 characters go to the v1 validator, all others to v2; the v1 handler
                // skips one byte before the fields and always uses the v1 validator.
                v2.Authorize("not a key");
                Assert.Equal(Refused, v2.ReadId(AuthorizationResponse).Data);
                v2.Authorize(new string('A', 77));
                Assert.Equal(Refused, v2.ReadId(AuthorizationResponse).Data);
                v1.Send(RequestAuthorization, 1, s => { s.Write((byte)0); AuthorizationFields(s, "not a key"); });
                Assert.Equal(Refused, v1.ReadId(AuthorizationResponse).Data);

                // No session: a connect request is dropped without a reply and nothing registers.
                v2.Send(ConnectRequest, 2, s => s.WriteTwoByteCount(MissingReplay(".log")));
                Assert.Null(v2.Read(500));
                Assert.False(v2.Closed);
                Assert.Equal(0, server.EngineManager.RegisteredClients);
                Assert.Empty(server.ReceiversRegistered);
            }
        }

        [Fact]
        public void ConnectRequestBeforeAuthorizationGetsNoReceiver()
        {
            using (var server = new TestServer())
            {
                var v2 = server.Connect();
                var v1 = server.Connect();
                v2.Send(ConnectRequest, 2, s => s.WriteTwoByteCount(MissingReplay(".log")));
                v1.Send(ConnectRequest, 1, s => s.WriteTwoByteCount(MissingReplay(".log")));

                Assert.Null(v2.Read(500));
                Assert.Null(v1.Read(200));
                Assert.Equal(0, server.EngineManager.RegisteredClients);
                Assert.Empty(server.ReceiversRegistered);

                // The link stays up and is served.
                v2.Send(Ping, 2);
                v2.ReadId(PingResponse);
            }
        }

        /// <summary>
        /// Without a validated key no session exists to send a connect request from, so the
        /// nearest path is the client's shareable engine on the program's engine manager: the
        /// receiver engine needs the v2 authorization's licence and is refused before any receiver is opened.
        /// </summary>
        [Fact]
        public void ConnectForAReceiverThatCannotBeOpenedEndsInConnectFailed()
        {
            var manager = Program.CreateEngineManager(Path.GetTempPath());
            var failures = new List<UriConnectFailedReason>();
            using (var engine = new ShareableGNSSEngine(new EngineClient(1), manager))
            {
                engine.ConnectFailed += reason => failures.Add(reason);

                engine.Connect(new Uri(MissingReplay(".log")));
                engine.Connect(new Uri("nosuch:port-name=x"));
            }
            Assert.Equal(new List<UriConnectFailedReason> { UriConnectFailedReason.NotAuthorized, UriConnectFailedReason.BadUri }, failures);
        }

        /// <summary>
        /// Real clients need a validated key, so two clients stand in for them; the receiver's
        /// engine is still refused (the v2 authorization's licence), and the manager keeps one receiver wrapper per
        /// connection identity.
        /// </summary>
        [Fact]
        public void TwoClientsOnOneIdentityShareOneReceiverWrapper()
        {
            var manager = Program.CreateEngineManager(Path.GetTempPath());
            var registered = new List<int>();
            manager.ReceiverRegistered += count => registered.Add(count);
            var shared = new Uri(MissingReplay("-a.log"));

            Assert.Throws<AuthorizationException>(() => manager.Register(new EngineClient(1), shared));
            RegisterIgnoringRefusal(manager, new EngineClient(2), shared);
            Assert.Equal(new[] { 1 }, registered);

            RegisterIgnoringRefusal(manager, new EngineClient(3), new Uri(MissingReplay("-b.log")));
            Assert.Equal(new[] { 1, 2 }, registered);
        }

        private static void RegisterIgnoringRefusal(GNSSEngineManager manager, IGNSSEngineClient client, Uri uri)
        {
            try { manager.Register(client, uri); }
            catch (AuthorizationException) { }
        }

        [Fact]
        public void StoppingTheHostClosesItsClientsAndItsPort()
        {
            using (var server = new TestServer())
            {
                var client = server.Connect();
                int port = server.Host.ServiceUri.Port;
                client.Send(Ping, 2);
                client.ReadId(PingResponse);

                server.Host.Stop();

                Assert.Null(client.Read(10000));
                Assert.True(client.Closed);
                Assert.Throws<SocketException>(() => { using (var probe = new TcpClient()) probe.Connect("127.0.0.1", port); });
            }
        }

        [Fact]
        public void HostWithTenClientsStillStops()
        {
            using (var server = new TestServer())
            {
                for (int i = 0; i < 10; i++)
                {
                    var client = server.Connect();
                    client.Send(Ping, 2);
                    client.ReadId(PingResponse);
                }
                // Lets the accept loop reach its wait for a free slot; the stop must end that wait.
                Thread.Sleep(500);
            }
        }

        internal static void AuthorizationFields(Stream s, string key)
        {
            s.Write(Guid.NewGuid());
            s.WriteTwoByteCount("Start tests");
            s.WriteTwoByteCount(key);
        }

        /// <summary>The server as the program builds it, started on loopback.</summary>
        internal sealed class TestServer : IDisposable
        {
            public readonly GNSSEngineManager EngineManager = Program.CreateEngineManager(Path.GetTempPath());
            public readonly ShareableAPIHost Host;
            public readonly List<int> ReceiversRegistered = new List<int>();
            private readonly ManualResetEvent started = new ManualResetEvent(false);
            private readonly List<WireClient> clients = new List<WireClient>();

            public TestServer()
            {
                EngineManager.ReceiverRegistered += count => ReceiversRegistered.Add(count);
                Host = new ShareableAPIHost(EngineManager, true);
                Host.ServiceUriChanged += uri => started.Set();
                Host.Start();
                Assert.True(started.WaitOne(5000), "the host published no service address");
            }

            public WireClient Connect()
            {
                var client = new WireClient(Host.ServiceUri.Port);
                clients.Add(client);
                return client;
            }

            /// <summary>
            /// Stops the host before its clients close: a client closing while the host stops its
            /// link can deadlock the stop (ClientConnection.CloseClient joins the reader thread
            /// under the lock that the reader's end-of-connection handler waits for). The wait is
            /// bounded so that a stop that hangs fails the test instead.
            /// </summary>
            public void Dispose()
            {
                var stop = new Thread(Host.Dispose) { IsBackground = true };
                stop.Start();
                bool stopped = stop.Join(10000);
                foreach (var client in clients)
                    client.Dispose();
                EngineManager.Dispose();
                started.Close();
                Assert.True(stopped, "the host did not stop");
            }
        }

        internal sealed class Packet
        {
            public ushort Id;
            public byte Version;
            public byte[] Data;
        }

        /// <summary>A TCP client that frames with the server's own PacketFramer.</summary>
        internal sealed class WireClient : IDisposable
        {
            private readonly TcpClient tcp = new TcpClient();
            private readonly NetworkStream stream;
            private readonly PacketFramer framer = new PacketFramer();

            public bool Closed { get; private set; }

            public WireClient(int port)
            {
                tcp.Connect("127.0.0.1", port);
                stream = tcp.GetStream();
            }

            public void Send(ushort id, byte version, Action<Stream> write = null)
            {
                byte[] payload = null;
                if (write != null)
                {
                    using (var data = new MemoryStream())
                    {
                        write(data);
                        payload = data.ToArray();
                    }
                }
                byte[] packet = PacketFramer.CreatePacket(id, version, payload);
                stream.Write(packet, 0, packet.Length);
            }

            public void Authorize(string key) => Send(RequestAuthorization, 2, s => AuthorizationFields(s, key));

            /// <summary>The next packet, or null when none comes in time or the link closes.</summary>
            public Packet Read(int timeoutMs)
            {
                DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                var one = new byte[1];
                while (!Closed)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0)
                        return null;
                    if (!tcp.Client.Poll(left * 1000, SelectMode.SelectRead))
                        return null;
                    int n;
                    try { n = stream.Read(one, 0, 1); }
                    catch (IOException) { n = 0; }
                    if (n == 0)
                    {
                        Closed = true;
                        return null;
                    }
                    ushort id = 0;
                    byte version = 0;
                    byte[] data = null;
                    if (framer.ReadPacket(one[0], ref id, ref version, ref data))
                        return new Packet { Id = id, Version = version, Data = data };
                }
                return null;
            }

            /// <summary>The next packet, which must come within 10 s and carry this id.</summary>
            public Packet ReadId(ushort id)
            {
                Packet packet = Read(10000);
                Assert.True(packet != null, "no packet " + id);
                Assert.Equal(id, packet.Id);
                return packet;
            }

            public void Dispose()
            {
                tcp.Close();
                framer.Dispose();
            }
        }

        /// <summary>
        /// A client as the engine manager sees one, with no licensed feature; it stands in for the
        /// server's engine clients, which exist only for a validated key.
        /// </summary>
        private sealed class EngineClient : IGNSSEngineClient
        {
            public EngineClient(int connectionID)
            {
                ConnectionID = connectionID;
                AuthorizationInfo = new AuthorizationInfo(Guid.NewGuid(), "Start tests", "not a key");
            }

            public int ConnectionID { get; }
            public IAuthorizationInfo AuthorizationInfo { get; }
            public IReceiverConfiguration ReceiverConfiguration { get; set; }
            public bool RestrictedAPIEnabled => false;
            public bool HighAccuracyEnabled => false;
            public bool MultiHzPositionsEnabled => false;
        }
    }
}

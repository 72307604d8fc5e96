using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Corrections;
using Xunit;

namespace GNSSDirect.Tests.Corrections
{
    /// <summary>
    /// A one-client NTRIP caster on 127.0.0.1: it records the request, answers it, then sends
    /// the stream bytes (if any), records what the client sends next, and closes.
    /// </summary>
    internal sealed class TestCaster : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread thread;
        private readonly StringBuilder received = new StringBuilder();
        public readonly ManualResetEvent RequestSeen = new ManualResetEvent(false);

        public TestCaster(Func<string, string> answer, byte[] stream = null, int holdMs = 0)
        {
            listener.Start();
            thread = new Thread(() => Serve(answer, stream, holdMs)) { IsBackground = true };
            thread.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public Uri Uri { get { return new Uri("http://127.0.0.1:" + Port); } }

        public string Received { get { lock (received) return received.ToString(); } }

        private void Serve(Func<string, string> answer, byte[] stream, int holdMs)
        {
            try
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream net = client.GetStream();
                    net.ReadTimeout = 3000;
                    var buffer = new byte[4096];
                    while (!Received.Contains("\r\n\r\n"))
                    {
                        int n = net.Read(buffer, 0, buffer.Length);
                        if (n <= 0) return;
                        lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    }
                    RequestSeen.Set();
                    byte[] reply = Encoding.ASCII.GetBytes(answer(Received));
                    net.Write(reply, 0, reply.Length);
                    if (stream != null)
                    {
                        Thread.Sleep(100);
                        net.Write(stream, 0, stream.Length);
                    }
                    net.ReadTimeout = Math.Max(1, holdMs);
                    var stop = DateTime.UtcNow.AddMilliseconds(holdMs);
                    while (DateTime.UtcNow < stop)
                    {
                        int n = net.Read(buffer, 0, buffer.Length);
                        if (n <= 0) break;
                        lock (received) received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            listener.Stop();
            thread.Join(5000);
        }
    }

    public class CorrectionsTests
    {
        private const string Table =
            "SOURCETABLE 200 OK\r\n" +
            "Content-Type: text/plain\r\n\r\n" +
            "STR;FAR;Far;RTCM 3.1;1004(1);2;GPS;NET;AUS;-33.00;151.00;0;0;gen;none;B;N;9600;\r\n" +
            "CAS;127.0.0.1;2101;Test;x;0;DEU;52.00;13.00;none\r\n" +
            "STR;NEAR;Near;RTCM 3.2;1077(1);2;GPS+GLO;NET;DEU;52.00;13.00;1;0;gen;none;B;N;9600;\r\n" +
            "ENDSOURCETABLE\r\n";

        private static INetworkConnection Connect(TestCaster caster)
        {
            return new NetworkConnectionFactory().CreateSpecific(caster.Uri, false);
        }

        private static void Release(INetworkConnection connection)
        {
            connection.Close();
            connection.Disconnect();
            connection.Dispose();
        }

        [Fact]
        public void SourceTableIsFetchedAndItsEntriesParsedNearestFirst()
        {
            using (var caster = new TestCaster(request => Table))
            using (var request = new NTRIPSourceTableRequest())
            using (var done = new ManualResetEvent(false))
            {
                INetworkConnection connection = Connect(caster);
                NTRIPSourceTable table = null;
                var outcome = new List<NTRIPRequestResponse>();
                request.SourceTableReceived += t => table = t;
                request.RequestCompleted += (response, text) => { outcome.Add(response); done.Set(); };

                Assert.True(request.Start(connection, 52.0 * Math.PI / 180, 13.0 * Math.PI / 180));
                Assert.True(done.WaitOne(5000));

                Assert.StartsWith("GET / HTTP/1.0\r\nUser-Agent: NTRIP", caster.Received);
                Assert.Equal(new List<NTRIPRequestResponse> { NTRIPRequestResponse.MountTableReceived }, outcome);
                Assert.Equal(new[] { "NEAR", "FAR" }, table.Entries.Select(e => e.MountPoint));
                NTRIPSourceTableEntry near = table.Entries[0];
                Assert.Equal("RTCM 3.2", near.Format);
                Assert.Equal(52.0, near.Latitude, 3);
                Assert.Equal(13.0, near.Longitude, 3);
                Assert.Equal(0.0, near.DistanceKM, 3);
                Assert.True(near.RequiresPosition);
                Assert.False(table.Entries[1].RequiresPosition);
                // "B" is the source table's letter for basic authentication.
                Assert.Equal(NTRIPSourceTableEntry.AuthenticationType.Basic, near.Authentication);
                Release(connection);
            }
        }

        [Fact]
        public void SourceTableRequestReportsACasterThatClosesOrAnswersWithoutATable()
        {
            // Closing without an answer leaves nothing to parse.
            using (var caster = new TestCaster(request => ""))
            using (var request = new NTRIPSourceTableRequest())
            using (var done = new ManualResetEvent(false))
            {
                INetworkConnection connection = Connect(caster);
                var outcome = new List<NTRIPRequestResponse>();
                request.RequestCompleted += (response, text) => { outcome.Add(response); done.Set(); };

                Assert.True(request.Start(connection));
                Assert.True(done.WaitOne(5000));
                Assert.Equal(new List<NTRIPRequestResponse> { NTRIPRequestResponse.ResponseParsingError }, outcome);
                Release(connection);
            }

            // A stream answer instead of a table. The status is split from the line with a
            // separator from the hidden table; with the stand-in no split happens, so the status
            // is the stand-in fallback, 13.
            using (var caster = new TestCaster(request => "ICY 200 OK\r\n"))
            using (var request = new NTRIPSourceTableRequest())
            using (var done = new ManualResetEvent(false))
            {
                INetworkConnection connection = Connect(caster);
                var outcome = new List<NTRIPRequestResponse>();
                var status = new List<HttpStatusCode>();
                request.HTTPStatusReceived += code => status.Add(code);
                request.RequestCompleted += (response, text) => { outcome.Add(response); done.Set(); };

                Assert.True(request.Start(connection));
                Assert.True(done.WaitOne(5000));
                Assert.Equal(new List<HttpStatusCode> { (HttpStatusCode)13 }, status);
                Assert.Equal(new List<NTRIPRequestResponse> { NTRIPRequestResponse.ServiceUnavailable }, outcome);
                Release(connection);
            }
        }

        [Fact]
        public void StreamRequestPassesBytesOnWithGoodCredentialsAndIsRefusedWithAWrongPassword()
        {
            string basic = "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")) + "\r\n";
            Func<string, string> answer = request => request.Contains(basic) ? "ICY 200 OK\r\n" : "HTTP/1.0 401 Unauthorized\r\n\r\n";
            byte[] rtcm = { 0xD3, 0x00, 0x13, 0x3E, 0xD7, 0xD3, 0x02, 0x02 };

            using (var caster = new TestCaster(answer, rtcm, 500))
            using (var request = new NTRIPSourceConnectionRequest())
            using (var gotBytes = new ManualResetEvent(false))
            {
                INetworkConnection connection = Connect(caster);
                var bytes = new List<byte>();
                var outcome = new List<NTRIPRequestResponse>();
                INetworkConnection handed = null;
                request.RequestCompleted += (response, text) => outcome.Add(response);
                request.SourceConnectionReceived += c =>
                {
                    handed = c;
                    c.DataBufferReceived += data =>
                    {
                        lock (bytes) bytes.AddRange(data);
                        if (Encoding.ASCII.GetString(bytes.ToArray()).EndsWith(Encoding.ASCII.GetString(rtcm))) gotBytes.Set();
                    };
                };

                Assert.True(request.Start(connection, "NEAR", "user", "pass"));
                Assert.True(gotBytes.WaitOne(5000));
                Assert.StartsWith("GET /NEAR HTTP/1.0\r\nUser-Agent: NTRIP", caster.Received);
                Assert.Same(connection, handed);
                Assert.Equal(new List<NTRIPRequestResponse> { NTRIPRequestResponse.Success }, outcome);
                Release(connection);
            }

            using (var caster = new TestCaster(answer))
            using (var request = new NTRIPSourceConnectionRequest())
            using (var done = new ManualResetEvent(false))
            {
                INetworkConnection connection = Connect(caster);
                var outcome = new List<NTRIPRequestResponse>();
                var status = new List<HttpStatusCode>();
                bool handed = false;
                request.HTTPStatusReceived += code => status.Add(code);
                request.SourceConnectionReceived += c => handed = true;
                request.RequestCompleted += (response, text) => { outcome.Add(response); if (response == NTRIPRequestResponse.FailureSystemIssue) done.Set(); };

                Assert.True(request.Start(connection, "NEAR", "user", "wrong"));
                Assert.True(done.WaitOne(5000));
                Assert.Equal(new List<HttpStatusCode> { HttpStatusCode.Unauthorized }, status);
                Assert.Equal(new List<NTRIPRequestResponse> { NTRIPRequestResponse.Unexpected, NTRIPRequestResponse.FailureSystemIssue }, outcome);
                Assert.False(handed);
                Release(connection);
            }
        }
        private static List<InternetCorrectionEngine.Status> RunEngine(TestCaster caster, string password, Func<List<InternetCorrectionEngine.Status>, List<byte>, bool> until)
        {
            var statuses = new List<InternetCorrectionEngine.Status>();
            var bytes = new List<byte>();
            var engine = (InternetCorrectionEngine)new CorrectionEngineFactory(new NetworkConnectionFactory()).Create();
            try
            {
                engine.StatusReceived += s => { lock (statuses) statuses.Add(s); };
                engine.DataBufferReceived += data => { lock (bytes) bytes.AddRange(data); };
                engine.ConfigureNTRIP(caster.Uri, SourceBaseType.Auto, new NTRIPSourceTableEntry("NEAR") { RequiresPosition = true }, "user", password);
                // An RTK fix, as a receiver would send it a few times a second.
                var position = new PositionSolution
                {
                    WeekTime = new GPSDateTime(2087, 8000, 18),
                    SolutionMode = PositionSolutionModeType.RTK,
                    Position = new Position3D(0.9, 0.2, 50.0, true),
                    DOPInfo = new DOPInfo { HDOP = 1.0 },
                    Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.RTK, Augmentation.SourceType.SBAS,
                        Augmentation.OccupationType.Unknown, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None),
                    Satellites = new SVID[0]
                };
                for (int i = 0; i < 50; i++)
                {
                    lock (statuses) lock (bytes) if (until(statuses, bytes)) break;
                    engine.OnPositionSolutionReceived(position);
                    Thread.Sleep(100);
                }
            }
            finally
            {
                engine.Dispose();
            }
            lock (bytes) statuses.Add(new InternetCorrectionEngine.Status(InternetServerType.None, false, InternetConnectionError.None, bytes.Count, 0));
            return statuses;
        }

        [Fact]
        public void EnginePassesCorrectionsOnSendsItsPositionAndReportsAWrongPassword()
        {
            string basic = "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")) + "\r\n";
            Func<string, string> answer = request => request.Contains(basic) ? "ICY 200 OK\r\n" : "HTTP/1.0 401 Unauthorized\r\n\r\n";
            byte[] rtcm = { 0xD3, 0x00, 0x13, 0x3E, 0xD7, 0xD3, 0x02, 0x02 };

            using (var caster = new TestCaster(answer, rtcm, 1500))
            {
                var statuses = RunEngine(caster, "pass", (s, b) => b.Count >= rtcm.Length && s.Any(x => x.IsConnected));
                Assert.StartsWith("GET /NEAR HTTP/1.0\r\n", caster.Received);
                // The position goes up the stream once it is open, because the entry asks for it.
                Assert.Contains("\r\n\r\n$PTNL,GGK,", caster.Received);
                Assert.Contains(statuses, x => x.Server == InternetServerType.NTRIP && x.IsConnected && x.ConnectionError == InternetConnectionError.NoError);
                Assert.True(statuses.Last().BytesReceived >= rtcm.Length);
            }

            using (var caster = new TestCaster(answer))
            {
                var statuses = RunEngine(caster, "wrong", (s, b) => s.Any(x => x.ConnectionError == InternetConnectionError.AuthenticationFailed));
                Assert.Contains(statuses, x => x.Server == InternetServerType.NTRIP && x.ConnectionError == InternetConnectionError.AuthenticationFailed);
                Assert.Equal(0, statuses.Last().BytesReceived);
                Assert.DoesNotContain("$PTNL", caster.Received);
            }
        }
    }
}

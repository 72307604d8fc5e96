/*
 * Checks how the serial, network and replay factories read connection URIs. UriParameters.Parse
 * turns the text after the scheme into key=value pairs, and ToIdentifier rewrites each accepted
 * scheme into the form that names the connection. The second test holds each factory to its own
 * schemes and required keys, with UriFormatException otherwise.
 */
using System;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Connections.Replay;
using Brimeto.GalneNix.Connections.Serial;
using Brimeto.GalneNix.Core.Connections;
using Xunit;

namespace GNSSDirect.Tests.Connections
{
    public class ConnectionUriTests
    {
        [Fact]
        public void EachSchemeParsesToItsParametersAndIdentity()
        {
            var serial = new SerialConnectionFactory();
            Assert.Equal("COM3", UriParameters.Parse(new Uri("dockcom:port-name=COM3"))["port-name"]);
            // Both dockcom and com map to com, with the port name as the path; a Unix device path
            // keeps its own leading slash, giving four slashes.
            Assert.Equal("com:///COM3", serial.ToIdentifier(new Uri("dockcom:port-name=COM3")).ToString());
            Assert.Equal("com:////dev/ttyS0", serial.ToIdentifier(new Uri("com:port-name=/dev/ttyS0")).ToString());
            // FriendlyName reads the port from a port key, not port-name.
            Assert.Equal("Details for COM3 (serial)", serial.FriendlyName(UriParameters.Parse(new Uri("com:port=COM3"))));

            var network = new NetworkConnectionFactory();
            Assert.Equal("5017", UriParameters.Parse(new Uri("pabx:127.0.0.1=5017"))["127.0.0.1"]);
            Assert.Equal("plgx://127.0.0.1:5017/", network.ToIdentifier(new Uri("pabx:127.0.0.1=5017")).ToString());
            Assert.Equal("plgx://127.0.0.1:5017/", network.ToIdentifier(new Uri("plgx:127.0.0.1=5017")).ToString());

            var replay = new GNSSReplayConnectionFactory();
            Assert.Equal("/tmp/a.bin", UriParameters.Parse(new Uri("replay:file=/tmp/a.bin"))["file"]);
            Assert.Equal("replay:///tmp/a.bin", replay.ToIdentifier(new Uri("replay:file=/tmp/a.bin")).ToString());
        }

        [Fact]
        public void BadUrisAreRefused()
        {
            // Each factory refuses a scheme that belongs to another factory.
            Assert.Throws<UriFormatException>(() => new NetworkConnectionFactory().ToIdentifier(new Uri("com:port-name=COM3")));
            Assert.Throws<UriFormatException>(() => new GNSSReplayConnectionFactory().ToIdentifier(new Uri("plgx:file=/tmp/a.bin")));
            // Without port-name the serial factory refuses the URI both when naming it and when
            // creating the connection.
            Assert.Throws<UriFormatException>(() => new SerialConnectionFactory().ToIdentifier(new Uri("com:baud=9600")));
            Assert.Throws<UriFormatException>(() => new SerialConnectionFactory().Create(new Uri("com:baud=9600")));
        }
    }
}

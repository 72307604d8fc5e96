/*
 * Tests for the GNSS engine layer: how a URI scheme maps to a connection factory and an engine
 * factory, how the engine factory checks its protocol set and applies URI parameters to an engine,
 * that the real engine is refused without a licence, and how the engine core base republishes
 * status and time. A stub protocol gives the factory a non-empty protocol set. A small engine
 * subclass of the core base stands in for the licensed engine, so parameters and events can be
 * exercised without authorization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Connections.Schemes;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GalneNix.GNSS.System.Protocols;
using TinyIoC;
using Xunit;

namespace GNSSDirect.Tests.Engine
{
    public class EngineTests
    {
        /// <summary>
        /// Stub protocol whose ID is the only member read here; both factory methods throw, so any
        /// path that tried to detect or open a receiver through it would fail loudly.
        /// </summary>
        private sealed class Protocol : IGNSSProtocol
        {
            public string ID { get { return "TEST"; } }
            public IDeviceRecogniser CreateRecogniser() { throw new NotSupportedException(); }
            public IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine) { throw new NotSupportedException(); }
        }

        // An engine over the core base, for what needs an engine that the licence would refuse.
        private sealed class Engine : GNSSEngineCoreBase, IGNSSEngine, IGNSSEngineReplayLogging
        {
            public event ProtectedEventHandler<string> LoggingStarted;
            public event ProtectedEventHandler<string, string> LoggingStopped;
            public string LoggingFolder { get; set; }
            public bool EnableReplayLogging { get; set; }
            public void ApplyNMEAOutputSettings(INMEAOutputSettings settings) { }
            public void InstallOption(string optionKey) { }
            public void Reset() { }
            public void PowerDown() { }
            public void Dispose() { }
            /// <summary>
            /// These public overloads pass status and week time to the base class's protected
            /// handlers, which decide whether to raise HardwareStatusReceived and WeekTimeReceived.
            /// </summary>
            public void Receive(IHardwareStatus status) { OnHardwareStatusReceived(status); }
            public void Receive(IWeekTime weekTime) { OnWeekTimeReceived(weekTime); }
        }

        /// <summary>
        /// Builds a new one-protocol collection on each call, because the engine factory refuses an
        /// empty set.
        /// </summary>
        private static GNSSProtocolCollection Protocols()
        {
            return new GNSSProtocolCollection { new Protocol() };
        }

        [Fact]
        public void MapperHandsBackTheFactoriesOfTheScheme()
        {
            var container = new TinyIoCContainer();
            // The protocol set is registered before the mapper is asked for factories, since
            // DefaultGNSSEngineFactory's constructor takes one.
            container.Register(Protocols());
            var mapper = new SchemeFactoryMapper<IConnectionFactory, IGNSSEngineFactory, bool>(container);
            mapper.AddScheme(new ConnectionScheme("plgx"), typeof(NetworkConnectionFactory), typeof(DefaultGNSSEngineFactory), true);

            IConnectionFactory connectionFactory;
            IGNSSEngineFactory engineFactory;
            bool data;
            // The scheme was added as "plgx" but is looked up from "PLGX", so the lookup here
            // ignores case; the last out value is the bool registered with the scheme.
            mapper.Get(new Uri("PLGX:127.0.0.1=5017"), out connectionFactory, out engineFactory, out data);

            Assert.IsType<NetworkConnectionFactory>(connectionFactory);
            Assert.IsType<DefaultGNSSEngineFactory>(engineFactory);
            Assert.True(data);
            // A scheme that was never added throws UriFormatException rather than handing back
            // null factories.
            Assert.Throws<UriFormatException>(() => mapper.Get(new Uri("pabx:127.0.0.1=5017"), out connectionFactory, out engineFactory, out data));
        }

        [Fact]
        public void EngineFactoryRefusesAnEmptyProtocolSet()
        {
            Assert.Throws<ArgumentNullException>(() => new DefaultGNSSEngineFactory(null));
            // An empty collection is rejected with an ArgumentException that carries a message,
            // while null gives ArgumentNullException.
            var e = Assert.Throws<ArgumentException>(() => new DefaultGNSSEngineFactory(new GNSSProtocolCollection()));
            Assert.False(String.IsNullOrEmpty(e.Message));
        }

        // The engine begins behind the licence check.
        [Fact]
        public void EngineIsRefusedWithoutLicence()
        {
            // Precondition: the test process holds no authorization, so both the factory's Create
            // and the GNSSEngine constructor must throw AuthorizationException.
            Assert.False(AuthorizationManager.IsAuthorized);
            var factory = new DefaultGNSSEngineFactory(Protocols());
            Assert.Throws<AuthorizationException>(() => factory.Create(new Dictionary<string, string>()));
            Assert.Throws<AuthorizationException>(() => new GNSSEngine(null));
        }

        [Fact]
        public void ReplayOptionsSwitchReplayLoggingAndSetTheFolder()
        {
            var factory = new DefaultGNSSEngineFactory(Protocols());
            var engine = new Engine();
            string folder = Path.GetTempPath();

            // The folder is escaped because a path may hold characters, such as a colon, that also
            // separate the URI's parameters; the equality check shows that UriParameters.Parse
            // hands it back unescaped.
            factory.UpdateParameters(engine, UriParameters.Parse(new Uri("plgx:127.0.0.1=5017:replayoptions=enabled:replayfolder=" + Uri.EscapeDataString(folder))));
            Assert.True(engine.EnableReplayLogging);
            Assert.Equal(folder, engine.LoggingFolder);

            // A folder alone changes nothing; options without the enable token turn logging off.
            factory.UpdateParameters(engine, new Dictionary<string, string> { { "replayfolder", "elsewhere" } });
            Assert.True(engine.EnableReplayLogging);
            factory.UpdateParameters(engine, new Dictionary<string, string> { { "replayoptions", "level" } });
            Assert.False(engine.EnableReplayLogging);
            // With replay logging turned off, the folder falls back to the process's current
            // directory rather than keeping the earlier value.
            Assert.Equal(Directory.GetCurrentDirectory(), engine.LoggingFolder);
        }

        [Fact]
        public void StatusIsRepublishedOnlyWhenChangedAndTimeEveryEpoch()
        {
            var engine = new Engine();
            int statuses = 0, times = 0;
            engine.HardwareStatusReceived += s => statuses++;
            engine.WeekTimeReceived += t => times++;

            engine.Receive(new HardwareStatus { PowerPercent = 50 });
            // This status equals the previous one, so it is not republished; the next differs in
            // PowerPercent and is, which gives 2 in all.
            engine.Receive(new HardwareStatus { PowerPercent = 50 });
            engine.Receive(new HardwareStatus { PowerPercent = 40 });
            var time = new WeekTime(new GPSDateTime(2000, 1000));
            engine.Receive(time);
            // The same WeekTime instance sent twice raises the event both times, and the engine
            // keeps the very instance it last received.
            engine.Receive(time);

            Assert.Equal(2, statuses);
            Assert.Equal(2, times);
            Assert.Same(time, engine.WeekTime);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;
using Brimeto.GNSSDirect.Server;
using Brimeto.GNSSDirect.Server.Policies;
using Xunit;

namespace GNSSDirect.Tests.Server
{
    public class PolicyTests
    {
        private class Client : IGNSSEngineClient
        {
            public Client(string name) { AuthorizationInfo = new AuthorizationInfo(Guid.NewGuid(), name, "key"); }
            public int ConnectionID { get; set; }
            public IAuthorizationInfo AuthorizationInfo { get; }
            public IReceiverConfiguration ReceiverConfiguration { get; set; }
            public bool RestrictedAPIEnabled => false;
            public bool HighAccuracyEnabled => false;
            public bool MultiHzPositionsEnabled => false;
        }

        // The engine manager creates this policy for each shared receiver; it is internal to the server.
        private static IPolicy<IReceiverOperation> NewOperationPolicy()
        {
            Type type = typeof(GNSSEngineManager).Assembly.GetType("Brimeto.GNSSDirect.Server.Policies.OperationPolicy", true);
            return (IPolicy<IReceiverOperation>)Activator.CreateInstance(type, true);
        }

        private readonly Client requester = new Client("requester");
        private readonly Client other = new Client("other");

        private ReceiverChangeRequest<IReceiverOperation> NewReset()
        {
            var affected = new Dictionary<IGNSSEngineClient, IGNSSEngineClient> { { other, other } };
            return new ReceiverChangeRequest<IReceiverOperation>(requester, "receiver", affected,
                new ReceiverOperation(ReceiverOperationType.Reset, false), null);
        }

        [Fact]
        public void AllowedRequestIsHeldUntilEveryClientReleasesThenApplied()
        {
            using (IPolicy<IReceiverOperation> policy = NewOperationPolicy())
            {
                var asked = new List<Guid>();
                var resolved = new List<bool>();
                var held = 0;
                var applied = new List<IReceiverOperation>();
                var changed = 0;
                policy.UserPermissionRequired += r => asked.Add(r.Identifier);
                policy.Resolved += (r, allowed) => resolved.Add(allowed);
                policy.ChangeHeld += r => held++;
                policy.ApplyChange += op => applied.Add(op);
                policy.Changed += r => changed++;

                ReceiverChangeRequest<IReceiverOperation> request = NewReset();
                policy.ProcessRequest(request);
                Assert.Equal(new[] { request.Identifier }, asked);

                ReceiverChangeRequest<IReceiverOperation> shown = policy.GetRequestForUser(request.Identifier);
                Assert.Same(request, shown);
                Assert.Null(policy.GetRequestForUser(Guid.NewGuid()));
                policy.Allow(shown);
                Assert.Equal(new[] { true }, resolved);
                Assert.Equal(1, held);

                // A second request while the change is held is denied at once.
                policy.ProcessRequest(NewReset());
                Assert.Equal(new[] { true, false }, resolved);

                policy.ReleaseHold(request, other);
                Assert.Empty(applied);
                policy.ReleaseHold(request, requester);
                Assert.Same(request.Target, Assert.Single(applied));
                Assert.Equal(1, changed);
            }
        }

        [Fact]
        public void DeniedRequestIsNeverApplied()
        {
            using (IPolicy<IReceiverOperation> policy = NewOperationPolicy())
            {
                var resolved = new List<bool>();
                var applied = 0;
                policy.Resolved += (r, allowed) => resolved.Add(allowed);
                policy.ChangeHeld += r => applied++;
                policy.ApplyChange += op => applied++;

                ReceiverChangeRequest<IReceiverOperation> request = NewReset();
                policy.ProcessRequest(request);
                policy.Deny(policy.GetRequestForUser(request.Identifier));

                Assert.Equal(new[] { false }, resolved);
                Assert.Equal(0, applied);
                Assert.Null(policy.GetRequestForUser(request.Identifier));
            }
        }

        /// <summary>A receiver engine that never connects, as one whose licence check or link hangs.</summary>
        private sealed class Engine : GNSSEngineCoreBase, IGNSSEngine, IGNSSEngineConnection
        {
            public event ProtectedEventHandler<ConnectFailedReason> ConnectFailed;
            public override IReceiverConfiguration ReceiverConfiguration { get => _receiverConfiguration; set => _receiverConfiguration = value; }
            public void ApplyNMEAOutputSettings(INMEAOutputSettings settings) { }
            public void InstallOption(string optionKey) { }
            public void Reset() { }
            public void PowerDown() { }
            public void Connect(IConnection connection) { }
            public void Disconnect() { }
            public void Dispose() { }
        }

        private sealed class Factory : IConnectionFactory, ILicensedGNSSEngineFactory
        {
            public IEnumerable<string> SupportedSchemes => new[] { "test" };
            public string DefaultScheme => "test";
            public IConnection Create(Uri connectionUri) => new NetworkConnection("test");
            public IConnection Create(IDictionary<string, string> uriParameters) => new NetworkConnection("test");
            public Uri ToIdentifier(Uri connectionUri) => connectionUri;
            public Uri ToIdentifier(IDictionary<string, string> uriParameters) => null;
            public string FriendlyName(IDictionary<string, string> uriParameters) => "test";
            public void SetGNSSEngineClient(IGNSSEngineClient gnssEngineClient) { }
            IGNSSEngine ILicensedGNSSEngineFactory.Create(IDictionary<string, string> uriParameters) => new Engine();
            public void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters) { }
        }

        [Fact]
        public void LaterClientWhoseConnectRunsFirstConnectsTheSharedReceiver()
        {
            var configurationPolicy = (IPolicy<IReceiverConfiguration>)Activator.CreateInstance(
                typeof(GNSSEngineManager).Assembly.GetType("Brimeto.GNSSDirect.Server.Policies.ConfigurationPolicy", true), true);
            var factory = new Factory();
            using (var wrapper = new ShareableWrapper(factory, factory, true, configurationPolicy, NewOperationPolicy()))
            using (var acquired = new ManualResetEvent(false))
            {
                other.ReceiverConfiguration = new ReceiverConfiguration();
                wrapper.ConnectionAcquired += (client, configuration, connected) => { if (client == other) acquired.Set(); };
                wrapper.Register(requester, new Uri("test:x"), new Dictionary<string, string>());
                wrapper.Register(other, new Uri("test:x"), new Dictionary<string, string>());

                // The first client has not asked to connect yet; the second must not wait for it.
                wrapper.Connect(other);
                Assert.True(acquired.WaitOne(5000), "the second client's connect did not go on");
            }
        }

        [Fact]
        public void RequestNobodyAnswersIsDeniedAfterTheDeadline()
        {
            using (IPolicy<IReceiverOperation> policy = NewOperationPolicy())
            using (var denied = new ManualResetEvent(false))
            {
                var applied = 0;
                policy.Resolved += (r, allowed) => { if (!allowed) denied.Set(); };
                policy.ApplyChange += op => applied++;

                ReceiverChangeRequest<IReceiverOperation> request = NewReset();
                policy.ProcessRequest(request);

                Assert.True(denied.WaitOne(5000));
                Assert.Equal(0, applied);
                Assert.Null(policy.GetRequestForUser(request.Identifier));
            }
        }
    }
}

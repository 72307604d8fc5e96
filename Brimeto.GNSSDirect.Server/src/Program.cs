using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Connections;
using Brimeto.GalneNix.Connections.Empower;
using Brimeto.GalneNix.Connections.Network;
using Brimeto.GalneNix.Connections.Replay;
using Brimeto.GalneNix.Connections.Serial;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.Protocols;
using Brimeto.GalneNix.GNSS.System.Protocols.DCOL;
using Brimeto.GalneNix.GNSS.System.Protocols.UBX;
using TinyIoC;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// The program's start: builds the server from its parts, runs it until Ctrl+C or the end of
    /// its input, and hands user permission requests on to the UI invoker.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Authorize();

            using (GNSSEngineManager engineManager = CreateEngineManager(ConfigurationManager.AppSettings["GNSSDataFolder"]))
            using (ShareableAPIHost host = new ShareableAPIHost(engineManager, true))
            using (ManualResetEvent stop = new ManualResetEvent(false))
            {
                host.ServiceUriChanged += uri => Console.WriteLine("GNSS Direct server listening on " + uri);
                host.UserPermissionRequired += id => ThreadPool.QueueUserWorkItem(state => AskUser(engineManager, id));
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();

                host.Start();
                stop.WaitOne();
                host.Stop();
                Console.WriteLine("GNSS Direct server stopped");
            }
            return 0;
        }

        /// <summary>
        /// Hands the program's own authorization from its settings to the licence check; the
        /// server goes on unlicensed when it is refused.
        /// </summary>
        private static void Authorize()
        {
            try
            {
                AuthorizationManager.SetAuthorizationInfo(new AuthorizationInfo(
                    new Guid(ConfigurationManager.AppSettings["AppID"]),
                    ConfigurationManager.AppSettings["AppName"],
                    ConfigurationManager.AppSettings["AuthorizationKey"]));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Not licensed, going on without receivers: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps every connection scheme the code offers to the licensed engine factory, with
        /// sharing of a receiver permitted.
        /// </summary>
        public static GNSSEngineManager CreateEngineManager(string gnssDataFolder)
        {
            TinyIoCContainer container = new TinyIoCContainer();
            container.Register(new GNSSProtocolCollection { new DCOLProtocol(), new UBXProtocol() });

            var mapper = new SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool>(container);
            mapper.AddScheme(SerialConnectionFactory.Scheme, typeof(SerialConnectionFactory), typeof(LicensedDefaultGNSSEngineFactory), true);
            mapper.AddScheme(NetworkConnectionFactory.Scheme, typeof(NetworkConnectionFactory), typeof(LicensedDefaultGNSSEngineFactory), true);
            mapper.AddScheme(InternalReceiverConnectionFactory.Scheme, typeof(InternalReceiverConnectionFactory), typeof(LicensedDefaultGNSSEngineFactory), true);
            mapper.AddScheme(GNSSReplayConnectionFactory.Scheme, typeof(GNSSReplayConnectionFactory), typeof(LicensedDefaultGNSSEngineFactory), true);
            mapper.AddScheme(ModuleManagerConnectionFactory.Scheme, typeof(ModuleManagerConnectionFactory), typeof(LicensedDefaultGNSSEngineFactory), true);

            return new GNSSEngineManager(mapper) { GNSSDataFolder = gnssDataFolder };
        }

        /// <summary>
        /// Looks the request up, starts the UI invoker to ask the user, and allows or denies the
        /// request on the event that the invoker sets.
        /// </summary>
        private static void AskUser(GNSSEngineManager engineManager, Guid requestId)
        {
            var operation = engineManager.GetUserOperationRequest(requestId);
            if (operation != null)
            {
                var request = operation.Second;
                Ask("operation", request.Requestor, request.Receiver, OperationArgument(request),
                    () => operation.First.Allow(request), () => operation.First.Deny(request));
                return;
            }

            var configuration = engineManager.GetUserConfigurationRequest(requestId);
            if (configuration != null)
            {
                var request = configuration.Second;
                string affected = string.Join(" ", request.AffectedApplications.Keys.Select(client => "\"" + client.AuthorizationInfo.AppName + "\""));
                Ask("config", request.Requestor, request.Receiver, affected,
                    () => configuration.First.Allow(request), () => configuration.First.Deny(request));
            }
        }

        private static string OperationArgument(ReceiverChangeRequest<IReceiverOperation> request)
        {
            switch (request.Target.Operation)
            {
                case ReceiverOperationType.InstallOption: return "installoption";
                case ReceiverOperationType.PowerDown: return "powerdown";
                case ReceiverOperationType.Reset: return "reset";
                default: return request.Target.Affects(request.ConnectedPort) ? "nmeaonconnectedport" : "nmea";
            }
        }

        /// <summary>
        /// Creates the allow and deny events, runs the UI invoker and waits for one of them; an
        /// invoker that cannot start or ends without an answer denies.
        /// </summary>
        private static void Ask(string command, string requestor, string receiver, string rest, Action allow, Action deny)
        {
            Guid allowId = Guid.NewGuid();
            Guid denyId = Guid.NewGuid();
            using (var allowEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + allowId))
            using (var denyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\" + denyId))
            {
                int answer = WaitHandle.WaitTimeout;
                try
                {
                    string arguments = string.Format("{0} \"{1}\" \"{2}\" {3} {4} {5}", command, requestor, receiver, allowId, denyId, rest);
                    using (Process invoker = Process.Start(ConfigurationManager.AppSettings["UIInvokerPath"], arguments))
                    {
                        while (answer == WaitHandle.WaitTimeout && !invoker.HasExited)
                            answer = WaitHandle.WaitAny(new WaitHandle[] { allowEvent, denyEvent }, 1000);
                    }
                }
                catch (Exception ex)
                {
                    Log.Instance(typeof(Program)).Error("The UI invoker could not be run", ex);
                }

                if (answer == WaitHandle.WaitTimeout)
                    answer = WaitHandle.WaitAny(new WaitHandle[] { allowEvent, denyEvent }, 0);
                if (answer == 0)
                    allow();
                else
                    deny();
            }
        }
    }
}

/*
 * Connects a GNSS receiver to an internet correction server and passes the received correction
 * bytes on to subscribers. A caller picks a server kind through one of the Configure methods. That
 * configuration is moved onto the single work-queue thread and only stores the profile and marks a
 * start as pending. The real connect happens when the next usable position solution reaches
 * OnPositionSolutionReceived, which queues OnConnectionParametersChanged with that position.
 * Direct servers are opened at once; NTRIP servers get a source connection request; RTX first
 * downloads a source table, picks the entry for the mount point, then sends the connection request
 * from that callback. Once connected, buffers go out through DataBufferReceived and status
 * snapshots through StatusReceived, and positions are sent back as NMEA when the source needs
 * them. Watchdog expiry, connection-closed and internet-state events tear the connection down and
 * re-mark the pending start, so a later position reconnects.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.GNSS;
using Brimeto.GalneNix.GNSS.Core;
using Brimeto.GalneNix.GNSS.Core.CorrectionEngine;
using Brimeto.GalneNix.GNSS.Core.Data;
using static Brimeto.GalneNix.GNSS.Core.Data.Augmentation;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.Corrections;

namespace Brimeto.GalneNix.GNSS.Corrections
{
	/// <summary>
	/// Class that handles GNSS correction engine like connection with Internet.
	/// This class serves as entry point for the InternetCorrectionEngine
	/// </summary>
	public class InternetCorrectionEngine :
		ICorrectionEngine,
		IDisposable
	{
	#region Private fields

		/// <summary>
		/// Mount point used for RTX when the caller gives none, and again as the fallback when a
		/// source table is searched with an empty mount point.
		/// </summary>
		private const String DefaultMountPoint = "RTXIP";
		/// <summary>
		/// Delay in milliseconds of the one-shot watchdog: 10000 means a reconnect is attempted 10
		/// seconds after a failed connect or a dropped connection.
		/// </summary>
		private const int DataReceivedTimeOut = 10000;
		private const int ConnectionIdleTimeout = 60000;

		/// <summary>
		/// Backing delegates for the two public events, raised through Publish.
		/// </summary>
		private ProtectedEventHandler<byte[]> m_dataBufferReceived;
		private ProtectedEventHandler<Status> m_statusReceived;
		/// <summary>
		/// The "Internet" queue runs configuration changes, connects, close handling and watchdog
		/// expiry one at a time; handlers called on other threads re-enqueue themselves here.
		/// </summary>
		private WorkQueue m_workQueue;
		/// <summary>
		/// Current profile; null means nothing is configured. Methods copy it into a local first
		/// because the queue thread can replace it while other threads read it.
		/// </summary>
		private ConnectionProfile m_serverConfiguration;
		private NTRIPSourceConnectionRequest m_ntripConnectionRequest;
		private NTRIPSourceTableRequest m_ntripSourceTableRequest;
		/// <summary>
		/// Started when a connection succeeds; its elapsed seconds become Status.TimeConnected.
		/// </summary>
		private Stopwatch m_connectionTimer;
		/// <summary>
		/// Running byte count for the current session; DisconnectConnection sets it back to 0.
		/// </summary>
		private long m_totalBytesReceived;
		private IInternetState m_internetState;
		/// <summary>
		/// Most recent position with differential or RTK corrections, which later position
		/// solutions without corrections are replaced by; this same object is modified in place
		/// when that happens.
		/// </summary>
		private IPositionSolution m_lastPositionSolution;
		/// <summary>
		/// Position handed to the connect step; OnNTRIPServerConnected sends it once the NTRIP
		/// callback arrives, which happens after the connect method has stored it.
		/// </summary>
		private IPositionSolution m_startPositionSolution;
		/// <summary>
		/// While set, the next usable position queues a connect. Configuration, internet coming
		/// back and watchdog expiry set it; queuing the connect and DisconnectConnection clear it.
		/// </summary>
		private bool m_isPendingStartCoordinatesUpdate;
		/// <summary>
		/// Manual-reset event on which the NTRIP and RTX connect steps block for up to 1000 ms; the
		/// request callbacks set it to end the wait early.
		/// </summary>
		private EventWaitHandle m_connectionWaitEvent;
		private Timer m_watchdogTimer;
		/// <summary>
		/// Set when an NTRIP profile has no source table entry; the watchdog then does not retry
		/// until a new configuration clears it.
		/// </summary>
		private bool m_isConfigurationInvalid;
		/// <summary>
		/// Ensures the NoConnection status for "no usable position yet" is published only once per
		/// configuration.
		/// </summary>
		private bool m_isServerNotified;
		/// <summary>
		/// Throttles position sends while the solution is augmented: a send happens only after more
		/// than 1000 ms on this stopwatch, which restarts after each send.
		/// </summary>
		private Stopwatch m_augmentationTimer;
		private bool m_isApplicationSuspended;
		/// <summary>
		/// Whether position solutions are sent to the server as NMEA at all; chosen by
		/// UpdateServerConfiguration from the source base type and source table entry.
		/// </summary>
		private bool m_sendNMEAAlways;
		private INetworkConnectionFactory m_communicationFactory;

	#endregion

	#region Public classes

		/// <summary>
		/// Internet correction engine status class
		/// </summary>
		public class Status
		{
			/// <summary>
			/// The Internet server type
			/// </summary>
			public InternetServerType Server
			{
				get;
				private set;
			}

			/// <summary>
			/// Flag to indicate whether the engine is currently connected to the Internet or not
			/// </summary>
			public bool IsConnected
			{
				get;
				private set;
			}

			/// <summary>
			/// The connection error state of the engine.
			/// </summary>
			public InternetConnectionError ConnectionError
			{
				get;
				private set;
			}

			/// <summary>
			/// The number of bytes received over the life of the connection
			/// </summary>
			public long BytesReceived
			{
				// Zero unless the engine is running and a session timer exists when the status is
				// built.
				get;
				private set;
			}

			/// <summary>
			/// The number of seconds for which the connection has been alive
			/// </summary>
			public long TimeConnected
			{
				// Whole seconds, truncated from the session stopwatch; 0 when the engine is not
				// running.
				get;
				private set;
			}

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="server"></param>
			/// <param name="isConnected"></param>
			/// <param name="connectionError"></param>
			/// <param name="bytesReceived"></param>
			/// <param name="timeConnected"></param>
			public Status(
				InternetServerType server,
				bool isConnected,
				InternetConnectionError connectionError,
				long bytesReceived,
				long timeConnected)
			{
				this.Server = server;
				this.IsConnected = isConnected;
				this.ConnectionError = connectionError;
				this.BytesReceived = bytesReceived;
				this.TimeConnected = timeConnected;
			}
		}

	#endregion

	#region Private classes

		/// <summary>
		/// Bundles the server kind, the connection and the NTRIP details for one configuration. The
		/// profile owns its connection: disposing the profile closes and disposes it.
		/// </summary>
		private class ConnectionProfile : IDisposable
		{
			#region Configuration information

			public InternetServerType ServerType
			{
				get;
				set;
			}

			public INetworkConnection Connection
			{
				get;
				set;
			}

			public SourceBaseType SourceBase
			{
				get;
				set;
			}

			public NTRIPSourceTableEntry SourceTableEntry
			{
				get;
				set;
			}

			public String UserName
			{
				get;
				set;
			}

			public String Password
			{
				get;
				set;
			}

			#endregion

			#region Constructors

			/// <summary>
			/// Profile without a connection, used by ConfigureNone.
			/// </summary>
			public ConnectionProfile(
				InternetServerType serverType)
				: this(
					null,
					serverType,
					SourceBaseType.Auto,
					null,
					null,
					null)
			{
			}

			/// <summary>
			/// RTX profile: base type Auto and no credentials, and a null or empty mount point
			/// becomes DefaultMountPoint, e.g. "" gives the default while "ABC" is kept.
			/// </summary>
			public ConnectionProfile(
				INetworkConnection connection,
				String mountPoint)
			{
				ServerType = InternetServerType.RTX;
				Connection = connection;
				SourceBase = SourceBaseType.Auto;
				SourceTableEntry = new NTRIPSourceTableEntry
				{
					MountPoint = String.IsNullOrEmpty(mountPoint) ? InternetCorrectionEngine.DefaultMountPoint : mountPoint
				};

				UserName = null;
				Password = null;
			}

			public ConnectionProfile(
				INetworkConnection connection,
				InternetServerType serverType)
				: this(
					connection,
					serverType,
					SourceBaseType.Auto,
					null,
					null,
					null)
			{
			}

			public ConnectionProfile(
				INetworkConnection connection,
				InternetServerType serverType,
				SourceBaseType baseType)
				: this(
					connection,
					serverType,
					baseType,
					null,
					null,
					null)
			{
			}

			public ConnectionProfile(
				INetworkConnection connection,
				InternetServerType serverType,
				SourceBaseType baseType,
				NTRIPSourceTableEntry ntripEntry,
				String userName,
				String password)
			{
				ServerType = serverType;
				Connection = connection;
				SourceBase = baseType;
				SourceTableEntry = ntripEntry;
				UserName = userName;
				Password = password;
			}

			#endregion

			#region IDisposable

			/// <summary>
			/// Connection is cleared before it is shut down, so a second Dispose finds null and
			/// does nothing; shutdown order is Close, Disconnect, then Dispose.
			/// </summary>
			public void Dispose()
			{
				var connection = Connection;
				Connection = null;

				if (connection != null)
				{
					connection.Close();
					connection.Disconnect();
					connection.Dispose();
				}
			}

			#endregion
		}

		/// <summary>
		/// Holds the mount point for the predicate passed to Enumerable.Single; the match is an
		/// exact, case-sensitive string compare.
		/// </summary>
		private sealed class MountPointFilter
		{
			public String mountPoint;

			public bool MatchesMountPoint(NTRIPSourceTableEntry entry)
			{
				return entry.MountPoint == mountPoint;
			}
		}

	#endregion

	#region Protected events

		/// <summary>
		/// Raised with each raw buffer that arrives on the bound connection, before the matching
		/// NoError status is published.
		/// </summary>
		public event ProtectedEventHandler<byte[]> DataBufferReceived
		{
			add { m_dataBufferReceived += value; }
			remove { m_dataBufferReceived -= value; }
		}


		/// <summary>
		/// Raised with a new snapshot on every failure, every disconnect and after every received
		/// buffer.
		/// </summary>
		public event ProtectedEventHandler<Status> StatusReceived
		{
			add { m_statusReceived += value; }
			remove { m_statusReceived -= value; }
		}

	#endregion

	#region Public properties

		/// <summary>
		/// Assigning a new state object moves the StateChanged subscription from the old object to
		/// the new one. While no state object exists, the connect steps skip their Established
		/// check and try anyway.
		/// </summary>
		public IInternetState InternetState
		{
			get { return m_internetState; }
			set
			{
				if (m_internetState != null)
				{
					m_internetState.StateChanged -= OnInternetStateChanged;
				}

				if (value != null)
				{
					m_internetState = value;

					m_internetState.StateChanged += OnInternetStateChanged;
				}
			}
		}

	#endregion

	#region Private properties

		/// <summary>
		/// True only when a profile of a kind other than None is set, the engine is not suspended,
		/// and the profile's connection exists and reports IsOpen.
		/// </summary>
		private Boolean IsRunning
		{
			get
			{
				var currentConfiguration = m_serverConfiguration;

				if ((currentConfiguration == null)
					|| (currentConfiguration.ServerType == InternetServerType.None))
				{
					return false;
				}

				var currentConnection = currentConfiguration.Connection;

				if (IsApplicationSuspended)
				{
					return false;
				}

				if ((currentConnection == null)
					|| !currentConnection.IsOpen)
				{
					return false;
				}

				return true;
			}
		}

		private Boolean IsApplicationSuspended
		{
			get { return m_isApplicationSuspended; }
			set { m_isApplicationSuspended = value; }
		}

		private Boolean SendNMEAAlways
		{
			get { return m_sendNMEAAlways; }
			set { m_sendNMEAAlways = value; }
		}

		private INetworkConnectionFactory CommunicationFactory
		{
			get { return m_communicationFactory; }
			set { m_communicationFactory = value; }
		}

	#endregion

	#region Constructors

		/// <summary>
		/// The factory builds the connections used by the Configure methods. No connection is made
		/// here; the work queue is started so configuration calls have a thread to run on.
		/// </summary>
		public InternetCorrectionEngine(INetworkConnectionFactory connectionFactory)
		{
			CommunicationFactory = connectionFactory;
			IsApplicationSuspended = false;
			SendNMEAAlways = false;

			m_workQueue = new WorkQueue("Internet");
			m_serverConfiguration = null;

			if (!m_workQueue.IsStarted)
			{
				m_workQueue.Start();
			}
		}

	#endregion

	#region Public methods

		/// <summary>
		/// Goes through the normal configuration path; when the pending connect later runs, the
		/// None branch only stops the watchdog.
		/// </summary>
		public void ConfigureNone()
		{
			SetServerConfiguration(new ConnectionProfile(InternetServerType.None));
		}

		/// <summary>
		///  This method sets up configuration to connect to Internet correction server and provide corrections.
		/// </summary>
		/// <param name="connectionUri">URI to which the connection needs to connect to.</param>
		/// <param name="sourceBase">The base to which the connection needs to connect to.</param>
		/// <exception cref="System.ArgumentException">connecitonUri cannot be NULL</exception>
		public void ConfigureDirect(
			Uri connectionUri,
			SourceBaseType sourceBase)
		{
			if (connectionUri == null)
			{
				throw new ArgumentNullException();
			}

			// The connection object is created now but is only opened when a position solution
			// triggers the connect.
			var connection = CommunicationFactory.CreateSpecific(connectionUri, false);

			SetServerConfiguration(new ConnectionProfile(connection, InternetServerType.Direct, sourceBase));
		}

		/// <summary>
		/// Configures the Internet correction engine for the NTRIP correction service
		/// in the specified manner.
		/// </summary>
		/// <param name="connectionUri">
		/// The connection URI
		/// </param>
		/// <param name="sourceBase">
		/// Source base to use for the NTRIP Client
		/// </param>
		/// <param name="ntripSourceEntry">
		/// NTRIP source entry indicating specific correction stream. This object contains
		/// information related to mount-point, RMC mode, etc
		/// </param>
		/// <param name="userName">
		/// User name for the NTRIP service
		/// </param>
		/// <param name="password">
		/// Password for the NTRIP service
		/// </param>
		public void ConfigureNTRIP(
			Uri connectionUri,
			SourceBaseType sourceBase,
			NTRIPSourceTableEntry ntripSourceEntry,
			String userName,
			String password)
		{
			if (connectionUri == null)
			{
				throw new ArgumentNullException();
			}

			// Host names are compared case-insensitively, so an NTRIP configuration aimed at the
			// RTX host is refused; that host must be used through ConfigureRTX.
			if (String.Compare(connectionUri.DnsSafeHost, s_RtxConnectionUri.DnsSafeHost, true) == 0)
			{
				throw new InvalidOperationException("Cannot set RTX server as user-defined NTRIP connection");
			}

			var connection = CommunicationFactory.CreateSpecific(connectionUri, false);

			SetServerConfiguration(
				new ConnectionProfile(
					connection,
					InternetServerType.NTRIP,
					sourceBase,
					ntripSourceEntry,
					userName,
					password));
		}

		/// <summary>
		/// RTX with the default mount point; the connection always targets the fixed RTX server
		/// address.
		/// </summary>
		public void ConfigureRTX()
		{
			SetServerConfiguration(
				new ConnectionProfile(
					CommunicationFactory.CreateSpecific(s_RtxConnectionUri, false),
					DefaultMountPoint));
		}

		/// <summary>
		/// A null or empty mount point is replaced with DefaultMountPoint by the profile
		/// constructor.
		/// </summary>
		public void ConfigureRTX(String mountPoint)
		{
			SetServerConfiguration(
				new ConnectionProfile(
					CommunicationFactory.CreateSpecific(s_RtxConnectionUri, false),
					mountPoint));
		}

		/// <summary>
		/// Drives connecting and position reporting. Each call either queues the pending connect
		/// or, when running, may send the position to the server. Positions without corrections are
		/// replaced by the last corrected one so the server still gets a position.
		/// </summary>
		public void OnPositionSolutionReceived(
			IPositionSolution positionSolution)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat(
				"PositionSolution Received : {0}",
				positionSolution);

			// Nothing is done while suspended, which Dispose also sets.
			if (m_isApplicationSuspended)
			{
				return;
			}

			var serverConfiguration = m_serverConfiguration;

			if ((serverConfiguration == null)
				|| (serverConfiguration.ServerType == InternetServerType.None))
			{
				return;
			}

			// Only differential-correction or RTK fixes count as usable positions.
			var isPositionAvailable = (positionSolution.SolutionMode == PositionSolutionModeType.DifferentialCorrections)
				|| (positionSolution.SolutionMode == PositionSolutionModeType.RTK);

			if (!isPositionAvailable)
			{
				// Example: the last corrected fix has week 2200, TOW 100000 ms and the new fix has
				// week 2200, TOW 101000 ms, so the last position is reused with the newer time. If
				// the week differs, the time is not later or the new time is null, the last epoch
				// is advanced by 2 seconds instead.
				if (m_lastPositionSolution != null)
				{
					if ((positionSolution.WeekTime != null)
						&& (positionSolution.WeekTime.Week == m_lastPositionSolution.WeekTime.Week)
						&& (positionSolution.WeekTime.TimeOfWeekMS > m_lastPositionSolution.WeekTime.TimeOfWeekMS))
					{
						var weekTimeBackup = positionSolution.WeekTime;
						positionSolution = m_lastPositionSolution;
						positionSolution.WeekTime = weekTimeBackup;

						Log.Instance<InternetCorrectionEngine>(this).Debug("Using received position solution time as base, since its more up-to-date");
					}
					else
					{
						positionSolution = m_lastPositionSolution;
						positionSolution.WeekTime = GPSDateTime.FromUTC(m_lastPositionSolution.WeekTime.ToUTC().AddSeconds(2.0));

						Log.Instance<InternetCorrectionEngine>(this).Debug("Advancing 2 seconds from last position solution epoch time");
					}

					isPositionAvailable = true;
				}
			}
			else
			{
				Log.Instance<InternetCorrectionEngine>(this).Debug("Ignore check, since received position is with correctors");
			}

			// While a connect is waiting for a first usable position, subscribers are told
			// NoConnection once per configuration.
			if (m_isPendingStartCoordinatesUpdate
				&& !isPositionAvailable
				&& !m_isServerNotified)
			{
				OnConnectionFailure(InternetConnectionError.NoConnection);
				m_isServerNotified = true;
			}

			if (!isPositionAvailable)
			{
				Log.Instance<InternetCorrectionEngine>(this).Debug("Internet correction engine not connected");

				return;
			}

			Log.Instance<InternetCorrectionEngine>(this).Debug("Received position solution, epoch time is " + positionSolution.WeekTime.ToUTC());

			// Cap HDOP to 2.0
			positionSolution.DOPInfo.HDOP = Math.Min(positionSolution.DOPInfo.HDOP, 2.0);

			// From here on this instance is the one substituted for later fixes without
			// corrections, including the capped HDOP.
			m_lastPositionSolution = positionSolution;

			// The connect step is queued with the current profile and this position; nothing is
			// sent here, because the connect method sends the first position itself.
			if (m_isPendingStartCoordinatesUpdate)
			{
				Log.Instance<InternetCorrectionEngine>(this).Debug("Queuing UpdateConnectionParameters command for processing");

				m_isPendingStartCoordinatesUpdate = false;

				m_workQueue.Enqueue<ConnectionProfile, IPositionSolution>(
					OnConnectionParametersChanged,
					serverConfiguration,
					positionSolution);
			}
			else
			{
				if (m_lastPositionSolution.Augmentation.Solution != positionSolution.Augmentation.Solution)
				{
					if (m_augmentationTimer != null)
					{
						m_augmentationTimer.Stop();
					}

					m_augmentationTimer = null;
				}

				// The throttle stopwatch runs only for augmented solutions; standalone solutions
				// leave it null, so each is eligible to send.
				if ((positionSolution.Augmentation.Solution != SolutionType.StandAlone)
					&& m_augmentationTimer == null)
				{
					m_augmentationTimer = new Stopwatch();
					m_augmentationTimer.Start();
				}

				// Example for augmented fixes every 500 ms: the stopwatch starts at 0 without
				// sending, the check needs strictly more than 1000 ms, so sends happen at about
				// 1500 ms, 3000 ms and so on, each followed by a restart.
				if ((IsRunning)
					&& ((m_augmentationTimer == null) || (m_augmentationTimer.ElapsedMilliseconds > 1000)))
				{
					var currentServerConfiguration = m_serverConfiguration;
					INetworkConnection currentConnection = null;

					if (currentServerConfiguration != null)
					{
						currentConnection = currentServerConfiguration.Connection;
					}

					if (currentConnection != null)
					{
						// SendPositionSolution still drops the position when SendNMEAAlways is
						// false.
						SendPositionSolution(currentConnection, positionSolution);
					}

					if (m_augmentationTimer != null)
					{
						m_augmentationTimer.Stop();
						m_augmentationTimer.Reset();
						m_augmentationTimer.Start();
					}
				}
			}
		}

		/// <summary>
		/// Suspension is set first so position, configuration, state and watchdog handlers return
		/// early while teardown runs.
		/// </summary>
		public void Dispose()
		{
			Log.Instance<InternetCorrectionEngine>(this).Trace("Dispose()");

			m_isApplicationSuspended = true;

			OnDispose(true);

			System.GC.SuppressFinalize(this);
		}

	#endregion

	#region Private methods

		/// <summary>
		/// Runs only on the queue thread and re-enqueues itself when called elsewhere. It unbinds
		/// and disposes the old profile and its connection, stops the watchdog, then stores the new
		/// profile with a pending start. The connect itself waits for the next usable position.
		/// </summary>
		private void SetServerConfiguration(ConnectionProfile serverConfiguration)
		{
			if (m_isApplicationSuspended)
			{
				return;
			}

			var isOnEngineThread = m_workQueue.IsOnWorkQueueThread;

			if (!isOnEngineThread)
			{
				m_workQueue.Enqueue(
					SetServerConfiguration,
					serverConfiguration);

				return;
			}

			try
			{
				INetworkConnection connection = null;

				// Disposing the old profile closes, disconnects and disposes its connection;
				// unbinding first keeps that connection from raising more events into this engine.
				using (var oldConfiguration = m_serverConfiguration)
				{
					m_serverConfiguration = null;

					if (oldConfiguration != null)
					{
						// Note: This is a must, since the old connection must not receive any more events
						UnbindConnectionEvents(connection = oldConfiguration.Connection);
					}
				}
			}
			catch (Exception exception)
			{
				Log.Instance<InternetCorrectionEngine>(this).Error(exception.Message, exception);
			}

			StopWatchdogTimer();

			Log.Instance<InternetCorrectionEngine>(this).Debug("Target connection set to : NONE");

			// DisconnectConnection runs with the profile already cleared, so no status is
			// published for this reset.
			if (serverConfiguration == null)
			{
				Log.Instance<InternetCorrectionEngine>(this).Debug("Reset Configuration");
				DisconnectConnection(InternetConnectionError.NoError);
			}
			else if (IsRunning && Equals(m_serverConfiguration, serverConfiguration))
			{
				Log.Instance<InternetCorrectionEngine>(this).Debug("Connection already set, and using the same connection parameters, so not requeuing the command");
			}
			else
			{
				// A fresh configuration starts with NMEA off, no failure notice sent yet and any
				// earlier invalid-configuration block lifted.
				SendNMEAAlways = false;
				m_isServerNotified = false;
				m_isConfigurationInvalid = false;

				m_serverConfiguration = serverConfiguration;
				m_isPendingStartCoordinatesUpdate = true;

				// RTX always uses Auto, so whether positions are sent follows the RequiresPosition
				// flag of the source table entry chosen later.
				if (m_serverConfiguration.ServerType == InternetServerType.RTX)
				{
					m_serverConfiguration.SourceBase = SourceBaseType.Auto;
				}
			}
		}

		/// <summary>
		/// Sets SendNMEAAlways: SingleBase and VRS always send, Auto sends only when the entry is
		/// non-null and requires a position, and Direct calls with null so Auto means no sending.
		/// Any other base type means no sending.
		/// </summary>
		private void UpdateServerConfiguration(NTRIPSourceTableEntry sourceTableEntry)
		{
			var sendNMEAAlways = false;

			switch (m_serverConfiguration.SourceBase)
			{
			case SourceBaseType.Auto:
				if ((sourceTableEntry != null)
					&& sourceTableEntry.RequiresPosition)
				{
					sendNMEAAlways = true;
					Log.Instance<InternetCorrectionEngine>(this).Debug("Source table entry requires position, position solutions will be sent to the server");
				}
				else
				{
					Log.Instance<InternetCorrectionEngine>(this).Debug("Source table entry does not require position, position solutions will not be sent to the server");
				}
				break;

			case SourceBaseType.SingleBase:
				sendNMEAAlways = true;
				Log.Instance<InternetCorrectionEngine>(this).Debug("Single base source selected, position solutions will be sent to the server");
				break;

			case SourceBaseType.VRS:
				sendNMEAAlways = true;
				Log.Instance<InternetCorrectionEngine>(this).Debug("VRS source selected, position solutions will be sent to the server");
				break;

			default:
				Log.Instance<InternetCorrectionEngine>(this).Debug("Unknown source base type, position solutions will not be sent to the server");
				break;
			}

			SendNMEAAlways = sendNMEAAlways;
		}

		/// <summary>
		/// Runs on the queue thread. It closes any current connection, reinstalls the queued
		/// profile, then dispatches on the server kind.
		/// </summary>
		private void OnConnectionParametersChanged(ConnectionProfile serverConfiguration, IPositionSolution positionSolution)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat(
				"OnConnectionParametersChanged Received : {0}",
				serverConfiguration);

			Log.Instance<InternetCorrectionEngine>(this).Debug("Queuing ProcessConnection command for processing");

			// DisconnectConnection keeps the connection object in the profile, so the same
			// connection is reopened by the branch below.
			DisconnectConnection(InternetConnectionError.NoError);

			m_serverConfiguration = serverConfiguration;

			Log.Instance<InternetCorrectionEngine>(this).Debug("Processing connection parameters");

			switch (serverConfiguration.ServerType)
			{
			case InternetServerType.None:
				StopWatchdogTimer();
				break;

			case InternetServerType.Direct:
				ConnectToDirectServer(serverConfiguration, positionSolution);
				break;

			case InternetServerType.NTRIP:
				ConnectToEmbeddedNTRIPServer(serverConfiguration, positionSolution);
				break;

			case InternetServerType.RTX:
				ConnectToRTXServer(serverConfiguration, positionSolution);
				break;
			}
		}

		/// <summary>
		/// Publishes the status first, while the session timer and byte count still describe the
		/// ending session. It then stops the timer, unbinds, and closes and disconnects the
		/// connection without disposing it so it can be reopened. The pending start is also cleared
		/// here, so callers that want a reconnect set it again afterwards.
		/// </summary>
		private void DisconnectConnection(InternetConnectionError lastError)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("DisconnectConnection : {0}", lastError);

			m_isPendingStartCoordinatesUpdate = false;

			OnConnectionFailure(lastError);

			var connectionTimer = m_connectionTimer;
			m_connectionTimer = null;

			if (connectionTimer != null)
			{
				connectionTimer.Stop();
				connectionTimer.Reset();
			}

			var serverConfiguration = m_serverConfiguration;
			var connection = serverConfiguration != null ? serverConfiguration.Connection : null;

			if (connection != null)
			{
				UnbindConnectionEvents(connection);

				connection.Close();
				connection.Disconnect();
			}

			m_totalBytesReceived = 0;

			SendNMEAAlways = false;

			log.Debug("Connection closed");
		}

		/// <summary>
		/// Connects to a plain stream server. It needs a profile and a position, the engine must
		/// not be suspended, and any internet state must be Established. It then opens the
		/// connection, binds its events, starts the session timer, applies the NMEA rule for no
		/// source entry and sends the first position.
		/// </summary>
		private void ConnectToDirectServer(ConnectionProfile serverConfiguration, IPositionSolution positionSolution)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("ConnectToDirectServer()", serverConfiguration);

			if (serverConfiguration == null)
			{
				return;
			}

			if (positionSolution == null)
			{
				return;
			}

			if (m_isApplicationSuspended)
			{
				return;
			}

			log.Debug("Connecting to direct server");

			var connectionState = m_internetState;

			if ((connectionState != null)
				&& !connectionState.Established)
			{
				OnConnectionFailure(InternetConnectionError.NoConnection);
				log.Debug("CONNECT_TO_DIRECT_SERVER - Cannot connect at this point since internet connection state has not been established yet");

				return;
			}

			var connection = serverConfiguration.Connection;

			try
			{
				// When Open returns false, ConnectionFailed is published and the watchdog retries
				// 10 seconds later.
				if (!connection.Open())
				{
					OnConnectionFailure(InternetConnectionError.ConnectionFailed);
					log.Debug("Connection could not be established");

					StartWatchdogTimer();

					return;
				}

				// 60 * 1000 gives a 60-second idle timeout; an Idle status is later handled in
				// OnConnectionStatusChanged as a close from the server side.
				connection.Settings.IdleTimeout = 60 * 1000;
			}
			catch (Exception exception)
			{
				OnConnectionFailure(InternetConnectionError.ConnectionFailed);

				log.Error(exception.Message, exception);
				log.Debug("Connection could not be established");

				StartWatchdogTimer();
			}

			try
			{
				BindConnectionEvents(connection);

				m_connectionTimer = new Stopwatch();
				m_connectionTimer.Start();

				UpdateServerConfiguration(null);
				SendPositionSolution(connection, positionSolution);

				log.Debug("Connection Successfully Established");
			}
			catch (Exception exception)
			{
				// A failure while binding or sending publishes ConnectionFailed and closes an open
				// connection; no watchdog is started on this path.
				OnConnectionFailure(InternetConnectionError.ConnectionFailed);

				log.Error(exception.Message, exception);

				if ((connection != null) && connection.IsOpen)
				{
					connection.Close();
					connection.Disconnect();
				}
			}
		}

		/// <summary>
		/// Connects to a user-defined NTRIP caster by starting a source connection request on the
		/// profile's connection with its mount point and credentials. It then waits up to a second
		/// for OnNTRIPServerConnected or OnNTRIPRequestCompleted.
		/// </summary>
		private void ConnectToEmbeddedNTRIPServer(ConnectionProfile serverConfiguration, IPositionSolution positionSolution)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("ConnectToEmbeddedNTRIPServer()", serverConfiguration);

			if (serverConfiguration == null)
			{
				return;
			}

			if (positionSolution == null)
			{
				return;
			}

			if (m_isApplicationSuspended)
			{
				return;
			}

			log.Debug("Connecting to NTRIP server");

			var connection = serverConfiguration.Connection;

			// Without a source table entry there is no mount point. The configuration is marked
			// invalid, InvalidMountPoint is published and the watchdog will not retry.
			if (serverConfiguration.SourceTableEntry == null)
			{
				log.Debug("NTRIP source table entry not set, cannot connect to NTRIP server");

				m_isConfigurationInvalid = true;
				OnConnectionFailure(InternetConnectionError.InvalidMountPoint);

				return;
			}

			var internetState = InternetState;

			if ((internetState != null)
				&& !internetState.Established)
			{
				OnConnectionFailure(InternetConnectionError.NoConnection);
				log.Debug("CONNECT_TO_EMBEDDED_NTRIP_SERVER - Cannot connect at this point since internet connection state has not been established yet");

				return;
			}

			try
			{
				// One event is reused across attempts; Reset stops a Set left over from an earlier
				// attempt from ending this wait at once.
				if (m_connectionWaitEvent == null)
				{
					m_connectionWaitEvent = new ManualResetEvent(false);
				}
				else
				{
					m_connectionWaitEvent.Reset();
				}

				// A new request per attempt. Its handlers are removed in OnNTRIPRequestCompleted,
				// or just below when Start fails.
				m_ntripConnectionRequest = new NTRIPSourceConnectionRequest();
				m_ntripConnectionRequest.SourceConnectionReceived += OnNTRIPServerConnected;
				m_ntripConnectionRequest.HTTPStatusReceived += OnHTTPStatusReceived;
				m_ntripConnectionRequest.RequestCompleted += OnNTRIPRequestCompleted;

				// The NMEA rule is decided before Start so that the first position sent from the
				// connected callback follows it.
				UpdateServerConfiguration(serverConfiguration.SourceTableEntry);

				m_startPositionSolution = positionSolution;

				if (m_ntripConnectionRequest.Start(
						connection,
						serverConfiguration.SourceTableEntry.MountPoint,
						serverConfiguration.UserName,
						serverConfiguration.Password))
				{
					// Blocks the queue thread for at most 1000 ms; if the connection is still not
					// running afterwards, the watchdog below schedules a retry.
					m_connectionWaitEvent.WaitOne(      // Wait for the connection setup to happen
						1000,
						false);
				}
				else
				{
					m_ntripConnectionRequest.RequestCompleted -= OnNTRIPRequestCompleted;
					m_ntripConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
					m_ntripConnectionRequest.SourceConnectionReceived -= OnNTRIPServerConnected;

					OnConnectionFailure(InternetConnectionError.NoConnection);

					log.Debug("Connection could not be established");
				}

				if (!IsRunning)
				{
					log.DebugFormat("NTRIP Server connection is not running, starting watch-dog timer");

					StartWatchdogTimer();
				}
			}
			catch (Exception exception)
			{
				log.DebugFormat("Error while connecting to NTRIP Server");

				log.Error(exception.Message, exception);
			}
		}

		/// <summary>
		/// RTX needs two round trips on the same connection. This method sends a source table
		/// request; OnNTRIPSourceTableReceived then picks the mount point entry and sends the
		/// connection request without credentials.
		/// </summary>
		private void ConnectToRTXServer(ConnectionProfile serverConfiguration, IPositionSolution positionSolution)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("ConnectToRTXServer()", serverConfiguration);

			if (serverConfiguration == null)
			{
				return;
			}

			if (positionSolution == null)
			{
				return;
			}

			if (m_isApplicationSuspended)
			{
				return;
			}

			log.Debug("Connecting to RTX server");

			var internetState = InternetState;

			if ((internetState != null)
				&& !internetState.Established)
			{
				OnConnectionFailure(InternetConnectionError.NoConnection);
				log.Debug("CONNECT_TO_RTX_SERVER - Cannot connect at this point since internet connection state has not been established yet");

				return;
			}

			try
			{
				if (m_connectionWaitEvent == null)
				{
					m_connectionWaitEvent = new ManualResetEvent(false);
				}
				else
				{
					m_connectionWaitEvent.Reset();
				}

				// The handlers are removed again in OnNTRIPSourceTableRequestCompleted, or below
				// when Start fails.
				m_ntripSourceTableRequest = new NTRIPSourceTableRequest();
				m_ntripSourceTableRequest.SourceTableReceived += OnNTRIPSourceTableReceived;
				m_ntripSourceTableRequest.HTTPStatusReceived += OnHTTPStatusReceived;
				m_ntripSourceTableRequest.RequestCompleted += OnNTRIPSourceTableRequestCompleted;

				m_startPositionSolution = positionSolution;

				var connection = serverConfiguration.Connection;

				if (m_ntripSourceTableRequest.Start(connection))
				{
					log.Debug("NTRIP Source table Request, sent, waiting for response ...");

					// This one-second wait covers the source table round trip; the later
					// connection request is sent from the callback without blocking.
					m_connectionWaitEvent.WaitOne(      // Wait for the connection setup to happen
						1000,
						false);
				}
				else
				{
					m_ntripSourceTableRequest.RequestCompleted -= OnNTRIPSourceTableRequestCompleted;
					m_ntripSourceTableRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
					m_ntripSourceTableRequest.SourceTableReceived -= OnNTRIPSourceTableReceived;

					OnConnectionFailure(InternetConnectionError.NoConnection);

					log.Debug("Connection could not be established");
				}

				if (!IsRunning)
				{
					StartWatchdogTimer();
				}
			}
			catch (Exception exception)
			{
				log.Error(exception.Message, exception);
			}
		}

		/// <summary>
		/// Detaches the request handlers so the request cannot call back again. Non-success
		/// outcomes publish a status where one applies and end the connect step's wait. Success
		/// leaves the event unset because OnNTRIPSourceTableReceived continues the connect.
		/// </summary>
		private void OnNTRIPSourceTableRequestCompleted(NTRIPRequestResponse response, String responseData)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("OnNTRIPSourceTableRequestCompleted : {0} {1}",
				response, responseData);

			log.Debug("Processing NTRIP source table request response");

			if (m_ntripSourceTableRequest == null)
			{
				log.Error("NTRIP source table request is not available");

				// The wait is released even here so the blocked connect step does not sit out its
				// full second.
				m_connectionWaitEvent.Set();
				return;
			}

			m_ntripSourceTableRequest.RequestCompleted -= OnNTRIPSourceTableRequestCompleted;
			m_ntripSourceTableRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
			m_ntripSourceTableRequest.SourceTableReceived -= OnNTRIPSourceTableReceived;

			switch (response)
			{
			case NTRIPRequestResponse.NoConnection:
				log.Debug(
					"NTRIP Request Server End Point is not established (check server address and port)");

				OnConnectionFailure(InternetConnectionError.ConnectionFailed);
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.NoResponse:
				log.Debug(
					"NTRIP Server Source Table Request timed out, but connection is still open, either continue with current connection or close and retry.");

				OnConnectionFailure(InternetConnectionError.ServerTimeOut);
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.HTTPResponse:
				log.Debug(
					"NTRIP Request returned HTTP Response, either close connection and try again, or continue with current connection.");

				// Only ends the wait; no status is published for this outcome here.
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.UnknownResponse:
				log.Debug("NTRIP Request returned unknown response.");

				OnConnectionFailure(InternetConnectionError.ServerTimeOut);
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.Success:
				log.Debug("NTRIP Source table response received. Waiting for next event.");
				break;
			}
		}

		/// <summary>
		/// Finds the single table entry whose mount point exactly matches the profile's, or
		/// DefaultMountPoint when that is empty. It applies the entry's NMEA rule and starts the
		/// source connection request on the same connection.
		/// </summary>
		private void OnNTRIPSourceTableReceived(NTRIPSourceTable sourceTable)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("NTRIP Source Table Received : {0}", sourceTable);
			Log.Instance<InternetCorrectionEngine>(this).Debug("Finding connection source to connect to ...");

			try
			{
				var entryFinder = new MountPointFilter();

				var serverConfiguration = m_serverConfiguration;

				entryFinder.mountPoint = serverConfiguration.SourceTableEntry.MountPoint;

				if (String.IsNullOrEmpty(entryFinder.mountPoint))
				{
					entryFinder.mountPoint = DefaultMountPoint;
				}

				// Enumerable.Single throws when there are zero matches or more than one, so both
				// cases end in the catch below, which releases the wait.
				var entry = sourceTable.Entries.Single(entryFinder.MatchesMountPoint);

				if (entry == null)
				{
					Log.Instance<InternetCorrectionEngine>(this).DebugFormat("NTRIP Server Source Table does not contain any entries for requested mount point, so will not connect to NTRIP server.");

					m_connectionWaitEvent.Set();
					return;
				}

				var connection = (serverConfiguration != null) ? serverConfiguration.Connection : null;

				UpdateServerConfiguration(entry);

				m_ntripConnectionRequest = new NTRIPSourceConnectionRequest();
				m_ntripConnectionRequest.SourceConnectionReceived += OnNTRIPServerConnected;
				m_ntripConnectionRequest.HTTPStatusReceived += OnHTTPStatusReceived;
				m_ntripConnectionRequest.RequestCompleted += OnNTRIPRequestCompleted;

				// The RTX connection request is sent without a user name or password.
				if (m_ntripConnectionRequest.Start(
						connection,
						entry.MountPoint,
						null,
						null))
				{
					// The wait event stays unset here; OnNTRIPServerConnected or
					// OnNTRIPRequestCompleted sets it.
					Log.Instance<InternetCorrectionEngine>(this).Debug("NTRIP Source Connection Request, sent, waiting for response ...");
				}
				else
				{
					m_ntripConnectionRequest.RequestCompleted -= OnNTRIPRequestCompleted;
					m_ntripConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
					m_ntripConnectionRequest.SourceConnectionReceived -= OnNTRIPServerConnected;

					OnConnectionFailure(InternetConnectionError.NoConnection);

					Log.Instance<InternetCorrectionEngine>(this).Debug("Connection could not be established");
				}
			}
			catch (Exception exception)
			{
				m_connectionWaitEvent.Set();
				Log.Instance<InternetCorrectionEngine>(this).DebugFormat("Could not parse NTRIP Source table, so will not connect to NTRIP server.");
				Log.Instance<InternetCorrectionEngine>(this).Error(exception.Message, exception);
			}
		}

		/// <summary>
		/// Same handling as the source table completion, for the source connection request: detach,
		/// publish a status for failures, end the wait. Success waits for OnNTRIPServerConnected.
		/// </summary>
		private void OnNTRIPRequestCompleted(NTRIPRequestResponse response, String data)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("OnNTRIPRequestCompleted : {0} {1}", response, data);

			log.Debug("Processing NTRIP connection request response");

			if (m_ntripConnectionRequest == null)
			{
				log.Error("NTRIP connection request is not available");

				m_connectionWaitEvent.Set();
				return;
			}

			m_ntripConnectionRequest.RequestCompleted -= OnNTRIPRequestCompleted;
			m_ntripConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
			m_ntripConnectionRequest.SourceConnectionReceived -= OnNTRIPServerConnected;

			switch (response)
			{
			case NTRIPRequestResponse.NoConnection:
				Log.Instance<InternetCorrectionEngine>(this).Debug(
					"NTRIP Request Server End Point is not established (check server address and port)");

				OnConnectionFailure(InternetConnectionError.ConnectionFailed);
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.NoResponse:
				Log.Instance<InternetCorrectionEngine>(this).Debug(
					"NTRIP Server ConnectionRequest timed out, but connection is still open, either continue with current connection or close and retry.");

				OnConnectionFailure(InternetConnectionError.ServerTimeOut);
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.HTTPResponse:
				Log.Instance<InternetCorrectionEngine>(this).DebugFormat(
					"NTRIP Request returned HTTP Response : {0}, either close connection and try again, or continue with current connection.",
					data);

				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.UnknownResponse:
				Log.Instance<InternetCorrectionEngine>(this).Debug("NTRIP Request returned unknown response.");

				OnConnectionFailure(InternetConnectionError.ServerTimeOut);
				m_connectionWaitEvent.Set();
				break;

			case NTRIPRequestResponse.Success:
				Log.Instance<InternetCorrectionEngine>(this).Debug("NTRIP Source table response received. Waiting for next event.");
				break;
			}
		}

		/// <summary>
		/// Final step of both NTRIP and RTX connects. A connection that is not open publishes
		/// ConnectionFailed. An open one gets its events bound, the session timer started and the
		/// stored start position sent (if NMEA is on). The wait is then ended.
		/// </summary>
		private void OnNTRIPServerConnected(INetworkConnection connection)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("OnNTRIPServerConnected : {0}", connection);

			Log.Instance<InternetCorrectionEngine>(this).Debug("NTRIP Connection response not obtained, internet connection could not be established");

			if (connection == null)
			{
				return;
			}

			try
			{
				if (!connection.IsOpen)
				{
					Log.Instance<InternetCorrectionEngine>(this).DebugFormat("NTRIP Server Connection received, but connection not open, so does not appear to have connected");

					OnConnectionFailure(InternetConnectionError.ConnectionFailed);
					m_connectionWaitEvent.Set();

					return;
				}
			}
			catch (Exception exception)
			{
				Log.Instance<InternetCorrectionEngine>(this).DebugFormat("Error while getting status of NTRIP Server Connection");

				m_connectionWaitEvent.Set();
				Log.Instance<InternetCorrectionEngine>(this).Error(exception.Message, exception);
			}

			// If sending or binding throws, the connection is closed and disconnected and the wait
			// is still released.
			try
			{
				BindConnectionEvents(connection);

				m_connectionTimer = new Stopwatch();
				m_connectionTimer.Start();

				SendPositionSolution(connection, m_startPositionSolution);

				m_connectionWaitEvent.Set();

				Log.Instance<InternetCorrectionEngine>(this).Debug("NTRIP Connection Successfully Established");
			}
			catch (Exception exception)
			{
				Log.Instance<InternetCorrectionEngine>(this).DebugFormat("Error while getting status of NTRIP Server Connection");

				connection.Close();
				connection.Disconnect();

				m_connectionWaitEvent.Set();

				Log.Instance<InternetCorrectionEngine>(this).Error(exception.Message, exception);
			}
		}

		/// <summary>
		/// 401 Unauthorized is published as AuthenticationFailed; every other status code is
		/// published as ServerTimeOut.
		/// </summary>
		private void OnHTTPStatusReceived(HttpStatusCode statusCode)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("OnHTTPStatusReceived : {0}", statusCode);

			switch (statusCode)
			{
			case HttpStatusCode.Unauthorized:
				Log.Instance<InternetCorrectionEngine>(this).Debug("NTRIP Password invalid, please enter valid credentials");
				OnConnectionFailure(InternetConnectionError.AuthenticationFailed);
				break;

			default:
				Log.Instance<InternetCorrectionEngine>(this).DebugFormat("HTTP Status Code : {0}", statusCode);
				OnConnectionFailure(InternetConnectionError.ServerTimeOut);
				break;
			}
		}

		/// <summary>
		/// Returns without sending when the connection or position is null, the engine is suspended
		/// or NMEA sending is off. Otherwise it sends the ASCII bytes of the NMEA text; a failed
		/// send is only logged as a warning.
		/// </summary>
		private void SendPositionSolution(INetworkConnection connection, IPositionSolution positionSolution)
		{
			if (connection == null)
			{
				return;
			}

			if (positionSolution == null)
			{
				return;
			}

			Log.Instance<InternetCorrectionEngine>(this).Trace("SendPositionSolution()");

			if (m_isApplicationSuspended)
			{
				Log.Instance<InternetCorrectionEngine>(this).Debug("Not sending position solution, since the engine is suspended");

				return;
			}

			if (!SendNMEAAlways)
			{
				return;
			}

			var nmeaString = PositionSolution.ToNMEA(positionSolution);

			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("Sending Position Solution : {0}", nmeaString);

			if (!connection.SendData(Encoding.ASCII.GetBytes(nmeaString)))
			{
				Log.Instance<InternetCorrectionEngine>(this).Warn("Failed to send epoch update !");
			}

			Log.Instance<InternetCorrectionEngine>(this).Trace("SendPositionSolution() - Successfully Sent.");
		}

		/// <summary>
		/// Subscribes to data, status and end-of-connection; UnbindConnectionEvents removes the
		/// same three so a replaced or closed connection cannot call back.
		/// </summary>
		private void BindConnectionEvents(INetworkConnection connection)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("BindConnectionEvents : {0}", connection);

			if (connection == null)
			{
				return;
			}

			connection.DataBufferReceived += OnConnectionDataReceived;
			connection.StatusChanged += OnConnectionStatusChanged;
			connection.EndOfConnection += OnConnectionClosed;
		}

		private void UnbindConnectionEvents(INetworkConnection connection)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("UnbindConnectionEvents : {0}", connection);

			if (connection == null)
			{
				return;
			}

			connection.EndOfConnection -= OnConnectionClosed;
			connection.StatusChanged -= OnConnectionStatusChanged;
			connection.DataBufferReceived -= OnConnectionDataReceived;
		}

		/// <summary>
		/// Adds the buffer length to the session count, forwards the buffer, then publishes a
		/// NoError status. As a result, subscribers get a fresh time and byte count after every
		/// buffer.
		/// </summary>
		private void OnConnectionDataReceived(byte[] dataBuffer)
		{
			var logTrace = Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled;

			if (logTrace)
			{
				Log.Instance<InternetCorrectionEngine>(this).TraceFormat("Received Data Bytes = {0} Data = {1}",
					dataBuffer.Length,
					ByteArrayPrinter.PrettyPrint(dataBuffer));
			}

			m_totalBytesReceived += dataBuffer.Length;

			m_dataBufferReceived.Publish(dataBuffer);

			OnConnectionFailure(InternetConnectionError.NoError);
		}

		/// <summary>
		/// Only an Idle status is acted on, and it is handled like an unexpected close from the
		/// server.
		/// </summary>
		private void OnConnectionStatusChanged(ConnectionStatus status)
		{
			{
				var logTrace = Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled;

				if (logTrace)
				{
					Log.Instance<InternetCorrectionEngine>(this).Trace("Connection was closed, will try to open it again");
				}
			}

			if (status.IdleStatus != IdleStatus.Idle)
			{
				return;
			}

			if (Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled)
			{
				Log.Instance<InternetCorrectionEngine>(this).Trace("Idle Timeout - Requested from the server end");
			}

			OnConnectionClosed(true);
		}

		/// <summary>
		/// Moves to the queue thread. It then disconnects, reporting ServerClosed for unexpected
		/// closes and NoError otherwise, and arms the watchdog. When the watchdog fires it re-marks
		/// the pending start so a later position reconnects.
		/// </summary>
		private void OnConnectionClosed(bool isUnexpectedClosed)
		{
			var logTrace = Log.Instance<InternetCorrectionEngine>(this).IsTraceEnabled;

			if (logTrace)
			{
				Log.Instance<InternetCorrectionEngine>(this).TraceFormat("OnConnectionClosed : {0}", isUnexpectedClosed);
			}

			if (!m_workQueue.IsOnWorkQueueThread)
			{
				m_workQueue.Enqueue(OnConnectionClosed, isUnexpectedClosed);

				return;
			}

			Log.Instance<InternetCorrectionEngine>(this).Debug("Is On Engine Thread");

			DisconnectConnection(isUnexpectedClosed ? InternetConnectionError.ServerClosed : InternetConnectionError.NoError);
			StartWatchdogTimer();
		}

		/// <summary>
		/// Internet coming back only marks a pending start, so the next usable position reconnects;
		/// internet going away disconnects with NoConnection.
		/// </summary>
		private void OnInternetStateChanged(Boolean isInternetActive)
		{
			Log.Instance<InternetCorrectionEngine>(this).TraceFormat("OnInternetStateChanged {0}", isInternetActive);

			if (m_isApplicationSuspended)
			{
				return;
			}

			if (!m_workQueue.IsOnWorkQueueThread)
			{
				m_workQueue.Enqueue(OnInternetStateChanged, isInternetActive);

				return;
			}

			Log.Instance<InternetCorrectionEngine>(this).Debug("Is On Engine Thread");

			if (isInternetActive)
			{
				m_isPendingStartCoordinatesUpdate = true;
			}
			else
			{
				DisconnectConnection(InternetConnectionError.NoConnection);
			}
		}

		/// <summary>
		/// Builds and publishes a Status for any error value, including NoError. Time and bytes are
		/// filled only while running with a session timer, e.g. 90.7 s and 5120 bytes give
		/// TimeConnected 90 and BytesReceived 5120. Nothing is published when no profile is set.
		/// </summary>
		private void OnConnectionFailure(InternetConnectionError lastError)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("OnConnectionFailure : {0}", lastError);

			var serverConfiguration = m_serverConfiguration;

			if (serverConfiguration == null)
			{
				return;
			}

			long timeConnected = 0;
			long bytesReceived = 0;

			if (IsRunning && (m_connectionTimer != null))
			{
				timeConnected = (long)m_connectionTimer.Elapsed.TotalSeconds;
				bytesReceived = m_totalBytesReceived;
			}

			var status = new Status(
				serverConfiguration.ServerType,
				IsRunning,
				lastError,
				bytesReceived,
				timeConnected);

			log.TraceFormat("Sending Status {0}", status);

			m_statusReceived.Publish(status);
		}

		/// <summary>
		/// Timer callback on a thread-pool thread; the state argument is not used.
		/// </summary>
		private void WatchdogCallback(object state)
		{
			OnWatchdogElapsed();
		}

		/// <summary>
		/// Disposes any earlier timer and creates a one-shot timer: due after DataReceivedTimeOut
		/// (10000 ms) with an infinite period, so it fires once.
		/// </summary>
		private void StartWatchdogTimer()
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.Trace("StartWatchdogTimer()");

			if (m_isApplicationSuspended)
			{
				return;
			}

			StopWatchdogTimer();

			log.DebugFormat("Watch-dog timer started for {0} milli second", DataReceivedTimeOut);

			m_watchdogTimer = new Timer(WatchdogCallback, null, DataReceivedTimeOut, Timeout.Infinite);
		}

		/// <summary>
		/// Disposing the timer cancels a pending callback; the field is cleared so
		/// StartWatchdogTimer can create a new one.
		/// </summary>
		private void StopWatchdogTimer()
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.Trace("StopWatchdogTimer()");

			if (m_watchdogTimer == null)
			{
				return;
			}

			m_watchdogTimer.Dispose();

			m_watchdogTimer = null;
		}

		/// <summary>
		/// Only the true path does anything. It disconnects while the profile still exists, so a
		/// final NoError status can go out, then disposes the work queue. It sets and closes the
		/// wait event so a blocked connect is released, detaches and disposes both requests, and
		/// last disposes the profile and with it the connection.
		/// </summary>
		private void OnDispose(Boolean isDispose)
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.TraceFormat("OnDispose() - {0}", isDispose);

			if (!isDispose)
			{
				return;
			}

			DisconnectConnection(InternetConnectionError.NoError);

			if (m_workQueue != null)
			{
				m_workQueue.Dispose();
				m_workQueue = null;
			}

		    var connectionWaitEvent = m_connectionWaitEvent;
		    m_connectionWaitEvent = null;

            if (connectionWaitEvent != null)
            {
                connectionWaitEvent.Set();
                connectionWaitEvent.Close();
                connectionWaitEvent = null;
            }

			var ntripConnectionRequest = m_ntripConnectionRequest;
			m_ntripConnectionRequest = null;
			if (ntripConnectionRequest != null)
			{
				ntripConnectionRequest.SourceConnectionReceived -= OnNTRIPServerConnected;
				ntripConnectionRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
				ntripConnectionRequest.RequestCompleted -= OnNTRIPRequestCompleted;

				ntripConnectionRequest.Dispose();
				ntripConnectionRequest = null;
			}

			var ntripSourceTableRequest = m_ntripSourceTableRequest;
			m_ntripSourceTableRequest = null;
			if (ntripSourceTableRequest != null)
			{
				ntripSourceTableRequest.SourceTableReceived -= OnNTRIPSourceTableReceived;
				ntripSourceTableRequest.HTTPStatusReceived -= OnHTTPStatusReceived;
				ntripSourceTableRequest.RequestCompleted -= OnNTRIPSourceTableRequestCompleted;

				ntripSourceTableRequest.Dispose();

				ntripSourceTableRequest.Dispose();

				ntripSourceTableRequest = null;
			}

			var serverConfiguration = m_serverConfiguration;
			m_serverConfiguration = null;

			if (serverConfiguration != null)
			{
				serverConfiguration.Dispose();
			}
		}

		private void OnWatchdogElapsed()
		{
			var log = Log.Instance<InternetCorrectionEngine>(this);

			log.Trace("OnWatchdogElapsed()");

			if (m_isApplicationSuspended)
			{
				return;
			}

			// The timer is stopped before the hop to the queue thread; the re-enqueued call then
			// runs this method again on that thread.
			StopWatchdogTimer();

			if (!m_workQueue.IsOnWorkQueueThread)
			{
				m_workQueue.Enqueue(OnWatchdogElapsed);

				return;
			}

			// An invalid NTRIP configuration stays disconnected until a new configuration is set.
			if (m_isConfigurationInvalid)
			{
				log.DebugFormat("Watch-dog timer elapsed, but the connection configuration is invalid, so not reconnecting");

				return;
			}

			log.DebugFormat("Watch-dog timer elapsed, reconnecting");

			// Disconnects with ServerClosed, then marks a pending start so the next usable
			// position queues a fresh connect.
			DisconnectConnection(InternetConnectionError.ServerClosed);

			m_isPendingStartCoordinatesUpdate = true;
		}

		/// <summary>
		/// Fixed RTX server address: ConfigureRTX always connects here and ConfigureNTRIP refuses
		/// its host.
		/// </summary>
		private static Uri s_RtxConnectionUri = new Uri("http://ntrip2.veripos.com:2101");

		#endregion
	}
}

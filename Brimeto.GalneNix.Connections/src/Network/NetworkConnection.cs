/*
 * Wraps a TCP socket as a connection. A transport stream is built either from an accepted
 * TcpClient or from a stored address and port, given directly or taken from a Uri, and Open layers
 * a StreamConnection over that stream. Events raised by the inner connection are re-raised from
 * this object's own events. The send, suspend, resume and status members forward to the inner
 * connection, and return false or null while none exists. The transport comes first and Open
 * second; Open creates a missing transport itself. Disconnect tears down both layers, while Close
 * drops only the inner connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using Brimeto.GalneNix.Connections.Sockets;
using Brimeto.GalneNix.Connections.Streams;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections.Network
{
	public class NetworkConnection : IConnection, INetworkConnection
	{
		public event ProtectedEventHandler Opened;

		public event ProtectedEventHandler Closed;

		public event ProtectedEventHandler <byte>DataReceived;

		public event ProtectedEventHandler <byte[]>DataBufferReceived;

		public event ProtectedEventHandler<ConnectionStatus>StatusChanged;

		public event ProtectedEventHandler <int>TransactionCompleted;

		public event ProtectedEventHandler<int>TransactionFailed;

		public event ProtectedEventHandler<bool>EndOfConnection;

		/// <summary>
		/// Settings kept while no inner connection exists; open() copies them into each new
		/// StreamConnection.
		/// </summary>
		private ConnectionSettings settings = new ConnectionSettings(0);

		/// <summary>
		/// Set only by accepting a client and never cleared by Disconnect; open() rebuilds from it,
		/// in preference to the stored address, when the transport is gone.
		/// </summary>
		private TcpClient client;

		private Stream transport;

		/// <summary>
		/// Inner connection created by open(); null until a successful open and again after
		/// CloseConnection.
		/// </summary>
		private StreamConnection iConnection;

		/// <summary>
		/// While true, the next CloseConnection clears it and drops the transport instead of
		/// closing the inner connection.
		/// </summary>
		private bool immediateConnect;

		private Pair<IPAddress, Int32> connectionData;

		private Pair <IPAddress, Int32>ConnectionData
		{
			get { return connectionData; }
			set { connectionData = value; }
		}

		/// <summary>
		/// Requires a transport that is both readable and writable; false when no transport is set.
		/// </summary>
		public Boolean IsConnected { get { return transport != null ? transport.CanRead && transport.CanWrite : false; } }

		public Boolean IsOpen { get { return iConnection != null ? iConnection.IsOpen : false; } }

		public Boolean CanSendData { get { return iConnection != null ? iConnection.CanSendData : false; } }

		private String name;

		public String Name
		{
			get { return name; }
			set { name = value; }
		}

		public ConnectionSettings Settings
		{
			get
			{
				return iConnection != null ? iConnection.Settings : settings;
			}
			set
			{
				// Writes go to both the local copy and any live inner connection, so a later
				// reopen keeps the same settings.
				if (iConnection != null)
				{
					iConnection.Settings = settings = value;
				}
				else
				{
					settings = value;
				}
			}
		}

		public Boolean IsSuspended { get { return iConnection != null ? iConnection.IsSuspended : false; } }

		public WorkQueue WorkQueue { get { if (iConnection != null) return iConnection.WorkQueue; else return null; } }

		public System.Threading.EventWaitHandle EndOfConnectionEvent
		{
			get
			{
				if (iConnection != null)
				{
					return iConnection.EndOfConnectionEvent;
				}
				return null;
			}
		}

		public NetworkConnection()
			: this("Connection")
		{
		}

		public NetworkConnection(String name)
		{
			this.Name = name;
		}

		public NetworkConnection(TcpClient client)
			: this(client, "Connection")
		{
		}

		public NetworkConnection(Uri uri)
			: this(uri, false, "Connection")
		{
		}

		public NetworkConnection(Uri uri, Boolean immediateConnect)
			: this(uri, immediateConnect, "Connection")
		{
		}

		public NetworkConnection(IPAddress address, Int32 port, String name)
			: this(address, port, false, name)
		{
		}

		public NetworkConnection(IPAddress address, Int32 port, Boolean immediateConnect)
			: this(address, port, immediateConnect, "Connection")
		{
		}

		public NetworkConnection(IPAddress address, Int32 port, Boolean immediateConnect, String name)
		{
			this.ConnectionData = new Pair<IPAddress, Int32>(address, port);
			this.immediateConnect = immediateConnect;
			this.Name = name;
			// Connecting here means a socket failure is logged and rethrown out of the
			// constructor.
			if (immediateConnect)
			{
				this.Connect();
			}
		}

		public NetworkConnection(Uri uri, Boolean immediateConnect, String name)
		{
			ConnectionData = getConnectionData(uri);
			this.immediateConnect = immediateConnect;
			this.Name = name;
			if (immediateConnect)
			{
				this.Connect();
			}
		}

		/// <summary>
		/// The address comes from IPAddressHelper and the port from Uri.Port, which for a Uri
		/// without an explicit port gives the scheme's default, or -1 if it has none.
		/// </summary>
		private static Pair<IPAddress, Int32> getConnectionData(Uri uri)
		{
			return new Pair<IPAddress, Int32>(IPAddressHelper.FromUri(uri), uri.Port);
		}

		public NetworkConnection(TcpClient client, String name)
		{
			this.Name = name;
			// A null client makes setTransport throw ArgumentNullException out of this
			// constructor.
			Accept(client);
		}

		public Boolean Accept(TcpClient client)
		{
			return setTransport(client);
		}

		private Boolean setTransport(TcpClient client)
		{
			// Any existing transport and inner connection are torn down before the new socket is
			// wrapped, so on failure the old state stays torn down and the exception is rethrown
			// after logging.
			if (client == null) throw new ArgumentNullException("Transport");
			Disconnect();
			try
			{
				var transport = new SocketStream(client.Client);
				// Both fields are assigned only after the SocketStream was built, so a failing
				// wrap leaves the transport null.
				this.client = client;
				this.transport = transport;
				return true;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
		}

		public Boolean Connect()
		{
			return setTransport();
		}

		private Boolean setTransport()
		{
			Disconnect();
			try
			{
				var data = ConnectionData;
				// A missing address throws here, and the catch below logs and rethrows it.
				if (data == null) throw new NullReferenceException("ConnectionData");
				// The client field is not touched, so if a client was accepted earlier, a later
				// open() with no transport rebuilds from that client rather than from this
				// address.
				var transport = new SocketStream(data.First, data.Second);
				this.transport = transport;
				return true;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
		}

		public Boolean Connect(IPAddress address, Int32 port)
		{
			ConnectionData = new Pair<IPAddress, Int32>(address, port);
			return setTransport();
		}

		public Boolean Connect(Uri uri)
		{
			ConnectionData = getConnectionData(uri);
			return setTransport();
		}

		public void Disconnect()
		{
			disconnect();
		}

		public Boolean Open()
		{
			return open();
		}

		private Boolean open()
		{
			// Any previous inner connection is closed first; right after immediate-connect
			// construction this instead drops the transport, which the loop then rebuilds.
			CloseConnection();
			// The loop runs at most twice: the first pass creates a missing transport and
			// continues, and the second wraps it.
			while (true)
			{
				Stream tport = this.transport;
				if (tport == null)
				{
					var tcpclient = client;
					if (tcpclient != null)
					{
						if (setTransport(tcpclient)) continue;
						return false;
					}
					if (setTransport()) continue;
					return false;
				}
				tport = this.transport;
				try
				{
					StreamConnection connection = new StreamConnection(tport, this.Name);
					connection.Settings = this.settings;
					// Handlers are attached before Open, so any event raised by Open itself is
					// forwarded.
					SubscribeEvents(connection);
					// Only a successfully opened connection is stored; on false, iConnection stays
					// null from the earlier CloseConnection.
					if (connection.Open())
					{
						iConnection = connection;
						return true;
					}
					return false;
				}
				catch (Exception ex)
				{
					Log.Instance(this).Error(ex.Message, ex);
					throw;
				}
			}
		}

		public void Close()
		{
			CloseConnection();
		}

		private void disconnect()
		{
			try
			{
				// The field is cleared before CloseConnection runs so no other member sees a
				// transport that is being closed; errors here are logged and swallowed, unlike the
				// connect paths.
				var transport = this.transport;
				this.transport = null;
				CloseConnection();
				if (!Object.Equals(transport, null))
				{
					transport.Close();
					transport.Dispose();
				}
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
		}

		public void Rewind()
		{
			var connection = this.iConnection;
			if (connection != null)
			{
				iConnection.Rewind();
			}
		}

		/// <summary>
		/// Every send overload returns false rather than throwing when no inner connection exists.
		/// </summary>
		public Boolean SendData(Byte[] data)
		{
			var connection = iConnection;
			if (connection != null)
			{
				return connection.SendData(data);
			}
			return false;
		}

		public Boolean SendData(Transaction transaction)
		{
			var connection = iConnection;
			if (connection != null)
			{
				return connection.SendData(transaction);
			}
			return false;
		}

		public Boolean SendData(System.Threading.EventWaitHandle waitEvent, Byte[] data)
		{
			var connection = iConnection;
			if (connection != null)
			{
				return connection.SendData(waitEvent, data);
			}
			return false;
		}

		public Boolean SendData(System.Threading.EventWaitHandle waitEvent, Transaction transaction)
		{
			var connection = iConnection;
			if (connection != null)
			{
				return connection.SendData(waitEvent, transaction);
			}
			return false;
		}

		public void Suspend()
		{
			var connection = iConnection;
			if (connection != null)
			{
				connection.Suspend();
			}
		}

		public void Resume()
		{
			var connection = iConnection;
			if (connection != null)
			{
				iConnection.Resume();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Work happens only when disposing is true; no finalizer is declared here, so false does
		/// nothing.
		/// </summary>
		protected virtual void Dispose(Boolean disposing)
		{
			if (disposing)
			{
				Disconnect();
			}
		}

		private void CloseConnection()
		{
			try
			{
				// Clearing the flag first means only the first call after immediate-connect
				// construction takes this branch.
				if (immediateConnect)
				{
					immediateConnect = false;
					disconnect();
					return;
				}
				var connection = iConnection;
				// The field is cleared before disposal, so a failure partway still leaves no
				// reference to the old connection.
				iConnection = null;
				if ((Object.Equals(connection, null)) == false)
				{
					disposeConnection(connection);
				}
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
		}

		private void disposeConnection(IConnection connection)
		{
			// Handlers are removed before Close, so events raised while closing, such as Closed,
			// are not forwarded.
			UnsubscribeEvents(connection);
			connection.Close();
			connection.Dispose();
		}

		private void SubscribeEvents(IConnection connection)
		{
			connection.Opened += new ProtectedEventHandler(iConnection_Opened);
			connection.Closed += new ProtectedEventHandler(iConnection_Closed);
			connection.DataReceived += new ProtectedEventHandler<byte>(iConnection_DataReceived);
			connection.DataBufferReceived += new ProtectedEventHandler<byte[]>(iConnection_DataBufferReceived);
			connection.StatusChanged += new ProtectedEventHandler<ConnectionStatus>(iConnection_StatusChanged);
			connection.TransactionCompleted += new ProtectedEventHandler<int>(iConnection_TransactionCompleted);
			connection.TransactionFailed += new ProtectedEventHandler<int>(iConnection_TransactionFailed);
			connection.EndOfConnection += new ProtectedEventHandler<bool>(iConnection_EndOfConnection);
		}

		private void UnsubscribeEvents(IConnection connection)
		{
			// Each removal builds a new delegate for the same method on this instance; delegate
			// equality makes it match the one added in SubscribeEvents.
			connection.EndOfConnection -= new ProtectedEventHandler<bool>(iConnection_EndOfConnection);
			connection.TransactionFailed -= new ProtectedEventHandler<int>(iConnection_TransactionFailed);
			connection.TransactionCompleted -= new ProtectedEventHandler<int>(iConnection_TransactionCompleted);
			connection.StatusChanged -= new ProtectedEventHandler<ConnectionStatus>(iConnection_StatusChanged);
			connection.DataBufferReceived -= new ProtectedEventHandler<byte[]>(iConnection_DataBufferReceived);
			connection.DataReceived -= new ProtectedEventHandler<byte>(iConnection_DataReceived);
			connection.Closed -= new ProtectedEventHandler(iConnection_Closed);
			connection.Opened -= new ProtectedEventHandler(iConnection_Opened);
		}

		/// <summary>
		/// Each handler re-raises the inner event from this object with the same argument.
		/// </summary>
		private void iConnection_Opened() => Opened.Publish();
		private void iConnection_Closed() => Closed.Publish();
		private void iConnection_DataReceived(byte data) => DataReceived.Publish(data);
		private void iConnection_DataBufferReceived(byte[] data) => DataBufferReceived.Publish(data);
		private void iConnection_StatusChanged(ConnectionStatus status) => StatusChanged.Publish(status);
		private void iConnection_TransactionCompleted(int identifier) => TransactionCompleted.Publish(identifier);
		private void iConnection_TransactionFailed(int identifier) => TransactionFailed.Publish(identifier);
		private void iConnection_EndOfConnection(Boolean lineStatus) => EndOfConnection?.Invoke(lineStatus);
	}
}

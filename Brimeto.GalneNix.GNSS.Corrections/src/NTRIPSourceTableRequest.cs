/*
 * Fetches an NTRIP caster's source table over an INetworkConnection on a thread-pool worker and
 * reports the outcome through events. Start marks the request busy, then Read uses DoRead and
 * Setup to subscribe to the connection, connect or open it as needed, and send a plain HTTP GET.
 * Received bytes pile up in a memory stream until the connection ends or goes idle.
 * DoReceiverConnectionEndOfConnection then tears the connection down, rewinds the buffer and
 * parses it either as a list of STR lines or as a status reply. The busy flag is cleared on setup
 * failure and at end of connection, which lets Start run again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.GNSS.Corrections
{
	public class NTRIPSourceTableRequest : IDisposable
	{
		/// <summary>
		/// Connection that currently has this instance's handlers attached; DisconnectAndClose
		/// swaps it to null before unsubscribing, so repeated teardown calls do nothing.
		/// </summary>
		private INetworkConnection _connection;

		/// <summary>
		/// Set only when this instance called Connect, so teardown disconnects only connections it
		/// connected itself.
		/// </summary>
		private bool _startedExternal;

		/// <summary>
		/// Set only when this instance called Open, so teardown closes only what it opened.
		/// </summary>
		private bool _startedInternal;

		/// <summary>
		/// Receive buffer; while it is null, incoming data is dropped by
		/// DoReceiverConnectionDataBuffer.
		/// </summary>
		private MemoryStream _receiveBufferStream;

		/// <summary>
		/// Busy flag, set while a request is in flight; Start tests it with a zero timeout and
		/// Dispose closes and nulls it.
		/// </summary>
		private EventWaitHandle _operationWaiter;

		private double _latitudeRadians;

		private double _longitudeRadians;

		/// <summary>
		/// Chooses the FromString overload that also receives the stored position in radians.
		/// </summary>
		private bool _sortEntriesByDistance;

		public event ProtectedEventHandler<NTRIPRequestResponse, string> RequestCompleted;

		public event ProtectedEventHandler<HttpStatusCode> HTTPStatusReceived;

		public event ProtectedEventHandler<NTRIPSourceTable> SourceTableReceived;

		public NTRIPSourceTableRequest()
		{
			_operationWaiter = new ManualResetEvent(false);
		}

		/// <summary>
		/// Returns false without queuing work if a request is already running. The event is set
		/// before queuing, so a concurrent caller already sees the request as busy. If queuing
		/// throws, the flag is reset and false is returned.
		/// </summary>
		public bool Start(INetworkConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException();
			}
			if (_operationWaiter.WaitOne(0, exitContext: false))
			{
				return false;
			}
			try
			{
				_operationWaiter.Set();
				ThreadPool.QueueUserWorkItem(delegate
				{
					Read(connection);
				});
				return true;
			}
			catch (Exception ex)
			{
				_operationWaiter.Reset();
				Log.Instance(this).Error(ex.Message, ex);
			}
			return false;
		}

		/// <summary>
		/// Same flow as Start, but it first records the position and enables position-aware entry
		/// building.
		/// </summary>
		public bool Start(INetworkConnection connection, double latitudeRadians, double longitudeRadians)
		{
			if (connection == null)
			{
				throw new ArgumentNullException();
			}
			if (_operationWaiter.WaitOne(0, exitContext: false))
			{
				return false;
			}
			try
			{
				_operationWaiter.Set();
				this._latitudeRadians = latitudeRadians;
				this._longitudeRadians = longitudeRadians;
				_sortEntriesByDistance = true;
				ThreadPool.QueueUserWorkItem(delegate
				{
					Read(connection);
				});
				return true;
			}
			catch (Exception ex)
			{
				_operationWaiter.Reset();
				Log.Instance(this).Error(ex.Message, ex);
			}
			return false;
		}

		public void Dispose()
		{
			Log.Instance(this).Trace("Disposing");
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Closes a previous connection that this instance had opened. It installs a fresh buffer
		/// before Setup, because Setup attaches the data handler and bytes may arrive at once. On
		/// failure the buffer is detached and disposed.
		/// </summary>
		private bool DoRead(INetworkConnection connection)
		{
			Log.Instance(this).Trace("");
			MemoryStream memoryStream = null;
			try
			{
				INetworkConnection existingConnection = _connection;
				_connection = null;
				if (existingConnection != null && _startedInternal)
				{
					existingConnection.Close();
					_startedInternal = false;
				}
				Log.Instance(this).Debug("Warning: Aborting existing connection");
				memoryStream = new MemoryStream();
				_receiveBufferStream = memoryStream;
				if (!Setup(connection))
				{
					_receiveBufferStream = null;
					CleanupAfterCorrectionsTransfer(memoryStream);
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Debug("Error / NTRIP Source Table Request Exception");
				Log.Instance(this).Error(ex.Message, ex);
				this.RequestCompleted?.Publish(NTRIPRequestResponse.RequestFailed, ex.Message);
				_receiveBufferStream = null;
				CleanupAfterCorrectionsTransfer(memoryStream);
			}
			return false;
		}

		/// <summary>
		/// Runs on the worker thread; the table request is sent only after setup succeeds,
		/// otherwise the busy flag is cleared so Start can be called again.
		/// </summary>
		private void Read(INetworkConnection connection)
		{
			Log.Instance(this).Trace("NTRIP Corrections Stream Exception next retry in {0} seconds.");
			try
			{
				if (DoRead(connection))
				{
					SendTableRequest();
				}
				else
				{
					_operationWaiter.Reset();
				}
			}
			catch (Exception ex)
			{
				_operationWaiter.Reset();
				Log.Instance(this).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Handlers are attached and _connection is stored before Connect and Open, so
		/// DisconnectAndClose can unwind a half-finished setup. Every failure path publishes
		/// ConnectFailed and returns false.
		/// </summary>
		private bool Setup(INetworkConnection connection)
		{
			try
			{
				DisconnectAndClose();
				// An idle timeout surfaces as an idle status, which
				// DoReceiverConnectionStatusUpdate turns into end of connection; that is how the
				// read finishes.
				connection.Settings.IdleTimeout = EmbeddedArrays.GetInt(44);
				connection.DataBufferReceived += DoReceiverConnectionDataBuffer;
				connection.StatusChanged += DoReceiverConnectionStatusUpdate;
				connection.EndOfConnection += DoReceiverConnectionEndOfConnection;
				this._connection = connection;
				if (!connection.IsConnected)
				{
					if (!connection.Connect())
					{
						DisconnectAndClose();
						this.RequestCompleted?.Publish(NTRIPRequestResponse.ConnectFailed, "");
						return false;
					}
					_startedExternal = true;
				}
				if (!connection.IsOpen)
				{
					if (!connection.Open())
					{
						DisconnectAndClose();
						this.RequestCompleted?.Publish(NTRIPRequestResponse.ConnectFailed, "");
						return false;
					}
					_startedInternal = true;
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
			this.RequestCompleted?.Publish(NTRIPRequestResponse.ConnectFailed, "");
			return false;
		}

		/// <summary>
		/// Flags are cleared even if Disconnect or Close throws, so a later setup starts from a
		/// clean state.
		/// </summary>
		private void DisconnectAndClose()
		{
			INetworkConnection connection = _connection;
			_connection = null;
			if (connection == null)
			{
				return;
			}
			connection.EndOfConnection -= DoReceiverConnectionEndOfConnection;
			connection.StatusChanged -= DoReceiverConnectionStatusUpdate;
			connection.DataBufferReceived -= DoReceiverConnectionDataBuffer;
			try
			{
				if (_startedExternal)
				{
					connection.Disconnect();
				}
				if (_startedInternal)
				{
					connection.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
			_startedInternal = false;
			_startedExternal = false;
		}

		private void CleanupAfterCorrectionsTransfer(MemoryStream stream)
		{
			if (stream == null)
			{
				return;
			}
			try
			{
				stream.Close();
				stream.Dispose();
				stream = null;
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
		}

		/// <summary>
		/// Handles a reply that is not a source table. The first line is split on a separator
		/// character from EmbeddedArrays, and the first token must begin with "icy 200 " in any
		/// case. The second token is parsed as the status code; a missing or non-numeric token
		/// lands in the catch and leaves the EmbeddedArrays default in place.
		/// </summary>
		private void ParseTableResponse(string response)
		{
			Log.Instance(this).TraceFormat("Response [{0}]", response);
			// A reply made only of whitespace counts as empty.
			if (string.IsNullOrEmpty(response.Trim().ToLower(CultureInfo.InvariantCulture)))
			{
				this.RequestCompleted?.Publish(NTRIPRequestResponse.RequestFailed, "");
				return;
			}
			string[] array = response.Split((char)EmbeddedArrays.GetInt(14));
			string statusToken = array[0].Trim();
			if (statusToken.Length < 8 || !statusToken.Substring(0, 8).Equals("icy 200 ", StringComparison.InvariantCultureIgnoreCase))
			{
				this.RequestCompleted?.Publish(NTRIPRequestResponse.ResponseParsingError, response);
				return;
			}
			int result = EmbeddedArrays.GetInt(13);
			try
			{
				result = int.Parse(array[1].Trim(), CultureInfo.InvariantCulture);
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
			}
			this.HTTPStatusReceived?.Publish((HttpStatusCode)result);
			this.RequestCompleted?.Publish(NTRIPRequestResponse.ServiceUnavailable, response);
		}

		private void SendTableRequest()
		{
			Log.Instance(this).Trace("");
			INetworkConnection connection = _connection;
			if (connection == null)
			{
				return;
			}
			// The blank line ends the HTTP/1.0 headers. Under NTRIP, a GET of the root path asks
			// the caster for its source table.
			string s = "GET / HTTP/1.0\r\nUser-Agent: NTRIP Brimeto/1.0\r\n\r\n";
			connection.SendData(Encoding.ASCII.GetBytes(s));
		}

		/// <summary>
		/// Reads every remaining line and keeps only those whose first semicolon field is "str" in
		/// any case. For example, "STR;MOUNT1;..." is kept and "CAS;..." is skipped. Entries for
		/// which FromString returns null are dropped. The list is sorted by DistanceKM ascending
		/// before it is published. A read exception publishes only ConnectFailed.
		/// </summary>
		private void ParseTableEntries(StreamReader reader)
		{
			Log.Instance(this).Trace("");
			List<NTRIPSourceTableEntry> list = new List<NTRIPSourceTableEntry>();
			bool flag = true;
			string text;
			do
			{
				try
				{
					text = reader.ReadLine();
				}
				catch (Exception ex)
				{
					Log.Instance(this).DebugFormat("Exception: Occurred During Base List [{0}]");
					this.RequestCompleted?.Publish(NTRIPRequestResponse.ConnectFailed, ex.Message);
					text = null;
					flag = false;
					Log.Instance(this).Error(ex.Message, ex);
				}
				if (text != null)
				{
					string[] array = text.Split(';');
					if (array[0].Trim().ToLower(CultureInfo.InvariantCulture) == "str")
					{
						NTRIPSourceTableEntry nTRIPSourceTableEntry = _sortEntriesByDistance ? NTRIPSourceTableEntry.FromString(array, _latitudeRadians, _longitudeRadians) : NTRIPSourceTableEntry.FromString(array);
						if (nTRIPSourceTableEntry != null)
						{
							list.Add(nTRIPSourceTableEntry);
						}
					}
				}
			}
			while (text != null);
			if (flag)
			{
				this.SourceTableReceived?.Publish(new NTRIPSourceTable(list.OrderBy((NTRIPSourceTableEntry o) => o.DistanceKM).ToList()));
				this.RequestCompleted?.Publish(NTRIPRequestResponse.MountTableReceived, "");
			}
		}

		/// <summary>
		/// Decides only on the first line of the buffer, since every branch either breaks or
		/// returns. "sourcetable 200 ok" or "self_nmea" leads to table parsing, any other text to
		/// status parsing, and an empty buffer to ResponseParsingError.
		/// </summary>
		private void ParseStreamResponse(StreamReader reader)
		{
			Log.Instance(this).Trace("");
			string text = null;
			while (true)
			{
				try
				{
					text = reader.ReadLine();
				}
				catch (Exception ex)
				{
					Log.Instance(this).DebugFormat("stream ended/closed by user/disconnected/timed out");
					this.RequestCompleted?.Publish(NTRIPRequestResponse.RequestFailed, ex.Message);
					Log.Instance(this).Error(ex.Message, ex);
					break;
				}
				if (text == null)
				{
					Log.Instance(this).DebugFormat("stream doesn't exist");
					this.RequestCompleted?.Publish(NTRIPRequestResponse.ResponseParsingError, "");
					break;
				}
				switch (text.Trim().ToLower(CultureInfo.InvariantCulture))
				{
				default:
					ParseTableResponse(text);
					return;
				case "sourcetable 200 ok":
				case "self_nmea":
					ParseTableEntries(reader);
					return;
				}
			}
		}

		/// <summary>
		/// Runs on the connection's callback thread and appends each chunk in arrival order.
		/// </summary>
		private void DoReceiverConnectionDataBuffer(byte[] buffer)
		{
			_receiveBufferStream?.Write(buffer, 0, buffer.Length);
		}

		private void DoReceiverConnectionStatusUpdate(ConnectionStatus data)
		{
			Log.Instance(this).TraceFormat("DoReceiverConnectionStatusUpdate=[{0}]", data.ToString());
			if (data.IdleStatus == ConnectionStatus.ConnectionIdleTimeoutStatus)
			{
				DoReceiverConnectionEndOfConnection(response: false);
			}
		}

		/// <summary>
		/// Tears the connection down first so no further writes reach the buffer. It then detaches
		/// the buffer and rewinds it to position 0, because the writes left the position at the
		/// end. After parsing and disposing the buffer, it clears the busy flag.
		/// </summary>
		private void DoReceiverConnectionEndOfConnection(bool response)
		{
			Log.Instance(this).TraceFormat("DoReceiverConnectionEndOfConnection=[{0}]", response);
			if (response)
			{
				Log.Instance(this).DebugFormat("");
			}
			else
			{
				Log.Instance(this).DebugFormat("");
			}
			Log.Instance(this).DebugFormat("End of Connection");
			DisconnectAndClose();
			MemoryStream receiveBufferStream = _receiveBufferStream;
			_receiveBufferStream = null;
			if (receiveBufferStream != null)
			{
				Log.Instance(this).DebugFormat("Attempting NTRIP mount table response parsing...");
				receiveBufferStream.Seek(0L, SeekOrigin.Begin);
				ParseStreamResponse(new StreamReader(receiveBufferStream));
				CleanupAfterCorrectionsTransfer(receiveBufferStream);
				Log.Instance(this).DebugFormat("End of Connection Received.");
			}
			// Dispose may already have closed and nulled the handle.
			if (_operationWaiter != null)
			{
				_operationWaiter.Reset();
			}
		}

		/// <summary>
		/// The wait handle is swapped to null before closing, so a late end-of-connection callback
		/// skips it through the null check.
		/// </summary>
		private void Dispose(bool disposing)
		{
			Log.Instance(this).TraceFormat("Dispose [{0}]", disposing);
			if (!disposing)
			{
				return;
			}
			DisconnectAndClose();
			MemoryStream receiveBufferStream = _receiveBufferStream;
			_receiveBufferStream = null;
			CleanupAfterCorrectionsTransfer(receiveBufferStream);
			EventWaitHandle operationWaiter = _operationWaiter;
			_operationWaiter = null;
			operationWaiter?.Close();
		}
	}
}

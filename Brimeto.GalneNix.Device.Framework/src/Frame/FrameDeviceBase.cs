/*
 * Wraps an IConnection as a frame device. Open subscribes to the connection's end, status, byte
 * and transaction events and starts a FrameInputHandler. It opens the connection if needed, and
 * only then records the connection with its work queue. Incoming bytes go to the input handler:
 * installed converters raise FrameDataReceived and the handler raises UnknownDataReceived, and
 * both are relayed as this device's events. Close, Dispose, the end of the connection and a change
 * into the timed-out idle state all release the connection and handler through one path.
 */
using System;
using System.IO;
using Brimeto.GalneNix.Authorization.v2;
using Brimeto.GalneNix.Consts;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Authorization;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
	public abstract class FrameDeviceBase : IDisposable, IFrameDevice
	{
		/// <summary>
		/// Kept across Close and reopen, so TimeoutOccurred fires only on a change into TimedOut; a
		/// TimedOut report following TimedOut, even after a reopen, is ignored.
		/// </summary>
		private IdleStatus _idleStatus;

		public virtual event ProtectedEventHandler Opened;
		public virtual event ProtectedEventHandler Closed;
		public virtual event ProtectedEventHandler TimeoutOccurred;
		public virtual event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived;
		public virtual event ProtectedEventHandler<IFrameSendData> FrameDataSent;
		public virtual event ProtectedEventHandler<int> UnknownDataReceived;
		public virtual event ProtectedEventHandler<int> TransactionCompleted;
		public virtual event ProtectedEventHandler<int> TransactionFailed;

		public IConnection Connection { get; protected set; }
		public WorkQueue WorkQueue { get; protected set; }

		/// <summary>
		/// False before Open and after any release, because releasing clears Connection.
		/// </summary>
		public bool IsOpen => Connection?.IsOpen ?? false;

		public FrameDeviceBase()
		{
			if (!AuthorizationManager.IsAuthorized)
				throw new AuthorizationException();

			InputHandler = new FrameInputHandler();
		}

		public virtual void Open(IConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			// Reopening first releases the previous connection and handler, which also publishes
			// Closed.
			if (IsOpen)
				Close();

			connection.EndOfConnection += OnEndOfConnection;
			connection.StatusChanged += OnConnectionStatusChanged;
			connection.DataReceived += OnConnectionDataReceived;
			connection.TransactionCompleted += OnTransactionCompleted;
			connection.TransactionFailed += OnTransactionFailed;

			// A prior Close leaves this null; if InstallInputConverter already made a handler,
			// that handler is reused with its converters.
			if (InputHandler == null)
				InputHandler = new FrameInputHandler();

			InputHandler.UnknownDataReceived += OnUnknownDataReceived;
			InputHandler.Start();

			// If the connection cannot be opened, the handler is torn down and an IOException is
			// thrown.
			if (!connection.IsOpen && !connection.Open())
			{
				Close();
				throw new IOException(Messages.DeviceNotOpen);
			}

			// Assigned last, so IsOpen stays false until the connection is both subscribed and
			// open.
			WorkQueue = connection.WorkQueue;
			Connection = connection;

			Opened.Publish();
		}

		public virtual void Close()
		{
			ReleaseUnmanagedResources();
			// Closed is published even when nothing was open, so a second Close raises it again.
			Closed.Publish();
		}

		public void InstallInputConverter(IFrameInputConverter converter)
		{
			converter.FrameDataReceived += OnFrameDataReceived;

			// Close drops the handler, and derived Open methods install converters before base.Open.
			if (InputHandler == null)
				InputHandler = new FrameInputHandler();

			InputHandler.InstallConverter(converter);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void OnEndOfConnection(bool unexpected)
		{
			// The unexpected flag is not checked; any end of connection closes the device.
			Close();
		}

		protected virtual void OnConnectionStatusChanged(ConnectionStatus status)
		{
			// TimeoutOccurred is published and the device closed before _idleStatus is updated
			// below.
			if (status.IdleStatus == IdleStatus.TimedOut && _idleStatus != IdleStatus.TimedOut)
				PublishDeviceTimeout();

			_idleStatus = status.IdleStatus;
		}

		protected virtual void OnConnectionDataReceived(byte value)
		{
			InputHandler?.OnConnectionDataReceived(value);
		}

		protected void OnFrameDataReceived(IFrameReceivedData data)
		{
			PublishFrameDataReceived(data);
		}

		protected void OnUnknownDataReceived(int value)
		{
			PublishUnknownDataReceived(value);
		}

		protected void OnTransactionCompleted(int transactionID)
		{
			PublishTransactionCompleted(transactionID);
		}

		protected void OnTransactionFailed(int transactionID)
		{
			PublishTransactionFailed(transactionID);
		}

		protected FrameInputHandler InputHandler { get; private set; }

		protected void PublishOpened()
		{
			Opened.Publish();
		}

		protected void PublishClosed()
		{
			Closed.Publish();
		}

		protected void PublishDeviceTimeout()
		{
			TimeoutOccurred.Publish();
			Close();
		}

		protected void PublishFrameDataReceived(IFrameReceivedData data)
		{
			FrameDataReceived.Publish(data);
		}

		protected void PublishFrameDataSent(IFrameSendData data)
		{
			FrameDataSent.Publish(data);
		}

		protected void PublishUnknownDataReceived(int value)
		{
			UnknownDataReceived.Publish(value);
		}

		protected void PublishTransactionCompleted(int transactionID)
		{
			// An ID of -1 is filtered out, so neither transaction event carries -1.
			if (transactionID != -1)
				TransactionCompleted.Publish(transactionID);
		}

		protected void PublishTransactionFailed(int transactionID)
		{
			if (transactionID != -1)
				TransactionFailed.Publish(transactionID);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				ReleaseUnmanagedResources();
		}

		private void ReleaseUnmanagedResources()
		{
			// Connection is read and cleared before suspending, so a repeated release finds null
			// and skips this block.
			var connection = Connection;
			Connection = null;

			if (connection != null)
			{
				connection.Suspend();

				// Removes the five connection handlers Open added; WorkQueue is cleared only when
				// a connection was held.
				connection.TransactionFailed -= OnTransactionFailed;
				connection.TransactionCompleted -= OnTransactionCompleted;
				connection.DataReceived -= OnConnectionDataReceived;
				connection.StatusChanged -= OnConnectionStatusChanged;
				connection.EndOfConnection -= OnEndOfConnection;
				WorkQueue = null;
			}

			// InputHandler is cleared before Stop and Dispose, so members using "?." skip the
			// handler while it shuts down; after this, input is dropped until Open makes a new
			// handler.
			var handler = InputHandler;

			InputHandler = null;

			if (handler != null)
			{
				handler.Stop();
				handler.Dispose();
			}
		}
	}
}

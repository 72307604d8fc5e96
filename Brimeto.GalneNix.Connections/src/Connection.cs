/*
 * Abstract base for a byte-level connection that hands outgoing data to a WorkQueue and raises
 * events for lifecycle, received data, status and transactions. Open calls Start, which starts the
 * queue, then sets IsOpen and raises Opened. Close stops the queue, releases any suspension,
 * clears IsOpen and raises Closed. The SendData overloads only enqueue work: the queued items call
 * the abstract OnSendData(byte[]), either directly or once per step of a Transaction. Three
 * manual-reset handles are shared state: resume (signaled while running), end-of-connection, and
 * send-wait (used to time delays between transaction steps). CanSendData starts false and only a
 * derived class can set it, so every SendData call returns false until it does.
 */
using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections
{
	public abstract class Connection : IConnection, IDisposable
	{
		/// <summary>
		/// Backing delegates for the events below. Each is replaced as a whole by the lock-free
		/// accessors and is read as a snapshot when published.
		/// </summary>
		private ProtectedEventHandler opened;

		private ProtectedEventHandler closed;

		private ProtectedEventHandler<byte> dataReceived;

		private ProtectedEventHandler<byte[]> dataBufferReceived;

		private ProtectedEventHandler<ConnectionStatus> statusChanged;

		private ProtectedEventHandler<int> transactionCompleted;

		private ProtectedEventHandler<int> transactionFailed;

		private ProtectedEventHandler<bool> endOfConnection;

		protected ConnectionSettings settings;

		/// <summary>
		/// Starts signaled. Suspend resets it and Resume sets it, so an unsignaled state means
		/// suspended.
		/// </summary>
		private EventWaitHandle resumeWaitEvent;

		private EventWaitHandle endOfConnectionEvent;

		/// <summary>
		/// Reset at the start of each transaction and waited on with a timeout between steps.
		/// Setting it, as Dispose does, cuts any pending step delay short.
		/// </summary>
		private EventWaitHandle sendWaitEvent;

		private bool isOpen;

		private bool canSendData;

		private string name;

		private WorkQueue workQueue;

		/// <summary>
		/// Raised by Rewind and cleared only through the protected ShouldRewind property, which
		/// derived code reads.
		/// </summary>
		private bool shouldRewind;

		/// <summary>
		/// Derived classes write the bytes here. It is reached from queued work items and from each
		/// transaction step, not from the SendData callers directly.
		/// </summary>
		protected abstract void OnSendData(byte[] data);

		/// <summary>
		/// Compare-exchange loop: snapshot the field, build a new combined delegate, and store it
		/// only if the field still holds the snapshot. Otherwise retry with the value another
		/// thread wrote. Delegates are immutable, so concurrent adds and removes never lose a
		/// handler and no lock is needed.
		/// </summary>
		public virtual event ProtectedEventHandler Opened
		{
			add
			{
				ProtectedEventHandler current = opened;
				ProtectedEventHandler original;
				do
				{
					original = current;
					ProtectedEventHandler updated = (ProtectedEventHandler)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref opened, updated, original);
				}
				while (current != original);
			}
			// Mirrors add. Delegate.Remove yields null once the last handler is gone, which leaves
			// the field null.
			remove
			{
				ProtectedEventHandler current = opened;
				ProtectedEventHandler original;
				do
				{
					original = current;
					ProtectedEventHandler updated = (ProtectedEventHandler)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref opened, updated, original);
				}
				while (current != original);
			}
		}

		/// <summary>
		/// Same lock-free add/remove pattern as Opened, applied to the closed field.
		/// </summary>
		public virtual event ProtectedEventHandler Closed
		{
			add
			{
				ProtectedEventHandler current = closed;
				ProtectedEventHandler original;
				do
				{
					original = current;
					ProtectedEventHandler updated = (ProtectedEventHandler)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref closed, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler current = closed;
				ProtectedEventHandler original;
				do
				{
					original = current;
					ProtectedEventHandler updated = (ProtectedEventHandler)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref closed, updated, original);
				}
				while (current != original);
			}
		}

		public virtual event ProtectedEventHandler<byte> DataReceived
		{
			add
			{
				ProtectedEventHandler<byte> current = dataReceived;
				ProtectedEventHandler<byte> original;
				do
				{
					original = current;
					ProtectedEventHandler<byte> updated = (ProtectedEventHandler<byte>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref dataReceived, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler<byte> current = dataReceived;
				ProtectedEventHandler<byte> original;
				do
				{
					original = current;
					ProtectedEventHandler<byte> updated = (ProtectedEventHandler<byte>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref dataReceived, updated, original);
				}
				while (current != original);
			}
		}

		public virtual event ProtectedEventHandler<byte[]> DataBufferReceived
		{
			add
			{
				ProtectedEventHandler<byte[]> current = dataBufferReceived;
				ProtectedEventHandler<byte[]> original;
				do
				{
					original = current;
					ProtectedEventHandler<byte[]> updated = (ProtectedEventHandler<byte[]>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref dataBufferReceived, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler<byte[]> current = dataBufferReceived;
				ProtectedEventHandler<byte[]> original;
				do
				{
					original = current;
					ProtectedEventHandler<byte[]> updated = (ProtectedEventHandler<byte[]>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref dataBufferReceived, updated, original);
				}
				while (current != original);
			}
		}

		public virtual event ProtectedEventHandler<ConnectionStatus> StatusChanged
		{
			add
			{
				ProtectedEventHandler<ConnectionStatus> current = statusChanged;
				ProtectedEventHandler<ConnectionStatus> original;
				do
				{
					original = current;
					ProtectedEventHandler<ConnectionStatus> updated = (ProtectedEventHandler<ConnectionStatus>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref statusChanged, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler<ConnectionStatus> current = statusChanged;
				ProtectedEventHandler<ConnectionStatus> original;
				do
				{
					original = current;
					ProtectedEventHandler<ConnectionStatus> updated = (ProtectedEventHandler<ConnectionStatus>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref statusChanged, updated, original);
				}
				while (current != original);
			}
		}

		public virtual event ProtectedEventHandler<int> TransactionCompleted
		{
			add
			{
				ProtectedEventHandler<int> current = transactionCompleted;
				ProtectedEventHandler<int> original;
				do
				{
					original = current;
					ProtectedEventHandler<int> updated = (ProtectedEventHandler<int>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref transactionCompleted, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler<int> current = transactionCompleted;
				ProtectedEventHandler<int> original;
				do
				{
					original = current;
					ProtectedEventHandler<int> updated = (ProtectedEventHandler<int>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref transactionCompleted, updated, original);
				}
				while (current != original);
			}
		}

		public virtual event ProtectedEventHandler<int> TransactionFailed
		{
			add
			{
				ProtectedEventHandler<int> current = transactionFailed;
				ProtectedEventHandler<int> original;
				do
				{
					original = current;
					ProtectedEventHandler<int> updated = (ProtectedEventHandler<int>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref transactionFailed, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler<int> current = transactionFailed;
				ProtectedEventHandler<int> original;
				do
				{
					original = current;
					ProtectedEventHandler<int> updated = (ProtectedEventHandler<int>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref transactionFailed, updated, original);
				}
				while (current != original);
			}
		}

		public virtual event ProtectedEventHandler<bool> EndOfConnection
		{
			add
			{
				ProtectedEventHandler<bool> current = endOfConnection;
				ProtectedEventHandler<bool> original;
				do
				{
					original = current;
					ProtectedEventHandler<bool> updated = (ProtectedEventHandler<bool>)Delegate.Combine(original, value);
					current = Interlocked.CompareExchange(ref endOfConnection, updated, original);
				}
				while (current != original);
			}
			remove
			{
				ProtectedEventHandler<bool> current = endOfConnection;
				ProtectedEventHandler<bool> original;
				do
				{
					original = current;
					ProtectedEventHandler<bool> updated = (ProtectedEventHandler<bool>)Delegate.Remove(original, value);
					current = Interlocked.CompareExchange(ref endOfConnection, updated, original);
				}
				while (current != original);
			}
		}

		public bool IsOpen
		{
			get
			{
				return isOpen;
			}
			protected set
			{
				isOpen = value;
			}
		}

		public bool CanSendData
		{
			get
			{
				return canSendData;
			}
			protected set
			{
				canSendData = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			protected set
			{
				name = value;
			}
		}

		public WorkQueue WorkQueue
		{
			get
			{
				return workQueue;
			}
			protected set
			{
				workQueue = value;
			}
		}

		public EventWaitHandle EndOfConnectionEvent => endOfConnectionEvent;

		public ConnectionSettings Settings
		{
			get
			{
				return settings;
			}
			set
			{
				SetSettings(value);
			}
		}

		public bool IsSuspended
		{
			get
			{
				// Local copy, because Dispose nulls the field and the property then reports not
				// suspended.
				EventWaitHandle eventWaitHandle = ResumeWaitEvent;
				if (eventWaitHandle == null)
				{
					return false;
				}
				// WaitOne(0) tests the handle without blocking. Unsignaled means Suspend was
				// called without a matching Resume.
				return eventWaitHandle.WaitOne(0) == false;
			}
		}

		protected EventWaitHandle ResumeWaitEvent => resumeWaitEvent;

		protected bool ShouldRewind
		{
			get
			{
				return shouldRewind;
			}
			set
			{
				shouldRewind = value;
			}
		}

		/// <summary>
		/// Only raises the flag; acting on it is up to derived code.
		/// </summary>
		public void Rewind()
		{
			ShouldRewind = true;
		}

		public Connection()
			: this("Connection")
		{
		}

		/// <summary>
		/// All three handles are manual-reset, so once signaled they stay signaled for every waiter
		/// until explicitly reset.
		/// </summary>
		public Connection(string name)
		{
			resumeWaitEvent = new ManualResetEvent(initialState: true);
			endOfConnectionEvent = new ManualResetEvent(initialState: false);
			sendWaitEvent = new ManualResetEvent(initialState: false);
			IsOpen = false;
			CanSendData = false;
			Name = name;
			ShouldRewind = false;
			// Name is assigned first so the queue is created with this connection's name.
			WorkQueue = new WorkQueue(Name);
		}

		/// <summary>
		/// If Start fails, for example because the queue is null after Dispose, IsOpen stays false
		/// and Opened is not raised.
		/// </summary>
		public virtual bool Open()
		{
			if (!Start())
			{
				return false;
			}
			IsOpen = true;
			ProtectedEventHandlerExtensions.Publish(opened);
			return true;
		}

		/// <summary>
		/// Closed is raised even when the connection was never opened.
		/// </summary>
		public virtual void Close()
		{
			CloseInternal();
			ProtectedEventHandlerExtensions.Publish(closed);
		}

		/// <summary>
		/// Anything blocking on ResumeWaitEvent stays blocked until Resume or Stop sets it again.
		/// </summary>
		public virtual void Suspend()
		{
			EventWaitHandle eventWaitHandle = ResumeWaitEvent;
			eventWaitHandle?.Reset();
		}

		public virtual void Resume()
		{
			EventWaitHandle eventWaitHandle = ResumeWaitEvent;
			eventWaitHandle?.Set();
		}

		/// <summary>
		/// The open and CanSendData checks come before argument validation, so null data on a
		/// closed connection returns false instead of throwing. An empty array throws
		/// ArgumentNullException just like null.
		/// </summary>
		public virtual bool SendData(byte[] data)
		{
			if (!IsOpen)
			{
				return false;
			}
			if (!CanSendData)
			{
				return false;
			}
			if (data == null || data.Length == 0)
			{
				throw new ArgumentNullException();
			}
			// Local copy, because Dispose may set the property to null between the check and the
			// enqueue.
			WorkQueue workQueue = WorkQueue;
			if (workQueue == null)
			{
				return false;
			}
			// True means the data was queued, not that it was written.
			workQueue.Enqueue(OnSendData, data);
			return true;
		}

		public virtual bool SendData(Transaction transaction)
		{
			if (!IsOpen)
			{
				return false;
			}
			if (!CanSendData)
			{
				return false;
			}
			if (transaction == null)
			{
				throw new ArgumentNullException();
			}
			WorkQueue workQueue = WorkQueue;
			if (workQueue == null)
			{
				return false;
			}
			workQueue.Enqueue(OnSendData, transaction);
			return true;
		}

		/// <summary>
		/// Every early exit sets waitEvent so a caller blocked on it is released, and the exception
		/// path sets it before throwing.
		/// </summary>
		public virtual bool SendData(EventWaitHandle waitEvent, byte[] data)
		{
			if (!IsOpen)
			{
				waitEvent?.Set();
				return false;
			}
			if (!CanSendData)
			{
				waitEvent?.Set();
				return false;
			}
			if (data == null || data.Length == 0)
			{
				waitEvent?.Set();
				throw new ArgumentNullException();
			}
			WorkQueue workQueue = WorkQueue;
			if (workQueue == null)
			{
				waitEvent?.Set();
				return false;
			}
			// The reset happens before the enqueue. Resetting afterwards could undo a Set already
			// made by a fast worker and leave the caller waiting forever.
			waitEvent?.Reset();
			workQueue.Enqueue(OnSendData, waitEvent, data);
			return true;
		}

		/// <summary>
		/// Same contract as the byte[] overload, with the handle signaled after the whole
		/// transaction finishes or fails.
		/// </summary>
		public virtual bool SendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			if (!IsOpen)
			{
				waitEvent?.Set();
				return false;
			}
			if (!CanSendData)
			{
				waitEvent?.Set();
				return false;
			}
			if (transaction == null)
			{
				waitEvent?.Set();
				throw new ArgumentNullException();
			}
			WorkQueue workQueue = WorkQueue;
			if (workQueue == null)
			{
				waitEvent?.Set();
				return false;
			}
			waitEvent?.Reset();
			workQueue.Enqueue(OnSendData, waitEvent, transaction);
			return true;
		}

		/// <summary>
		/// Standard dispose pattern: release resources now and skip finalization.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns false only when WorkQueue is null. Overrides can add their own setup and failure
		/// cases.
		/// </summary>
		protected virtual bool Start()
		{
			WorkQueue workQueue = WorkQueue;
			if (workQueue == null)
			{
				return false;
			}
			workQueue.Start();
			return true;
		}

		/// <summary>
		/// Resume is called so nothing stays blocked on the resume handle after shutdown.
		/// </summary>
		protected virtual void Stop()
		{
			WorkQueue workQueue = WorkQueue;
			workQueue?.Stop();
			Resume();
		}

		/// <summary>
		/// Each item pairs a chunk with a delay in milliseconds. Example: steps (A,0),(B,50) send A
		/// with no wait, then send B and wait up to 50 ms. The handle was reset above, so the wait
		/// runs its full timeout unless something sets the handle.
		/// </summary>
		protected virtual void OnSendData(Transaction transaction)
		{
			EventWaitHandle eventWaitHandle = sendWaitEvent;
			eventWaitHandle?.Reset();
			try
			{
				foreach (Pair<byte[], int> item in transaction.Enumerator)
				{
					// If the connection closes mid-transaction, the loop stops and neither
					// TransactionCompleted nor TransactionFailed is raised.
					if (!IsOpen)
					{
						eventWaitHandle.Set();
						return;
					}
					OnSendData(item.First);
					// A zero or negative delay skips the wait.
					if (item.Second > 0 && eventWaitHandle != null)
					{
						eventWaitHandle.WaitOne(item.Second);
					}
				}
			}
			catch (Exception ex)
			{
				// Logs the error, raises TransactionFailed with the transaction ID, then rethrows
				// to the work queue.
				Log.Instance(this).Error(ex.Message, ex);
				PublishTransactionFailed(transaction.ID);
				throw;
			}
			finally
			{
				// Leaves the handle signaled whether the transaction ran to the end, stopped early
				// or threw.
				eventWaitHandle?.Set();
			}
			// Reached only when every step was sent without an exception while the connection
			// stayed open.
			PublishTransactionComplete(transaction.ID);
		}

		/// <summary>
		/// Runs on the queue for the waitable byte[] overload. The finally sets waitEvent even when
		/// the send throws, so the caller of SendData never waits forever.
		/// </summary>
		protected virtual void OnSendData(EventWaitHandle waitEvent, byte[] data)
		{
			try
			{
				OnSendData(data);
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
			finally
			{
				if (waitEvent != null)
				{
					waitEvent.Set();
				}
			}
		}

		/// <summary>
		/// The inner call already logs and raises TransactionFailed. On failure the exception is
		/// logged a second time here before being rethrown.
		/// </summary>
		protected virtual void OnSendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			try
			{
				OnSendData(transaction);
			}
			catch (Exception ex)
			{
				Log.Instance(this).Error(ex.Message, ex);
				throw;
			}
			finally
			{
				if (waitEvent != null)
				{
					waitEvent.Set();
				}
			}
		}

		protected void PublishOpened()
		{
			ProtectedEventHandlerExtensions.Publish(opened);
		}

		protected void PublishClosed()
		{
			ProtectedEventHandlerExtensions.Publish(closed);
		}

		protected void PublishData(byte data)
		{
			ProtectedEventHandlerExtensions.Publish(dataReceived, data);
		}

		protected void PublishDataBuffer(byte[] data)
		{
			ProtectedEventHandlerExtensions.Publish(dataBufferReceived, data);
		}

		protected void PublishStatus(ConnectionStatus status)
		{
			ProtectedEventHandlerExtensions.Publish(statusChanged, status);
		}

		protected void PublishTransactionComplete(int id)
		{
			ProtectedEventHandlerExtensions.Publish(transactionCompleted, id);
		}

		protected void PublishTransactionFailed(int id)
		{
			ProtectedEventHandlerExtensions.Publish(transactionFailed, id);
		}

		/// <summary>
		/// The handle is set before handlers run, so any handler or waiter that checks
		/// EndOfConnectionEvent sees it signaled.
		/// </summary>
		protected void PublishEndOfConnection(bool unexpected)
		{
			if (unexpected)
			{
				Log.Instance(this).Error("ERROR: The connection was terminated unexpectedly");
			}
			EventWaitHandle endOfConnectionEvent = EndOfConnectionEvent;
			endOfConnectionEvent?.Set();
			ProtectedEventHandlerExtensions.Publish(endOfConnection, unexpected);
		}

		/// <summary>
		/// Called by the Settings setter. Overrides can apply the new settings, keeping the
		/// assignment or storing it another way.
		/// </summary>
		protected virtual void SetSettings(ConnectionSettings settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// Stops the queue and clears IsOpen without raising Closed. Dispose uses it for that
		/// reason.
		/// </summary>
		public void CloseInternal()
		{
			Stop();
			IsOpen = false;
		}

		/// <summary>
		/// The queue property is nulled before disposal, so concurrent SendData or Start calls see
		/// null and return false.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseInternal();
				WorkQueue workQueue = WorkQueue;
				WorkQueue = null;
				workQueue?.Dispose();
				EventWaitHandle waitHandle = sendWaitEvent;
				sendWaitEvent = null;
				if (waitHandle != null)
				{
					// Set before Close to release any thread waiting out a transaction step delay.
					waitHandle.Set();
					waitHandle.Close();
				}
				waitHandle = endOfConnectionEvent;
				endOfConnectionEvent = null;
				if (waitHandle != null)
				{
					// Set so anything waiting for the end of the connection wakes before the
					// handle is closed.
					waitHandle.Set();
					waitHandle.Close();
				}
				waitHandle = resumeWaitEvent;
				resumeWaitEvent = null;
				if (waitHandle != null)
				{
					// The resume handle is left unsignaled and closed. IsSuspended reports false
					// afterwards because the field is now null.
					waitHandle.Reset();
					waitHandle.Close();
				}
			}
		}
	}
}

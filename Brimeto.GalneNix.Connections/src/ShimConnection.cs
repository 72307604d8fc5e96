/*
 * Implements IConnection with no behavior: nothing is opened, read, sent or raised. Events accept
 * and drop handlers, every property and action method throws NotImplementedException, and Dispose
 * returns without doing anything. An instance can therefore be created, subscribed to and
 * disposed, but calling any other member fails.
 */
using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections
{
	public class ShimConnection : IConnection, IDisposable
	{
		public bool CanSendData { get { throw new NotImplementedException(); } }
		public void Close()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Add and remove are empty, so the handler is not stored and is never invoked, and
		/// removing one that was never added is harmless; the same holds for every event below.
		/// </summary>
		public event ProtectedEventHandler Opened
		{
            add { }
            remove { }
        }

		public event ProtectedEventHandler Closed 
		{
            add { }
            remove { }
		}
        
		public event ProtectedEventHandler<ConnectionStatus> StatusChanged 
		{
            add { }
            remove { }
		}

		public event ProtectedEventHandler<int> TransactionCompleted 
		{
            add { }
            remove { }
		}

		public event ProtectedEventHandler<int> TransactionFailed 
		{
            add { }
            remove { }
		}

		public event ProtectedEventHandler<byte[]> DataBufferReceived 
		{
            add { }
            remove { }
		}

		public event ProtectedEventHandler<byte> DataReceived 
		{
            add { }
            remove { }
		}

		public event ProtectedEventHandler<bool> EndOfConnection 
		{
            add { }
            remove { }
		}

		/// <summary>
		/// Each of these getters throws, so a caller cannot check state such as IsOpen before use.
		/// </summary>
		public EventWaitHandle EndOfConnectionEvent { get { throw new NotImplementedException(); } }
		public bool IsOpen { get { throw new NotImplementedException(); } }
		public bool IsSuspended { get { throw new NotImplementedException(); } }
		public string Name { get { throw new NotImplementedException(); } }

		public bool Open()
		{
			throw new NotImplementedException();
		}

		public void Resume()
		{
			throw new NotImplementedException();
		}

		public void Rewind()
		{
			throw new NotImplementedException();
		}

		public bool SendData(EventWaitHandle waitEvent, Transaction transaction)
		{
			throw new NotImplementedException();
		}

		public bool SendData(EventWaitHandle waitEvent, byte[] data)
		{
			throw new NotImplementedException();
		}

		public bool SendData(Transaction transaction)
		{
			throw new NotImplementedException();
		}

		public bool SendData(byte[] data)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Both the getter and the setter throw, so settings can neither be read nor assigned.
		/// </summary>
		public Core.Connections.ConnectionSettings Settings { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

		public void Suspend()
		{
			throw new NotImplementedException();
		}

		public WorkQueue WorkQueue { get { throw new NotImplementedException(); } }
		/// <summary>
		/// Empty, so disposing holds nothing to release and may be repeated any number of times.
		/// </summary>
		public void Dispose()
		{
		}
	}
}

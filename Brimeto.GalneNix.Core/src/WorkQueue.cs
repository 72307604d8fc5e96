using System;
using System.Collections.Generic;
using System.Threading;

namespace Brimeto.GalneNix.Core
{
	/// <summary>
	/// Calls the queued delegates, in order, on a dedicated thread of its own.
	/// This does not use a thread pool thread because when you launch another
	/// operation inside with this that causes another working thread with a new
	/// delegate we want a thread guarenteed to get the hit rather than being
	/// part of a busy thread pool.
	/// </summary>
	public sealed class WorkQueue : IDisposable
	{
        /// <summary>
        /// Manual-reset: once set by a stop or dispose it stays signaled, so every loop check sees
        /// it until Start resets it.
        /// </summary>
        private EventWaitHandle hInterruptHandle;
		/// <summary>
		/// Auto-reset: one Set wakes the worker once; the worker rechecks the queue under the lock,
		/// so one signal for several items is enough.
		/// </summary>
		private EventWaitHandle hItemAddedEvent;
		private readonly object toLock = new object();
		private System.Threading.Thread tWorker;
		private bool bStarted = false;
        private string sThreadName;
		/// <summary>
		/// Each item pairs the callback with an optional event that is set after the callback runs,
		/// even if it threw.
		/// </summary>
		private Queue<Pair<ICallback,EventWaitHandle>> fWorkQueue;

        /// <summary>
        /// Returns true if the thread is ticking away
        /// </summary>
		public bool IsStarted { get { return bStarted; } }

        /// <summary>
        /// Returns true if the thread has been interrupted, or if the
        /// WorkQueue has been disposed.
        /// </summary>
        public bool IsInterrupted
        {
            get
            {
                // After dispose the handle is null, so a disposed queue reports itself as
                // interrupted.
                if(hInterruptHandle == null)
                {
                    return true;
                }
                else
                {
                    // A zero timeout only tests the state and never blocks.
                    return hInterruptHandle.WaitOne(0,false);
                }
            }
        }

        /// <summary>
        /// Returns true if you are on the work queue thread
        /// </summary>
        public bool IsOnWorkQueueThread {get { return object.ReferenceEquals(tWorker,System.Threading.Thread.CurrentThread); }}

		private Queue<Pair<ICallback,EventWaitHandle>> ItemQueue
		{
			get{ return fWorkQueue;}
			set{ fWorkQueue = value;}
		}

        private string ThreadName
        {
            get { return sThreadName; }
            set { sThreadName = value; }
        }

        /// <summary>
        /// Default constructor. Creates a WorkQueue without a name.
        /// </summary>
		public WorkQueue()
            : this("WorkQueue_NoName")
		{
		}

        /// <summary>
        /// Creates a WorkQueue with a specific name.
        /// </summary>
        /// <param name="name">The name to give the WorkQueue.</param>
        public WorkQueue(string name)
        {
            hInterruptHandle = new ManualResetEvent(false);
            ThreadName = name;
        }

        /// <summary>
        /// Starts the thread if it is not already started.
        /// </summary>
        /// <returns>Always returns true.</returns>
		public bool Start()
		{
			// Calling Start on a running queue does nothing, so only one worker thread exists at a
			// time.
			if(!IsStarted)
			{
				// Reset clears an earlier stop; without it a restarted worker would see the
				// interrupt and exit at once.
				if(hInterruptHandle != null)
				{
					hInterruptHandle.Reset();
				}

                if (ItemQueue == null)
                {
                    ItemQueue = new Queue<Pair<ICallback,EventWaitHandle>>();
                }

                // Created only here, so items enqueued before the first Start do not signal
                // anything, and the worker finds them in the queue when it starts.
                if (hItemAddedEvent == null)
                {
                    hItemAddedEvent = new AutoResetEvent(false);
                }

				tWorker = new Thread(new ThreadStart(ProcessQueue));
                tWorker.Name = ThreadName;

				// A foreground thread keeps the process alive until the queue is stopped or
				// disposed.
				tWorker.IsBackground = false;
				this.bStarted = true;
                tWorker.Start();
				return true;
			}

			// bStarted is set before the worker thread starts, so IsStarted is true as soon as
			// Start returns.
			return true;
		}

        /// <summary>
        /// Stops the thread synchronously. This method will block until the
        /// currently processing work item, if any,  is complete. This method cannot
        /// be called from the thread itself.
        /// </summary>
        public void Stop()
		{
			if(IsStarted)
			{
				Thread tLocalHandle;

                // Copy the thread locally
                tLocalHandle = tWorker;
                // Cleared before signalling so IsOnWorkQueueThread is false from here on.
                tWorker = null;

				signalInterruptReady();

				// This check comes after the signal, so stopping from the worker throws but still
				// leaves the worker interrupted; it exits after the current item returns.
				if(tLocalHandle != null && tLocalHandle.ManagedThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId)
				{
					throw new InvalidOperationException("Cannot stop thread from itself");
				}

				if(tLocalHandle != null)
				{
                    // Join waits for the item in progress; queued items that have not started stay
                    // in the queue for the next Start.
                    tLocalHandle.Join();
                    tLocalHandle = null;
				}
			}
		}

        /// <summary>
        /// Stops the thread asynchronously. This method returns without waiting
        /// for the current work item, if any, to complete.
        /// </summary>
        public void StopNoWait()
        {
            if (IsStarted)
            {
                // The worker may still be running its current item when this returns, and
                // IsStarted stays true until it leaves its loop.
                tWorker = null;

                signalInterruptReady();
            }
        }

        /// <summary>
        /// Enqueues an item to process in the work queue.
        /// </summary>
        /// <param name="invoker">The delegate to call on the thread.</param>
        public void Enqueue(Action invoker)
        {
            bool locked = false;
            try
            {
                // The ref overload sets locked only when the lock is really taken, so the finally
                // block never exits a lock it does not hold.
                System.Threading.Monitor.Enter(toLock, ref locked);

                if (ItemQueue == null)
                {
                    ItemQueue = new Queue<Pair<ICallback,EventWaitHandle>>();
                }

                this.ItemQueue.Enqueue(new Pair<ICallback, EventWaitHandle>(new ActionCallback(invoker), null));

                if (this.hItemAddedEvent != null)
                {
                    this.hItemAddedEvent.Set();
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
        }

        /// <summary>
        /// Enqueues an item to process in the work queue with an EventWaitHandle to wait on.
        /// Note the EventWaitHandle is an auto reset event or it will not trigger twice.
        /// </summary>
        /// <param name="invoker">The delegate to call on the thread.</param>
        /// <param name="waitEvent">The event to have the caller wait on.</param>
        public void Enqueue(Action invoker, EventWaitHandle waitEvent)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(toLock, ref locked);

                if (ItemQueue == null)
                {
                    ItemQueue = new Queue<Pair<ICallback, EventWaitHandle>>();
                }

                // Reset under the lock, before queueing, so a signal left over from an earlier use
                // cannot release the caller early.
                waitEvent.Reset();

                this.ItemQueue.Enqueue(new Pair<ICallback, EventWaitHandle>(new ActionCallback(invoker), waitEvent));

                if (this.hItemAddedEvent != null)
                {
                    this.hItemAddedEvent.Set();
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
        }

        /// <summary>
        /// Enqueues an item to process in the work queue.
        /// </summary>
        /// <typeparam name="ParamType">The type of the parameter to pass in.</typeparam>
        /// <param name="invoker">The delegate to call on the work thread.</param>
        /// <param name="param">The parameter to pass to the event.</param>
        public void Enqueue<ParamType>(ProtectedEventHandler<ParamType> invoker, ParamType param)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(toLock, ref locked);

                if (ItemQueue == null)
                {
                    ItemQueue = new Queue<Pair<ICallback, EventWaitHandle>>();
                }

                this.ItemQueue.Enqueue(new Pair<ICallback, EventWaitHandle>(new EventCallback<ParamType>(invoker, param), null));

                if (this.hItemAddedEvent != null)
                {
                    this.hItemAddedEvent.Set();
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
        }

        /// <summary>
        /// Enqueues an item to process in the work queue.
        /// </summary>
        /// <typeparam name="Param1Type">The First parameter type to pass in.</typeparam>
        /// <typeparam name="Param2Type">The Second parameter type to pass in.</typeparam>
        /// <param name="invoker">The delegate to call on the work thread.</param>
        /// <param name="param1">The first parameter to pass to the event.</param>
        /// <param name="param2">The second parameter to pass to the event.</param>
        public void Enqueue<Param1Type, Param2Type>(ProtectedEventHandler<Param1Type, Param2Type> invoker, Param1Type param1, Param2Type param2)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(toLock, ref locked);

                if (ItemQueue == null)
                {
                    ItemQueue = new Queue<Pair<ICallback, EventWaitHandle>>();
                }

                this.ItemQueue.Enqueue(new Pair<ICallback, EventWaitHandle>(new EventCallback<Param1Type, Param2Type>(invoker, param1, param2), null));

                if (this.hItemAddedEvent != null)
                {
                    this.hItemAddedEvent.Set();
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
        }

        /// <summary>
		/// Removes all items from the queue.
		/// </summary>
		public void Empty()
		{
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(toLock, ref locked);

                if (ItemQueue != null)
                {
                    ItemQueue.Clear();
                }
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
		}

        /// <summary>
        /// Takes the items from the other work queue, and adds them to this work queue.
        /// The items are added in the order they were in the queue.
        /// This method allows an element to be added, then this method called to move
        /// all the other queued items to another thread.
        /// </summary>
        /// <param name="other">The work queue to take the queued items from.</param>
        public void TakeItemsFrom(WorkQueue other)
        {
            bool locked = false;
            try
            {
                bool objStarted, workQueueStarted;

                // The lock is taken only after both workers stop, so Stop never joins a worker
                // that is waiting for it.
                if (other.ItemQueue == null) return;

                objStarted = this.IsStarted;
                // Both workers are stopped first so neither can dequeue while items are moved;
                // this must not be called from either queue's own worker thread.
                if (objStarted) this.Stop();

                workQueueStarted = other.IsStarted;
                if (workQueueStarted) other.Stop();

                System.Threading.Monitor.Enter(toLock, ref locked);

                foreach (Pair<ICallback, EventWaitHandle> item in other.ItemQueue)
                {
                    // The private overload keeps each item's wait event and does not signal; a
                    // restarted worker checks the queue before it waits.
                    Enqueue(item);
                }

                other.Empty();

                // The other queue is started again before this one, matching the reverse order of
                // the stops.
                if (workQueueStarted) other.Start();
                if (objStarted) this.Start();
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
        }

        /// <summary>
        /// Adds an existing pair unchanged and does not signal the worker.
        /// </summary>
        private void Enqueue(Pair<ICallback, EventWaitHandle> newEvent)
        {
            bool locked = false;
            try
            {
                System.Threading.Monitor.Enter(toLock, ref locked);

                if (ItemQueue == null)
                {
                    ItemQueue = new Queue<Pair<ICallback, EventWaitHandle>>();
                }

                
                this.ItemQueue.Enqueue (newEvent);
            }
            finally
            {
                if (locked)
                {
                    System.Threading.Monitor.Exit(toLock);
                }
            }
        }

		private void signalInterruptReady()
		{
            // Does nothing when the queue has not been started.
            if (!IsStarted)
            {
                return;
            }

            if (this.hInterruptHandle != null)
            {
                this.hInterruptHandle.Set();
            }

            if (this.hItemAddedEvent != null)
            {
                // Wakes a worker that is blocked waiting for items so it can see the interrupt.
                this.hItemAddedEvent.Set();
            }
		}

		private void ProcessQueue()
		{
            Pair<ICallback, EventWaitHandle> item = null;
            bool queueEmpty = false;
            EventWaitHandle itemAddedEvent;

            // Start sets this before the thread runs; it is set again here on the worker thread.
            this.bStarted = true;

            itemAddedEvent = this.hItemAddedEvent;
            // With no item event the worker could never be woken, so it exits at once.
            if (itemAddedEvent == null)
            {
                this.bStarted = false;
                return;
            }

			// The interrupt is only checked between items; a running callback is never cut short.
			while(!IsInterrupted)
			{
                bool locked = false;
				try
				{
                    System.Threading.Monitor.Enter(toLock, ref locked);

                    // Only the dequeue is locked; the callback runs outside the lock so it can
                    // enqueue more work without deadlocking.
                    queueEmpty = (ItemQueue.Count == 0);
                    if (!queueEmpty)
                    {
                        item = ItemQueue.Dequeue();
                    }
				}
				finally
				{
					if(locked)
					{
                        System.Threading.Monitor.Exit(toLock);
					}
				}

                if (queueEmpty)
                {
                    // The wait has no timeout; stop and dispose set this event so the loop can
                    // recheck the interrupt.
                    itemAddedEvent.WaitOne();
                    continue;
                }

                // Method invocation
                try
                {
                    item.First.Execute();
                }
                catch (Exception aExp)
                {
                    // A throwing callback is logged and the loop goes on, so one bad item does not
                    // end the queue.
                    Log.Instance(this).Error(aExp.Message, aExp);
                }

                if (item.Second != null)
                {
                    //Event wait handle.
                    item.Second.Set();
                }

                // References are cleared so the callback and its arguments are not kept alive
                // while the worker waits.
                item.First = null;
                item.Second = null;
                item = null;
			}

            this.bStarted = false;
		}

        private void cleanupManagedResources(bool isDisposing)
        {
            Thread worker;
            EventWaitHandle handle;

            if (!isDisposing)
            {
                return;
            }

            worker = this.tWorker;
            this.tWorker = null;

            if (IsStarted)
            {
                // From the worker itself Join would never return, so then the thread is neither
                // signalled nor joined here.
                if (worker != null && worker.ManagedThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    signalInterruptReady();
                    worker.Join();
                }
            }

            handle = hInterruptHandle;
            hInterruptHandle = null;
            if (handle != null)
            {
                // Set before Close so any thread still waiting on the handle is released.
                handle.Set();
                handle.Close();
                handle = null;
            }

            handle = hItemAddedEvent;
            hItemAddedEvent = null;
            if (handle != null)
            {
                handle.Set();
                handle.Close();
                handle = null;
            }

            // Items not yet run are dropped, and a caller waiting on one of them is released.
            if (this.ItemQueue != null)
            {
                foreach (Pair<ICallback, EventWaitHandle> item in this.ItemQueue)
                {
                    item.Second?.Set();
                }
            }
            this.ItemQueue = null;
        }

        #region IDisposable Members
        /// <summary>
        /// Cleans up the WorkQueue and threading model. This
        /// method blocks until these items are cleaned up.
        /// These items should be cleaned up when the program is
        /// shutting down.
        /// </summary>
        public void Dispose()
        {
            cleanupManagedResources(true);            
            System.GC.SuppressFinalize(this);
        }

        #endregion
	}
}

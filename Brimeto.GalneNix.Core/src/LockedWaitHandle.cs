using System;
using System.Threading;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Class that can be constructed from an EventWaitHandle that keeps track of the interaction
    /// with it and performs synchronization so throws no exceptions and can be closed and all further
    /// operations become no ops.
    /// </summary>
    public class LockedWaitHandle : IDisposable
    {
        private EventWaitHandle eventHandle = null;
        /// <summary>
        /// Every use of the handle goes through this lock, so closing cannot race a Set or Reset.
        /// A wait holds it only to read the handle, not while it waits.
        /// </summary>
        private object handleLock = new object();

        /// <summary>
        /// Public constructor: Create from an EventWaitHandle
        /// </summary>
        /// <param name="eventHandle">Some event handle you want protected</param>
        public LockedWaitHandle(EventWaitHandle eventHandle)
        {
            this.eventHandle = eventHandle;
        }

        /// <summary>
        /// Sets the handle to the signaled state. Silently
        /// throws away any exception with the handle.
        /// </summary>
        public void Set()
        {
            try
            {
                bool lockAcquired = false;
                try
                {
                    // Exceptions from the handle are swallowed by the outer catch, after the
                    // finally has released the lock.
                    Monitor.Enter(this.handleLock, ref lockAcquired);

                    if (this.eventHandle != null)
                    {
                        this.eventHandle.Set();
                    }
                }
                finally
                {
                    if (lockAcquired)
                    {
                        Monitor.Exit(this.handleLock);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the handle to the unsignaled state. Silently
        /// throws away any exception with the handle.
        /// </summary>
        public void Reset()
        {
            try
            {
                bool lockAcquired = false;
                try
                {
                    Monitor.Enter(this.handleLock, ref lockAcquired);

                    if (this.eventHandle != null)
                    {
                        this.eventHandle.Reset();
                    }
                }
                finally
                {
                    if (lockAcquired)
                    {
                        Monitor.Exit(this.handleLock);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Waits for the underlying EventWaitHandle to go into the signaled
        /// state, throwing away any exceptions with the event handle, and never
        /// waiting if the objects has been closed. It does not exit the context
        /// when waiting.
        /// </summary>
        /// <returns>Returns true if the underlying handle is signaled, and false if the wait timed out. If there
        /// is an exception with the underlying handle it will return true. If this LockedHandle
        /// has already been closed it returns true;</returns>
        public bool WaitOne()
        {
            return WaitOne(Timeout.Infinite, false);
        }

        /// <summary>
        /// Waits for the underlying EventWaitHandle to go into the signaled
        /// state, throwing away any exceptions with the event handle, and never
        /// waiting for more than a given timeout, and never waiting if the objects
        /// has been closed. It does not exit the context
        /// when waiting.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to wait.</param>
        /// <returns>Returns true if the underlying handle is signaled, and false if the wait timed out. If there
        /// is an exception with the underlying handle it will return true. If this LockedHandle
        /// has already been closed it returns true;</returns>
        public bool WaitOne(int milliseconds)
        {
            return WaitOne(milliseconds, false);
        }

        /// <summary>
        /// Waits for the underlying EventWaitHandle to go into the signaled
        /// state, throwing away any exceptions with the event handle, and never
        /// waiting for more than a given timeout, and never waiting if the objects
        /// has been closed. It does not exit the context
        /// when waiting.
        /// </summary>
        /// <param name="timespan">A System.TimeSpan structure that represents the number of milliseconds to wait,
        /// or a TimeSpan that represents -1 milliseconds to wait indefinitely.</param>
        /// <returns>Returns true if the underlying handle is signaled, and false if the wait timed out. If there
        /// is an exception with the underlying handle it will return true. If this LockedHandle
        /// has already been closed it returns true;</returns>
        public bool WaitOne(TimeSpan timespan)
        {
            // The cast truncates the fraction, so 1.9 ms becomes 1 ms; -1 ms stays infinite.
            return WaitOne((int)timespan.TotalMilliseconds, false);
        }

        /// <summary>
        /// Waits for the underlying EventWaitHandle to go into the signaled
        /// state, throwing away any exceptions with the event handle, and never
        /// waiting for more than a given timeout, and never waiting if the objects
        /// has been closed.
        /// </summary>
        /// <param name="timespan">A System.TimeSpan structure that represents the number of milliseconds to wait,
        /// or a TimeSpan that represents -1 milliseconds to wait indefinitely.</param>
        /// <param name="exitContext">true to exit the synchronization domain for the context before
        /// the wait (if in a synchronized context), and reacquire it; otherwise, false.</param>
        /// <returns>Returns true if the underlying handle is signaled, and false if the wait timed out. If there
        /// is an exception with the underlying handle it will return true. If this LockedHandle
        /// has already been closed it returns true;</returns>
        public bool WaitOne(TimeSpan timespan, bool exitContext)
        {
            return WaitOne((int)timespan.TotalMilliseconds, exitContext);
        }

        /// <summary>
        /// Waits for the underlying EventWaitHandle to go into the signaled
        /// state, throwing away any exceptions with the event handle, and never
        /// waiting for more than a given timeout, and never waiting if the objects
        /// has been closed.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to wait.</param>
        /// <param name="exitContext">true to exit the synchronization domain for the context before
        /// the wait (if in a synchronized context), and reacquire it; otherwise, false.</param>
        /// <returns>Returns true if the underlying handle is signaled, and false if the wait timed out. If there
        /// is an exception with the underlying handle it will return true. If this LockedHandle
        /// has already been closed it returns true;</returns>
        public bool WaitOne(int milliseconds, bool exitContext)
        {
            // Stays true when the handle is closed or when the wait throws, so callers cannot tell
            // a failure from a signal.
            bool ret = true;
            try
            {
                bool lockAcquired = false;
                EventWaitHandle handle = null;
                try
                {
                    // The lock is held only to read the handle, so a wait does not block Set,
                    // Reset and Close from other threads.
                    Monitor.Enter(this.handleLock, ref lockAcquired);

                    handle = this.eventHandle;
                }
                finally
                {
                    if (lockAcquired)
                    {
                        Monitor.Exit(this.handleLock);
                    }
                }

                if (handle != null)
                {
                    return handle.WaitOne(milliseconds, exitContext);
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }

        /// <summary>
        /// Closes the interal handle. If this is already closed this does nothing.
        /// </summary>
        public void Close()
        {
            EventWaitHandle handle;

            try
            {
                bool lockAcquired = false;
                try
                {
                    Monitor.Enter(this.handleLock, ref lockAcquired);

                    handle = this.eventHandle;
                    this.eventHandle = null;
                    if (handle != null)
                    {
                        // Close runs inside the lock, so a thread inside Set or Reset finishes
                        // before the handle is closed. Waiting threads are signaled first.
                        handle.Set();
                        handle.Close();
                        handle = null;
                    }
                }
                finally
                {
                    if (lockAcquired)
                    {
                        Monitor.Exit(this.handleLock);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable Members
        /// <summary>
        /// Releases all managed resources by closing the interal handle.
        /// </summary>
        public void Dispose()
        {
            cleanupManagedResources(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Private/Util


        // Called from the dispose method.
        private void cleanupManagedResources(bool isDisposing)
        {
            EventWaitHandle handle;

            if (isDisposing)
            {
                try
                {
                    bool lockAcquired = false;
                    try
                    {
                        Monitor.Enter(this.handleLock, ref lockAcquired);

                        handle = this.eventHandle;
                        this.eventHandle = null;
                        if (handle != null)
                        {
                            handle.Set();
                            handle.Close();
                            handle = null;
                        }
                    }
                    finally
                    {
                        if (lockAcquired)
                        {
                            Monitor.Exit(this.handleLock);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}

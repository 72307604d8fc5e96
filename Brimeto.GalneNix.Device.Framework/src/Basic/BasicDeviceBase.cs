using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// Represents a basic extension of the <see cref="FrameDeviceBase"/> designed to handle
    /// fundamental communication functionalities.
    /// </summary>
    public abstract class BasicDeviceBase : FrameDeviceBase, IBasicDevice
    {
        #region Fields

        /// <summary>
        /// Stores the BasicDataReceived event handler to publish to subscribers.
        /// </summary>
        private ProtectedEventHandler<IBasicReceivedData> m_basicDataReceived = null;

        /// <summary>
        /// Stores the BasicDataSent event handler to publish to subscribers.
        /// </summary>
        private ProtectedEventHandler<IBasicSendData> m_basicDataSent = null;

        /// <summary>
        /// A thread that will time the system/connection and call the IdleTimeoutHandler callback
        /// method when it reaches the timeout period specified in the Connection.Settings.
        /// </summary>
        private Timer m_idleTimer = null;
        #endregion

        #region Events

        /// <summary>
        /// Event occurs when data is received from the device.
        /// </summary>
        public virtual event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived
        {
            // The add and remove accessors retry a compare-and-swap until no other thread has
            // replaced the delegate in between, so concurrent subscriptions are never lost and no
            // lock is taken.
            add
            {
                ProtectedEventHandler<IBasicReceivedData> current = m_basicDataReceived;
                ProtectedEventHandler<IBasicReceivedData> original;
                do
                {
                    original = current;
                    // Delegate.Combine returns a new delegate and leaves the original untouched,
                    // which is what lets the compare-and-swap detect a concurrent change.
                    ProtectedEventHandler<IBasicReceivedData> newValue = (ProtectedEventHandler<IBasicReceivedData>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_basicDataReceived, newValue, original);
                }
                while (current != original);
            }
            remove
            {
                ProtectedEventHandler<IBasicReceivedData> current = m_basicDataReceived;
                ProtectedEventHandler<IBasicReceivedData> original;
                do
                {
                    original = current;
                    // Removing a handler that was never added returns the original delegate
                    // unchanged, so the swap succeeds with no effect.
                    ProtectedEventHandler<IBasicReceivedData> newValue = (ProtectedEventHandler<IBasicReceivedData>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_basicDataReceived, newValue, original);
                }
                while (current != original);
            }
        }

        /// <summary>
        /// Occurs when the device sends data.
        /// </summary>
        public virtual event ProtectedEventHandler<IBasicSendData> BasicDataSent
        {
            // Uses the same lock-free compare-and-swap pattern as BasicDataReceived, applied to
            // the sent-data handlers.
            add
            {
                ProtectedEventHandler<IBasicSendData> current = m_basicDataSent;
                ProtectedEventHandler<IBasicSendData> original;
                do
                {
                    original = current;
                    ProtectedEventHandler<IBasicSendData> newValue = (ProtectedEventHandler<IBasicSendData>)Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_basicDataSent, newValue, original);
                }
                while (current != original);
            }
            remove
            {
                ProtectedEventHandler<IBasicSendData> current = m_basicDataSent;
                ProtectedEventHandler<IBasicSendData> original;
                do
                {
                    original = current;
                    ProtectedEventHandler<IBasicSendData> newValue = (ProtectedEventHandler<IBasicSendData>)Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_basicDataSent, newValue, original);
                }
                while (current != original);
            }
        }
        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the IdleTimer property.
        /// </summary>
        protected Timer IdleTimer
        {
            get { return m_idleTimer; }
            private set { m_idleTimer = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the device by first opening the base device, then initializes the 
        /// IdleTimer object and begins the Idle timeout interval.
        /// </summary>
        /// <param name="connection">A reference to the connection object connecting to the device.</param>
        public override void Open(IConnection connection)
        {
            // Any timer left from an earlier Open is disposed before reopening, so two timers
            // never fire the idle callback at once.
            Timer reference = IdleTimer;
            IdleTimer = null;
            if (reference != null)
            {
                reference.Dispose();
                reference = null;
            }
            // The base must open first because the new timer reads Connection.Settings, which is
            // only available once the connection is set.
            base.Open(connection);
            // The first idle callback fires after IdleTimeout milliseconds; after that it repeats
            // every IdleTimeout milliseconds.
            IdleTimer = new Timer(IdleTimeoutHandler, null, Connection.Settings.IdleTimeout, Connection.Settings.IdleTimeout);
        }

        /// <summary>
        /// Closes the device after first stopping the IdleTimer.
        /// </summary>
        public override void Close()
        {
            // The timer is stopped before the base closes so that OnIdleTimeout cannot run against
            // a device that is being torn down.
            StopIdleTimer();
            base.Close();
        }

        /// <summary>
        /// Installs the input converter for this device.
        /// </summary>
        /// <param name="inputConverter">A reference to the input converter object.</param>
        public virtual void InstallInputConverter(IBasicInputConverter inputConverter)
        {
            // A null converter is ignored silently rather than rejected, and the base install is
            // skipped with it.
            if (inputConverter == null)
            {
                return;
            }

            // This subscription is never removed here, so installing the same converter twice
            // delivers each item to OnBasicDataReceived twice.
            inputConverter.BasicDataReceived += OnBasicDataReceived;
            base.InstallInputConverter(inputConverter);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Time out delegate of the IdleTimer object.
        /// </summary>
        /// <param name="state">A generic reference to any object the developer would like to 
        /// store with this timer. May be NULL.
        /// </param>
        protected void IdleTimeoutHandler(object state)
        {
            // This runs on a thread-pool thread, not on the thread that opened the device.
            OnIdleTimeout();
        }

        /// <summary>
        /// Called when the IdleTimer reaches the settings IdleTimeout value.
        /// </summary>
        protected virtual void OnIdleTimeout()
        {
        }

        /// <summary>
        /// Occurs when the input converter publishes a basic received data event.
        /// </summary>
        /// <param name="data">A reference to the <see cref="IBasicReceivedData"/> containing
        /// the data.</param>
        protected void OnBasicDataReceived(IBasicReceivedData data)
        {
            // Filter returns true to drop the data, so only data that passes reaches subscribers.
            if (Filter(data) == true)
            {
                return;
            }

            PublishBasicReceivedData(data);
        }

        protected void OnBasicDataSent(IBasicSendData data)
        {
            PublishBasicSendData(data);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Filters any received data to determine if it actually will be published through the event.
        /// </summary>
        /// <param name="data">A reference to the <see cref="IBasicReceivedData"/> containing the
        /// potential received data.</param>
        /// <returns>Returns TRUE if the data is to not be published; FALSE otherwise.</returns>
        protected virtual bool Filter(IBasicReceivedData data)
        {
            // Data arriving after Close, or between timer callbacks on a closed device, is
            // discarded.
            if (IsOpen == false)
            {
                return true;
            }

            // A null data argument throws here, because IsValid is read without a null check.
            if (data.IsValid == false)
            {
                return true;
            }


            return false;
        }

        /// <summary>
        /// Publishes the basic received data event.
        /// </summary>
        /// <param name="data">A reference to the <see cref="IBasicReceivedData"/> containing the
        /// data to be published.</param>
        protected void PublishBasicReceivedData(IBasicReceivedData data)
        {
            // Publish is an extension call on the handler field, so it is reached even when no one
            // has subscribed.
            m_basicDataReceived.Publish(data);
        }

        /// <summary>
        /// Publishes the basic send data event.
        /// </summary>
        /// <param name="data">A reference to the <see cref="IBasicSendData"/> containing the
        /// data to be published.</param>
        protected void PublishBasicSendData(IBasicSendData data)
        {
            m_basicDataSent.Publish(data);
        }
        #endregion

        #region Disposable Implementation


        /// <summary>
        /// Disposes the BasicDeviceBase, stopping the IdleTimer when not disposing.
        /// </summary>
        /// <param name="disposing">A boolean flag indicating whether or not to suppress
        ///  finalization of the device.</param>
        protected override void Dispose(bool disposing)
        {
            // StopIdleTimer also suspends and clears Connection; it runs only on the finalizer
            // path, because an explicit Dispose is expected to go through Close.
            if (disposing == false)
            {
                StopIdleTimer();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Helper Methods
        private void StopIdleTimer()
        {
            Timer reference = IdleTimer;
            // Taking a local copy and clearing the property first means a repeated call finds null
            // and does nothing.
            IdleTimer = null;
            if (reference != null)
            {
                reference.Dispose();
                reference = null;
            }

            var connection = Connection;
            // The connection is detached before Suspend, so later calls see no connection even if
            // Suspend throws.
            Connection = null;

            // Suspending a NULL connection would cause an exception.
            if (connection == null)
            {
                return;
            }

            // Suspend the connection since this base is responsible for ultimately
            // closing the connection.
            connection.Suspend();
        }
        #endregion

    }
}

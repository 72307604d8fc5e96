/*
 * Supplies the behaviour shared by device recognisers: a connection that can be replaced, a
 * one-time hookup of a data handler to the input converters, and guarded helpers for sending
 * transactions or constructed frames. Subclasses provide the input converters, the recognition
 * events, the start logic and the handler for received basic data. OnInstalled wires each
 * converter's BasicDataReceived to OnBasicDataReceived, so it must run once InputConverters is
 * available; later calls do nothing. Each send helper reads Connection once into a local and skips
 * the send when it is null or closed.
 */
using System.Collections.ObjectModel;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Base class to be used by all device recognisers.
    /// </summary>
    public abstract class DeviceRecogniserBase : IDeviceRecogniser
    {
        /// <summary>
        /// Set by the first OnInstalled call, so that the handler is not attached twice to the same
        /// converters.
        /// </summary>
        private bool _installed;

        /// <inheritdoc />
        public string Description { get; protected set; }

        /// <inheritdoc />
        public IConnection Connection { get; protected set; }

        /// <inheritdoc />
        public abstract event ProtectedEventHandler<IDeviceInfo> Recognised;

        /// <inheritdoc />
        public abstract event ProtectedEventHandler<IDeviceInfo> NotSupported;

        /// <inheritdoc />
        public abstract ReadOnlyCollection<IBasicInputConverter> InputConverters { get; }

        /// <inheritdoc />
        public int MinAttemptTimeMS { get; protected set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DeviceRecogniserBase()
        {
            // The default minimum attempt time is 60000 ms, or 60 seconds. Subclasses can change
            // it through the protected setter.
            MinAttemptTimeMS = 60000;
        }

        /// <inheritdoc />
        public virtual void SetConnection(IConnection connection)
        {
            Connection = connection;
        }

        /// <inheritdoc />
        public virtual void OnInstalled()
        {
            if (_installed)
            {
                return;
            }
            _installed = true;
            SubscribeToEvents();
        }

        /// <inheritdoc />
        public abstract void OnStart();

        /// <inheritdoc />
        public virtual void OnStop()
        {
        }

        /// <inheritdoc />
        public virtual void OnUnknownDataReceived(int value)
        {
        }

        protected virtual void SubscribeToEvents()
        {
            foreach (var inputConverter in InputConverters)
            {
                inputConverter.BasicDataReceived += OnBasicDataReceived;
            }
        }

        /// <summary>
        /// Counterpart of SubscribeToEvents: it detaches OnBasicDataReceived from each converter in
        /// InputConverters.
        /// </summary>
        protected virtual void UnsubscribeFromEvents()
        {
            foreach (var inputConverter in InputConverters)
            {
                inputConverter.BasicDataReceived -= OnBasicDataReceived;
            }
        }

        protected void SendData(Transaction transaction)
        {
            if (transaction == null)
            {
                return;
            }

            // Copying the property into a local means the null check, the open check and the send
            // all use the same connection object, even if SetConnection runs meanwhile.
            var connection = Connection;
            if (connection == null || !connection.IsOpen)
            {
                return;
            }

            connection.SendData(transaction);
        }

        /// <summary>
        /// Once a wait handle is known, every early exit sets it, so a caller blocked on the handle
        /// is released even though nothing was sent. A null handle means nothing is sent at all.
        /// </summary>
        protected void SendData(EventWaitHandle waitEvent, Transaction transaction)
        {
            if (waitEvent == null)
            {
                return;
            }

            if (transaction == null)
            {
                waitEvent.Set();
                return;
            }

            var connection = Connection;
            if (connection == null || !connection.IsOpen)
            {
                waitEvent.Set();
                return;
            }

            connection.SendData(waitEvent, transaction);
        }

        protected void SendData(IBasicSendData sendData)
        {
            var connection = Connection;
            if (connection == null || !connection.IsOpen)
            {
                return;
            }

            // The frame is built only after the connection checks pass, and its Store is what gets
            // sent.
            var frame = sendData.ConstructFrame();
            connection.SendData(frame.Store);
        }

        protected void SendData(EventWaitHandle waitEvent, IBasicSendData sendData)
        {
            if (waitEvent == null)
            {
                return;
            }

            if (sendData == null)
            {
                waitEvent.Set();
                return;
            }

            var connection = Connection;
            if (connection == null || !connection.IsOpen)
            {
                waitEvent.Set();
                return;
            }

            var frame = sendData.ConstructFrame();
            connection.SendData(waitEvent, frame.Store);
        }

        /// <summary>
        /// Receives each basic data item raised by any input converter, once OnInstalled has
        /// subscribed it.
        /// </summary>
        protected abstract void OnBasicDataReceived(IBasicReceivedData data);
    }
}

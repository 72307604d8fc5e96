using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// This class implements behavior for ShareableGNSSEngine that
    /// must be implemented in code.  This includes behavior that publishes
    /// the generic events that should be generated, behavior using the
    /// generic backing fields, etc.
    /// </summary>
    /// <remarks>
    /// A note regarding the inheritance hierarchy of this class and
    /// one of interest re: engine implementations derived from
    /// this class.  ShareableGNSSEngineBase derives from
    /// GNSSEngineCoreBase first and foremost.
    /// All non-trivial property getters must be overridden in
    /// derived classes to return locally held cached data.
    /// The rationale for this is two fold.
    /// 1. Since Shareable engines connect to a remote system
    /// for data, it is often the case that retrieving data
    /// from them would be very expensive - requiring an open 
    /// connection that may not exist.
    /// </remarks>
    public abstract class ShareableGNSSEngineBase : GNSSEngineCoreBase,
        IShareableGNSSEngineCore
    {
        #region VARIABLES

        private IReceiverConfiguration _receiverConfiguration;

        #endregion VARIABLES

        #region EVENTS

        /// <summary>
        /// ConfigurationChangeUserPermissionRequired generic event.
        /// </summary>
        public event ProtectedEventHandler<Guid> ConfigurationChangeUserPermissionRequired;

        /// <summary>
        /// OperationUserPermissionRequired generic event.
        /// </summary>
        public event ProtectedEventHandler<Guid> OperationUserPermissionRequired;

        /// <summary>
        /// ConfigurationChanging generic event.
        /// </summary>
        public event ProtectedEventHandler<IReceiverConfiguration> ConfigurationChanging;

        /// <summary>
        /// ConfigurationChanged generic event.
        /// </summary>
        public event ProtectedEventHandler<IReceiverConfiguration> ConfigurationChanged;

        /// <summary>
        /// ConfigurationChangeDenied generic event.
        /// </summary>
        public event ProtectedEventHandler ConfigurationChangeDenied;

        /// <summary>
        /// OperationOccurring generic event.
        /// </summary>
        public event ProtectedEventHandler<IReceiverOperation, bool> OperationOccurring;

        /// <summary>
        /// OperationOccurred generic event.
        /// </summary>
        public event ProtectedEventHandler<IReceiverOperation, bool> OperationOccurred;

        /// <summary>
        /// OperationRequestDenied generic event.
        /// </summary>
        public event ProtectedEventHandler OperationRequestDenied;

        /// <summary>
        /// ConnectFailed generic event.
        /// </summary>
        public event ProtectedEventHandler<UriConnectFailedReason> ConnectFailed;

        #endregion EVENTS

        #region PROPERTIES

        /// <summary>
        /// Configuration generic property.
        /// </summary>
        public virtual IReceiverConfiguration Configuration
        {
            // Holds only what the last OnConfigurationChanged call stored; it is null until that
            // first call and is never fetched from the remote receiver here.
            get { return _receiverConfiguration; }
        }

        #endregion PROPERTIES

        #region SPECIFIC METHODS

        /// <summary>
        /// Protected method to generate a ConfigurationChangeUserPermissionRequired
        /// event.
        /// </summary>
        protected virtual void OnConfigurationChangeUserPermissionRequired(Guid identifier)
        {
            // The identifier is handed to subscribers unchanged; this method does not check it.
            PublishConfigurationChangeUserPermissionRequired(identifier);
        }

        /// <summary>
        /// Protected method to generate an OperationUserPermissionRequired
        /// event.
        /// </summary>
        protected virtual void OnOperationUserPermissionRequired(Guid identifier)
        {
            PublishOperationUserPermissionRequired(identifier);
        }

        /// <summary>
        /// Protected method to generate a ConfigurationChanging
        /// event.
        /// </summary>
        protected virtual void OnConfigurationChanging(IReceiverConfiguration destination)
        {
            // Derived classes that override this must call the base method, or
            // ConfigurationChanging is never raised.
            PublishConfigurationChanging(destination);
        }

        /// <summary>
        /// Protected method to generate a ConfigurationChanged
        /// event.
        /// </summary>
        protected virtual void OnConfigurationChanged(IReceiverConfiguration current)
        {
            // The cache is updated before subscribers run, so a handler reading Configuration sees
            // the new value. A null current still overwrites the cache, which makes Configuration
            // return null, but no ConfigurationChanged event is raised for it.
            _receiverConfiguration = current;
            // Publishing comes after the cache assignment so that listeners and the Configuration
            // getter agree.
            PublishConfigurationChanged(current);
        }

        /// <summary>
        /// Protected method to generate a ConfigurationChangeDenied
        /// event.
        /// </summary>
        protected virtual void OnConfigurationChangeDenied()
        {
            PublishConfigurationChangeDenied();
        }

        /// <summary>
        /// Protected method to generate an OperationOccurring
        /// event.
        /// </summary>
        protected virtual void OnOperationOccurring(IReceiverOperation operation, bool isOriginator)
        {
            // isOriginator is passed through unchanged so each client can tell whether it
            // requested the operation.
            PublishOperationOccurring(operation, isOriginator);
        }

        /// <summary>
        /// Protected method to generate an OperationOccurred
        /// event.
        /// </summary>
        protected virtual void OnOperationOccurred(IReceiverOperation operation, bool isOriginator)
        {
            PublishOperationOccurred(operation, isOriginator);
        }

        /// <summary>
        /// Protected method to generate an OperationRequestDenied
        /// event.
        /// </summary>
        protected virtual void OnOperationRequestDenied()
        {
            PublishOperationRequestDenied();
        }

        /// <summary>
        /// Protected method to generate a ConnectFailed
        /// event.
        /// </summary>
        protected virtual void OnConnectFailed(UriConnectFailedReason reason)
        {
            PublishConnectFailed(reason);
        }

        #endregion SPECIFIC METHODS

        #region PUBLISHER METHODS

        /// <summary>
        /// Publish an ConfigurationChangeUserPermissionRequired event.
        /// </summary>
        protected void PublishConfigurationChangeUserPermissionRequired(Guid identifier)
        {
            // Publish is called as an extension on the delegate, so it is reached even when there
            // are no subscribers and the event field is null.
            ConfigurationChangeUserPermissionRequired.Publish(identifier);
        }

        /// <summary>
        /// Publish an OperationUserPermissionRequired event.
        /// </summary>
        protected void PublishOperationUserPermissionRequired(Guid identifier)
        {
            OperationUserPermissionRequired.Publish(identifier);
        }

        /// <summary>
        /// Publish an ConfigurationChanging event.
        /// </summary>
        protected void PublishConfigurationChanging(IReceiverConfiguration destination)
        {
            // A null destination is dropped silently, so subscribers never receive a
            // ConfigurationChanging event with a null argument.
            if (destination == null)
            {
                return;
            }
            ConfigurationChanging.Publish(destination);
        }

        /// <summary>
        /// Publish an ConfigurationChanged event.
        /// </summary>
        protected void PublishConfigurationChanged(IReceiverConfiguration current)
        {
            // A null configuration is not published, so ConfigurationChanged handlers can rely on
            // a non-null argument even though the cached value may be null.
            if (current == null)
            {
                return;
            }
            ConfigurationChanged.Publish(current);
        }

        /// <summary>
        /// Publish an ConfigurationChangeDenied event.
        /// </summary>
        protected void PublishConfigurationChangeDenied()
        {
            // This event carries no data; subscribers learn only that a configuration change was
            // refused.
            ConfigurationChangeDenied.Publish();
        }

        /// <summary>
        /// Publish an OperationOccurring event.
        /// </summary>
        protected void PublishOperationOccurring(IReceiverOperation operation, bool isOriginator)
        {
            // A null operation raises nothing, so OperationOccurring handlers always receive a
            // real operation.
            if (operation == null)
            {
                return;
            }
            OperationOccurring.Publish(operation, isOriginator);
        }

        /// <summary>
        /// Publish an OperationOccurred event.
        /// </summary>
        protected void PublishOperationOccurred(IReceiverOperation operation, bool isOriginator)
        {
            // As with OperationOccurring, a null operation is skipped and no event is raised.
            if (operation == null)
            {
                return;
            }
            OperationOccurred.Publish(operation, isOriginator);
        }

        /// <summary>
        /// Publish an OperationRequestDenied  event.
        /// </summary>
        protected void PublishOperationRequestDenied()
        {
            // This event carries no data; subscribers learn only that an operation request was
            // refused.
            OperationRequestDenied.Publish();
        }

        /// <summary>
        /// Publish an ConnectFailed  event.
        /// </summary>
        protected void PublishConnectFailed(UriConnectFailedReason reason)
        {
            // The reason is passed through unchecked, since a value-type argument cannot be null.
            ConnectFailed.Publish(reason);
        }

        #endregion PUBLISHER METHODS
    }
}

namespace Brimeto.Empower.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Threading;
    using Brimeto.Empower.Common;

    /// <summary>
    /// Module manager event handler delegates
    /// </summary>
    /// <param name="sender">ModuleManagerControl object</param>
    /// <param name="eventArgs">Event args, containing the current module state</param>
    public delegate void StateChangeEventHandler(object sender, StateChangeEventArgs eventArgs);

    /// <summary>
    /// Module manager event handler delegates
    /// </summary>
    /// <param name="sender">ModuleManagerControl object</param>
    /// <param name="eventArgs">Event args</param>
    public delegate void APIAvailableEventHandler(object sender, EventArgs eventArgs);

    /// <summary>
    /// Module manager event handler delegates
    /// </summary>
    /// <param name="sender">ModuleManagerControl object</param>
    /// <param name="eventArgs">Event args</param>
    public delegate void APIUnavailableEventHandler(object sender, EventArgs eventArgs);

    /// <summary>
    /// Module manager event handler delegates
    /// </summary>
    /// <param name="sender">ModuleManagerControl object</param>
    /// <param name="eventArgs">Event args, containing the moduleBay index and State change args</param>
    public delegate void PropertiesChangeEventHandler(object sender, PropertiesChangeEventArgs eventArgs);

    /// <summary>
    /// Single instance of ModuleManager
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ModuleManager : IModuleManagerCallback, IDisposable
    {
        /// <summary>
        /// instance is for storing the reference to the single instance
        /// and must be volatile so that it is synchronized across
        /// all threads.
        /// </summary>
        private static volatile ModuleManager instance;
        /// <summary>
        /// Guards only the first creation of the singleton in Instance.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Event which is set when the external ModuleManagerService process is available.
        /// </summary>
        private EventWaitHandle ModManIPCAvailableEvent;

        /// <summary>
        /// Event which is signalled when the API object receives an API unavailable event.
        /// </summary>
        private EventWaitHandle APIDisposingEvent;

        /// <summary>
        /// Private constructor -- the static instance accessor can be used without having the ModuleManager object already.
        /// </summary>
        private ModuleManager()
        {
            // Create global ModManIPCAvailableEvent for signalling when API is available. In multiuser case, the service process has
            // higher privileges but the API callers are running with lower privileges, so we need to create this event with full permissions
            // so that all callers can access the event. Additionally, if the event already exists, we still want to obtain the existing event
            // without an exception, so create the event with the security policy first, and open the existing event with the same security policy.
            EventWaitHandleAccessRule authenticatedUserSidAccessRule = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow);

            // Grants every signed-in user full control, so lower-privileged callers can open and
            // wait on the same event the service uses.
            EventWaitHandleAccessRule ruleAuthenticatedUserSid = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), EventWaitHandleRights.FullControl, AccessControlType.Allow);

            EventWaitHandleSecurity securitySettings = new EventWaitHandleSecurity();
            securitySettings.AddAccessRule(authenticatedUserSidAccessRule);
            securitySettings.AddAccessRule(ruleAuthenticatedUserSid);
            bool createdNew;
            // Manual reset keeps the event signalled while the service is up, so every waiting
            // client wakes, not just one. If the event already exists, the existing one is opened
            // and createdNew is ignored.
            this.ModManIPCAvailableEvent = new EventWaitHandle(false, EventResetMode.ManualReset, ModuleManagerAuxiliary.AvailabilityEventString, out createdNew, securitySettings);

            // Create empty API disposing event, will be used later to trigger a thread to either wait for the ModManIPCAvailableEvent
            // or exit immediately if the API is expired (disposed).
            this.APIDisposingEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

            // Create indexer PropertiesChangedEventEnable to be usable like an array
            this.PropertiesChangeEventEnable = new PropertiesChangedEventEnableIndexer(this);

            // Connect runs last because it reads ModManIPCAvailableEvent and may queue a worker
            // that waits on APIDisposingEvent. If the service is down, construction still succeeds
            // and that worker waits for it.
            this.Connect();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ModuleManager()
        {
            // Releases the channel and wait handles when the client never called Dispose.
            this.Dispose();
        }

        /// <summary>
        /// Static method providing access to property Instance class Singleton
        /// </summary>
        public static ModuleManager Instance
        {
            // Double-checked creation: the unlocked test keeps the common path lock-free, and the
            // second test inside the lock stops two threads from both constructing.
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // try to create a new instance
                        if (instance == null)
                        {
                            instance = new ModuleManager();
                        }
                    }
                }
                else if (!instance.IsConnected)
                {
                    // An existing but disconnected instance gets one non-blocking Connect attempt
                    // per access, so the returned instance may still be disconnected.
                    instance.Connect();
                }

                return instance;
            }
        }

        /// <summary>
        /// State change notification event.
        /// </summary>
        public event StateChangeEventHandler StateChanged;

        /// <summary>
        /// Event informing the client that the API is currently available and ready to use.
        /// </summary>
        public event APIAvailableEventHandler APIAvailable;

        /// <summary>
        /// Event informing the client that the API is currently unavailable.
        /// </summary>
        public event APIAvailableEventHandler APIUnavailable;

        /// <summary>
        /// Properties change notification event.
        /// </summary>
        public event PropertiesChangeEventHandler PropertiesChanged;

        /// <summary>
        /// Indexer exposing the enabling/disabling of the PropertyChangedEvent notifications per module bay
        /// </summary>
        public PropertiesChangedEventEnableIndexer PropertiesChangeEventEnable;

        /// <summary>
        /// Indexer class to expose the enabling/disabling of the PropertyChangedEvent notifications
        /// </summary>
        public class PropertiesChangedEventEnableIndexer
        {
            private ModuleManager Parent;
            internal PropertiesChangedEventEnableIndexer(ModuleManager parent)
            {
                this.Parent = parent;
            }

            /// <summary>
            /// Gets or sets the property changed event enable status for a module bay.
            /// </summary>
            /// <param name="moduleBay">The module bay for which to get or set the enable status.</param>
            /// <returns>The module bay enable status.</returns>
            /// <throws>ModuleManagerException thrown when module manager service cannot be reached.</throws>
            public bool this[uint moduleBay]
            {
                get
                {
                    // False here only means the call to the service failed and the channel was
                    // torn down. A disabled bay comes back as true with enable set to false.
                    if (!this.Parent.GetPropertiesEventEnable(moduleBay, out bool enable))
                    {
                        throw new ModuleManagerException("Module Manager Service is unavailable");
                    }

                    return enable;
                }

                set
                {
                    // The service's own bool result is not checked, so only a communication
                    // failure reaches this throw.
                    if (!this.Parent.SetPropertiesEventEnable(moduleBay, value))
                    {
                        throw new ModuleManagerException("Module Manager Service is unavailable");
                    }
                }
            }
        }

        #region API methods

        /// <summary>
        /// Determines if the API is available by checking the connectivity
        /// </summary>
        /// <returns>True if the API is available</returns>
        public bool IsAPIAvailable()
        {
            // Reflects the last Connect or cleanup; it does not probe the service.
            return this.IsConnected;
        }

        /// <summary>
        /// Releases all resources used by the Instance of the ModuleManager.
        /// </summary>
        public void Dispose()
        {
            // Set before disconnecting so a worker blocked in APIUnavailableWorker wakes on index
            // 1 and skips reconnecting instead of waiting for the service.
            this.APIDisposingEvent?.Set();
            this.Disconnect();

            // APIUnavailableWorker tests both handles for null before waiting, so a worker that
            // starts after they are cleared skips the wait.
            if (this.ModManIPCAvailableEvent != null)
            {
                this.ModManIPCAvailableEvent.Dispose();
                this.ModManIPCAvailableEvent = null;
            }

            if (this.APIDisposingEvent != null)
            {
                this.APIDisposingEvent.Dispose();
                this.APIDisposingEvent = null;
            }

            // Clearing the static makes the next Instance access build a fresh object with new
            // handles.
            instance = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the module status information for a module present in a bay of the module hub.
        /// </summary>
        /// <param name="moduleBayIndex">The index of the module bay for which the module status is to be retrieved. For USB module hub, value with valid range of 0 to 2 can be passed.
        /// For building module hub, value with valid range of 0 to 3 can be passed.
        /// Index increases from the right to the left of the hub, 0 indicating right most and 3 indicating the left most bay in building module hub.
        /// Index increases from the top to the bottom of the hub, 0 indicating top most and 2 indicating the bottom most bay in USB module hub.</param>
        /// <returns>ModuleStatusImpl containing module state and module related information</returns>
        public IModuleStatus GetModuleStatus(uint moduleBayIndex)
        {
            IModuleStatus status = null;
            // When disconnected, null is returned rather than an exception.
            if (this.IsConnected)
            {
                try
                {
                    if (!this.ModuleManagerControl.GetModuleInformation(moduleBayIndex, out status))
                    {
                        throw new ModuleManagerException("The module information is unavailable");
                    }
                }
                catch (Exception)
                {
                    // Any failure drops the channel, which also raises APIUnavailable and starts
                    // the wait for the service to return.
                    this.CleanupChannels();
                    throw new ModuleManagerException("Module Manager Service is unavailable");
                }
            }

            return status;
        }

        /// <summary>
        /// Returns the bay index corresponding to the device instance ID string. If the device is not inserted in the bay or the device ID string is incorrect, -1 is returned to indicate the failure.
        /// </summary>
        /// <param name="deviceInstanceID">The device instance ID obtained from the CCN layer that uniquely identifies the module.</param>
        /// <returns>Module bay index if a module is identified for passed device ID string or -1</returns>
        public int GetModuleBayIndex(string deviceInstanceID)
        {
            // -1 covers disconnected, unknown ID and module not inserted alike.
            int moduleBayIndex = -1;
            if (this.IsConnected)
            {
                try
                {
                    if (!this.ModuleManagerControl.GetModuleBayIndex(deviceInstanceID, out moduleBayIndex))
                    {
                        // The out value is discarded on false, so callers see exactly -1.
                        moduleBayIndex = -1;
                    }
                }
                catch (Exception)
                {
                    this.CleanupChannels();
                    throw new ModuleManagerException("Module Manager Service is unavailable");
                }
            }

            return moduleBayIndex;
        }

        /// <summary>
        /// Notify the module manager if user enabled or disabled a particular device in the ECF GUI (ex. via the switch on the front of the portable/docking station)
        /// </summary>
        /// <param name="moduleBayIndex">Index of the module bay where a device is present</param>
        /// <param name="enable">Value to represent that the device was enabled or disabled</param>
        /// <returns>True of the command was dispatched correctly</returns>
        public bool NotifyUserEnable(uint moduleBayIndex, bool enable)
        {
            // False when disconnected or when the service reports the command was not dispatched;
            // only a communication failure throws.
            bool retVal = false;
            if (this.IsConnected)
            {
                try
                {
                    retVal = this.ModuleManagerControl.NotifyUserEnable(moduleBayIndex, enable);
                }
                catch (Exception)
                {
                    this.CleanupChannels();
                    throw new ModuleManagerException("Module Manager Service is unavailable");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the properties of the module in the slot
        /// </summary>
        /// <param name="moduleBayIndex">Index of the module bay for which properties are requested</param>
        /// <returns>Dictionary of name:value pairs for the modules properties. NOTE: If the dictionary has no size, check the modulebay ranges in the modulebayindex param above.</returns>
        public Dictionary<string, string> GetProperties(uint moduleBayIndex)
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            if (this.IsConnected)
            {
                try
                {
                    this.ModuleManagerControl.GetProperties(moduleBayIndex, out keyValuePairs);
                }
                catch (Exception)
                {
                    this.CleanupChannels();
                    throw new ModuleManagerException("Module Manager Service is unavailable");
                }
            }
            else
            {
                // Unlike the other getters, a disconnected manager throws here instead of
                // returning a default.
                throw new ModuleManagerException("Module Manager Service is unavailable");
            }

            return keyValuePairs;
        }

        /// <summary>
        /// Gets the module bay count.
        /// </summary>
        /// <value>
        /// The module bay count.
        /// </value>
        /// <returns>Module bay count</returns>
        public uint ModuleBayCount
        {
            get
            {
                // 0 stands for both disconnected and a failed call; this getter never throws.
                uint count = 0;

                if (this.IsConnected)
                {
                    try
                    {
                        count = this.ModuleManagerControl.GetModuleBayCount();
                    }
                    catch (Exception)
                    {
                        this.CleanupChannels();
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Enabling module properties changed status notification for the module bay.
        /// By default, the notification is enabled for all the module bays.
        /// This method allows client to explicitly enable or disable notification for a module bay.
        /// </summary>
        /// <param name="moduleBay">Bay index of the module for which to enable property changed event</param>
        /// <param name="enable">The property changed event enable state of the module bay</param>
        /// <returns>True when the enabling information is update successfully,false otherwise</returns>
        private bool SetPropertiesEventEnable(uint moduleBay, bool enable)
        {
            bool retVal = false;
            try
            {
                // There is no IsConnected check. With ModuleManagerControl null the call throws
                // and lands in the catch, so a disconnected manager yields false.
                this.ModuleManagerControl.SubscribePropertiesNotifications(moduleBay, enable);
                retVal = true;
            }
            catch (Exception)
            {
                this.CleanupChannels();
            }

            return retVal;
        }

        /// <summary>
        /// Getting the properties changed event enable state for particular module bay
        /// </summary>
        /// <param name="moduleBay">Module bay to query</param>
        /// <param name="enable">The enable status of the queried module bay - only valid if return is true</param>
        /// <returns>True when the enabling information is obtained successfully,false otherwise</returns>
        private bool GetPropertiesEventEnable(uint moduleBay, out bool enable)
        {
            bool retVal = false;
            enable = false;
            try
            {
                // A bay counts as enabled only if it appears in the returned bay list; the status
                // flag is not used.
                this.ModuleManagerControl.GetNotificationsSettings(out bool statusNotificationsLocal, out List<uint> propertiesNotificationsBays);
                if (propertiesNotificationsBays.Contains(moduleBay))
                {
                    enable = true;
                }

                retVal = true;
            }
            catch (Exception)
            {
                this.CleanupChannels();
            }

            return retVal;
        }
        #endregion

        #region Callback methods
        /// <summary>
        /// Function prototype setting custom callback on state change.
        /// </summary>
        /// <param name="status">status of the module.</param>
        void IModuleManagerCallback.OnModuleBayStateChange(IModuleStatus status)
        {
            // Runs on a WCF callback thread with no synchronization context, and concurrent
            // callbacks are allowed. Handlers may run in parallel and off the UI thread.
            this.StateChanged?.Invoke(this, new StateChangeEventArgs(status));
        }

        /// <summary>
        /// Function prototype setting custom callback on properties change.
        /// </summary>
        /// <param name="keyValuePairChanges">KeyValuePairs that have changed for a specified module.</param>
        /// <param name="moduleBay">Inidicates the index for the specified module.</param>
        void IModuleManagerCallback.OnPropertiesChange(uint moduleBay, Dictionary<string, string> keyValuePairChanges)
        {
            // Same threading as state changes.
            this.PropertiesChanged?.Invoke(this, new PropertiesChangeEventArgs(moduleBay, keyValuePairChanges));
        }
        #endregion

        #region IPC implementation
        /// <summary>
        /// Connects to an active Module Manager Service and sets up all endpoints. If the Service is not started, 
        /// it will not be able to connect and will return false.
        /// </summary>
        /// <returns>
        /// True if is successfully connected
        /// </returns>
        private bool Connect()
        {
            bool returnValue = false;

            // Check the ModManIPCAvailableEvent, to ensure update the callback channel
            if (this.ModManIPCAvailableEvent.WaitOne(0))
            {
                try
                {
                    // These binding settings must match the service endpoint, or the first call on
                    // the channel fails.
                    NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    EndpointAddress address = new EndpointAddress(ModuleManagerAuxiliary.ServerAddress);
                    // This object is the callback target. CreateChannel does not contact the
                    // service, so the first operation call below is what reaches it.
                    this.ModuleManagerControl = DuplexChannelFactory<IModuleManager>.CreateChannel(this, binding, address);
                    ((IClientChannel)this.ModuleManagerControl).Faulted += new EventHandler(this.ModuleManager_Faulted);
                    // This is the first real call, so an absent or mismatched service surfaces
                    // here as an exception swallowed below.
                    this.ModuleManagerControl.SubscribeStatusNotifications(true);
                    this.ModuleManagerControl.SubscribePropertiesNotifications(uint.MaxValue, true);
                    returnValue = true;
                }
                catch (Exception)
                {
                    // can't do anything to log to the the event viewer from here
                }
            }

            // Set before the branches so an APIAvailable handler calling IsAPIAvailable sees true.
            this.IsConnected = returnValue;
            if (!this.IsConnected)
            {
                // A failed attempt also disposes a half-built channel and queues the unavailable
                // worker, which waits for the service to signal and then retries Connect.
                this.CleanupChannels();
            }
            else
            {
                // Raised on a pool thread, so a handler that calls back into this object does not
                // run inside Connect.
                this.FireAPIAvailable();
            }

            return returnValue;
        }

        /// <summary>
        /// A faulted channel, such as one whose pipe closed, is handled like any failed call.
        /// </summary>
        private void ModuleManager_Faulted(object sender, EventArgs e)
        {
            this.CleanupChannels();
        }

        /// <summary>
        /// Disconnects from the Module Manager Service.
        /// </summary>
        /// <returns>
        /// Always true.
        /// </returns>
        private bool Disconnect()
        {
            bool returnValue = true;
            this.CleanupChannels();
            return returnValue;
        }

        private void CleanupChannels()
        {
            if (this.ModuleManagerControl != null)
            {
                // Close can throw on a faulted channel; Abort then releases it without the
                // graceful shutdown.
                try
                {
                    ((IClientChannel)this.ModuleManagerControl).Faulted -= new EventHandler(this.ModuleManager_Faulted);
                    ((IClientChannel)this.ModuleManagerControl).Close();
                }
                catch (Exception)
                {
                    ((IClientChannel)this.ModuleManagerControl).Abort();
                }

                ((IDisposable)this.ModuleManagerControl).Dispose();
                this.ModuleManagerControl = null;
            }

            this.IsConnected = false;

            // Raised even when no channel existed, so every failure path leads to the reconnect
            // wait.
            this.FireAPIUnavailable();
        }

        /// <summary>
        /// Raises APIUnavailable, then blocks this pool thread until the service signals (index 0)
        /// or Dispose sets APIDisposingEvent (index 1). Only index 0 reconnects.
        /// </summary>
        private void APIUnavailableWorker(object obj)
        {
            this.APIUnavailable?.Invoke(this, new EventArgs());

            // WaitAny has no timeout, so the thread stays parked for as long as the service is
            // down.
            if (this.ModManIPCAvailableEvent != null && this.APIDisposingEvent != null && WaitHandle.WaitAny((new EventWaitHandle[] { this.ModManIPCAvailableEvent, this.APIDisposingEvent })) == 0)
            {
                this.Connect();
            }

            // Decrement the reference count, allowing another queue item to be queued.
            lock (this)
            {
                // The count stays at 1 through the whole wait and reconnect. Unavailability
                // reported meanwhile, including from this thread's own Connect, queues no second
                // worker.
                this.APIUnavailableNotificationCount--;
            }
        }

        /// <summary>
        /// Number of unavailable workers queued or running; FireAPIUnavailable keeps it at 0 or 1.
        /// </summary>
        private int APIUnavailableNotificationCount = 0;
        private void FireAPIUnavailable()
        {
            // Pairs with the locked decrement in APIUnavailableWorker. For example, a channel
            // fault and a failed call both run CleanupChannels. The first takes the count from 0
            // to 1 and queues a worker; the second goes 1 to 2 to 1 and returns, so APIUnavailable
            // fires once.
            lock (this)
            {
                this.APIUnavailableNotificationCount++;

                // If the reference count is more than one, it means that a thread is alrealdy queued to
                // process control events. In this case, we will drop this one and leave the service running.
                if (this.APIUnavailableNotificationCount > 1)
                {
                    this.APIUnavailableNotificationCount--;
                    return;
                }

                // Queued while holding the lock. The worker takes the same lock only at its end,
                // after this method has returned.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.APIUnavailableWorker));
            }
        }

        private void APIAvailableWorker(object obj)
        {
            if (this.APIAvailable != null)
            {
                this.APIAvailable.Invoke(this, new EventArgs());
            }
        }

        private void FireAPIAvailable()
        {
            // Each successful Connect queues one notification; unlike unavailability, these are
            // not coalesced.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.APIAvailableWorker));
        }

        private bool IsConnected;
        private IModuleManager ModuleManagerControl;
        #endregion
    }

    /// <summary>
    /// Events args for the state change notification
    /// </summary>
    public class StateChangeEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of StateChangeEventArgs
        /// </summary>
        /// <param name="status">Contains the state of particular module</param>
        public StateChangeEventArgs(IModuleStatus status)
        {
            this.Status = status;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Getter for the module status
        /// </summary>
        public IModuleStatus Status { get; private set; }
        #endregion
    }

    /// <summary>
    /// Events argument for the Properties change notification
    /// </summary>
    public class PropertiesChangeEventArgs : EventArgs
    {
        public PropertiesChangeEventArgs(uint moduleBayIndex, Dictionary<string, string> keyValuePairChanges)
        {
            this.ModuleBay = moduleBayIndex;
            this.KeyValuePairChanges = keyValuePairChanges;
        }

        public Dictionary<string, string> KeyValuePairChanges;

        public uint ModuleBay;
    }
}

namespace Brimeto.Empower.Manager
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Brimeto.Empower.Common;

    /// <summary>
    /// Module Manager interface.
    /// </summary>
    [ServiceContract(Namespace = "https://empower.example", CallbackContract = typeof(IModuleManagerCallback))]
    [ServiceKnownType(typeof(ModuleStatusImpl))]
    [ServiceKnownType(typeof(ModuleUsbDetailsImpl))]
    internal interface IModuleManager
    {
        /// <summary>
        /// Message contract for get module bay count.
        /// </summary>
        /// <returns> module bay count.</returns>
        [OperationContract]
        uint GetModuleBayCount();

        /// <summary>
        /// Message contract for get module information.
        /// </summary>
        /// <param name="moduleBay">module bay index.</param>
        /// <param name="moduleDetails">out module details object.</param>
        /// <returns>bool true or false.</returns>
        [OperationContract]
        bool GetModuleInformation(uint moduleBay, out IModuleStatus moduleDetails);

        /// <summary>
        /// Message contract for to obtain module bay index corresponding to passed device instance ID string.
        /// </summary>
        /// <param name="deviceInstanceID">The device instance ID obtained from the CCN layer that uniquely identifies the module.</param>
        /// <param name="moduleBay">out module bay index.</param>
        /// <returns>bool true or false.</returns>
        [OperationContract]
        bool GetModuleBayIndex(string deviceInstanceID, out int moduleBay);

        /// <summary>
        /// Enable state change notification for all the available modules.
        /// </summary>
        /// <param name="statusNotificationsEnable">bool true or false, true to enable, false to disable.</param>
        /// <returns>True when the enabling information is updated successfully,false otherwise.</returns>
        [OperationContract]
        bool SubscribeStatusNotifications(bool statusNotificationsEnable);

        /// <summary>
        /// Enabling module properties changed status notification for the module bay.
        /// By default, the notification is enabled for all the module bays.
        /// This method allows client to explicitly enable or disable notification for a module bay.
        /// </summary>
        /// <param name="propertiesNotificationsBay">Bay index of the module for which to enable property changed event.</param>
        /// <param name="enable">The properties changed event enable state of the module bay.</param>
        /// <returns>True when the enabling information is updated successfully,false otherwise.</returns>
        [OperationContract]
        bool SubscribePropertiesNotifications(uint propertiesNotificationsBay, bool enable);

        /// <summary>
        /// Getting the notifications enable states.
        /// </summary>
        /// <param name="statusNotifications">The enable status of the state change notification - only valid if return is true.</param>
        /// <param name="propertiesNotificationsBays">List of module bays for which the properties notifcation is enabled -  only valid if return is true.</param>
        [OperationContract]
        void GetNotificationsSettings(out bool statusNotifications, out List<uint> propertiesNotificationsBays);

        /// <summary>
        /// Notify the module manager if user enabled or disabled a particular device in the ECF GUI (ex. via switch
        /// on the front of the docking station)
        /// </summary>
        /// <param name="moduleBay">Index of the module bay where a device is present.</param>
        /// <param name="enable">Value to represent that the device was enabled or disabled.</param>
        /// <returns>True if the command was dispatched correctly, false otherwise.</returns>
        [OperationContract]
        bool NotifyUserEnable(uint moduleBay, bool enable);

        /// <summary>
        /// Returns the properties of the module in the slot.
        /// </summary>
        /// <param name="moduleBay">Index of module bay.</param>
        /// <param name="keyValuePairs">Dictionary of name:value pairs for the modules properties -- will be 0 size on valid, but out of range moduleBay index.</param>
        [OperationContract]
        void GetProperties(uint moduleBay, out Dictionary<string, string> keyValuePairs);
    }

    /// <summary>
    /// Message contract for module manager CallBack
    /// </summary>
    [ServiceContract(Namespace = "https://empower.example")]
    [ServiceKnownType(typeof(ModuleStatusImpl))]
    [ServiceKnownType(typeof(ModuleUsbDetailsImpl))]
    internal interface IModuleManagerCallback
    {
        /// <summary>
        /// Function prototype setting custom callback on state change.
        /// </summary>
        /// <param name="status">ModuleStatus.cs class for the module.</param>
        [OperationContract]
        void OnModuleBayStateChange(IModuleStatus status);

        /// <summary>
        /// Function prototype setting custom callback on properties change.
        /// </summary>
        /// <param name="keyValuePairChanges">KeyValuePairs that have changed for a specified module.</param>
        /// <param name="moduleBay">Inidicates the index for the specified module.</param>
        [OperationContract]
        void OnPropertiesChange(uint moduleBay, Dictionary<string, string> keyValuePairChanges);
    }
}

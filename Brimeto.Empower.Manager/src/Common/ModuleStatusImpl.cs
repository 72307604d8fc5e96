namespace Brimeto.Empower.Common
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Module status as it travels between the module manager service and its clients.
    /// </summary>
    [DataContract(Namespace = "https://empower.example")]
    public class ModuleStatusImpl : IModuleStatus
    {
        /// <summary>
        /// Index of the module bay holding the module.
        /// </summary>
        [DataMember]
        public uint ModuleBayIndex { get; set; }

        /// <summary>
        /// USB details of the module.
        /// </summary>
        [DataMember]
        public List<ModuleUsbDetailsImpl> UsbDetails { get; set; }
    }
}

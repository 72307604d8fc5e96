namespace Brimeto.Empower.Common
{
    using System.Runtime.Serialization;

    /// <summary>
    /// USB details of a module as they travel between the module manager service and its clients.
    /// </summary>
    [DataContract(Namespace = "https://empower.example")]
    public class ModuleUsbDetailsImpl
    {
        /// <summary>
        /// USB vendor id of the module.
        /// </summary>
        [DataMember]
        public uint VendorID { get; set; }

        /// <summary>
        /// USB serial number of the module.
        /// </summary>
        [DataMember]
        public string SerialNumber { get; set; }
    }
}

namespace Brimeto.Empower.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// Status of the module in one module bay, as the module manager service reports it.
    /// </summary>
    public interface IModuleStatus
    {
        /// <summary>
        /// Index of the module bay holding the module.
        /// </summary>
        uint ModuleBayIndex { get; }

        /// <summary>
        /// USB details of the module; the first entry identifies it.
        /// </summary>
        List<ModuleUsbDetailsImpl> UsbDetails { get; }
    }
}

using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// Data exchanged with a basic device.
    /// </summary>
    public interface IBasicData : IPublishable
    {
    }
}

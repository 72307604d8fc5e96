using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// Data to be sent to a basic device.
    /// </summary>
    public interface IBasicSendData : IBasicData
    {
        /// <summary>
        /// Returns the framed bytes for this command; callers skip sending when the result is null
        /// or not valid.
        /// </summary>
        IFrameSendData ConstructFrame();
    }
}

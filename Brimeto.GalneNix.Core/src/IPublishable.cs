namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// An interface that describes any object in this project that is subject to publish/subscribe/broadcast semantics.
    /// </summary>
    public interface IPublishable
    {
        /// <summary>
        /// The timestamp that identifies the last time this object was last updated.
        /// </summary>
        ITimestamp Timestamp { get; set; }
        /// <summary>
        /// 'true' if this object is in a valid (non-null and possibly in a valid range state) state. 'false' otherwise.
        /// </summary>
        bool IsValid { get; set; }
    }
}

/*
 * IsValid mirrors Timestamp: setting true assigns a new Timestamp, false clears it, reading checks
 * non-null.
 */
namespace Brimeto.GalneNix.Core
{
    public abstract class PublishableBase : IPublishable
    {
        public ITimestamp Timestamp { get; set; }
        public virtual bool IsValid { get {return this.Timestamp != null; } set { if (value) { this.Timestamp = new Timestamp(); } else {this.Timestamp = null; }} }
    }
}

internal sealed partial class FrameDecoder3
{
    public partial class StatusFrame
    {
        /// <summary>
        /// Base of the detail records a status frame carries; DetailKind selects the subclass.
        /// </summary>
        public abstract class FrameDetail
        {
        }
    }
}

/*
 * Outgoing receiver data that is transactionable and publishable, and that carries a settable
 * EventWaitHandle for signalling.
 */
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    public interface IGNSSSendData : ITransactionable, IPublishable
    {
        EventWaitHandle WaitEvent { get; set; }
    }
}

/*
 * Turns parsed frames into data sources through the base converter and passes each valid one on to
 * DataReceived subscribers. Subscribers are added and removed without locks, and OnDataReceived
 * runs the base handling before it filters and publishes.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;

internal sealed class ReceivedDataConverter :
    BasicInputConverter<FrameParser, IBasicDataSource>
{
    private ProtectedEventHandler<IBasicDataSource> dataReceived;

    public ReceivedDataConverter(IBasicReceivedDataFactory<FrameParser, IBasicDataSource> factory)
        : base(factory) { }

    public event ProtectedEventHandler<IBasicDataSource> DataReceived
    {
        add
        {
            var handler = this.dataReceived;
            // Repeats until no other thread changed the field between the read and the swap; after
            // a lost race, handler holds the newer list and the loop recombines from it.
            while (true)
            {
                var localHandler = handler;
                var comparand = localHandler;
                var combined = (ProtectedEventHandler<IBasicDataSource>)Delegate.Combine(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.dataReceived, combined, comparand);
                if (ReferenceEquals(handler, comparand))
                {
                    break;
                }
            }
        }
        remove
        {
            var handler = this.dataReceived;
            while (true)
            {
                var localHandler = handler;
                var comparand = localHandler;
                // Removing a handler that was never added leaves the list unchanged, so the swap
                // still succeeds.
                var combined = (ProtectedEventHandler<IBasicDataSource>)Delegate.Remove(comparand, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.dataReceived, combined, comparand);
                if (ReferenceEquals(handler, comparand))
                {
                    break;
                }
            }
        }
    }

    protected override void OnDataReceived(
        IBasicDataSource data)
    {
        base.OnDataReceived(data);
        // Null or invalid data stops here, after the base handling has already run.
        if (data == null || !((IBasicData)data).IsValid)
        {
            return;
        }

        this.dataReceived.Publish(data);
    }
}

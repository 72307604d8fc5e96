using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// Builds UBXFrameReceiver frames from the received bytes, has the factory decode them, and passes
/// each valid message on to DataReceived subscribers as well as through BasicDataReceived.
/// </summary>
internal sealed class InputConverter :
    BasicInputConverter<UBXFrameReceiver, ReceivedData2>
{
    private ProtectedEventHandler<ReceivedData2> dataReceived;

    public InputConverter(IBasicReceivedDataFactory<UBXFrameReceiver, ReceivedData2> factory)
        : base(factory)
    {
    }

    public event ProtectedEventHandler<ReceivedData2> DataReceived
    {
        add { dataReceived += value; }
        remove { dataReceived -= value; }
    }

    protected override void OnDataReceived(ReceivedData2 data)
    {
        base.OnDataReceived(data);
        if (data == null || !data.IsValid)
        {
            return;
        }

        dataReceived.Publish(data);
    }
}

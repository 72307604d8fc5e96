using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;

/// <summary>
/// Builds UBXFrameReceiver frames from the received bytes, has the factory decode them, and passes
/// each valid message on to DataReceived subscribers as well as through BasicDataReceived.
/// </summary>
internal sealed class InputConverter :
    BasicInputConverter<UBXFrameReceiver, IReceivedMessage>
{
    private ProtectedEventHandler<IReceivedMessage> dataReceived;

    public InputConverter(IBasicReceivedDataFactory<UBXFrameReceiver, IReceivedMessage> factory)
        : base(factory)
    {
    }

    public event ProtectedEventHandler<IReceivedMessage> DataReceived
    {
        add { dataReceived += value; }
        remove { dataReceived -= value; }
    }

    protected override void OnDataReceived(IReceivedMessage data)
    {
        base.OnDataReceived(data);
        if (data == null || !data.IsValid)
        {
            return;
        }

        dataReceived.Publish(data);
    }
}

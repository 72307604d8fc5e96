/// <summary>
/// The data wiring of the receiver: each message the converter decodes goes to the polling host,
/// whose steps wait for replies, and to the epoch factory.
/// </summary>
internal sealed partial class UBXReceiver
{
    private void AssociateConverterEvents(InputConverter converter, PollingHost host)
    {
        if (converter == null || host == null)
        {
            return;
        }
        converter.DataReceived += host.RaiseDataReceived;
        converter.DataReceived += this.dataFactory.OnDataReceived;
    }

    private void UnAssociateConverterEvents(InputConverter converter, PollingHost host)
    {
        if (converter == null || host == null)
        {
            return;
        }
        converter.DataReceived -= this.dataFactory.OnDataReceived;
        converter.DataReceived -= host.RaiseDataReceived;
    }
}

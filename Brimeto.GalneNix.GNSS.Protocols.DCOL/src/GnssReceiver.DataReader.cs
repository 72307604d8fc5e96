using Brimeto.GalneNix.Core;

/// <summary>
/// The data reader of the receiver: every record the converter decodes goes to the identification
/// stages (through the event hub) and to the epoch assembler.
/// </summary>
internal sealed partial class GnssReceiver
{
    private void InstallDataReader(ReceivedDataConverter converter, ReceiverEventHub2 eventHub)
    {
        if (converter is null || eventHub is null)
        {
            return;
        }

        converter.DataReceived += new ProtectedEventHandler<IBasicDataSource>(eventHub.OnPacketReceived);
        converter.DataReceived += new ProtectedEventHandler<IBasicDataSource>(DataFactory.OnDataReceived);
    }

    private void UnInstallDataReader(ReceivedDataConverter converter, ReceiverEventHub2 eventHub)
    {
        if (converter is null || eventHub is null)
        {
            return;
        }

        converter.DataReceived -= new ProtectedEventHandler<IBasicDataSource>(DataFactory.OnDataReceived);
        converter.DataReceived -= new ProtectedEventHandler<IBasicDataSource>(eventHub.OnPacketReceived);
    }
}

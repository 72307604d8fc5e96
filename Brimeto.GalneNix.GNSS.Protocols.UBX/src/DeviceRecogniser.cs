using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;

/// <summary>
/// Recognises a UBX receiver: it polls the receiver's text message and reports the device details
/// that DeviceInfoFactory builds from the reply. NotSupported is never raised.
/// </summary>
internal sealed class DeviceRecogniser : DeviceRecogniserBase
{
    private readonly ReadOnlyCollection<IBasicInputConverter> inputConverters;

    public override event ProtectedEventHandler<IDeviceInfo> Recognised;

    public override event ProtectedEventHandler<IDeviceInfo> NotSupported;

    public DeviceRecogniser()
    {
        // The description is the protocol name that the device details report.
        Description = ResourceText.bao(15341);
        MinAttemptTimeMS = InternetCorrectionsOutput.UBX_PROTOCOL_DETECTION_TIME_MS;

        inputConverters = new ReadOnlyCollection<IBasicInputConverter>(
            new List<IBasicInputConverter> { new InputConverter(new ReceivedDataFactory()) });
    }

    public override ReadOnlyCollection<IBasicInputConverter> InputConverters
    {
        get { return inputConverters; }
    }

    public override void OnStart()
    {
        // On a receive-only connection no poll is sent, and detection waits for a text message
        // the receiver sends by itself.
        if (!Connection.CanSendData)
        {
            return;
        }

        SendData(new CompleteOnlyWriter());
    }

    protected override void OnBasicDataReceived(IBasicReceivedData data)
    {
        TextMessage text = data as TextMessage;
        if (text == null)
        {
            return;
        }

        Recognised.Publish(DeviceInfoFactory.BuildDeviceInfo(text));
    }
}

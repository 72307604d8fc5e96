/*
 * Recognises a DCOL device. On start it sends a no-op command if the connection can transmit. It
 * then waits for replies decoded by its one input converter. When a reply carries the accepted
 * reply code, it parses the reply text into a ReceiverReport and publishes an IDeviceInfo through
 * Recognised. NotSupported is never raised.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.DeviceDetection;

internal sealed class BasicDeviceRecogniser : DeviceRecogniserBase
{
    #region Delegates and events

    public override event ProtectedEventHandler<IDeviceInfo> Recognised;
    public override event ProtectedEventHandler<IDeviceInfo> NotSupported
    {
        // The accessors are empty, so subscribing or unsubscribing does nothing and no handler
        // list is kept.
        add { }
        remove { }
    }

    #endregion Delegates and events

    #region Constructors

    public BasicDeviceRecogniser()
    {
        Description = StringTable.GetString2(26549);
        MinAttemptTimeMS = ConstantTable.Get(600);

        // Field initializers run before this body, so the factory handed to the converter already
        // exists.
        _basicInputConverters.Add(new ReceivedDataConverter(_receivedDataFactory));

        // The read-only view wraps the same list rather than a copy of it.
        _basicInputConverters_ReadOnly = new ReadOnlyCollection<IBasicInputConverter>(_basicInputConverters);
    }

    #endregion Constructors

    #region Properties

    public override ReadOnlyCollection<IBasicInputConverter> InputConverters
    {
        get { return _basicInputConverters_ReadOnly; }
    }
    #endregion Properties

    #region Overrides

    public override void OnStart()
    {
        // On a receive-only connection nothing is sent, and recognition depends on the device
        // replying by itself.
        if (!Connection.CanSendData)
        {
            return;
        }

        SendData(new NoOpCommand());
    }

    protected override void OnBasicDataReceived(IBasicReceivedData data)
    {
        IBasicDataSource source = data as IBasicDataSource;
        if (source == null) return;

        ReplyCode reply = source.FrameInfo;

        // One reply code is dropped outright, and any code other than the accepted one is dropped
        // too, so only the accepted code reaches the cast below.
        if ((ushort)reply == ConstantTable.Get(1))
        {
            return;
        }
        if ((ushort)reply != ConstantTable.Get(110))
        {
            return;
        }

        // The cast assumes the accepted reply code comes from a TextMessage; any other source type
        // with that code throws InvalidCastException here.
        TextMessage message = (TextMessage)source;
        ReceiverReport report = new ReceiverReport(message.Text);

        IDeviceInfo devInfo = new DeviceInfo();
        devInfo.Protocol = StringTable.GetString2(26549);
        devInfo.Chipset = StringTable.GetString2(26544);

        devInfo.DeviceID = report.ProductName;
        devInfo.AlphaBetaFirmware = ConstantTable.Get(1) != 0;
        devInfo.ProductVersion = report.FirmwareVersion;

        // AlphaBetaFirmware is overwritten only when a boot version was parsed, so its final value
        // depends on whether the report held one.
        if (report.BootVersion != null)
        {
            devInfo.AlphaBetaFirmware = ConstantTable.Get(0) != 0;
            devInfo.ReferenceVersion = report.BootVersion;
        }
        if (report.CoreVersion != null)
        {
            devInfo.CoreVersion = report.CoreVersion;
        }

        devInfo.SerialID = report.Manufacturer;
        Recognised.Publish(devInfo);
    }

    #endregion Overrides


    #region Fields
    private readonly List<IBasicInputConverter> _basicInputConverters = new List<IBasicInputConverter>();
    private readonly ReadOnlyCollection<IBasicInputConverter> _basicInputConverters_ReadOnly;
    private readonly ReceivedDataFactory2 _receivedDataFactory = new ReceivedDataFactory2();
    #endregion Fields
}

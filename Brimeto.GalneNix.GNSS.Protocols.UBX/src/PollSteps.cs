/*
 * Runs a receiver identification poll as a chain of PollJob steps that hand control to each other
 * through Owner.Schedule. InitialStep starts ReceiverStartStep, which waits for a text frame
 * followed by a track frame. DeviceInfoStep then derives the device id and may also wait for a
 * zone list, and ReceiverInfoStep turns the collected frames into a ReceiverInfo and capability
 * set that the owner raises. Request.Interval acts as a retry budget: every ReceiverStartStep run
 * reduces it, and once it is zero StopStep raises the finished event instead. Each waiting step
 * attaches HandleData to the request owner's DataReceived in Execute and removes it, together with
 * the timer, in Cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Waits on the request owner's DataReceived event for a text frame and then a track frame, and
/// passes the pair on to DeviceInfoStep.
/// </summary>
internal sealed class ReceiverStartStep : PollJob
{
    /// <summary>
    /// Newest text frame received; it stays null until one arrives, so a track frame that comes
    /// first is ignored.
    /// </summary>
    private TextMessage text;

    private TextMessage Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
        }
    }

    public override void Execute()
    {
        ILogger logger = Brimeto.GalneNix.Core.Log.Instance<ReceiverStartStep>(this);

        logger.Debug(ResourceText.bao(16297));

        // A zero Interval means the retry budget is spent, so polling ends through StopStep
        // without subscribing or starting the timer.
        if (Request.Interval == 0)
        {
            Brimeto.GalneNix.Core.Log.Instance<ReceiverStartStep>(this).Debug(ResourceText.bao(16311));

            Owner.Schedule(new StopStep(), Request);

            return;
        }

        // or, try again...
        Request.Interval -= BitReader.bas(3);

        Brimeto.GalneNix.Core.Log.Instance<ReceiverStartStep>(this).DebugFormat(ResourceText.bao(16354), Request.Interval);

        // The handler is attached before RaiseTick, so any frame delivered from within that call
        // already reaches HandleData.
        Owner.Job.Request.Owner.DataReceived += new ProtectedEventHandler<IReceivedMessage>(HandleData);

        // The timer runs only while the request is enabled, and its length comes from
        // BitReader.bas(36).
        if (Owner.Job.Request.IsEnabled)
        {
            Owner.StartTimer(BitReader.bas(36));
        }
        Owner.RaiseTick();
    }

    public override void Cancel()
    {
        Owner.StopTimer();
        // A new delegate for the same method and instance compares equal to the one added in
        // Execute, so this removes that subscription.
        Owner.Job.Request.Owner.DataReceived -= new ProtectedEventHandler<IReceivedMessage>(HandleData);

        Brimeto.GalneNix.Core.Log.Instance<ReceiverStartStep>(this).Debug(ResourceText.bao(15902));
    }

    /// <summary>
    /// Keeps the newest text frame. When a track frame arrives while a text frame is held, it hands
    /// both to DeviceInfoStep, so the required order is text, then track. Frames with any other id
    /// are ignored.
    /// </summary>
    private void HandleData(IReceivedMessage data)
    {
        FrameId frameId = data.Id;

        if ((ushort)frameId == BitReader.bas(4))
        {
            // The id check above is what makes this cast valid; the cast goes through object to
            // turn the interface into the concrete message type.
            TrackMessage2 track = (TrackMessage2)(object)data;

            if (Text != null)
            {
                Owner.Schedule(new DeviceInfoStep(Text, track), Request);
            }

            return;
        }

        if ((ushort)frameId == BitReader.bas(5))
        {
            Text = (TextMessage)(object)data;
        }
    }
}

/// <summary>
/// Holds the text and track frames from ReceiverStartStep, derives the device id from them, and
/// decides whether a zone list frame is also needed before the receiver report can be built.
/// </summary>
internal sealed class DeviceInfoStep : PollJob
{
    private string deviceId;
    private IVersionInfo productVersion;
    private TextMessage text;
    private TrackMessage2 track;
    private ZoneListMessage zones;

    private string DeviceId
    {
        get
        {
            return deviceId;
        }
        set
        {
            deviceId = value;
        }
    }

    private IVersionInfo ProductVersion
    {
        get
        {
            return productVersion;
        }
        set
        {
            productVersion = value;
        }
    }

    private TextMessage Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
        }
    }

    private TrackMessage2 Track
    {
        get
        {
            return track;
        }
        set
        {
            track = value;
        }
    }

    private ZoneListMessage Zones
    {
        get
        {
            return zones;
        }
        set
        {
            zones = value;
        }
    }

    /// <summary>
    /// Both frames are required. The id, version and zones start empty and are filled in later by
    /// Execute and HandleData.
    /// </summary>
    public DeviceInfoStep(TextMessage textMessage, TrackMessage2 trackMessage)
    {
        if (textMessage == null)
        {
            throw new ArgumentNullException();
        }

        if (trackMessage == null)
        {
            throw new ArgumentNullException();
        }

        DeviceId = null;
        ProductVersion = null;
        Text = textMessage;
        Track = trackMessage;
        Zones = null;
    }

    public override void Execute()
    {
        ILogger logger = Brimeto.GalneNix.Core.Log.Instance<DeviceInfoStep>(this);

        logger.Debug(ResourceText.bao(15911));

        Owner.Job.Request.Owner.DataReceived += new ProtectedEventHandler<IReceivedMessage>(HandleData);
        if (Owner.Job.Request.IsEnabled)
        {
            Owner.StartTimer(BitReader.bas(36));
        }

        // The derived id may be empty when the text reply matches no known layout; HandleData
        // then ends polling.
        IDeviceInfo deviceInfo = DeviceInfoFactory.BuildDeviceInfo(Text);
        DeviceId = deviceInfo.DeviceID;
        ProductVersion = deviceInfo.ProductVersion;

        Owner.RaiseError(DeviceId);
    }

    public override void Cancel()
    {
        Owner.StopTimer();
        Owner.Job.Request.Owner.DataReceived -= new ProtectedEventHandler<IReceivedMessage>(HandleData);

        Brimeto.GalneNix.Core.Log.Instance<DeviceInfoStep>(this).Debug(ResourceText.bao(15938));
    }

    /// <summary>
    /// On each text frame, picks the next step. An id that matches neither compared model string
    /// goes straight to ReceiverInfoStep. A matching id needs a zone list received earlier; without
    /// one, polling restarts from ReceiverStartStep, which spends more of Request.Interval.
    /// </summary>
    private void HandleData(IReceivedMessage data)
    {
        // Upper-casing the id lets a lower- or mixed-case id match an upper-case model string. The
        // int flag becomes a bool by testing only its low byte.
        int firstFlag = DeviceId.ToUpper().CompareTo(ResourceText.bao(15976)) == 0 ? BitReader.bas(3) : BitReader.bas(2);
        bool isFirstModel = (byte)firstFlag != 0;

        int secondFlag = DeviceId.ToUpper().CompareTo(ResourceText.bao(15968)) == 0 ? BitReader.bas(3) : BitReader.bas(2);
        bool isSecondModel = (byte)secondFlag != 0;

        FrameId frameId = data.Id;

        // A zone list is only stored here and takes effect on the next text frame, so a zone list
        // that arrives after a text frame waits for the following one.
        if ((ushort)frameId == BitReader.bas(1))
        {
            Zones = (ZoneListMessage)(object)data;
            return;
        }

        if ((ushort)frameId != BitReader.bas(5))
        {
            return;
        }

        // For all other models the text frame alone is enough, and the report is built without
        // zone data. A reply that matched no known layout gives no id, and polling then ends
        // through StopStep, which the receiver takes as a failed initialisation.
        if (!isFirstModel && !isSecondModel)
        {
            if (string.IsNullOrEmpty(DeviceId))
            {
                Owner.Schedule(new StopStep(), Request);
                return;
            }
            Owner.Schedule(new ReceiverInfoStep(DeviceId, ProductVersion, Text, Track), Request);
            return;
        }

        if (Zones != null)
        {
            Owner.Schedule(new ReceiverInfoStep(DeviceId, ProductVersion, Text, Track, Zones), Request);
            return;
        }

        // A matching model with no zone list yet sends polling back to ReceiverStartStep, which
        // must see a fresh text and track pair before returning here.
        Owner.Schedule(new ReceiverStartStep(), Request);
    }
}

/// <summary>
/// Builds the final ReceiverInfo and ReceiverCapabilityFlags from the collected frames, raises them
/// through the owner, and logs a summary.
/// </summary>
internal sealed class ReceiverInfoStep : PollJob
{
    private string deviceId;
    private IVersionInfo productVersion;
    private TextMessage text;
    private TrackMessage2 track;
    private ZoneListMessage zones;

    private string DeviceId
    {
        get
        {
            return deviceId;
        }
        set
        {
            deviceId = value;
        }
    }

    private IVersionInfo ProductVersion
    {
        get
        {
            return productVersion;
        }
        set
        {
            productVersion = value;
        }
    }

    private TextMessage Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
        }
    }

    private TrackMessage2 Track
    {
        get
        {
            return track;
        }
        set
        {
            track = value;
        }
    }

    private ZoneListMessage Zones
    {
        get
        {
            return zones;
        }
        set
        {
            zones = value;
        }
    }

    /// <summary>
    /// Constructor for a report without zone data. The id must be non-empty and the version and
    /// frames non-null, so an empty id from DeviceInfoFactory has to be caught before this step is
    /// scheduled.
    /// </summary>
    public ReceiverInfoStep(string deviceIdentifier, IVersionInfo version, TextMessage textMessage, TrackMessage2 trackMessage)
    {
        if (string.IsNullOrEmpty(deviceIdentifier))
        {
            throw new ArgumentException();
        }

        if (version == null)
        {
            throw new ArgumentNullException();
        }

        if (textMessage == null)
        {
            throw new ArgumentNullException();
        }

        if (trackMessage == null)
        {
            throw new ArgumentNullException();
        }

        DeviceId = deviceIdentifier;
        ProductVersion = version;
        Text = textMessage;
        Track = trackMessage;
        Zones = null;
    }

    /// <summary>
    /// Follows the same rules as the other constructor and also requires a zone list, which later
    /// replaces the default GNSS and band masks.
    /// </summary>
    public ReceiverInfoStep(string deviceIdentifier, IVersionInfo version, TextMessage textMessage, TrackMessage2 trackMessage, ZoneListMessage zoneMessage)
    {
        if (string.IsNullOrEmpty(deviceIdentifier))
        {
            throw new ArgumentException();
        }

        if (version == null)
        {
            throw new ArgumentNullException();
        }

        if (textMessage == null)
        {
            throw new ArgumentNullException();
        }

        if (trackMessage == null)
        {
            throw new ArgumentNullException();
        }

        if (zoneMessage == null)
        {
            throw new ArgumentNullException();
        }

        DeviceId = deviceIdentifier;
        ProductVersion = version;
        Text = textMessage;
        Track = trackMessage;
        Zones = zoneMessage;
    }

    public override void Execute()
    {
        ILogger logger = Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this);

        logger.Debug(ResourceText.bao(15992));

        IPollOwner owner = Owner;
        // The timer is stopped first because this step does not wait for any further frames.
        owner.StopTimer();

        // The device info is parsed again from the same text frame, so receiverInfo.DeviceID comes
        // from the same parsing as the DeviceId held by this step.
        ReceiverInfo receiverInfo = new ReceiverInfo(DeviceInfoFactory.BuildDeviceInfo(Text));
        receiverInfo.ReceiverID = (ushort)BitReader.bas(37);

        ReceiverCapabilityFlags capabilities = new ReceiverCapabilityFlags();
        capabilities.PowerLevelCapable = BitReader.bas(2) != 0;
        capabilities.HasSmartBattery = BitReader.bas(2) != 0;
        capabilities.HasInternalAntenna = BitReader.bas(3) != 0;
        capabilities.HasExternalAntenna = BitReader.bas(3) != 0;
        capabilities.BluetoothCapable = BitReader.bas(2) != 0;
        capabilities.ResetCapable = BitReader.bas(3) != 0;
        capabilities.ResetRequiresReconnect = BitReader.bas(2) != 0;
        capabilities.ResetWaitIntervalSecs = (uint)BitReader.bas(2);
        capabilities.ConfigurationCapable = BitReader.bas(3) != 0;
        // The connected port depends on the mode in the track frame; CreateConnectedPort returns
        // null for Ddc and for any mode without a case.
        capabilities.ConnectedPort = CreateConnectedPort((TrackMessage2.TrackMode)Track.Track.Kind);

        List<ReceiverPort> ports = new List<ReceiverPort>(BitReader.bas(16));
        TrackMessage2.TrackMode mode = (TrackMessage2.TrackMode)Track.Track.Kind;

        // Offsets the mode by BitReader.bas(3) to choose one of three port layouts, each with the
        // connected port in a different slot and fixed serial or USB ports in the other slots. An
        // offset outside the three cases leaves the port list empty.
        switch ((byte)mode - BitReader.bas(3))
        {
            case 0:
                ports.Add(capabilities.ConnectedPort);
                ports.Add(new SerialReceiverPort(BitReader.bas(3)));
                ports.Add(new USBReceiverPort(BitReader.bas(2)));
                break;
            case 1:
                ports.Add(new SerialReceiverPort(BitReader.bas(2)));
                ports.Add(capabilities.ConnectedPort);
                ports.Add(new USBReceiverPort(BitReader.bas(2)));
                break;
            case 2:
                ports.Add(new SerialReceiverPort(BitReader.bas(2)));
                ports.Add(new SerialReceiverPort(BitReader.bas(3)));
                ports.Add(capabilities.ConnectedPort);
                break;
        }

        capabilities.ReceiverPorts = new ReadOnlyCollection<ReceiverPort>(ports);
        // These masks are the defaults and are kept only when no zone list was received.
        capabilities.SupportedFrequencyBands = (uint)BitReader.bas(38);
        capabilities.SupportedGNSS = (uint)BitReader.bas(16);

        // With a zone list, both masks are set to the BitReader.bas(2) value and rebuilt. Each
        // entry whose Span is at least BitReader.bas(2) ORs in one GNSS bit and one band bit for
        // its kind. A repeated kind adds nothing more, and kinds without a case add nothing.
        if (Zones != null)
        {
            capabilities.SupportedGNSS = (uint)BitReader.bas(2);
            capabilities.SupportedFrequencyBands = (uint)BitReader.bas(2);

            foreach (ZoneListMessage.ZoneGroup.ZoneEntry entry in Zones.Group.Entries)
            {
                if (entry.Span < BitReader.bas(2))
                {
                    continue;
                }

                switch ((ZoneListMessage.ZoneKind)entry.Row)
                {
                    case ZoneListMessage.ZoneKind.Gps:
                        capabilities.SupportedGNSS |= (uint)BitReader.bas(3);
                        capabilities.SupportedFrequencyBands |= (uint)BitReader.bas(3);
                        break;
                    case ZoneListMessage.ZoneKind.Sbas:
                        capabilities.SupportedGNSS |= (uint)BitReader.bas(23);
                        capabilities.SupportedFrequencyBands |= (uint)BitReader.bas(3);
                        break;
                    case ZoneListMessage.ZoneKind.Galileo:
                        capabilities.SupportedGNSS |= (uint)BitReader.bas(25);
                        capabilities.SupportedFrequencyBands |= (uint)BitReader.bas(31);
                        break;
                    case ZoneListMessage.ZoneKind.BeiDou:
                        capabilities.SupportedGNSS |= (uint)BitReader.bas(39);
                        capabilities.SupportedFrequencyBands |= (uint)BitReader.bas(40);
                        break;
                    case ZoneListMessage.ZoneKind.Qzss:
                        capabilities.SupportedGNSS |= (uint)BitReader.bas(41);
                        capabilities.SupportedFrequencyBands |= (uint)BitReader.bas(3);
                        break;
                    case ZoneListMessage.ZoneKind.Glonass:
                        capabilities.SupportedGNSS |= (uint)BitReader.bas(27);
                        capabilities.SupportedFrequencyBands |= (uint)BitReader.bas(25);
                        break;
                }
            }
        }

        string receiverDeviceId = receiverInfo.DeviceID;

        // Input and output message support is chosen by device id: each of the two compared ids
        // gets its own pair of flags, and every other id, including null, gets a third pair.
        if (receiverDeviceId != null && receiverDeviceId == ResourceText.bao(16005))
        {
            capabilities.SupportsInputMessages = BitReader.bas(2) != 0;
            capabilities.SupportsOutputMessages = BitReader.bas(3) != 0;
        }
        else if (receiverDeviceId != null && receiverDeviceId == ResourceText.bao(16028))
        {
            capabilities.SupportsInputMessages = BitReader.bas(3) != 0;
            capabilities.SupportsOutputMessages = BitReader.bas(3) != 0;
        }
        else
        {
            capabilities.SupportsInputMessages = BitReader.bas(3) != 0;
            capabilities.SupportsOutputMessages = BitReader.bas(2) != 0;
        }

        capabilities.MultiHzPositionsCapable = BitReader.bas(2) != 0;
        capabilities.RTXCapable = BitReader.bas(2) != 0;
        capabilities.SupportedLBand = (uint)BitReader.bas(2);
        capabilities.InternetRealtimeCapable = BitReader.bas(3) != 0;
        capabilities.RTXInternetCapable = BitReader.bas(2) != 0;
        capabilities.NTRIPInternetCapable = BitReader.bas(3) != 0;
        capabilities.DirectInternetCapable = BitReader.bas(3) != 0;
        capabilities.LBandSettingsCapable = BitReader.bas(2) != 0;
        capabilities.DualRTXCapable = BitReader.bas(2) != 0;
        capabilities.NMEAPortConfigCapable = BitReader.bas(3) != 0;
        capabilities.InstallOptionCapable = BitReader.bas(2) != 0;

        Owner.RaiseReceiverInfoUpdated(receiverInfo, capabilities);

        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(16023));
        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(16051));
        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).DebugFormat(ResourceText.bao(15658), receiverInfo.DeviceID);
        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).DebugFormat(ResourceText.bao(15710), receiverInfo.SerialID);
        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).DebugFormat(ResourceText.bao(15746), receiverInfo.Protocol);

        // Only the four named modes log a port line; any other mode logs nothing here.
        switch ((TrackMessage2.TrackMode)Track.Track.Kind)
        {
            case TrackMessage2.TrackMode.Ddc:
                Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(15798));
                break;
            case TrackMessage2.TrackMode.Uart1:
                Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(15866));
                break;
            case TrackMessage2.TrackMode.Uart2:
                Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(15404));
                break;
            case TrackMessage2.TrackMode.Usb:
                Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(15446));
                break;
        }

        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(15514));

        if (receiverInfo.ProductVersion != null)
        {
            Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).DebugFormat(ResourceText.bao(15554), receiverInfo.ProductVersion.Value);
        }

        Brimeto.GalneNix.Core.Log.Instance<ReceiverInfoStep>(this).Debug(ResourceText.bao(15606));
    }

    /// <summary>
    /// Maps a track mode to the port the receiver is connected through: a serial port for each UART
    /// and a USB port for Usb. Ddc and unlisted modes return null.
    /// </summary>
    public ReceiverPort CreateConnectedPort(TrackMessage2.TrackMode mode)
    {
        ReceiverPort port = null;

        switch (mode)
        {
            case TrackMessage2.TrackMode.Uart1:
                port = new SerialReceiverPort(BitReader.bas(2));
                break;
            case TrackMessage2.TrackMode.Uart2:
                port = new SerialReceiverPort(BitReader.bas(3));
                break;
            case TrackMessage2.TrackMode.Usb:
                port = new USBReceiverPort(BitReader.bas(2));
                break;
            case TrackMessage2.TrackMode.Ddc:
                break;
        }

        return port;
    }
}

/// <summary>
/// Entry step: it logs and hands the same request to ReceiverStartStep.
/// </summary>
internal sealed class InitialStep : PollJob
{
    public override void Execute()
    {
        ILogger logger = Brimeto.GalneNix.Core.Log.Instance<InitialStep>(this);

        logger.Debug(ResourceText.bao(15209));
        Brimeto.GalneNix.Core.Log.Instance<InitialStep>(this).Debug(ResourceText.bao(15240));

        Owner.Schedule(new ReceiverStartStep(), Request);
    }
}

/// <summary>
/// Ends the poll by raising the finished event on the owner; it schedules no further step.
/// </summary>
internal sealed class StopStep : PollJob
{
    public override void Execute()
    {
        ILogger logger = Brimeto.GalneNix.Core.Log.Instance<StopStep>(this);

        logger.Debug(ResourceText.bao(15274));

        Owner.RaiseFinished();

        Brimeto.GalneNix.Core.Log.Instance<StopStep>(this).Debug(ResourceText.bao(15281));
    }
}

/// <summary>
/// Parses a text frame into device info. The id and product version come from the block's tags when
/// there are enough of them, and otherwise the version comes from the block name and the id from
/// its major number.
/// </summary>
internal static class DeviceInfoFactory
{
    public static IDeviceInfo BuildDeviceInfo(TextMessage message)
    {
        string deviceId = string.Empty;
        Brimeto.GalneNix.GNSS.System.Core.VersionInfo version;

        // Splits the block name on one separator character. These parts are used only in the
        // name-only branch, because the tag branch overwrites them.
        char[] separators = new char[BitReader.bas(3)];
        separators[BitReader.bas(2)] = (char)BitReader.bas(41);
        string[] parts = message.Block.Name.Split(separators);

        ReadOnlyCollection<string> extensions = message.Block.Tags;

        // The tag branch needs more than BitReader.bas(23) tags so that the tag at that index
        // exists; a shorter or null list goes to the name-only branch.
        if (extensions != null && message.Block.Tags.Count > BitReader.bas(23))
        {
            string extension = message.Block.Tags[BitReader.bas(23)];

            char[] fieldSeparators = new char[BitReader.bas(16)];
            fieldSeparators[BitReader.bas(2)] = (char)BitReader.bas(41);
            fieldSeparators[BitReader.bas(3)] = (char)BitReader.bas(42);
            // The tag is split on two separator characters, and the field at index
            // BitReader.bas(3) holds the raw id. A tag with too few fields makes this indexing
            // throw IndexOutOfRangeException.
            parts = extension.Split(fieldSeparators);
            deviceId = parts[BitReader.bas(3)];

            char[] idSeparators = new char[BitReader.bas(3)];
            idSeparators[BitReader.bas(2)] = (char)BitReader.bas(43);
            parts = deviceId.Split(idSeparators);
            // The id is rebuilt from the pieces at indexes BitReader.bas(2) and BitReader.bas(3),
            // joined by a fixed resource string and upper-cased, which suits the upper-case
            // comparison in DeviceInfoStep.HandleData. Any further pieces are dropped.
            deviceId = string.Concat(parts[BitReader.bas(2)], ResourceText.bao(15327), parts[BitReader.bas(3)]).ToUpper();

            char[] versionSeparators = new char[BitReader.bas(23)];
            versionSeparators[BitReader.bas(2)] = (char)BitReader.bas(41);
            parts = message.Block.Name.Split(versionSeparators);

            // When the name parts at BitReader.bas(2) and BitReader.bas(3), lower-cased
            // invariantly, equal the two resource strings, the version is read from the part at
            // BitReader.bas(23). Otherwise it is read from the part at BitReader.bas(2).
            if (string.Compare(parts[BitReader.bas(2)].ToLowerInvariant(), ResourceText.bao(15325)) == 0 && string.Compare(parts[BitReader.bas(3)].ToLowerInvariant(), ResourceText.bao(15313)) == 0)
            {
                version = new Brimeto.GalneNix.GNSS.System.Core.VersionInfo(parts[BitReader.bas(23)]);
            }
            else
            {
                version = new Brimeto.GalneNix.GNSS.System.Core.VersionInfo(parts[BitReader.bas(2)]);
            }
        }
        else
        {
            // Without tags, the id comes from the major version: two compared majors give fixed
            // ids, and any other major leaves the id empty, which DeviceInfoStep turns into
            // StopStep.
            version = new Brimeto.GalneNix.GNSS.System.Core.VersionInfo(parts[BitReader.bas(2)]);

            if (version.Major == BitReader.bas(44))
            {
                deviceId = ResourceText.bao(15338);
            }
            else if (version.Major == BitReader.bas(45))
            {
                deviceId = ResourceText.bao(16005);
            }
        }

        // Protocol and chipset are fixed resource strings, the serial id is empty, and the core
        // and reference versions are null, so only the id and product version change from frame to
        // frame.
        Brimeto.GalneNix.GNSS.System.Core.DeviceInfo deviceInfo = new Brimeto.GalneNix.GNSS.System.Core.DeviceInfo();
        deviceInfo.DeviceID = deviceId;
        deviceInfo.Protocol = ResourceText.bao(15341);
        deviceInfo.Chipset = ResourceText.bao(15329);
        deviceInfo.AlphaBetaFirmware = BitReader.bas(2) != 0;
        deviceInfo.ProductVersion = version;
        deviceInfo.CoreVersion = null;
        deviceInfo.ReferenceVersion = null;
        deviceInfo.SerialID = string.Empty;

        return deviceInfo;
    }
}

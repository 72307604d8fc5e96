/*
 * Runs receiver identification over DCOL as a chain of stage objects that each handle one request
 * and its reply. Every waiting stage follows the same pattern. Enter attaches OnMessage to
 * Header.Received, arms a timeout when Content.IsValid, and sends its request through Label.
 * OnMessage ignores replies with other codes and calls Label.Transition with the next stage and
 * the same Content. Initialize stops the timeout and detaches the handler. Replies are kept on
 * Label.ActiveView.Content (Config, Session, Payload, Flags, Mode, PollFrame, AckFrame, DataFrame)
 * for later stages, and ReceiverInfoReportStage turns them into device info and capabilities.
 * Unexpected parameter replies send the chain to DiagnosticsTask.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Protocols.DCOL;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Waits for the receiver to report itself
/// </summary>
internal sealed class ReceiverStartStage : ViewBase
{
	/// <summary>
	/// Content.Sequence is lowered on every entry, including re-entries from RestartStage, and once
	/// it is zero the stage goes straight to DiagnosticsTask without subscribing or sending
	/// anything.
	/// </summary>
	public override void Enter()
	{
		Log.Instance<ReceiverStartStage>(this).Debug(StringTable.GetString2(27945));

		if (Content.Sequence == 0) {
			Log.Instance<ReceiverStartStage>(this).Debug(StringTable.GetString2(25298));
			Label.Transition(new DiagnosticsTask(), Content);
			return;
		}

		Content.Sequence -= ConstantTable.Get(0);
		Log.Instance<ReceiverStartStage>(this).DebugFormat(StringTable.GetString2(25318), Content.Sequence);

		// incoming message handlers
		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		// The timeout is armed only when Content.IsValid. Otherwise the stage waits with no timer
		// running, and only a matching reply moves it on.
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.SendStartRequest();
	}

	/// <summary>
	/// Undoes what Enter set up. Removing a freshly built delegate works because delegates compare
	/// equal by target and method, so this instance's OnMessage is detached.
	/// </summary>
	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<ReceiverStartStage>(this).Debug(StringTable.GetString2(25269));
	}

	private void OnMessage(IBasicDataSource message)
	{
		// Only the one start reply code is acted on. The reply's text is parsed into the
		// ReceiverReport that PortDiscoveryStage and ReceiverInfoReportStage later read from
		// Config.
		ReplyCode code = message.FrameInfo;
		if ((ushort)code == ConstantTable.Get(110)) {
			Label.ActiveView.Content.Config = new ReceiverReport(((TextMessage)(object)message).Text);
			Label.Transition(new PortDiscoveryStage(), Content);
		}
	}
}

/// <summary>
/// Collects the frames that describe the receiver
/// </summary>
internal sealed class PortDiscoveryStage : ViewBase
{
	/// <summary>
	/// Holds the port-description frames by kind. A repeated kind overwrites its earlier entry, so
	/// Count is the number of distinct kinds seen. Each transition builds a new stage, so a return
	/// from MessageRouteStage starts with an empty collection.
	/// </summary>
	private Dictionary<FrameParser2.FrameKindCode, FrameParser2.IParsedFrame> frames;

	public override void Enter()
	{
		Log.Instance<PortDiscoveryStage>(this).Debug(StringTable.GetString2(25183));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		// The version sent with the port query falls back from BootVersion to CoreVersion to
		// FirmwareVersion. If all three are null, null is passed on.
		IVersionInfo version = Label.ActiveView.Content.Config.BootVersion;
		if (version == null)
			version = Label.ActiveView.Content.Config.CoreVersion;
		if (version == null)
			version = Label.ActiveView.Content.Config.FirmwareVersion;

		// Config.Details.Major is used here as the port argument. ReceiverInfoReportStage later
		// narrows the same value to a byte as portNumber.
		Label.QueryPorts(Label.ActiveView.Content.Config.Details.Major, version);
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<PortDiscoveryStage>(this).Debug(StringTable.GetString2(25155));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		if ((ushort)code != ConstantTable.Get(75))
			return;

		Log.Instance<PortDiscoveryStage>(this).Debug(StringTable.GetString2(25188));
		FrameParser2 frame = (FrameParser2)(object)message;
		// The dictionary is created lazily, on the first frame with the accepted code.
		if (frames == null) {
			frames = new Dictionary<FrameParser2.FrameKindCode, FrameParser2.IParsedFrame>();
		}
		// For example, receiving kinds A, B and then A again leaves two entries, with the later A
		// payload stored.
		frames[frame.Payload.FrameKind] = frame.Payload;

		// The test is for equality, so it fires on the frame that brings the count of distinct
		// kinds to the table value. The transition that follows detaches this handler, so no
		// further frames are added.
		if (frames.Count != ConstantTable.Get(6))
			return;

		Label.ActiveView.Content.Session = new ReceiverDataView(new ReadOnlyDictionary<FrameParser2.FrameKindCode, FrameParser2.IParsedFrame>(frames));
		// Receivers with serial ports go through the type, id and mode stages. All others go
		// straight to message routing.
		if (Label.ActiveView.Content.Session.HasSerialPorts) {
			Label.Transition(new ReceiverTypeCheckStage(), Content);
		} else {
			Label.Transition(new MessageRouteStage(), Content);
		}
	}
}

internal sealed class ReceiverTypeCheckStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<ReceiverTypeCheckStage>(this).Debug(StringTable.GetString2(25090));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.RequestReceiverType();
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<ReceiverTypeCheckStage>(this).Debug(StringTable.GetString2(25566));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		if ((ushort)code != ConstantTable.Get(182))
			return;

		ParameterFrameHandler handler = (ParameterFrameHandler)(object)message;
		// Any reply kind other than the expected one ends the chain in DiagnosticsTask.
		if ((int)handler.State.Kind != ConstantTable.Get(8)) {
			Label.Transition(new DiagnosticsTask(), Content);
			return;
		}

		// If the selected element of the reply value equals the table constant, the id and mode
		// stages are skipped. Any other value leads to ReceiverIdSelectStage.
		if (handler.State.Value[ConstantTable.Get(1)] == ConstantTable.Get(0)) {
			Label.Transition(new MessageRouteStage(), Content);
		} else {
			Label.Transition(new ReceiverIdSelectStage(), Content);
		}
	}
}

internal sealed class ReceiverIdSelectStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<ReceiverIdSelectStage>(this).Debug(StringTable.GetString2(25595));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		// ProtocolVersion is used when nonzero, otherwise FirmwareBuild. ReceiverInfoReportStage
		// picks ReceiverID by the same rule, so the two should be kept in step.
		if (Label.ActiveView.Content.Session.ProtocolVersion != 0) {
			Label.SelectReceiverId(Label.ActiveView.Content.Session.ProtocolVersion);
		} else {
			Label.SelectReceiverId(Label.ActiveView.Content.Session.FirmwareBuild);
		}
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<ReceiverIdSelectStage>(this).Debug(StringTable.GetString2(25502));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		if ((ushort)code != ConstantTable.Get(182))
			return;

		ParameterFrameHandler handler = (ParameterFrameHandler)(object)message;
		// Two reply kinds are accepted here. Any other kind goes to DiagnosticsTask.
		if ((int)handler.State.Kind != ConstantTable.Get(0) && (int)handler.State.Kind != ConstantTable.Get(9)) {
			Label.Transition(new DiagnosticsTask(), Content);
			return;
		}

		// The reply value is stored as Payload, which ModeSelectStage sends back in its
		// RequestMode call.
		Label.ActiveView.Content.Payload = handler.State.Value;
		Label.Transition(new ModeSelectStage(), Content);
	}
}

internal sealed class ModeSelectStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<ModeSelectStage>(this).Debug(StringTable.GetString2(25474));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.RequestMode(Label.ActiveView.Content.Payload);
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<ModeSelectStage>(this).Debug(StringTable.GetString2(25505));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		if ((ushort)code != ConstantTable.Get(182))
			return;

		ParameterFrameHandler handler = (ParameterFrameHandler)(object)message;
		if ((int)handler.State.Kind != ConstantTable.Get(6)) {
			Label.Transition(new DiagnosticsTask(), Content);
			return;
		}

		// Only Finished advances, to MessageRouteStage. Idle, Started and any value outside the
		// named phases all lead to DiagnosticsTask.
		ParameterFrameHandler.Phase phase = (ParameterFrameHandler.Phase)handler.State.Value[ConstantTable.Get(1)];
		switch (phase) {
		case ParameterFrameHandler.Phase.Idle:
		case ParameterFrameHandler.Phase.Started:
			Label.Transition(new DiagnosticsTask(), Content);
			break;
		case ParameterFrameHandler.Phase.Finished:
			Label.Transition(new MessageRouteStage(), Content);
			break;
		default:
			Label.Transition(new DiagnosticsTask(), Content);
			break;
		}
	}
}

internal sealed class MessageRouteStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(25413));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.RequestMessages(Label.ActiveView.Content.Session);
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(25449));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		// Subtracting the base constant maps three adjacent reply codes to 0, 1 and 2. Codes below
		// the base give negative values and fall through to the check below. Offset 0 is stored as
		// PollFrame, offset 1 is ignored, and offset 2 is stored as AckFrame. None of these leave
		// the stage.
		switch ((ushort)code - ConstantTable.Get(10)) {
		case 0:
			// The as cast leaves PollFrame null if the message is not a FrameDecoder2. The null
			// check further down treats that the same as a missing poll reply.
			Label.ActiveView.Content.PollFrame = (object)message as FrameDecoder2;
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(25362));
			return;
		case 1:
			return;
		case 2:
			// AckFrame may stay null if this reply never arrives. ReceiverInfoReportStage handles
			// a null AckFrame explicitly.
			Label.ActiveView.Content.AckFrame = (object)message as StatusFrame;
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(24797));
			return;
		}

		if ((ushort)code != ConstantTable.Get(65))
			return;

		// The data frame reply is the one that completes this stage, whatever arrived before it.
		Label.ActiveView.Content.DataFrame = (object)message as ReceiverConfigMessage;
		Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(24819));
		// Without a poll reply, port discovery is run again with a new stage, which rebuilds
		// Session from scratch.
		if (Label.ActiveView.Content.PollFrame == null) {
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(24710));
			Label.Transition(new PortDiscoveryStage(), Content);
			return;
		}

		// SupportsRtk only changes what is logged here.
		if (Label.ActiveView.Content.Session.SupportsRtk) {
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(24692));
		} else {
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(24619));
		}

		// HasSecureMode adds the firmware and sequence checks before the report stage. Without it
		// the report is built right away.
		if (Label.ActiveView.Content.Session.HasSecureMode) {
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(24988));
			Label.Transition(new FirmwareCheckStage(), Content);
		} else {
			Log.Instance<MessageRouteStage>(this).Debug(StringTable.GetString2(25014));
			Label.Transition(new ReceiverInfoReportStage(), Content);
		}
	}
}

internal sealed class FirmwareCheckStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<FirmwareCheckStage>(this).Debug(StringTable.GetString2(24901));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.RequestFirmwareInfo();
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<FirmwareCheckStage>(this).Debug(StringTable.GetString2(24937));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		// Three filters must all pass: the reply code, the body tag and the extended channel.
		// Anything else is ignored while the timeout keeps running.
		if ((ushort)code != ConstantTable.Get(119))
			return;

		FrameMessage frame = (object)message as FrameMessage;
		FrameMessage.IFrameBody body = frame.Body;
		if (body.Tag != ConstantTable.Get(160))
			return;

		FrameMessage.ExtendedFrameBody extended = (object)body as FrameMessage.ExtendedFrameBody;
		if (extended.Channel != ConstantTable.Get(15))
			return;

		// The extended body's Checksum becomes Content.Flags. SequenceCheckStage sends it in its
		// request and compares Mode against it.
		Label.ActiveView.Content.Flags = extended.Checksum;
		Log.Instance<FirmwareCheckStage>(this).DebugFormat(StringTable.GetString2(24850), Label.ActiveView.Content.Flags);
		Label.Transition(new SequenceCheckStage(), Content);
	}
}

internal sealed class SequenceCheckStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<SequenceCheckStage>(this).Debug(StringTable.GetString2(26326));

		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.RequestSequence(Label.ActiveView.Content.Flags);
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<SequenceCheckStage>(this).Debug(StringTable.GetString2(26362));
	}

	private void OnMessage(IBasicDataSource message)
	{
		ReplyCode code = message.FrameInfo;
		if ((ushort)code != ConstantTable.Get(119))
			return;

		FrameMessage frame = (object)message as FrameMessage;
		FrameMessage.IFrameBody body = frame.Body;
		if (body.Tag != ConstantTable.Get(160))
			return;

		FrameMessage.ExtendedFrameBody extended = (object)body as FrameMessage.ExtendedFrameBody;
		// The filter is the same as in FirmwareCheckStage except for the channel constant.
		if (extended.Channel != ConstantTable.Get(17))
			return;

		ReceiveSettings settings = Label.ActiveView.Content;
		// Each matching reply adds a table step to Mode, and the byte cast wraps the sum modulo
		// 256. For instance, with Mode at 2, Flags at 4 and a step of 1, two matching replies are
		// needed before the stage advances.
		settings.Mode = (byte)(settings.Mode + ConstantTable.Get(0));
		Log.Instance<SequenceCheckStage>(this).DebugFormat(StringTable.GetString2(26271), Label.ActiveView.Content.Mode, Label.ActiveView.Content.Flags);
		// Counter is divided by a table factor only for this log line.
		Log.Instance<SequenceCheckStage>(this).DebugFormat(StringTable.GetString2(26206), extended.Flags, extended.Counter / ConstantTable.GetFactor(1));

		// Until Mode equals Flags the stage stays put and waits for another matching reply. It
		// sends no further request of its own.
		if (Label.ActiveView.Content.Mode == Label.ActiveView.Content.Flags) {
			Log.Instance<SequenceCheckStage>(this).Debug(StringTable.GetString2(26116));
			Label.Transition(new ReceiverInfoReportStage(), Content);
		}
	}
}

/// <summary>
/// Wait to be told to transition
/// </summary>
internal sealed class IdleStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<IdleStage>(this).Debug(StringTable.GetString2(26574));

		// The attached handler ignores every message, so nothing in this class moves the chain on.
		Label.ActiveView.Content.Header.Received += new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		if (Label.ActiveView.Content.IsValid)
			Label.StartTimeout(ConstantTable.Get(600));

		Label.EnterIdle();
	}

	public override void Initialize()
	{
		Label.StopTimeout();
		Label.ActiveView.Content.Header.Received -= new ProtectedEventHandler<IBasicDataSource>(OnMessage);
		Log.Instance<IdleStage>(this).Debug(StringTable.GetString2(26610));
	}

	private void OnMessage(IBasicDataSource message)
	{
	}
}

/// <summary>
/// Identifies the receiver and reports its capabilities
/// </summary>
internal sealed class ReceiverInfoReportStage : ViewBase
{
	/// <summary>
	/// Builds ReceiverInfo and ReceiverCapabilities from Config, Session, DataFrame and AckFrame,
	/// then hands them to Label.SetReceiverInfo. It stops the timeout, attaches no handler and
	/// makes no transition. It throws InvalidOperationException when no port builder matches the
	/// device id or the fallback name.
	/// </summary>
	public override void Enter()
	{
		Log.Instance<ReceiverInfoReportStage>(this).Debug(StringTable.GetString2(26519));

		Label.StopTimeout();

		byte portNumber = (byte)Label.ActiveView.Content.Config.Details.Major;
		ReceiverDataView session = Label.ActiveView.Content.Session;

		var rxInfo = new ReceiverInfo();
		rxInfo.ReceiverID = session.ProtocolVersion != 0 ? session.ProtocolVersion : session.FirmwareBuild;

		DeviceInfo deviceInfo = rxInfo;
		deviceInfo.Protocol = StringTable.GetString2(26549);
		deviceInfo.Chipset = StringTable.GetString2(26544);
		deviceInfo.DeviceID = Label.ActiveView.Content.Config.ProductName;
		// AlphaBetaFirmware starts from one table constant and is replaced by another when a
		// BootVersion exists. ReferenceVersion is set only from BootVersion.
		deviceInfo.AlphaBetaFirmware = ConstantTable.Get(1) != 0;
		deviceInfo.ProductVersion = Label.ActiveView.Content.Config.FirmwareVersion;
		if (Label.ActiveView.Content.Config.BootVersion != null) {
			deviceInfo.AlphaBetaFirmware = ConstantTable.Get(0) != 0;
			deviceInfo.ReferenceVersion = Label.ActiveView.Content.Config.BootVersion;
		}
		// CoreVersion defaults to ReferenceVersion, which is null without a BootVersion, and is
		// replaced by Config.CoreVersion when that is present.
		deviceInfo.CoreVersion = deviceInfo.ReferenceVersion;
		if (Label.ActiveView.Content.Config.CoreVersion != null) {
			deviceInfo.CoreVersion = Label.ActiveView.Content.Config.CoreVersion;
		}
		deviceInfo.SerialID = Label.ActiveView.Content.Config.Manufacturer;

		var capabilities = new ReceiverCapabilities();

		capabilities.PowerLevelCapable = ConstantTable.Get(0) != 0;
		capabilities.HasSmartBattery = Label.ActiveView.Content.DataFrame.Config.Enabled;

		// A missing AckFrame, or one with HasFirstFlag, sets both antenna flags from the same
		// constant. Otherwise the two flags take the same pair of constants in mirrored order,
		// keyed on HasSecondFlag.
		if (Label.ActiveView.Content.AckFrame == null || Label.ActiveView.Content.AckFrame.Status.HasFirstFlag) {
			capabilities.HasInternalAntenna = ConstantTable.Get(0) != 0;
			capabilities.HasExternalAntenna = ConstantTable.Get(0) != 0;
		} else {
			capabilities.HasExternalAntenna = (Label.ActiveView.Content.AckFrame.Status.HasSecondFlag ? ConstantTable.Get(0) : ConstantTable.Get(1)) != 0;
			capabilities.HasInternalAntenna = (!Label.ActiveView.Content.AckFrame.Status.HasSecondFlag ? ConstantTable.Get(0) : ConstantTable.Get(1)) != 0;
		}

		capabilities.ResetCapable = ConstantTable.Get(0) != 0;
		capabilities.ResetRequiresReconnect = ConstantTable.Get(0) != 0;
		capabilities.ResetWaitIntervalSecs = (uint)ConstantTable.Get(60);
		capabilities.ConfigurationCapable = ConstantTable.Get(0) != 0;
		capabilities.BluetoothCapable = session.HasBluetooth;

		// find the port builder for the connected receiver type
		PortBuilderRoot builder = null;
		// The device id is tried first, then a fixed fallback name. If both lookups fail, the
		// report cannot be built.
		if (!ReceiverPortLookup.HandlersByName.TryGetValue(deviceInfo.DeviceID, out builder) && !ReceiverPortLookup.HandlersByName.TryGetValue(StringTable.GetString2(28019), out builder)) {
			throw new InvalidOperationException();
		}

		ReceiverPort connectedPort = null;
		// BuildPorts returns the port list and reports the connected port through its out
		// parameter. portNumber is Config.Details.Major narrowed to a byte.
		capabilities.ReceiverPorts = builder.BuildPorts(rxInfo, portNumber, session, out connectedPort);
		capabilities.ConnectedPort = connectedPort;

		// Any fields assigned after this call overwrite whatever ApplyCapabilities may have set in
		// them.
		CapabilityCalculator.ApplyCapabilities(session, capabilities);

		// Multi-Hz support is chosen by comparing ModelCode against a table threshold.
		capabilities.MultiHzPositionsCapable = (session.ModelCode < ConstantTable.Get(601) ? ConstantTable.Get(0) : ConstantTable.Get(1)) != 0;
		capabilities.RTXCapable = session.HasDualFrequency;

		// A base L-band value is set, and a further value is OR'd in when the receiver has
		// multiple constellations. LBandSettingsCapable is then chosen by whether SupportedLBand
		// is nonzero.
		capabilities.SupportedLBand = (uint)ConstantTable.Get(1);
		if (session.HasMultiConstellation)
			capabilities.SupportedLBand |= (uint)ConstantTable.Get(5);

		capabilities.InternetRealtimeCapable = ConstantTable.Get(0) != 0;
		// The RTX internet and dual RTX flags both follow RTXCapable, which comes from
		// HasDualFrequency.
		capabilities.RTXInternetCapable = capabilities.RTXCapable;
		capabilities.NTRIPInternetCapable = ConstantTable.Get(0) != 0;
		capabilities.DirectInternetCapable = ConstantTable.Get(0) != 0;
		capabilities.LBandSettingsCapable = (capabilities.SupportedLBand != 0u ? ConstantTable.Get(0) : ConstantTable.Get(1)) != 0;
		capabilities.DualRTXCapable = capabilities.RTXCapable;
		// The choice for NMEAPortConfigCapable requires both standard mode and a builder
		// SecondaryPortCount above the table constant.
		capabilities.NMEAPortConfigCapable = (session.IsStandardMode && builder.SecondaryPortCount > (uint)ConstantTable.Get(1) ? ConstantTable.Get(0) : ConstantTable.Get(1)) != 0;
		capabilities.InstallOptionCapable = ConstantTable.Get(0) != 0;

		// Everything after this call only writes log output.
		Label.SetReceiverInfo(rxInfo, capabilities);

		Log.Instance<ReceiverInfoReportStage>(this).Debug(StringTable.GetString2(26538));
		Log.Instance<ReceiverInfoReportStage>(this).Debug(StringTable.GetString2(26441));
		Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(26401), deviceInfo.DeviceID);
		Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(25836), deviceInfo.SerialID);
		Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(25787), deviceInfo.Protocol);
		// The port is logged through the ZeroBasedReceiverPortID enum. ToString prints the bare
		// number when the value is not a named member.
		Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(25670), ((ReceiverPortLookup.ZeroBasedReceiverPortID)portNumber).ToString());

		if (deviceInfo.AlphaBetaFirmware)
			Log.Instance<ReceiverInfoReportStage>(this).Debug(StringTable.GetString2(25613));
		else
			Log.Instance<ReceiverInfoReportStage>(this).Debug(StringTable.GetString2(26065));

		// Each version may be null, so each one is logged only when present.
		if (null != deviceInfo.ProductVersion) {
			Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(26008), deviceInfo.ProductVersion.Value, deviceInfo.ProductVersion.Date.ToString());
		}
		if (null != deviceInfo.ReferenceVersion) {
			Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(25949), deviceInfo.ReferenceVersion.Value, deviceInfo.ReferenceVersion.Date.ToString());
		}
		if (null != deviceInfo.CoreVersion) {
			Log.Instance<ReceiverInfoReportStage>(this).DebugFormat(StringTable.GetString2(25958), deviceInfo.CoreVersion.Value, deviceInfo.CoreVersion.Date.ToString());
		}

		Log.Instance<ReceiverInfoReportStage>(this).Debug(StringTable.GetString2(25899));
	}
}

/// <summary>
/// Starts the identification over again
/// </summary>
internal sealed class RestartStage : ViewBase
{
	public override void Enter()
	{
		Log.Instance<RestartStage>(this).Debug(StringTable.GetString2(31363));
		Log.Instance<RestartStage>(this).Debug(StringTable.GetString2(31395));

		// Re-enters the start stage with the same Content, so Content.Sequence keeps counting down
		// across restarts.
		Label.Transition(new ReceiverStartStage(), Content);
	}
}

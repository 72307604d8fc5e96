/*
 * Assembles one navigation epoch at a time from a fixed sequence of received frames, then turns
 * the cached frames into week time, tracking state, a position solution, and RTC and SBAS status.
 * Each result is stored in the shared state object and published through its event. OnDataReceived
 * caches each frame only if every frame before it in the sequence is already present. A new
 * PositionFrame closes the previous epoch by calling ProcessData. A frame that arrives out of
 * order discards the epoch and sets a marker, and frames are then ignored until the next
 * PositionFrame. Configure must run first, because all frames are dropped until capabilities are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using static Brimeto.GalneNix.GNSS.Core.Data.Augmentation;
using Brimeto.GalneNix.GNSS.Core.Algorithms;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// Receives parsed frames through OnDataReceived and publishes results through the status, epoch
/// and realtime event interfaces it implements.
/// </summary>
internal sealed class ReceiverDataFactory : GNSSReceivedDataFactoryBase<UBXFrameReceiver, IReceivedMessage>, IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents
{

	#region IReceiverStatusEvents

	/// <summary>
	/// Raised by HandleHardwareStatus only when a status differs from the stored one.
	/// </summary>
	public event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;

	#endregion IReceiverStatusEvents

	#region IEpochDataEvents

	/// <summary>
	/// Raised once per accepted epoch, before tracking state and position solution are published.
	/// </summary>
	public event ProtectedEventHandler<IWeekTime> WeekTimeReceived;
	public event ProtectedEventHandler<ITrackingState> TrackingStateReceived;
	/// <summary>
	/// Also raised with an empty PositionSolution whenever an epoch is discarded.
	/// </summary>
	public event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;

	#endregion IEpochDataEvents

    #region IRealtimeStatusEvents

	/// <summary>
	/// Raised only when the new RTC status differs from the stored one by Equals.
	/// </summary>
	public event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;
	/// <summary>
	/// Subscriptions are accepted and discarded, so this event never fires from this class.
	/// </summary>
	public event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived
    {
        add { }
        remove { }
    }
    public event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;

    #endregion IRealtimeStatusEvents

    /// <summary>
    /// Holds the latest published values. Processors also read values back from it within the same
    /// epoch, such as WeekTime and TrackingState.
    /// </summary>
    MinimalGNSSDataFactoryStateData        receiverStateData;

    /// <summary>
    /// Frames cached for the epoch being assembled. All of them are cleared together by
    /// ResetCachedReceivedData.
    /// </summary>
    PositionMessage                      positionMessage;
    TimeFrame                            timeFrame;
    CountersMessage                      countersMessage;
    PositionFrame                        positionFrame;
    ChannelReport                        channelReport;
    StatusReport                         statusReport;
    CounterMessage                       counterMessage;
    TrackFrame                           trackFrame;
    GroupedFrameMessage                  groupedFrameMessage;
    ChannelStatusFrame                   channelStatusFrame;
    TrackMessage                         trackMessage;
    SatelliteReport                      satelliteReport;
    SensorMessage                        sensorMessage;

    /// <summary>
    /// Set when the frame sequence breaks. While it is set, every frame except PositionFrame and
    /// SensorMessage is ignored, and the next PositionFrame clears it.
    /// </summary>
    bool                                 dataMarker;
    IReceiverInfo                        receiver;
    /// <summary>
    /// Stays null until Configure runs, and OnDataReceived drops every frame while it is null.
    /// </summary>
    ReceiverCapabilityFlags              capabilities;
    /// <summary>
    /// Heading from the last epoch that had velocity data. It feeds the next heading calculation
    /// and is cleared by Reset.
    /// </summary>
    Heading                              prevHeading = null;

    /// <summary>
    /// True only when bit 2 of the position frame's Kind is set and at least one track point has
    /// the tested Column bit. Otherwise, including when either frame is missing, it is false.
    /// </summary>
    bool SolutionWasDiffCorrected
    {
        get
        {
            if (trackFrame == null || trackFrame.Track == null || positionFrame == null)
                return false;
            foreach (var point in trackFrame.Track.Points)
                if ((point.Column & BitReader.bas(46)) == BitReader.bas(46) &&
                    (positionFrame.Data.Kind & 2) == 2)
                    return true;
            return false;
        }
    }

    #region constructor

    /// <summary>
    /// Starts with an empty frame cache, no capabilities and no previous heading, so nothing is
    /// processed before Configure.
    /// </summary>
    public ReceiverDataFactory(GNSSDataFactoryStateData receiverStateData)
	{
        this.receiverStateData = receiverStateData;
        ResetCachedReceivedData();
        dataMarker = false;
        capabilities = null;
        prevHeading = null;
    }

	#endregion constructor

	/// <summary>
	/// Each case accepts its frame only when every earlier frame in the sequence is present and no
	/// later one is. The order is PositionFrame, TrackFrame, TimeFrame, PositionMessage,
	/// CountersMessage, ChannelReport, StatusReport, CounterMessage, ChannelStatusFrame,
	/// GroupedFrameMessage, and then TrackMessage and SatelliteReport in either order.
	/// </summary>
	public override void OnDataReceived(IReceivedMessage receivedData)
	{
        if (capabilities == null)
            return;
		switch (receivedData.Id)
		{
		case FrameId.PositionFrame:
			// A PositionFrame starts a new epoch. If anything from the previous epoch is cached,
			// or the receiver does not support input messages, the previous epoch is processed
			// first.
			if (positionFrame != null ||
				trackFrame != null ||
				timeFrame != null ||
				positionMessage != null ||
				countersMessage != null ||
				channelReport != null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null ||
				!capabilities.SupportsInputMessages)
			{
				ProcessData();
			}
			else
			{
				// With nothing cached, the epoch start only clears state and publishes empty
				// tracking and position results.
				ResetEpochOfReceivedData();
			}
			// Clearing the marker here makes PositionFrame the only way to recover from a broken
			// sequence.
			dataMarker = false;
			// This assignment must come after ProcessData, because processing ends by clearing the
			// cache.
			positionFrame = (PositionFrame)receivedData;
			break;
		case FrameId.TrackFrame:
			if (dataMarker)
				break;
			// The previous frame must be present and this or any later frame absent. Otherwise the
			// whole epoch is dropped.
			if (positionFrame == null ||
				trackFrame != null ||
				timeFrame != null ||
				positionMessage != null ||
				countersMessage != null ||
				channelReport != null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				// Marking before the reset keeps the remaining frames of this broken epoch from
				// starting a partial new sequence.
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug("Invalid epoch sequence at NAV_SVINFO: Too many packets of certain types after NAV_SVINFO (GROUP_B before or after NAV_SVINFO).");
				ResetEpochOfReceivedData();
				return;
			}
			trackFrame = (TrackFrame)receivedData;
			break;
		case FrameId.TimeFrame:
			if (dataMarker)
				break;
			if (positionFrame == null ||
				trackFrame == null ||
				timeFrame != null ||
				positionMessage != null ||
				countersMessage != null ||
				channelReport != null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14941));
				ResetEpochOfReceivedData();
				return;
			}
			timeFrame = (TimeFrame)receivedData;
			break;
		case FrameId.PositionMessage:
			if (dataMarker)
				break;
			if (positionFrame == null ||
				trackFrame == null ||
				timeFrame == null ||
				positionMessage != null ||
				countersMessage != null ||
				channelReport != null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(15352));
				ResetEpochOfReceivedData();
				return;
			}
			positionMessage = (PositionMessage)receivedData;
			break;
		case FrameId.CountersMessage:
			if (dataMarker)
				break;
			if (positionFrame == null ||
				trackFrame == null ||
				timeFrame == null ||
				positionMessage == null ||
				countersMessage != null ||
				channelReport != null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug("Invalid epoch sequence at NAV_DOP: Too many packets of certain types after NAV_DOP (GROUP_B before NAV_DOP).");
				ResetEpochOfReceivedData();
				return;
			}
			countersMessage = (CountersMessage)receivedData;
			break;
		case FrameId.ChannelReport:
			if (dataMarker)
				break;
			if (positionFrame == null ||
				trackFrame == null ||
				timeFrame == null ||
				positionMessage == null ||
				countersMessage == null ||
				channelReport != null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug("Invalid epoch sequence at NAV_POSECEF: Too many packets of certain types after NAV_VELNED (GROUP_B before or after NAV_VELNED).");
				ResetEpochOfReceivedData();
				return;
			}
			channelReport = (ChannelReport)receivedData;
			break;
		case FrameId.StatusReport:
			if (dataMarker)
				break;
			if (positionFrame == null ||
				trackFrame == null ||
				timeFrame == null ||
				positionMessage == null ||
				countersMessage == null ||
				channelReport == null ||
				statusReport != null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14729));
				ResetEpochOfReceivedData();
				return;
			}
			statusReport = (StatusReport)receivedData;
			break;
		case FrameId.CounterMessage:
			if (dataMarker)
				break;
			if (positionFrame == null ||
				trackFrame == null ||
				timeFrame == null ||
				positionMessage == null ||
				countersMessage == null ||
				channelReport == null ||
				statusReport == null ||
				counterMessage != null ||
				channelStatusFrame != null ||
				groupedFrameMessage != null)
			{
				dataMarker = true;
				Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14819));
				ResetEpochOfReceivedData();
				return;
			}
			counterMessage = (CounterMessage)receivedData;
			break;
        case FrameId.ChannelStatusFrame:
            if (dataMarker)
                break;
            if (positionFrame == null ||
                trackFrame == null ||
                timeFrame == null ||
                positionMessage == null ||
                countersMessage == null ||
                channelReport == null ||
                statusReport == null ||
                counterMessage == null ||
                channelStatusFrame != null ||
                groupedFrameMessage != null)
            {
                dataMarker = true;
                Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14111));
                ResetEpochOfReceivedData();
                return;
            }
            channelStatusFrame = (ChannelStatusFrame)receivedData;
            break;
        case FrameId.GroupedFrameMessage:
            if (dataMarker)
                break;
            if (positionFrame == null ||
                trackFrame == null ||
                timeFrame == null ||
                positionMessage == null ||
                countersMessage == null ||
                channelReport == null ||
                statusReport == null ||
                counterMessage == null ||
                channelStatusFrame == null ||
                groupedFrameMessage != null)
            {
                dataMarker = true;
                Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14520));
                ResetEpochOfReceivedData();
                return;
            }
            groupedFrameMessage = (GroupedFrameMessage)receivedData;
            break;
        case FrameId.TrackMessage:
            if (dataMarker)
                break;
            // Here the GroupedFrameMessage is required only when input messages are supported. A
            // receiver without them can go straight from ChannelStatusFrame to this frame.
            if (positionFrame == null ||
                trackFrame == null ||
                timeFrame == null ||
                positionMessage == null ||
                countersMessage == null ||
                channelReport == null ||
                statusReport == null ||
                counterMessage == null ||
                channelStatusFrame == null ||
                (groupedFrameMessage == null && capabilities.SupportsInputMessages) ||
                trackMessage != null)
            {
                dataMarker = true;
                Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14194));
                ResetEpochOfReceivedData();
                return;
            }
            trackMessage = (TrackMessage)receivedData;
            break;
        case FrameId.SatelliteReport:
            if (dataMarker)
                break;
            if (positionFrame == null ||
                trackFrame == null ||
                timeFrame == null ||
                positionMessage == null ||
                countersMessage == null ||
                channelReport == null ||
                statusReport == null ||
                counterMessage == null ||
                channelStatusFrame == null ||
                (groupedFrameMessage == null && capabilities.SupportsInputMessages) ||
                satelliteReport != null)
            {
                dataMarker = true;
                Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(14288));
                ResetEpochOfReceivedData();
                return;
            }
            satelliteReport = (SatelliteReport)receivedData;
            break;
        case FrameId.SensorMessage:
            // Accepted at any point, even while the marker is set, and replaces any earlier cached
            // SensorMessage.
            sensorMessage = (SensorMessage)receivedData;
            break;
		}
	}

	#region Device.IFactory

    /// <summary>
    /// Stores the receiver info used by accuracy adjustment, enables frame handling, and publishes
    /// an initial hardware status and an empty tracking state. Calling it again republishes the
    /// hardware status only if that status compares unequal to the stored one.
    /// </summary>
    public void Configure(IReceiverInfo info, ReceiverCapabilityFlags data)
	{
        receiver = info;
        capabilities = data;
        IHardwareStatus h = new HardwareStatus();
        h.ExternalAntenna = true;
        h.AntennaConnected = true;
        h.PowerPercent = BitReader.bav(1);
        HandleHardwareStatus(h);

        HandleTrackingState(new TrackingState());
	}

	/// <summary>
	/// Clears only the sequence marker and heading history. Cached frames stay until the next epoch
	/// boundary or reset.
	/// </summary>
	public override void Reset()
	{
        dataMarker = false;
        prevHeading = null;
	}

	#endregion Device.IFactory

	#region processors

	/// <summary>
	/// Order matters. Week time is stored first, because ProcessWeekNumberAndTimeOfWeek reads it
	/// back. Tracking state is stored before the position solution and SBAS status, because both
	/// read it from the shared state. An epoch without valid week time is discarded entirely.
	/// </summary>
	void ProcessData()
	{
		if (ProcessWeekTime())
		{
			ProcessTrackingState();
			ProcessPositionSolution();
			ProcessRTCData();
			ProcessSBASStatus();
			ResetCachedReceivedData();
		}
		else
		{
			ResetEpochOfReceivedData();
		}
	}

	bool ProcessWeekTime()
	{
		// Requires bits 4 and the masked bit in Kind and a nonzero Version. Any other combination
		// rejects the epoch.
		if (positionFrame == null ||
			(positionFrame.Data.Kind & 4) != 4 ||
			(positionFrame.Data.Kind & BitReader.bas(25)) != BitReader.bas(25) ||
			positionFrame.Data.Version == 0)
		{
			Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(13879));
			return false;
		}

		// An Offset of 0 or -1 also rejects the epoch. A valid Offset is narrowed to ushort for
		// GPSDateTime.
		if (positionFrame.Data.Offset == -1 || positionFrame.Data.Offset == 0)
		{
			Log.Instance<ReceiverDataFactory>(this).Debug(ResourceText.bao(13946));
			return false;
		}

		WeekTime wt = new WeekTime(new GPSDateTime((ushort) positionFrame.Data.Offset, positionFrame.Data.Serial, GetWeekNumber()));
		HandleWeekTime(wt);
		return true;
	}

	/// <summary>
	/// Builds a fresh tracking state from the track frame's points. Each point whose Row maps to a
	/// valid SVID becomes one satellite, and points with invalid IDs are skipped.
	/// </summary>
	void ProcessTrackingState()
	{
		if (trackFrame == null)
			return;
		var state = new TrackingState();
		SatelliteDetails sat = null;
		SVBandDetails band = null;
		var multibandAvailable = false;
		foreach (var point in trackFrame.Track.Points)
		{
			SVID id = SVID.GetFromUBXPRN(point.Row);
			if (!id.IsValid)
				continue;
			sat = new SatelliteDetails(id);
			// Bearing and Roll are both scaled by the same factor to give azimuth and elevation.
			sat.Azimuth = point.Bearing * BitReader.bav(2);
			sat.Elevation = point.Roll * BitReader.bav(2);
			sat.EphemerisAvailable = (point.Column & BitReader.bas(25)) == BitReader.bas(25) ? true : false;
			sat.IsDisabled = (point.Column & BitReader.bas(39)) == BitReader.bas(39) ? true : false;
			sat.IsDisabled = (point.Column & BitReader.bas(39)) == BitReader.bas(39) ? true : false;
			sat.IsUsed = (point.Column & 1) == 1 ? true : false;
			// Bit 2 of Column is recorded per point and attached to that satellite's band.
			multibandAvailable = (point.Column & 2) == 2 ? true : false;
			// One band is chosen per constellation: L1C for GPS, SBAS and QZS, G1 for GLN, E1 for
			// GAL and B1 for BDS. A Yaw of 0, or any other system, leaves the satellite without a
			// band, but it is still added.
			switch (sat.ID.System)
			{
				case GNSSType.GPS:
				case GNSSType.SBAS:
				case GNSSType.QZS:
					if (point.Yaw != 0)
					{
						band = new SVBandDetails(point.Yaw, true, multibandAvailable);
						sat.SetBand(SVBandType.L1C, band);
					}
					break;
				case GNSSType.GLN:
					if (point.Yaw != 0)
					{
						band = new SVBandDetails(point.Yaw, true, multibandAvailable);
						sat.SetBand(SVBandType.G1, band);
					}
					break;
				case GNSSType.GAL:
					if (point.Yaw != 0)
					{
						band = new SVBandDetails(point.Yaw, true, multibandAvailable);
						sat.SetBand(SVBandType.E1, band);
					}
					break;
				case GNSSType.BDS:
					if (point.Yaw != 0)
					{
						band = new SVBandDetails(point.Yaw, true, multibandAvailable);
						sat.SetBand(SVBandType.B1, band);
					}
					break;
				default:
					break;
			}
			state.SetDetails(sat);
		}
		HandleTrackingState(state);
	}

    void ProcessPositionSolution()
    {
        // ProcessAugmentation must run before ProcessRawAccuracy, because the accuracy adjustment
        // reads ps.Augmentation. Each step leaves its fields unset when its source frame is
        // missing.
        PositionSolution ps = new PositionSolution();
        ProcessSolutionModeType(ps);
        ProcessClockError(ps);
        ProcessWeekNumberAndTimeOfWeek(ps);
        ProcessSatUsedInSolution(ps);
        ProcessDOPInfo(ps);
        ProcessPosition(ps);
        ProcessVelocity(ps);
        ProcessAugmentation(ps);
        ProcessRawAccuracy(ps);

        HandlePositionSolution(ps);

        return;
    }

    void ProcessSolutionModeType(PositionSolution ps)
    {
        if (null == positionFrame)
            return;
        // Dead-reckoning-only is reported as no fix. GNSS-plus-dead-reckoning is reported as a 2D
        // position, and unknown modes fall back to None.
        switch ((PositionFrame.PositionMode) positionFrame.Data.Version)
        {
            case PositionFrame.PositionMode.NoFix:
                ps.SolutionMode = PositionSolutionModeType.None;
                return;
            case PositionFrame.PositionMode.DeadReckoningOnly:
                ps.SolutionMode = PositionSolutionModeType.None;
                return;
            case PositionFrame.PositionMode.Fix2D:
            case PositionFrame.PositionMode.GnssDeadReckoning:
                ps.SolutionMode = PositionSolutionModeType.Position2D;
                return;
            case PositionFrame.PositionMode.Fix3D:
                ps.SolutionMode = PositionSolutionModeType.Position3D;
                return;
            case PositionFrame.PositionMode.TimeOnly:
                ps.SolutionMode = PositionSolutionModeType.ClockOnly;
                return;
            default:
                ps.SolutionMode = PositionSolutionModeType.None;
                return;
        }
    }

    void ProcessClockError(PositionSolution ps)
    {
        if (null == counterMessage)
            return;
        ps.Clock = new Clock(counterMessage.Record.Delta, counterMessage.Record.Baseline);
    }

    /// <summary>
    /// The week comes from the WeekTime stored earlier in this epoch, and the time of week comes
    /// from PositionMessage.Sequence. positionFrame cannot be null here, because ProcessWeekTime
    /// already required it.
    /// </summary>
    void ProcessWeekNumberAndTimeOfWeek(PositionSolution ps)
    {
        if (null == positionMessage)
            return;

        if ((positionFrame.Data.Kind & 4) == 4 &&
            receiverStateData.WeekTime != null)
        {
            ps.WeekTime = new GPSDateTime(receiverStateData.WeekTime.DateTime.Week, positionMessage.Position.Sequence);
        }
    }

    /// <summary>
    /// Lists the IDs that the just-published tracking state marks as used. If none are used, the
    /// array is empty, and if there is no tracking state, the field is left unset.
    /// </summary>
    void ProcessSatUsedInSolution(PositionSolution ps)
    {
        ITrackingState ts = receiverStateData.TrackingState;
        if (ts == null)
            return;
        var usedSats = new List<SVID>();
        foreach (var sat in ts)
        {
            if (sat.IsUsed)
                usedSats.Add(sat.ID);
        }
        ps.Satellites = usedSats.ToArray();
    }

    void ProcessDOPInfo(PositionSolution ps)
    {
        if (null == countersMessage)
            return;
        // All four DOP values use the same divisor applied to different raw counters.
        DOPInfo dop = new DOPInfo();
        dop.PDOP = (double) countersMessage.Counters.Offset / BitReader.bav(3);
        dop.TDOP = (double) countersMessage.Counters.Scale / BitReader.bav(3);
        dop.VDOP = (double) countersMessage.Counters.Bias / BitReader.bav(3);
        dop.HDOP = (double) countersMessage.Counters.Limit / BitReader.bav(3);
        ps.DOPInfo = dop;
    }

    void ProcessPosition(PositionSolution ps)
    {
        if (null == positionMessage)
            return;
        // Latitude and longitude are divided by one factor and multiplied by another. Height uses
        // its own divisor.
        double latitude = ((double) positionMessage.Position.Latitude / BitReader.bav(4)) * BitReader.bav(2),
            longitude = ((double) positionMessage.Position.Longitude / BitReader.bav(4)) * BitReader.bav(2),
            height = (double) positionMessage.Position.Altitude / BitReader.bav(5);
        ps.Position = new Position3D(latitude, longitude, height, true);
    }

    void ProcessVelocity(PositionSolution ps)
    {
        if (null == channelReport)
            return;
        double nVel = (double) channelReport.Data.Start / BitReader.bav(3);
        double eVel = (double) channelReport.Data.Stop / BitReader.bav(3);
        double vVel = (double) channelReport.Data.Step / BitReader.bav(3);

        // Horizontal speed is the vector sum of north and east. For example, north 3 and east 4
        // give 5. Velocity3D is ordered east, north, vertical.
        ps.Velocity2D = new Axis2D(Math.Sqrt(nVel * nVel + eVel * eVel), vVel);
        ps.Velocity3D = new Axis3D(eVel, nVel, vVel);
        // The heading is computed from the previous heading. It is only updated in epochs that
        // carry a ChannelReport, so the history skips epochs without one.
        ps.Heading = GNSSAlgorithms.CalculateHeading(ps.Velocity3D, prevHeading);
        prevHeading = ps.Heading;
    }

    void ProcessRawAccuracy(PositionSolution ps)
    {
        if (null == positionMessage)
            return;
        // Status and Quality become the raw horizontal and vertical accuracy. CEA is the
        // receiver-adjusted form of the same values.
        ps.RawCEA = new Axis2D(positionMessage.Position.Status / BitReader.bav(6), positionMessage.Position.Quality / BitReader.bav(6));
        ps.CEA = AdjustAccuracyByReceiver(ps.RawCEA, ps);
    }

    /// <summary>
    /// Picks scale factors by the upper-cased device ID and the augmentation already set on ps.
    /// receiver is assigned by Configure, which also enables frame handling. IDs outside both
    /// groups skip scaling and only get the final vertical floor.
    /// </summary>
    Axis2D AdjustAccuracyByReceiver(Axis2D rawAccuracy, PositionSolution ps)
    {
        var id = receiver.DeviceID.ToUpperInvariant();
        if (id == ResourceText.bao(16005) ||
            id == ResourceText.bao(15338) ||
            id == ResourceText.bao(16028))
        {
            // In stand-alone mode the horizontal accuracy is scaled and then raised to at least a
            // fixed minimum. The vertical accuracy is scaled and offset.
            if (ps.Augmentation.Solution == SolutionType.Stand_Alone)
            {
                rawAccuracy.Horizontal = Math.Max(rawAccuracy.Horizontal * BitReader.bav(7), BitReader.bav(8));
                rawAccuracy.Vertical = rawAccuracy.Vertical * BitReader.bav(9) + BitReader.bav(10);
            }
            else if (ps.Augmentation.Source == SourceType.SBAS &&
                     SolutionWasDiffCorrected)
            {
                rawAccuracy.Horizontal *= BitReader.bav(11);
                rawAccuracy.Vertical *= BitReader.bav(12);
            }
            else
            {
                rawAccuracy.Horizontal *= BitReader.bav(13);
                rawAccuracy.Vertical *= BitReader.bav(14);
            }
        }
        else if (id == ResourceText.bao(15976) ||
                 id == ResourceText.bao(15968))
        {
            if (ps.Augmentation.Solution == SolutionType.Stand_Alone)
            {
                rawAccuracy.Horizontal = Math.Max(rawAccuracy.Horizontal * BitReader.bav(15), BitReader.bav(8));
                rawAccuracy.Vertical *= BitReader.bav(16);
            }
            else if (ps.Augmentation.Source == SourceType.SBAS)
            {
                rawAccuracy.Horizontal *= BitReader.bav(17);
                rawAccuracy.Vertical *= BitReader.bav(18);
            }
            else
            {
                rawAccuracy.Horizontal *= BitReader.bav(19);
                rawAccuracy.Vertical *= BitReader.bav(15);
            }
        }
        // For every receiver, the vertical accuracy is made at least a fixed multiple of the
        // horizontal accuracy.
        rawAccuracy.Vertical = Math.Max(rawAccuracy.Vertical, rawAccuracy.Horizontal * BitReader.bav(20));
        return rawAccuracy;
    }

    /// <summary>
    /// Reports stand-alone unless the position frame and grouped message are both present and Kind
    /// bit 2 is set. The grouped message's mode then chooses between SBAS and beacon DGPS.
    /// </summary>
    void ProcessAugmentation(PositionSolution ps)
    {
        if (positionFrame == null || groupedFrameMessage == null)
        {
            ps.Augmentation = new Augmentation(SolutionType.Stand_Alone, EngineType.NoAugmentation,
                SourceType.NotDefined, OccupationType.Unknown, FrequencyType.Unknown, NetworkType.None, RTXType.None);
            return;
        }

        if ((positionFrame.Data.Kind & 2) != 2)
        {
            ps.Augmentation = new Augmentation(SolutionType.Stand_Alone, EngineType.NoAugmentation,
                SourceType.NotDefined, OccupationType.Unknown, FrequencyType.Unknown, NetworkType.None, RTXType.None);
            return;
        }

        switch ((GroupedFrameMessage.GroupMode) groupedFrameMessage.Group.Flags)
        {
            case GroupedFrameMessage.GroupMode.None:
                // This is the same channel and flag test that ProcessSBASStatus uses, so an SBAS
                // augmentation and a non-empty SBAS status appear together.
                if (channelStatusFrame != null &&
                    channelStatusFrame.Status.Channel != 0 &&
                    (channelStatusFrame.Status.Flags & 2) == 2)
                {
                    ps.Augmentation = new Augmentation(SolutionType.DGPS, EngineType.SBAS,
                        SourceType.SBAS, OccupationType.Unknown, FrequencyType.Unknown, NetworkType.None, RTXType.None);
                    return;
                }
                ps.Augmentation = new Augmentation(SolutionType.Stand_Alone, EngineType.NoAugmentation,
                    SourceType.NotDefined, OccupationType.Unknown, FrequencyType.Unknown, NetworkType.None, RTXType.None);
                return;
            case GroupedFrameMessage.GroupMode.Differential:
                ps.Augmentation = new Augmentation(SolutionType.DGPS, EngineType.NoAugmentation,
                    SourceType.Beacon, OccupationType.Unknown, FrequencyType.Unknown, NetworkType.None, RTXType.None);
                return;
            default:
                ps.Augmentation = new Augmentation(SolutionType.Stand_Alone, EngineType.NoAugmentation,
                    SourceType.NotDefined, OccupationType.Unknown, FrequencyType.Unknown, NetworkType.None, RTXType.None);
                return;
        }
    }

    /// <summary>
    /// With no grouped message, both age and station ID are published as -1.
    /// </summary>
    void ProcessRTCData()
    {
        IRTCStatus rtc = null;
        if (groupedFrameMessage == null)
        {
            rtc = new RTCStatus();
            rtc.RTCAge = -1;
            rtc.StationID = -1;
            HandleRTCStatus(rtc);
            return;
        }

        double age = BitReader.bav(0);
        SVID id = null;
        // Only items with a valid SVID and the tested Slot bit contribute their Code to the sum.
        foreach (var item in groupedFrameMessage.Group.Items)
        {
            id = SVID.GetFromUBXPRN(item.Channel);
            if (id.IsValid && (item.Slot & BitReader.bas(39)) == BitReader.bas(39))
            {
                age += item.Code;
            }
        }
        if (age >= BitReader.bav(0))
        {
            // The sum is divided by the count of all items, not only matching ones, then scaled
            // and truncated. A result at or below the threshold is replaced by a fixed fallback
            // age.
            age = (int) (age / groupedFrameMessage.Group.Items.Count / BitReader.bav(5));
            if (age <= BitReader.bav(0))
            {
                age = BitReader.bav(21);
            }
        }
        rtc = new RTCStatus();
        rtc.RTCAge = (int)age;
        // The station ID is -1 in every path.
        rtc.StationID = -1;

        HandleRTCStatus(rtc);
    }

    /// <summary>
    /// Publishes an empty SBAS status unless the channel status frame has a nonzero channel and
    /// flag bit 2 set.
    /// </summary>
    void ProcessSBASStatus()
    {
        if (groupedFrameMessage == null || channelStatusFrame == null)
        {
            HandleSBASStatus(new RTCStatusSBAS(null));
            return;
        }

        if (channelStatusFrame.Status.Channel == 0 ||
            (channelStatusFrame.Status.Flags & 2) != 2)
        {
            HandleSBASStatus(new RTCStatusSBAS(null));
            return;
        }

        ITrackingState ts = receiverStateData.TrackingState;
        IRTCStatusSBAS sbasStatus;
        // With no entries, every SBAS satellite in the tracking state is reported. Otherwise only
        // the satellites named by valid entry slots are reported, and entries with no tracked
        // match are skipped.
        if (channelStatusFrame.Status.Entries.Count == 0)
        {
            IEnumerable<SatelliteDetails> t = null;
            if (ts != null)
                t = ts.Where(sat => SVID.IsSBASID(sat.ID));
            // Sorted by L1C SNR in descending order. A satellite without an L1C band sorts as 0.
            sbasStatus = new RTCStatusSBAS(t.OrderByDescending(sat => sat.Bands != null && sat.Bands.TryGetValue(SVBandType.L1C, out var band) ? band.SNR : 0).ToArray());
        }
        else 
        {
            List<SatelliteDetails> sbasFromTS = new List<SatelliteDetails>(channelStatusFrame.Status.Entries.Count);
            foreach (var entry in channelStatusFrame.Status.Entries)
            {
                var id = SVID.GetFromUBXPRN(entry.Slot);
                if (id.IsValid)
                {
                    var sats = ts.Where(sat => sat.ID == id);
                    if (sats.Any())
                    {
                        sbasFromTS.Add(sats.First());
                    }
                }    
            }
            sbasStatus = new RTCStatusSBAS(sbasFromTS.OrderByDescending(sat => sat.Bands != null && sat.Bands.TryGetValue(SVBandType.L1C, out var band) ? band.SNR : 0).ToArray());
        }
        HandleSBASStatus(sbasStatus);
    }

    /// <summary>
    /// Uses the status report's Mode when bit 4 of Level is set. Otherwise it returns a fixed
    /// default.
    /// </summary>
    byte GetWeekNumber()
    {
        if (statusReport != null && ((statusReport.Data.Level & 4) == 4))
        {
            return statusReport.Data.Mode;
        }
        return (byte) BitReader.bas(48);
    }

    #endregion processors

    #region method : ResetCachedReceivedData

    /// <summary>
    /// Clears every cached frame but leaves the marker, heading history and shared state untouched.
    /// </summary>
    void ResetCachedReceivedData()
    {
        positionMessage = null;
        timeFrame = null;
        countersMessage = null;
        positionFrame = null;
        channelReport = null;
        statusReport = null;
        counterMessage = null;
        trackFrame = null;
        groupedFrameMessage = null;
        channelStatusFrame = null;
        trackMessage = null;
        satelliteReport = null;
        sensorMessage = null;
    }

	/// <summary>
	/// Besides clearing the cache, it publishes an empty tracking state and position solution, so
	/// listeners do not keep stale results from a dropped epoch.
	/// </summary>
	void ResetEpochOfReceivedData()
	{
        Log.Instance<ReceiverDataFactory>(this).Debug("Resetting epoch of received data");
        ResetCachedReceivedData();
        HandleTrackingState(new TrackingState());
        HandlePositionSolution(new PositionSolution());
	}

    #endregion method : ResetCachedReceivedData

    #region method : StandardEventsHandlers

    /// <summary>
    /// Does nothing without subscribers, not even storing the status. An equal status already
    /// stored is also skipped, so listeners see only changes.
    /// </summary>
    void HandleHardwareStatus(IHardwareStatus hs)
    {
        if (HardwareStatusReceived == null)
            return;

        if (receiverStateData.HardwareStatus != null)
        {
            if (receiverStateData.HardwareStatus.Equals(hs))
                return;
        }

        receiverStateData.HardwareStatus = hs;
        HardwareStatusReceived.Publish(hs);

        Log.Instance<ReceiverDataFactory>(this).DebugFormat("{0}External, power-{1}%, battery low-{2}%, battery dead-{3}%, charging-{4}, highaccuracy-{5}",
                hs.ExternalAntenna ? "yes" : "no",
                hs.PowerPercent,
                hs.BatteryLowPercent,
                hs.BatteryDeadPercent,
                hs.IsCharging ? "yes" : "no",
                hs.HighAccuracyEnabled ? "yes" : "no");
    }

    /// <summary>
    /// Week time, tracking state and position solution are stored and published on every call, with
    /// no equality check.
    /// </summary>
    void HandleWeekTime(IWeekTime wt)
    {
        receiverStateData.WeekTime = wt;
        WeekTimeReceived.Publish(wt);
    }

    void HandleTrackingState(ITrackingState ts)
    {
        receiverStateData.TrackingState = ts;
        TrackingStateReceived.Publish(receiverStateData.TrackingState);
    }

    void HandlePositionSolution(IPositionSolution ps)
    {
        receiverStateData.PositionSolution = ps;
        PositionSolutionReceived.Publish(receiverStateData.PositionSolution);

        if (ps.WeekTime == null)
            Log.Instance<ReceiverDataFactory>(this).Debug("IPositionSolution received: WeekTime is null");
        else
            Log.Instance<ReceiverDataFactory>(this).DebugFormat("IPositionSolution received(week, timeOfWeek, time): {0}, {1}, {2}",
                ps.WeekTime.Week,
                ps.WeekTime.TimeOfWeekMS,
                ps.WeekTime.TimeMS);
    }

    void HandleRTCStatus(IRTCStatus rs)
    {
        // The static Equals also covers a null stored status. The timestamp is set only when the
        // status actually changes.
        if (Equals(rs, receiverStateData.RTCStatus)) return;
        rs.Timestamp = new Timestamp();
        receiverStateData.RTCStatus = rs;
        RTCStatusReceived.Publish(receiverStateData.RTCStatus);
    }

    void HandleSBASStatus(IRTCStatusSBAS ss)
    {
        // Same change-only rule as HandleRTCStatus, so repeated empty SBAS statuses are published
        // once if RTCStatusSBAS equality treats them as equal.
        if (Equals(ss, receiverStateData.SBASStatus)) return;
        ss.Timestamp = new Timestamp();
        receiverStateData.SBASStatus = ss;
        SBASStatusReceived.Publish(receiverStateData.SBASStatus);
    }

    #endregion method : StandardEventsHandlers

    /// <summary>
    /// Compares a satellite's ID with TargetSvid using the SVID == operator.
    /// </summary>
    private sealed class SvidFilter
    {
        public SVID TargetSvid;

        public bool MatchesTarget(SatelliteDetails sat)
        {
            return sat.ID == TargetSvid;
        }
    }
}

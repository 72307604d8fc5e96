/*
 * Converts decoded receiver frames into published hardware status, week time, tracking state,
 * position solutions and correction-service status, and keeps the last published values in a
 * shared state object so that repeats can be dropped. OnDataReceived routes each frame by its
 * numeric frame code to a handler. Most epoch messages are parked in Pending slots. When a message
 * arrives for a slot that is already filled, FlushEpoch publishes everything gathered and
 * ClearEpoch empties the slots. SetReceiverInfo must run before typed messages are accepted, and
 * SetReceiverConfig must run before an epoch that holds channel or sweep data is flushed. Heading
 * and solution type carry over between epochs through LastHeading and LastSolutionType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core.Algorithms;
using Brimeto.GalneNix.GNSS.Core.Constants;
using Brimeto.GalneNix.GNSS.Core.Data;
using Brimeto.GalneNix.GNSS.Core.Data.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.GNSS.System.GNSS.Device;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

/// <summary>
///     Data factory for DCOL messages
/// </summary>
internal sealed class ReceiverDataFactory : GNSSReceivedDataFactoryBase<FrameParser, IBasicDataSource>,
    IReceiverStatusEvents, IEpochDataEvents, IRealtimeStatusEvents
{
    /// <inheritdoc />
    public event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;
    /// <inheritdoc />
    public event ProtectedEventHandler<IWeekTime> WeekTimeReceived;
    /// <inheritdoc />
    public event ProtectedEventHandler<ITrackingState> TrackingStateReceived;
    /// <inheritdoc />
    public event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;
    /// <inheritdoc />
    public event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;
    /// <inheritdoc />
    public event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived
    {
        add { }
        remove { }
    }
    /// <summary>
    /// Raised from OnLongResponse, which combines the service chosen by the latest short response
    /// with the long response's own fields.
    /// </summary>
    public event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniStarStatusReceived;
    /// <inheritdoc />
    public event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;
    /// <summary>
    /// Raised only while there are subscribers, and only when the ITRF epoch status differs from
    /// the stored one.
    /// </summary>
    public event ProtectedEventHandler<IRTCStatusITRFEpoch> ItrfEpochStatusReceived;
    /// <summary>
    /// Each publication carries only the subscription entries that changed, not the merged set kept
    /// in StateData.
    /// </summary>
    public event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RtxSubscriptionsReceived;

    /// <summary>
    /// Shared store of the last published values. Publishers compare against it to skip repeats,
    /// and SetObservationTime reads its WeekTime for the UTC offset.
    /// </summary>
    private GNSSDataFactoryStateData StateData { get; set; }
    /// <summary>
    /// Version frames set Key and antenna status frames set IsNumeric. Resolve() then supplies the
    /// antenna type placed in every RTC status built by FlushEpoch.
    /// </summary>
    private VersionSelector Selector { get; set; }
    private IReceiverInfo ReceiverInfo { get; set; }
    /// <summary>
    /// Read in FlushEpoch to choose between the observation path and the typed-message path. It has
    /// to be set before the first flush that has channel or sweep data.
    /// </summary>
    private ReceiverDataView ReceiverConfig { get; set; }
    /// <summary>
    /// Serves only as a gate: OnTypedMessage drops every typed message while it is null.
    /// </summary>
    private IReceiverCapabilities ReceiverCapabilities { get; set; }
    /// <summary>
    /// Set by each short response and copied into every OmniSTAR status built from a later long
    /// response.
    /// </summary>
    private OmniSTARServiceType OmniStarService { get; set; }
    /// <summary>
    /// Comes from the latest collection frame and is copied into each hardware status.
    /// </summary>
    private bool HighAccuracy { get; set; }
    /// <summary>
    /// Holds the config message while it is turned into a hardware status, and is reset to null
    /// once that status is published.
    /// </summary>
    private ReceiverConfigMessage PendingConfig { get; set; }
    /// <summary>
    /// Latest antenna status frame. Its second flag drives both Selector.IsNumeric and
    /// HardwareStatus.ExternalAntenna.
    /// </summary>
    private StatusFrame AntennaStatus { get; set; }
    /// <summary>
    /// Latest observation message. It is read only on the RTK path of FlushEpoch and is replaced by
    /// OnObservation after a flush.
    /// </summary>
    private ObservationMessage PendingObservation { get; set; }
    /// <summary>
    /// Each of these slots holds at most one message of its kind for the current epoch. Storing a
    /// second message of the same kind first flushes the epoch, and ClearEpoch empties them all.
    /// </summary>
    private ReceiverStatusFrame PendingStatus { get; set; }
    private VectorReport PendingVector { get; set; }
    private PositionFrame PendingPosition { get; set; }
    private QuaternionReport PendingQuaternion { get; set; }
    private ImuReport PendingImu { get; set; }
    private DeviceStatus PendingDevice { get; set; }
    private SensorFrame PendingSensor { get; set; }
    private ChannelTable PendingChannels { get; set; }
    /// <summary>
    /// Collects the parts of a split sweep in arrival order until the part whose index equals the
    /// announced count is added.
    /// </summary>
    private SbasRecordBatch PendingSweep { get; set; }
    /// <summary>
    /// Previous heading, passed to LockHeading so that the heading is held steady across epochs. It
    /// is cleared by the constructor and by Reset.
    /// </summary>
    private Heading LastHeading { get; set; }
    /// <summary>
    /// Solution type of the most recent augmentation. ApplySensorStatus reports an RTC age of -1
    /// while it is zero.
    /// </summary>
    private Augmentation.SolutionType LastSolutionType { get; set; }

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="stateData">State object, used to keep the last published data</param>
    /// <param name="selector">Selector that resolves the antenna type</param>
    public ReceiverDataFactory(GNSSDataFactoryStateData stateData, VersionSelector selector)
    {
        StateData = stateData;
        Selector = selector;
        // No previous heading exists before the first solution, so the first LockHeading call
        // receives null.
        LastHeading = null;
    }

    /// <inheritdoc />
    public override void OnDataReceived(IBasicDataSource receivedData)
    {
        // The frame code picks the handler. Codes above table entry 52 are handled in the first
        // block, and lower codes are handled after it.
        ushort code = (ushort)receivedData.FrameInfo;
        if (code > ConstantTable.Get(52))
        {
            if (code <= ConstantTable.Get(75))
            {
                // Codes are measured from table entry 64: an offset of 0 means a typed message and
                // an offset of 1 means a receiver config message.
                int offset = code - ConstantTable.Get(64);
                if (offset == 0)
                {
                    OnTypedMessage((TypedReceivedMessage)receivedData);
                }
                else if (offset == 1)
                {
                    OnConfigMessage((ReceiverConfigMessage)receivedData);
                }
                else if (code == ConstantTable.Get(75))
                {
                    // Reached only when the code equals table entry 75 exactly. Other codes in
                    // this range that match none of the checks are ignored.
                    OnParsedFrame((FrameParser2)receivedData);
                }
            }
            else if (code == ConstantTable.Get(87))
            {
                OnFrameData((ReceivedFrameData)receivedData);
            }
            else if (code == ConstantTable.Get(173))
            {
                OnResponse((ResponseHandler)receivedData);
            }
            // Every code above table entry 52 ends here, whether it matched a handler or not, so
            // the low-code checks below never see it.
            return;
        }
        // A zero frame code carries nothing to handle.
        if (code == 0)
        {
            return;
        }
        // Codes are measured from table entry 10. An offset of 0 is a version record, 1 is
        // ignored, and 2 is an antenna status frame.
        switch (code - ConstantTable.Get(10))
        {
            case 0:
                OnVersionRecord((FrameDecoder2)receivedData);
                return;
            case 1:
                return;
            case 2:
                OnAntennaStatus((StatusFrame)receivedData);
                return;
        }
        // Only the exact code at table entry 52 reaches the decoded-frame handler, and every other
        // low code is dropped.
        if (code == ConstantTable.Get(52))
        {
            OnDecodedFrame((FrameDecoder3)receivedData);
        }
    }

    /// <summary>
    /// Has to be set before a flush that has channel or sweep data, because FlushEpoch reads
    /// SupportsRtk from it without a null check.
    /// </summary>
    public void SetReceiverConfig(ReceiverDataView config)
    {
        ReceiverConfig = config;
    }

    /// <summary>
    /// Storing the capabilities opens the gate in OnTypedMessage. Publishing an empty TrackingState
    /// lets subscribers start from no satellites.
    /// </summary>
    public void SetReceiverInfo(IReceiverInfo rcvInfo, IReceiverCapabilities rcvCapabilities)
    {
        ReceiverInfo = rcvInfo;
        ReceiverCapabilities = rcvCapabilities;
        PublishTrackingState(new TrackingState());
    }

    /// <inheritdoc />
    public override void Reset()
    {
        // Clears only the carried heading. Pending epoch slots, the solution type and StateData
        // are kept.
        LastHeading = null;
    }

    private void OnVersionRecord(FrameDecoder2 message)
    {
        // The version record's label becomes the selector key that Resolve later uses for the
        // antenna type.
        Selector.Key = message.Record.Label;
    }

    private void OnAntennaStatus(StatusFrame frame)
    {
        AntennaStatus = frame;
        // Both the selector and later hardware statuses read the antenna frame's second flag.
        Selector.IsNumeric = AntennaStatus.Status.HasSecondFlag;
    }

    private void OnDecodedFrame(FrameDecoder3 decoder)
    {
        int kind = (int)decoder.Frame.Kind;
        // Frame kinds 4 and table entry 10 are skipped outright. Only the kind at table entry 13
        // produces output.
        if (kind == 4 || kind == ConstantTable.Get(10))
        {
            return;
        }
        if (kind == ConstantTable.Get(13))
        {
            OnItrfEpochFrame((FrameDecoder3.SensorFrame)decoder.Frame);
        }
    }

    private void OnItrfEpochFrame(FrameDecoder3.SensorFrame frame)
    {
        // Copies the sensor frame's fields one to one into an ITRF epoch status: unit, offset and
        // quality go to frame flag, epoch and plate, and reading, lower and upper go to the three
        // velocities.
        RTCStatusITRFEpoch status = new RTCStatusITRFEpoch();
        status.FrameFlag = (long)frame.Unit;
        status.Epoch = frame.Offset;
        status.TectonicPlate = (long)frame.Quality;
        status.VelocityX = frame.Reading;
        status.VelocityY = frame.Lower;
        status.VelocityZ = frame.Upper;
        PublishItrfEpoch(status);
    }

    private void OnTypedMessage(TypedReceivedMessage message)
    {
        // Typed messages are dropped until SetReceiverInfo has supplied capabilities.
        if (ReceiverCapabilities == null)
        {
            return;
        }
        int id = (int)message.MessageId;
        // Ids above table entry 18 are matched against three fixed ids, and any other high id is
        // ignored.
        if (id > ConstantTable.Get(18))
        {
            if (id == ConstantTable.Get(36))
            {
                OnChannelTable((ChannelTable)message);
            }
            else if (id == ConstantTable.Get(40))
            {
                OnSensor((SensorFrame)message);
            }
            else if (id == ConstantTable.Get(49))
            {
                OnSweepBatch((SweepBatch)message);
            }
            return;
        }
        // Id 0 is ignored, 1 is a receiver status frame and 2 is a vector report.
        switch (id)
        {
            case 0:
                return;
            case 1:
                OnReceiverStatus((ReceiverStatusFrame)message);
                return;
            case 2:
                OnVector((VectorReport)message);
                return;
        }
        // Ids are measured from table entry 11. Offsets 2 and 3 are ignored, and ids with no
        // matching case fall through to the device-status check.
        switch (id - ConstantTable.Get(11))
        {
            case 0:
                OnPosition((PositionFrame)message);
                return;
            case 1:
                OnQuaternion((QuaternionReport)message);
                return;
            case 2:
            case 3:
                return;
            case 4:
                OnImu((ImuReport)message);
                return;
        }
        if (id == ConstantTable.Get(18))
        {
            OnDeviceStatus((DeviceStatus)message);
        }
    }

    private void OnReceiverStatus(ReceiverStatusFrame frame)
    {
        // A second receiver status before a flush marks a new epoch, so the previous epoch is
        // published first. The handlers that follow apply the same rule to their own slot.
        if (PendingStatus != null)
        {
            FlushEpoch();
        }
        PendingStatus = frame;
    }

    private void OnVector(VectorReport report)
    {
        if (PendingVector != null)
        {
            FlushEpoch();
        }
        PendingVector = report;
    }

    private void OnPosition(PositionFrame frame)
    {
        if (PendingPosition != null)
        {
            FlushEpoch();
        }
        PendingPosition = frame;
    }

    private void OnQuaternion(QuaternionReport report)
    {
        if (PendingQuaternion != null)
        {
            FlushEpoch();
        }
        PendingQuaternion = report;
    }

    private void OnImu(ImuReport report)
    {
        if (PendingImu != null)
        {
            FlushEpoch();
        }
        PendingImu = report;
    }

    private void OnDeviceStatus(DeviceStatus status)
    {
        if (PendingDevice != null)
        {
            FlushEpoch();
        }
        PendingDevice = status;
    }

    private void OnSensor(SensorFrame frame)
    {
        if (PendingSensor != null)
        {
            FlushEpoch();
        }
        PendingSensor = frame;
    }

    private void OnChannelTable(ChannelTable table)
    {
        if (PendingChannels != null)
        {
            FlushEpoch();
        }
        PendingChannels = table;
    }

    private void OnSweepBatch(SweepBatch batch)
    {
        // A sweep whose last part has already arrived is complete, so the next part of any sweep
        // publishes the finished epoch first.
        if (PendingSweep != null && PendingSweep.IsSplit)
        {
            FlushEpoch();
        }
        // The header byte packs the part index in its upper bits and the part count in the bits
        // kept by the table mask.
        int index = batch.Header.Kind >> 4;
        int count = batch.Header.Kind & ConstantTable.Get(10);
        // An index beyond the count is malformed. The partly collected sweep is dropped, and the
        // epoch it belonged to is not flushed.
        if (index > count)
        {
            PendingSweep = null;
            return;
        }
        // Later parts are ignored when the first part was never seen, so a sweep is never
        // assembled from its middle.
        if (index > 1 && PendingSweep == null)
        {
            return;
        }
        // Only index 1 can start a sweep. An index of 0 or 1 arriving while a sweep is already in
        // progress is discarded.
        bool isFirst = index == 1 && PendingSweep == null;
        if (!isFirst && index <= 1)
        {
            return;
        }
        // Worked example with a count of 3: parts 1, 2 and 3 are appended in order, and IsSplit
        // becomes true after part 3. The next part then triggers FlushEpoch, which publishes the
        // three-part sweep.
        if (PendingSweep == null)
        {
            PendingSweep = new SbasRecordBatch();
            PendingSweep.Records = new List<SweepBatch>(count);
        }
        PendingSweep.Records.Add(batch);
        PendingSweep.IsSplit = index == count;
    }

    /// <summary>
    ///     Publishes everything collected for the current epoch and clears the cache
    /// </summary>
    private void FlushEpoch()
    {
        // Week time is published before anything else so that SetObservationTime, later in this
        // flush, can take its UTC offset from the week time just stored.
        if (PendingDevice != null)
        {
            IWeekTime weekTime = null;
            ParseWeekTime(ref weekTime);
            if (weekTime != null)
            {
                PublishWeekTime(weekTime);
            }
        }
        IRTCStatus rtcStatus = new RTCStatus();
        // A new RTC status is built for every flush, and its antenna type comes from whatever the
        // version and antenna frames have set so far.
        rtcStatus.AntennaType = Selector.Resolve();
        // With neither channel nor sweep data, only the RTC status is published. Any other pending
        // messages are discarded by ClearEpoch without producing a position.
        if (PendingChannels == null && PendingSweep == null)
        {
            ApplySensorStatus(rtcStatus);
            PublishRtcStatus(rtcStatus);
            ClearEpoch();
            return;
        }
        ITrackingState trackingState = null;
        IRTCStatusSBAS sbasStatus = null;
        ParseChannelTable(ref trackingState, ref sbasStatus);
        // When both a channel table and a sweep are pending, the sweep's tracking state and SBAS
        // status replace those built from the channel table.
        ParseSweep(ref trackingState, ref sbasStatus);
        if (trackingState != null)
        {
            PublishTrackingState(trackingState);
        }
        // RTK-capable receivers take their position from the observation message. The
        // typed-message path below is used only otherwise.
        if (ReceiverConfig.SupportsRtk)
        {
            if (PendingObservation != null)
            {
                IPositionSolution pos = new PositionSolution();
                SetObservationTime(pos, PendingObservation);
                SetObservationMode(pos, PendingObservation);
                SetObservationPosition(pos, PendingObservation);
                SetObservationDop(pos, PendingObservation);
                SetObservationSatellites(pos, PendingObservation);
                SetObservationAugmentation(pos, PendingObservation);
                SetObservationQaqc(pos, PendingObservation);
                PublishPositionSolution(pos);
            }
        }
        else if (PendingStatus != null && PendingVector != null && PendingPosition != null
                 && PendingQuaternion != null && PendingImu != null && PendingSensor != null)
        {
            // On the typed-message path a solution is built only when all six typed messages
            // arrived. If any is missing, no position is published and ClearEpoch discards the
            // rest.
            MinimalGNSSDataFactoryStateData state = StateData;
            IPositionSolution pos = new PositionSolution();
            SetSolutionTime(pos);
            SetSolutionMode(pos);
            SetPosition(pos);
            SetVelocity(pos);
            SetDop(pos);
            SetUsedSatellites(trackingState ?? state.TrackingState, pos);
            // SetAugmentation updates LastSolutionType before ApplySensorStatus runs below, so the
            // RTC age reflects this epoch's solution type.
            SetAugmentation(pos);
            SetQaqc(pos);
            PublishPositionSolution(pos);
        }
        // ApplySensorStatus runs after the position is built so that it sees the solution type set
        // during this flush. If no position was built, it sees the previous epoch's type.
        ApplySensorStatus(rtcStatus);
        PublishRtcStatus(rtcStatus);
        // The SBAS status is published only when channel or sweep parsing produced one.
        if (sbasStatus != null)
        {
            PublishSbasStatus(sbasStatus);
        }
        ClearEpoch();
    }

    /// <summary>
    /// Empties every typed and sweep slot so that the next message of any kind starts a new epoch
    /// without triggering another flush.
    /// </summary>
    private void ClearEpoch()
    {
        PendingStatus = null;
        PendingVector = null;
        PendingPosition = null;
        PendingQuaternion = null;
        PendingImu = null;
        PendingDevice = null;
        PendingSensor = null;
        PendingChannels = null;
        PendingSweep = null;
    }

    private void ParseWeekTime(ref IWeekTime weekTime)
    {
        if (PendingDevice == null)
        {
            return;
        }
        // A zero code in the device data yields no week time. The event is logged at debug level
        // and nothing is published.
        if (PendingDevice.Data.Code == 0)
        {
            Log.Instance<ReceiverDataFactory>(this).Debug(StringTable.GetString2(31241));
            return;
        }
        GPSDateTime gpst = new GPSDateTime(PendingDevice.Data.Code, PendingDevice.Data.Serial, PendingDevice.Data.Revision);
        weekTime = new WeekTime(gpst);
    }

    /// <summary>
    /// Builds a fresh tracking state from every channel record and collects the SBAS satellites
    /// into an SBAS status. It leaves both outputs untouched when no channel table is pending.
    /// </summary>
    private void ParseChannelTable(ref ITrackingState trackingState, ref IRTCStatusSBAS sbasStatus)
    {
        if (PendingChannels == null)
        {
            return;
        }
        List<SatelliteDetails> sbasSatellites = new List<SatelliteDetails>();
        trackingState = new TrackingState();
        foreach (ChannelTable.ChannelRecord record in PendingChannels.Records)
        {
            try
            {
                SatelliteDetails satellite = new SatelliteDetails(new SVID(record.Id,
                    ReceiverPortLookup.MapGroupToGnssType((ReceiverPortLookup.ReceiverGroup)record.Channel)));
                // Elevation and azimuth are raw record values multiplied by the same scale factor
                // from the table.
                satellite.Elevation = record.Offset * ConstantTable.GetDouble(2);
                satellite.Azimuth = record.Length * ConstantTable.GetDouble(2);
                // A satellite counts as used only when every bit of the mask is set in Group. Both
                // base-tracking flags are tested the same way with their own masks.
                satellite.IsUsed = (record.Group & ConstantTable.Get(64)) == ConstantTable.Get(64);
                bool firstAtBase = (record.Group & ConstantTable.Get(18)) == ConstantTable.Get(18);
                bool secondAtBase = (record.Group & ConstantTable.Get(34)) == ConstantTable.Get(34);
                // The GNSS system chooses which band types the three SNR fields fill. Systems 1, 2
                // and 5 share bands 1 to 3, system 3 uses bands 4 to 6, systems 4 and 6 use
                // table-valued bands, and any other system gets no band.
                switch ((int)satellite.ID.System - 1)
                {
                    case 0:
                    case 1:
                    case 4:
                        AddBand(satellite, record.Priority, 1, firstAtBase);
                        AddBand(satellite, record.Level, 2, secondAtBase);
                        AddBand(satellite, record.Code, 3, false);
                        break;
                    case 2:
                        AddBand(satellite, record.Priority, 4, firstAtBase);
                        AddBand(satellite, record.Level, 5, secondAtBase);
                        AddBand(satellite, record.Code, 6, false);
                        break;
                    case 3:
                        AddBand(satellite, record.Priority, ConstantTable.Get(10), firstAtBase);
                        AddBand(satellite, record.Level, ConstantTable.Get(4), firstAtBase);
                        AddBand(satellite, record.Code, ConstantTable.Get(11), false);
                        break;
                    case 5:
                        AddBand(satellite, record.Priority, ConstantTable.Get(14), firstAtBase);
                        AddBand(satellite, record.Level, ConstantTable.Get(15), secondAtBase);
                        AddBand(satellite, record.Code, ConstantTable.Get(16), false);
                        break;
                }
                // The satellite is stored before the SBAS check, so every record that parses ends
                // up in the tracking state.
                trackingState.SetDetails(satellite);
                // SBAS ids qualify directly unless the satellite's system is 5. For system 5, Slot
                // bit 4 must also be set.
                if (SVID.IsSBASID(satellite.ID)
                    && ((int)satellite.ID.System != 5 || (record.Slot & 4) == 4))
                {
                    sbasSatellites.Add(satellite);
                }
            }
            catch (Exception ex)
            {
                // A record that throws is logged and skipped. The remaining records are still
                // processed.
                Log.Instance<ReceiverDataFactory>(this).Error(ex.Message, ex);
            }
        }
        // SBAS satellites are ordered strongest first by first-band SNR; a satellite with no first
        // band is ordered as if its SNR were zero.
        sbasStatus = new RTCStatusSBAS(sbasSatellites.OrderByDescending(v => FirstBandSnr(v)).ToArray());
    }

    /// <summary>
    /// Merges all collected sweep parts into one new tracking state and one SBAS list. The results
    /// overwrite any produced from a channel table in the same flush.
    /// </summary>
    private void ParseSweep(ref ITrackingState trackingState, ref IRTCStatusSBAS sbasStatus)
    {
        if (PendingSweep == null)
        {
            return;
        }
        List<SatelliteDetails> sbasSatellites = new List<SatelliteDetails>();
        trackingState = new TrackingState();
        foreach (SweepBatch batch in PendingSweep.Records)
        {
            ParseSweepBatch(trackingState, batch, sbasSatellites);
        }
        sbasStatus = new RTCStatusSBAS(sbasSatellites.OrderByDescending(v => FirstBandSnr(v)).ToArray());
    }

    /// <summary>
    /// A null argument means nothing to add, and the method returns without touching the tracking
    /// state.
    /// </summary>
    private void ParseSweepBatch(ITrackingState trackingState, SweepBatch batch, List<SatelliteDetails> sbasSatellites)
    {
        if (trackingState == null || batch == null || sbasSatellites == null)
        {
            return;
        }
        foreach (SweepBatch.SweepRecord record in batch.Header.Items)
        {
            try
            {
                SatelliteDetails satellite = new SatelliteDetails(new SVID(record.Id,
                    ReceiverPortLookup.MapGroupToGnssType((ReceiverPortLookup.ReceiverGroup)record.Channel)));
                satellite.Elevation = record.Offset * ConstantTable.GetDouble(2);
                satellite.Azimuth = record.Length * ConstantTable.GetDouble(2);
                satellite.IsUsed = (record.Group & ConstantTable.Get(64)) == ConstantTable.Get(64);
                bool firstAtBase = (record.Group & ConstantTable.Get(18)) == ConstantTable.Get(18);
                bool secondAtBase = (record.Group & ConstantTable.Get(34)) == ConstantTable.Get(34);
                switch ((int)satellite.ID.System - 1)
                {
                    case 0:
                    case 1:
                    case 4:
                        AddBand(satellite, record.Priority, 1, firstAtBase);
                        AddBand(satellite, record.Level, 2, secondAtBase);
                        AddBand(satellite, record.Code, 3, false);
                        break;
                    case 2:
                        AddBand(satellite, record.Priority, 4, firstAtBase);
                        AddBand(satellite, record.Level, 5, secondAtBase);
                        AddBand(satellite, record.Code, 6, false);
                        break;
                    case 3:
                        AddBand(satellite, record.Priority, ConstantTable.Get(10), firstAtBase);
                        AddBand(satellite, record.Level, ConstantTable.Get(4), secondAtBase);
                        // For system 4 the third SNR field goes to one of two bands chosen by
                        // Slot, with bit 2 winning over bit 4. If neither bit is set, that field
                        // is not stored.
                        if ((record.Slot & 2) == 2)
                        {
                            AddBand(satellite, record.Code, ConstantTable.Get(11), false);
                        }
                        else if ((record.Slot & 4) == 4)
                        {
                            AddBand(satellite, record.Code, ConstantTable.Get(12), false);
                        }
                        break;
                    case 5:
                        AddBand(satellite, record.Priority, ConstantTable.Get(14), firstAtBase);
                        AddBand(satellite, record.Level, ConstantTable.Get(15), secondAtBase);
                        AddBand(satellite, record.Code, ConstantTable.Get(16), false);
                        break;
                }
                trackingState.SetDetails(satellite);
                if (SVID.IsSBASID(satellite.ID)
                    && ((int)satellite.ID.System != 5 || (record.Slot & 4) == 4))
                {
                    sbasSatellites.Add(satellite);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<ReceiverDataFactory>(this).Error(ex.Message, ex);
            }
        }
    }

    private static double FirstBandSnr(SatelliteDetails satellite)
    {
        // Bands stays null when no reading of the satellite made a band.
        SVBandDetails band;
        // A missing first band yields 0, so such satellites sort after every satellite with a
        // positive first-band SNR.
        return satellite.Bands != null && satellite.Bands.TryGetValue((SVBandType)1, out band) ? band.SNR : 0;
    }

    /// <summary>
    /// A raw SNR of zero means the signal is not tracked, and no band is added. Otherwise the SNR
    /// is scaled by a table divisor and the band is marked as tracking.
    /// </summary>
    private static void AddBand(SatelliteDetails satellite, double rawSnr, int band, bool trackedAtBase)
    {
        if (rawSnr == 0)
        {
            return;
        }
        SVBandDetails details = new SVBandDetails();
        details.SNR = rawSnr / ConstantTable.GetDouble(3);
        details.IsTracking = true;
        if (trackedAtBase)
        {
            // The base flag is only ever set here, never cleared, so a band that was not flagged
            // keeps the default value of SVBandDetails.
            details.IsTrackingAtBase = true;
        }
        satellite.SetBand((SVBandType)band, details);
    }

    private void SetSolutionTime(IPositionSolution pos)
    {
        if (PendingStatus == null)
        {
            return;
        }
        // The solution time is built from the status frame's code and counter, using the
        // two-argument GPSDateTime constructor.
        pos.WeekTime = new GPSDateTime(PendingStatus.Status.Code, PendingStatus.Status.Counter);
    }

    /// <summary>
    /// Starts from NoFix, and each later check overwrites the earlier ones, so the last matching
    /// bit wins. Example: Level 6 with Mode 3 first gives mode 1 (bit 1 clear), then 2 (bit 2),
    /// then 3 (bit 4). It ends at 3 unless the final mask also matches.
    /// </summary>
    private void SetSolutionMode(IPositionSolution pos)
    {
        if (PendingStatus == null)
        {
            return;
        }
        pos.SolutionMode = PositionSolutionModeType.NoFix;
        byte level = PendingStatus.Status.Level;
        if ((level & 1) != 1 && PendingStatus.Status.Mode > 2)
        {
            pos.SolutionMode = (PositionSolutionModeType)1;
        }
        if ((level & 2) == 2)
        {
            pos.SolutionMode = (PositionSolutionModeType)2;
        }
        if ((level & 4) == 4 && PendingStatus.Status.Mode > 2)
        {
            pos.SolutionMode = (PositionSolutionModeType)3;
        }
        if ((level & ConstantTable.Get(11)) == ConstantTable.Get(11) && PendingStatus.Status.Mode > 2)
        {
            pos.SolutionMode = (PositionSolutionModeType)4;
        }
    }

    private void SetPosition(IPositionSolution pos)
    {
        if (PendingVector == null)
        {
            return;
        }
        // The vector report's X, Y and Z are taken as the position, with the same trailing true
        // flag used on the observation path.
        pos.Position = new Position3D(PendingVector.Data.X, PendingVector.Data.Y, PendingVector.Data.Z, true);
    }

    private void SetVelocity(IPositionSolution pos)
    {
        if (PendingPosition == null)
        {
            return;
        }
        // The 2D velocity comes from the position frame's Latitude and Height fields. The heading
        // is locked against LastHeading and then stored back for the next epoch.
        pos.Velocity2D = new Axis2D(PendingPosition.Position.Latitude, PendingPosition.Position.Height);
        pos.Heading = new Heading(
            GNSSAlgorithms.LockHeading(PendingPosition.Position.Latitude, PendingPosition.Position.Longitude, LastHeading),
            PendingPosition.Position.Longitude);
        LastHeading = pos.Heading;
    }

    private void SetDop(IPositionSolution pos)
    {
        if (PendingQuaternion == null)
        {
            return;
        }
        // The quaternion's W, X, Y and Z components are stored as PDOP, HDOP, VDOP and TDOP, in
        // that order.
        pos.DOPInfo = new DOPInfo();
        pos.DOPInfo.PDOP = PendingQuaternion.Data.W;
        pos.DOPInfo.HDOP = PendingQuaternion.Data.X;
        pos.DOPInfo.VDOP = PendingQuaternion.Data.Y;
        pos.DOPInfo.TDOP = PendingQuaternion.Data.Z;
    }

    /// <summary>
    /// Collects the ids of satellites flagged as used in the given tracking state, in enumeration
    /// order. With a null state, the solution keeps no satellite list.
    /// </summary>
    private void SetUsedSatellites(ITrackingState trackingState, IPositionSolution pos)
    {
        if (trackingState == null)
        {
            return;
        }
        List<SVID> usedSVs = new List<SVID>();
        foreach (SatelliteDetails satellite in trackingState)
        {
            if (satellite.IsUsed)
            {
                usedSVs.Add(satellite.ID);
            }
        }
        pos.Satellites = usedSVs.ToArray();
    }

    private void SetAugmentation(IPositionSolution pos)
    {
        if (PendingStatus == null || PendingSensor == null)
        {
            return;
        }
        // Codes not listed leave Augmentation unset, and the solution type is then taken as none.
        switch ((int)PendingSensor.Sensor.Checksum)
        {
            case 0:
            case 1:
            case 2:
                pos.Augmentation = CreateAugmentation(0, 0, 0, 0, 1, 0, 0);
                break;
            case 5:
            case 6:
                pos.Augmentation = CreateAugmentation(2, 0, 3, 1, ConstantTable.Get(128), 1, 0);
                break;
            case 3:
            case 4:
                pos.Augmentation = CreateAugmentation(2, 3, 2, 1, ConstantTable.Get(128), 3, 0);
                break;
            case 7:
            case 8:
            case 13:
                // For codes 7, 8 and 13 the status flag selects engine 6 when set and 5 when
                // clear. Codes 9 and 10 below use the opposite pairing.
                if ((PendingStatus.Status.Flags & ConstantTable.Get(34)) == ConstantTable.Get(34))
                {
                    SetBaseAugmentation(pos, 3, 6);
                }
                else
                {
                    SetBaseAugmentation(pos, 3, 5);
                }
                break;
            case 9:
            case 10:
                if ((PendingStatus.Status.Flags & ConstantTable.Get(34)) == ConstantTable.Get(34))
                {
                    SetBaseAugmentation(pos, 4, 5);
                }
                else
                {
                    SetBaseAugmentation(pos, 4, 6);
                }
                break;
            case 11:
            case 12:
            case 14:
            case 16:
            case 18:
            case 21:
            case 22:
            case 34:
            case 35:
                SetRtxAugmentation(pos);
                break;
            case 19:
            case 20:
                pos.Augmentation = CreateAugmentation(4, 2, 1, 1, 3, 3, 1);
                break;
            case 37:
            case 38:
                pos.Augmentation = CreateAugmentation(3, 2, 1, 1, 3, 3, 3);
                break;
            case 31:
                pos.Augmentation = CreateAugmentation(2, 2, 1, 1, 1, 3, 6);
                break;
            case 32:
            case 33:
                Log.Instance<ReceiverDataFactory>(this).Debug(StringTable.GetString2(31272));
                pos.Augmentation = CreateAugmentation(0, 0, 0, 0, 1, 0, 0);
                break;
            case 39:
            case 40:
                pos.Augmentation = CreateAugmentation(3, 2, 1, 1, 1, 3, 5);
                break;
            case 41:
            case 42:
                pos.Augmentation = CreateAugmentation(3, 2, 1, 1, 3, 3, 4);
                break;
        }
        // An unset augmentation is recorded as solution type zero, which makes ApplySensorStatus
        // report an RTC age of -1.
        LastSolutionType = pos.Augmentation != null ? pos.Augmentation.Solution : (Augmentation.SolutionType)0;
    }

    private void SetBaseAugmentation(IPositionSolution pos, int solutionType, int engine)
    {
        if (PendingStatus == null)
        {
            return;
        }
        // Occupation is 2 when the status flag mask matches and 3 otherwise. Source 3 and the
        // table frequency value are fixed for every base solution.
        int occupation = (PendingStatus.Status.Flags & ConstantTable.Get(18)) == ConstantTable.Get(18) ? 2 : 3;
        pos.Augmentation = CreateAugmentation(solutionType, engine, 3, occupation, ConstantTable.Get(128), 1, 0);
    }

    private void SetRtxAugmentation(IPositionSolution pos)
    {
        if (PendingSensor == null)
        {
            return;
        }
        int code = PendingSensor.Sensor.Checksum;
        // The code is measured from table entry 13. For example, an offset of 1 gives solution
        // type 3 with engine 4. Offsets 2, 4 and 8 to 10 leave Augmentation unset.
        switch (code - ConstantTable.Get(13))
        {
            case 3:
            case 11:
                pos.Augmentation = CreateAugmentation(2, 4, 4, 1, 1, 3, 0);
                return;
            case 0:
            case 5:
            case 6:
            case 7:
                pos.Augmentation = CreateAugmentation(4, 4, 4, 1, 3, 3, 0);
                return;
            case 1:
                pos.Augmentation = CreateAugmentation(3, 4, 4, 1, 3, 3, 0);
                return;
            case 2:
            case 4:
            case 8:
            case 9:
            case 10:
                return;
        }
        // Codes outside the first switch's cases get a second chance as offsets 0 or 1 from table
        // entry 36. Both of those give the same form as offset 0.
        int offset = code - ConstantTable.Get(36);
        if (offset == 0 || offset == 1)
        {
            pos.Augmentation = CreateAugmentation(4, 4, 4, 1, 3, 3, 0);
        }
    }

    private void SetQaqc(IPositionSolution pos)
    {
        if (PendingImu == null)
        {
            return;
        }
        // Value3, Value2 and Value5 of the IMU data become the three QAQC axes, in that order.
        pos.QAQCInfo = new Axis3D((double)PendingImu.Data.Value3, (double)PendingImu.Data.Value2, (double)PendingImu.Data.Value5);
    }

    private void ApplySensorStatus(IRTCStatus rtk)
    {
        if (PendingSensor == null)
        {
            return;
        }
        // The RTC age comes from the sensor frame's Heading field and is replaced by -1 when the
        // last solution type is zero.
        rtk.RTCAge = (int)PendingSensor.Sensor.Heading;
        if ((int)LastSolutionType == 0)
        {
            rtk.RTCAge = -1;
        }
        rtk.RTXError = RTXErrorType.None;
        // The RTX error is None unless every bit of the mask is set in the sensor Mode.
        if ((PendingSensor.Sensor.Mode & ConstantTable.Get(18)) == ConstantTable.Get(18))
        {
            rtk.RTXError = (RTXErrorType)1;
        }
    }

    private void OnConfigMessage(ReceiverConfigMessage message)
    {
        // A message that arrives while another is still being converted only replaces it and is
        // not published.
        if (PendingConfig != null)
        {
            PendingConfig = message;
            return;
        }
        PendingConfig = message;
        IHardwareStatus status = new HardwareStatus();
        var config = PendingConfig.Config;
        // Inverted takes priority over Enabled, and each reads its own power and dead-battery
        // fields. A frame that is neither, with zero gain and a positive offset, gets a fixed
        // power value from the table.
        if (config.Inverted)
        {
            status.IsCharging = config.Status == 2;
            status.PowerPercent = config.Interval / ConstantTable.GetDouble(4);
            status.BatteryLowPercent = ConstantTable.GetDouble(5);
            status.BatteryDeadPercent = config.Margin / ConstantTable.GetDouble(4);
        }
        else if (config.Enabled)
        {
            status.IsCharging = config.Status == 2;
            status.PowerPercent = config.Gain / ConstantTable.GetDouble(4);
            status.BatteryLowPercent = ConstantTable.GetDouble(5);
            status.BatteryDeadPercent = config.Limit / ConstantTable.GetDouble(4);
        }
        else if (config.Gain == 0 && config.Offset > 0)
        {
            status.PowerPercent = ConstantTable.GetDouble(6);
        }
        else
        {
            status.PowerPercent = config.Gain / ConstantTable.GetDouble(4);
        }
        // High accuracy comes from the latest collection frame, and external antenna from the
        // latest antenna status. AntennaConnected is always reported as true.
        status.HighAccuracyEnabled = HighAccuracy;
        status.AntennaConnected = true;
        status.ExternalAntenna = AntennaStatus != null && AntennaStatus.Status != null && AntennaStatus.Status.HasSecondFlag;
        PublishHardwareStatus(status);
        PendingConfig = null;
    }

    private void OnParsedFrame(FrameParser2 parser)
    {
        int kind = (int)parser.Payload.FrameKind;
        if (kind == 0)
        {
            return;
        }
        // Frame kind 0 is ignored. Kinds are then measured from table entry 91: 0 is a collection
        // frame and 1 is a subscription frame.
        switch (kind - ConstantTable.Get(91))
        {
            case 0:
                OnCollectionFrame((FrameParser2.CollectionFrame)parser.Payload);
                return;
            case 1:
                OnSubscriptionFrame((FrameParser2.IndexedFrame)parser.Payload);
                return;
        }
    }

    private void OnCollectionFrame(FrameParser2.CollectionFrame frame)
    {
        ReceiverDataView view = new ReceiverDataView(frame);
        // Only the BLE capability of the collection frame is kept. It is stored as HighAccuracy
        // for later hardware statuses.
        HighAccuracy = view.HasBluetoothLowEnergy;
    }

    /// <summary>
    /// Builds six subscriptions from paired start and end fields, each with a two-bit exemption
    /// code taken from SerialBufferSize. Only those that differ from the stored entries are
    /// published.
    /// </summary>
    private void OnSubscriptionFrame(FrameParser2.IndexedFrame frame)
    {
        ReceiverDataView view = new ReceiverDataView(frame);
        Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> changes =
            new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>();

        RTCStatusRTXSubscription subscription = CreateSubscription(2, view.UsbBufferSize, view.NetworkBufferSize);
        if (view.SerialBufferSize != ConstantTable.Get(616))
        {
            // The first subscription's exemption is decoded only when SerialBufferSize is not the
            // table's sentinel value, which ToDate also treats specially. Otherwise its exemption
            // stays at the default.
            subscription.Exemption = ToExemption((byte)(view.SerialBufferSize & 3));
        }
        AddIfChanged(changes, subscription);

        subscription = CreateSubscription(1, view.LogCapacity, view.TrackingChannels);
        // Example: with SerialBufferSize 27 (00011011 in binary), the first four exemption codes
        // are 3, 2, 1 and 0. These map to None, 1, 2 and 3.
        subscription.Exemption = ToExemption((byte)(view.SerialBufferSize >> 2 & 3));
        AddIfChanged(changes, subscription);

        subscription = CreateSubscription(3, view.AntennaCount, view.RawDataRate);
        subscription.Exemption = ToExemption((byte)(view.SerialBufferSize >> 4 & 3));
        AddIfChanged(changes, subscription);

        subscription = CreateSubscription(4, view.OutputRate, view.BaseRate);
        subscription.Exemption = ToExemption((byte)(view.SerialBufferSize >> 6 & 3));
        AddIfChanged(changes, subscription);

        subscription = CreateSubscription(6, view.RoverRate, view.HeadingRate);
        subscription.Exemption = ToExemption((byte)(view.SerialBufferSize >> ConstantTable.Get(11) & 3));
        AddIfChanged(changes, subscription);

        subscription = CreateSubscription(5, view.CorrectionRate, view.SbasChannels);
        subscription.Exemption = ToExemption((byte)(view.SerialBufferSize >> ConstantTable.Get(4) & 3));
        AddIfChanged(changes, subscription);

        if (changes.Count > 0)
        {
            PublishRtxSubscriptions(changes);
        }
    }

    /// <summary>
    /// Both dates go through ToDate, so a sentinel value in either field becomes GPS value zero.
    /// </summary>
    private RTCStatusRTXSubscription CreateSubscription(int type, ushort start, ushort end)
    {
        RTCStatusRTXSubscription subscription = new RTCStatusRTXSubscription();
        subscription.Type = (RTXSubscriptionType)type;
        subscription.StartDate = ToDate(start);
        subscription.EndDate = ToDate(end);
        return subscription;
    }

    /// <summary>
    /// A subscription equal to the stored entry of its type is skipped. A new or changed one is
    /// timestamped and added. Each type is used only once per frame, so Add never meets a duplicate
    /// key.
    /// </summary>
    private void AddIfChanged(Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> changes, RTCStatusRTXSubscription subscription)
    {
        var entries = StateData.RTXSubscriptionStatusEntries;
        if (entries.ContainsKey(subscription.Type)
            && ((IEquatable<IRTCStatusRTXSubscription>)entries[subscription.Type]).Equals((IRTCStatusRTXSubscription)subscription))
        {
            return;
        }
        ((PublishableBase)subscription).Timestamp = new Timestamp();
        changes.Add(subscription.Type, subscription);
    }

    /// <summary>
    /// Maps the two-bit code in reverse order: 3 gives None, 2 gives 1, 1 gives 2 and 0 gives 3.
    /// Values above 3 cannot occur after the mask but also give None.
    /// </summary>
    private RTXExemptionType ToExemption(byte value)
    {
        switch (value)
        {
            case 3:
                return RTXExemptionType.None;
            case 2:
                return (RTXExemptionType)1;
            case 1:
                return (RTXExemptionType)2;
            case 0:
                return (RTXExemptionType)3;
            default:
                return RTXExemptionType.None;
        }
    }

    private DateTime ToDate(ushort value)
    {
        // The table's sentinel value is replaced by zero before conversion.
        if (value == ConstantTable.Get(616))
        {
            value = 0;
        }
        return new GPSDateTime(value).ToDateTime();
    }

    private void OnFrameData(ReceivedFrameData data)
    {
        // Only frame data of kind 7 is handled, as an observation message, and every other kind is
        // dropped.
        if ((int)data.Kind == 7)
        {
            OnObservation((ObservationMessage)data);
        }
    }

    private void OnObservation(ObservationMessage message)
    {
        // A second observation before a flush starts a new epoch, so the pending one is published
        // first.
        if (PendingObservation != null)
        {
            FlushEpoch();
        }
        PendingObservation = message;
    }

    private void SetObservationTime(IPositionSolution pos, ObservationMessage observation)
    {
        MinimalGNSSDataFactoryStateData state = StateData;
        // The UTC offset defaults to a table value. The last published week time overrides it, so
        // the week time published at the start of this flush takes effect here.
        ushort utcOffset = (ushort)ConstantTable.Get(20);
        if (state.WeekTime != null)
        {
            utcOffset = state.WeekTime.DateTime.UTCOffsetSecs;
        }
        pos.WeekTime = new GPSDateTime((ushort)observation.Result.Header.Version,
            (uint)observation.Result.Header.SerialNumber, utcOffset);
    }

    private void SetObservationMode(IPositionSolution pos, ObservationMessage observation)
    {
        pos.SolutionMode = PositionSolutionModeType.NoFix;
        // Sequence 0 is a fix only when more than two channels are present. Sequences 1 and 2
        // share a mode, and unlisted sequences stay NoFix.
        switch ((int)observation.Result.Header.Sequence)
        {
            case 0:
                if (observation.Result.Channels != null && observation.Result.Channels.Count > 2)
                {
                    pos.SolutionMode = (PositionSolutionModeType)1;
                }
                break;
            case 1:
            case 2:
                pos.SolutionMode = (PositionSolutionModeType)2;
                break;
            case 3:
                pos.SolutionMode = (PositionSolutionModeType)3;
                break;
            case 5:
                pos.SolutionMode = (PositionSolutionModeType)4;
                break;
        }
    }

    private void SetObservationPosition(IPositionSolution pos, ObservationMessage observation)
    {
        // Without a usable fix no position, velocity or heading is set, and LastHeading keeps its
        // previous value.
        if (pos.SolutionMode == PositionSolutionModeType.NoFix || pos.SolutionMode == PositionSolutionModeType.ClockOnly)
        {
            return;
        }
        var data = observation.Result.Measurements;
        // Latitude, longitude and height are raw integers divided by powers taken from the table.
        // Latitude and longitude are also multiplied by the same factor used for elevation and
        // azimuth.
        double lat = data.Latitude / Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(8)) * ConstantTable.GetDouble(2);
        double lon = data.Longitude / Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(9)) * ConstantTable.GetDouble(2);
        double hgt = data.Height / Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(10));
        pos.Position = new Position3D(lat, lon, hgt, true);
        double velX = data.VelocityNorth / Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(11));
        double velY = data.VelocityEast / Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(11));
        double velZ = data.VelocityUp / Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(11));
        // The horizontal speed is the length of the north and east components. For example, north
        // 3 and east 4 give 5, with the up component stored as the vertical speed.
        pos.Velocity2D = new Axis2D(Math.Sqrt(velY * velY + velX * velX), velZ);
        pos.Velocity3D = new Axis3D(velX, velY, velZ);
        // The heading is derived from the 3D velocity, and the result is stored in LastHeading for
        // the typed-message path.
        pos.Heading = GNSSAlgorithms.CalculateHeading(pos.Velocity3D, pos.Heading);
        LastHeading = pos.Heading;
    }

    private void SetObservationDop(IPositionSolution pos, ObservationMessage observation)
    {
        if (pos.SolutionMode == PositionSolutionModeType.NoFix || pos.SolutionMode == PositionSolutionModeType.ClockOnly)
        {
            return;
        }
        var data = observation.Result.Measurements;
        double scale = ConstantTable.GetDouble(12);
        pos.DOPInfo = new DOPInfo();
        // HDOP, TDOP and VDOP are scaled and made non-negative. PDOP is not read but combined from
        // the scaled VDOP and HDOP.
        pos.DOPInfo.HDOP = Math.Abs(data.Hdop / scale);
        pos.DOPInfo.TDOP = Math.Abs(data.Tdop / scale);
        pos.DOPInfo.VDOP = Math.Abs(data.Vdop / scale);
        pos.DOPInfo.PDOP = Math.Sqrt(Math.Pow(data.Vdop / scale, ConstantTable.GetDouble(7)) +
            Math.Pow(data.Hdop / scale, ConstantTable.GetDouble(7)));
    }

    private void SetObservationSatellites(IPositionSolution pos, ObservationMessage observation)
    {
        if (pos.SolutionMode == PositionSolutionModeType.NoFix || pos.SolutionMode == PositionSolutionModeType.ClockOnly)
        {
            return;
        }
        if (observation.Result.Channels == null)
        {
            return;
        }
        List<SVID> usedSVs = new List<SVID>();
        foreach (ObservationMessage.ChannelEntry entry in observation.Result.Channels)
        {
            // A channel is taken as used when bit 2 of its first extra byte is set. Its id is
            // built from the channel number and the system mapped from its signal selector.
            if ((entry.Extra[0] & 2) == 2)
            {
                usedSVs.Add(new SVID(entry.Channel,
                    ReceiverPortLookup.MapSelectorToGnssType((ReceiverPortLookup.GnssSelector)entry.Signal)));
            }
        }
        pos.Satellites = usedSVs.ToArray();
    }

    private void SetObservationAugmentation(IPositionSolution pos, ObservationMessage observation)
    {
        if (pos.SolutionMode == PositionSolutionModeType.NoFix || pos.SolutionMode == PositionSolutionModeType.ClockOnly)
        {
            return;
        }
        ObservationMessage.ObservationHeader.ChannelMode mode =
            (ObservationMessage.ObservationHeader.ChannelMode)observation.Result.Header.Revision;
        // Header Kind selects the augmentation and Revision supplies the channel mode. Any kind
        // not listed gets the all-zero augmentation, so solution type zero is recorded.
        switch ((int)observation.Result.Header.Kind)
        {
            case 0:
            case 9:
                pos.Augmentation = CreateAugmentation(0, 0, 0, 0, 0, 0, 0);
                break;
            case 1:
            case 10:
                pos.Augmentation = CreateAugmentation(2, 0, 3, 1, ConstantTable.Get(128), 1, 0);
                break;
            case 2:
            case 8:
            case 11:
            case 12:
            case 13:
            case 14:
                pos.Augmentation = CreateAugmentation(2, 3, 2, 1, ConstantTable.Get(128), 3, 0);
                break;
            case 3:
                SetChannelAugmentation(pos, mode, 3, 5);
                break;
            case 4:
                SetChannelAugmentation(pos, mode, 4, 5);
                break;
            case 5:
                SetChannelAugmentation(pos, mode, 3, 6);
                break;
            case 6:
                SetChannelAugmentation(pos, mode, 4, 6);
                break;
            case 7:
                SetRtxChannelAugmentation(pos, mode);
                break;
            case 15:
                pos.Augmentation = CreateAugmentation(4, 2, 1, 1, 3, 3, 1);
                break;
            case 29:
                pos.Augmentation = CreateAugmentation(3, 2, 1, 1, 3, 3, 3);
                break;
            case 16:
            case 17:
                Log.Instance<ReceiverDataFactory>(this).Debug(StringTable.GetString2(31698));
                pos.Augmentation = CreateAugmentation(0, 0, 0, 0, 0, 0, 0);
                break;
            case 26:
                pos.Augmentation = CreateAugmentation(2, 2, 1, 1, 1, 3, 6);
                break;
            case 27:
                Log.Instance<ReceiverDataFactory>(this).Debug(StringTable.GetString2(31272));
                pos.Augmentation = CreateAugmentation(0, 0, 0, 0, 0, 0, 0);
                break;
            case 30:
                pos.Augmentation = CreateAugmentation(3, 2, 1, 1, 1, 3, 5);
                break;
            case 31:
                pos.Augmentation = CreateAugmentation(3, 2, 1, 1, 3, 3, 4);
                break;
            default:
                pos.Augmentation = CreateAugmentation(0, 0, 0, 0, 0, 0, 0);
                break;
        }
        LastSolutionType = pos.Augmentation != null ? pos.Augmentation.Solution : (Augmentation.SolutionType)0;
    }

    /// <summary>
    /// Mode 1 maps to frequency value 1 and mode 4 to 2, and every other mode gives 3. Source 3,
    /// occupation 1 and network 1 are fixed.
    /// </summary>
    private void SetChannelAugmentation(IPositionSolution pos, ObservationMessage.ObservationHeader.ChannelMode mode, int solutionType, int engine)
    {
        int frequency;
        if ((int)mode == 1)
        {
            frequency = 1;
        }
        else if ((int)mode == 4)
        {
            frequency = 2;
        }
        else
        {
            frequency = 3;
        }
        pos.Augmentation = CreateAugmentation(solutionType, engine, 3, 1, frequency, 1, 0);
    }

    private void SetRtxChannelAugmentation(IPositionSolution pos, ObservationMessage.ObservationHeader.ChannelMode mode)
    {
        // Channel modes outside 0 to 7 leave Augmentation unset, and SetObservationAugmentation
        // then records solution type zero.
        switch ((int)mode)
        {
            case 0:
            case 7:
                pos.Augmentation = CreateAugmentation(2, 4, 4, 1, 1, 3, 0);
                return;
            case 1:
            case 2:
            case 4:
            case 5:
            case 6:
                pos.Augmentation = CreateAugmentation(4, 4, 4, 1, 3, 3, 0);
                return;
            case 3:
                pos.Augmentation = CreateAugmentation(3, 4, 4, 1, 3, 3, 0);
                return;
        }
    }

    private void SetObservationQaqc(IPositionSolution pos, ObservationMessage observation)
    {
        if (pos.SolutionMode == PositionSolutionModeType.NoFix || pos.SolutionMode == PositionSolutionModeType.ClockOnly)
        {
            return;
        }
        var data = observation.Result.Measurements;
        // All three QAQC values share one divisor, a table power, applied to the residual, RMS and
        // fidelity fields.
        double scale = Math.Pow(ConstantTable.GetDouble(7), ConstantTable.GetDouble(13));
        double hRMS = data.Residual / scale;
        double vRMS = data.Rms / scale;
        double vlRMS = data.Fidelity / scale;
        pos.QAQCInfo = new Axis3D(hRMS, vRMS, vlRMS);
    }

    /// <summary>
    /// Casts the seven integers to the Augmentation enums in constructor order: solution, engine,
    /// source, occupation, frequency, network and RTX.
    /// </summary>
    private static Augmentation CreateAugmentation(int solution, int engine, int source, int occupation, int frequency, int network, int rtx)
    {
        return new Augmentation(
            (Augmentation.SolutionType)solution,
            (Augmentation.EngineType)engine,
            (Augmentation.SourceType)source,
            (Augmentation.OccupationType)occupation,
            (Augmentation.FrequencyType)frequency,
            (Augmentation.NetworkType)network,
            (Augmentation.RTXType)rtx);
    }

    private void OnResponse(ResponseHandler handler)
    {
        // Response code 1 carries the service selection and code 5 the reception details. Any
        // other code is ignored.
        byte code = (byte)handler.Response.Code;
        if (code == 1)
        {
            OnShortResponse((ResponseHandler.ShortResponse)handler.Response);
        }
        else if (code == 5)
        {
            OnLongResponse((ResponseHandler.LongResponse)handler.Response);
        }
    }

    private void OnShortResponse(ResponseHandler.ShortResponse response)
    {
        // The service is reset to Off first, so any status code not listed below leaves it Off for
        // later long responses.
        OmniStarService = OmniSTARServiceType.Off;
        switch ((int)(ResponseHandler.ShortResponse.ShortResponseCode)response.Status)
        {
            case 2:
                OmniStarService = (OmniSTARServiceType)1;
                break;
            case 3:
                OmniStarService = (OmniSTARServiceType)4;
                break;
            case 4:
                OmniStarService = (OmniSTARServiceType)3;
                break;
            case 5:
                OmniStarService = (OmniSTARServiceType)2;
                break;
            case 8:
                OmniStarService = (OmniSTARServiceType)6;
                break;
            case 9:
                OmniStarService = (OmniSTARServiceType)ConstantTable.Get(10);
                break;
            case 10:
                OmniStarService = (OmniSTARServiceType)5;
                break;
            case 11:
                OmniStarService = (OmniSTARServiceType)ConstantTable.Get(11);
                break;
        }
    }

    private void OnLongResponse(ResponseHandler.LongResponse response)
    {
        RTCStatusOmniSTAR status = new RTCStatusOmniSTAR();
        status.Service = OmniStarService;
        status.Status = OmniSTARStatusType.None;
        status.SVID = OmniSTARSatelliteType.AutoSelect;
        int command = (byte)(ResponseHandler.LongResponse.LongResponseCommand)response.Mode;
        // Commands up to table entry 28 are measured from 2, and those not matched there from
        // table entry 26. Larger commands are measured from table entry 55. Unmatched commands
        // keep AutoSelect.
        if (command <= ConstantTable.Get(28))
        {
            switch (command - 2)
            {
                case 0:
                    status.SVID = (OmniSTARSatelliteType)2;
                    break;
                case 1:
                    status.SVID = (OmniSTARSatelliteType)3;
                    break;
                case 3:
                    status.SVID = (OmniSTARSatelliteType)4;
                    break;
                case 7:
                    status.SVID = (OmniSTARSatelliteType)5;
                    break;
                case 8:
                    status.SVID = (OmniSTARSatelliteType)6;
                    break;
                case 9:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(10);
                    break;
                case 10:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(11);
                    break;
                case 12:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(12);
                    break;
                case 2:
                case 4:
                case 5:
                case 6:
                case 11:
                    break;
                default:
                    switch (command - ConstantTable.Get(26))
                    {
                        case 0:
                            status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(4);
                            break;
                        case 1:
                            status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(13);
                            break;
                        case 2:
                            status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(14);
                            break;
                    }
                    break;
            }
        }
        else
        {
            switch (command - ConstantTable.Get(55))
            {
                case 0:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(15);
                    break;
                case 5:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(16);
                    break;
                case 6:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(17);
                    break;
                case 7:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(18);
                    break;
                case 8:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(19);
                    break;
                case 9:
                    status.SVID = (OmniSTARSatelliteType)ConstantTable.Get(20);
                    break;
            }
        }
        // State 0, states 1 to 6, and state 7 each map to one status value. Any other state leaves
        // the status at None.
        switch ((int)(ResponseHandler.LongResponse.LongResponseState)response.Status)
        {
            case 0:
                status.Status = (OmniSTARStatusType)1;
                break;
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
                status.Status = (OmniSTARStatusType)2;
                break;
            case 7:
                status.Status = (OmniSTARStatusType)3;
                break;
        }
        status.FrequencyHz = response.Serial;
        // Each numeric field is copied directly except SNR, which is divided by the same table
        // divisor that AddBand uses.
        status.SNR = response.Sequence / ConstantTable.GetDouble(3);
        status.DataRate = response.Timeout;
        status.ErrorRate = (int)response.Channel;
        PublishOmniStarStatus(status);
    }

    /// <summary>
    /// With no subscribers nothing happens, and StateData is not updated either. A status equal to
    /// the stored one by its IEquatable check is neither stored nor published.
    /// </summary>
    private void PublishHardwareStatus(IHardwareStatus status)
    {
        if (HardwareStatusReceived == null)
        {
            return;
        }
        MinimalGNSSDataFactoryStateData state = StateData;
        if (state.HardwareStatus != null
            && ((IEquatable<IHardwareStatus>)state.HardwareStatus).Equals(status))
        {
            return;
        }
        state.HardwareStatus = status;
        HardwareStatusReceived.Publish(status);
        ILogger logger = Log.Instance<ReceiverDataFactory>(this);
        string format = StringTable.GetString2(31720);
        object[] args = new object[6];
        args[0] = status.ExternalAntenna ? StringTable.GetString2(31548) : StringTable.GetString2(31491);
        args[1] = status.PowerPercent;
        args[2] = status.BatteryLowPercent;
        args[3] = status.BatteryDeadPercent;
        args[4] = status.IsCharging ? StringTable.GetString2(31548) : StringTable.GetString2(31491);
        args[5] = status.HighAccuracyEnabled ? StringTable.GetString2(31548) : StringTable.GetString2(31491);
        logger.DebugFormat(format, args);
    }

    private void PublishWeekTime(IWeekTime weekTime)
    {
        MinimalGNSSDataFactoryStateData state = StateData;
        // Stored before publishing, so SetObservationTime in the same flush already sees this week
        // time.
        state.WeekTime = weekTime;
        WeekTimeReceived.Publish(weekTime);
    }

    private void PublishTrackingState(ITrackingState trackingState)
    {
        MinimalGNSSDataFactoryStateData state = StateData;
        // Stored unconditionally with no equality check, so every parsed tracking state is
        // published.
        state.TrackingState = trackingState;
        TrackingStateReceived.Publish(state.TrackingState);
    }

    private void PublishPositionSolution(IPositionSolution pos)
    {
        MinimalGNSSDataFactoryStateData state = StateData;
        state.PositionSolution = pos;
        PositionSolutionReceived.Publish(state.PositionSolution);
        if (pos.WeekTime == null)
        {
            Log.Instance<ReceiverDataFactory>(this).Debug(StringTable.GetString2(31544));
            return;
        }
        Log.Instance<ReceiverDataFactory>(this)
            .DebugFormat(StringTable.GetString2(30934),
                         pos.WeekTime.Week,
                         pos.WeekTime.TimeOfWeekMS,
                         pos.WeekTime.TimeMS);
    }

    private void PublishRtcStatus(IRTCStatus rtk)
    {
        MinimalGNSSDataFactoryStateData state = StateData;
        // The status is compared with object.Equals against the stored one. It gets a timestamp
        // only when it is actually published.
        if (object.Equals(rtk, state.RTCStatus))
        {
            return;
        }
        ((IPublishable)rtk).Timestamp = new Timestamp();
        state.RTCStatus = rtk;
        RTCStatusReceived.Publish(state.RTCStatus);
    }

    private void PublishOmniStarStatus(IRTCStatusOmniSTAR status)
    {
        if (object.Equals(status, StateData.OmniSTARStatus))
        {
            return;
        }
        ((IPublishable)status).Timestamp = new Timestamp();
        StateData.OmniSTARStatus = status;
        OmniStarStatusReceived.Publish(StateData.OmniSTARStatus);
    }

    private void PublishSbasStatus(IRTCStatusSBAS status)
    {
        MinimalGNSSDataFactoryStateData state = StateData;
        if (object.Equals(status, state.SBASStatus))
        {
            return;
        }
        ((IPublishable)status).Timestamp = new Timestamp();
        state.SBASStatus = status;
        SBASStatusReceived.Publish(state.SBASStatus);
    }

    /// <summary>
    /// With no subscribers the status is not stored. Otherwise it is timestamped before the
    /// equality check against the stored status.
    /// </summary>
    private void PublishItrfEpoch(IRTCStatusITRFEpoch itrfepoch)
    {
        if (ItrfEpochStatusReceived == null)
        {
            return;
        }
        ((IPublishable)itrfepoch).Timestamp = new Timestamp();
        if (StateData.ITRFEpochStatus != null
            && ((IEquatable<IRTCStatusITRFEpoch>)StateData.ITRFEpochStatus).Equals(itrfepoch))
        {
            return;
        }
        StateData.ITRFEpochStatus = itrfepoch;
        ItrfEpochStatusReceived.Publish(StateData.ITRFEpochStatus);
    }

    private void PublishRtxSubscriptions(Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> changes)
    {
        if (RtxSubscriptionsReceived == null)
        {
            return;
        }
        // Merges the changes into a copy of the stored entries, so later types overwrite earlier
        // ones. The merged copy becomes the new stored state, while the event carries only the
        // changes.
        var newData = new Dictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(
            StateData.RTXSubscriptionStatusEntries);
        foreach (var val in changes.Values)
        {
            newData[val.Type] = val;
        }
        if (object.Equals(newData, StateData.RTXSubscriptionStatusEntries))
        {
            return;
        }
        StateData.RTXSubscriptionStatusEntries = newData;
        RtxSubscriptionsReceived.Publish(
            new ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>(changes));
    }

    /// <summary>
    /// Holds the parts of one sweep in arrival order. IsSplit becomes true once the final part has
    /// been appended.
    /// </summary>
    private class SbasRecordBatch
    {
        public bool IsSplit { get; set; }

        public List<SweepBatch> Records { get; set; }
    }
}

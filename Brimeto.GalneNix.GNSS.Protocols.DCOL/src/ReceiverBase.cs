using Brimeto.GalneNix.GNSS.Protocols.DCOL;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

/// <summary>
/// What an identification stage sees of the receiver link (its Label): the active stage, the
/// stage change and its timeout, and the requests a stage asks to have sent. ReceiverEventHub
/// carries each request out as one of its events.
/// </summary>
internal abstract class ReceiverBase
{
    public abstract ViewBase ActiveView { get; set; }

    public abstract void Transition(ViewBase view, ReceiveSettings settings);

    public abstract void StartTimeout(int dueTime);

    public abstract void StopTimeout();

    public abstract void SendStartRequest();

    public abstract void QueryPorts(int index, IVersionInfo versionInfo);

    public abstract void RequestReceiverType();

    public abstract void SelectReceiverId(ushort value);

    public abstract void RequestMode(byte[] data);

    public abstract void RequestMessages(ReceiverDataView status);

    public abstract void RequestFirmwareInfo();

    public abstract void RequestSequence(byte value);

    public abstract void EnterIdle();

    public abstract void SetReceiverInfo(IReceiverInfo receiverInfo, IReceiverCapabilities receiverCapabilities);
}

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;

#region Type

/// <summary>
/// Received data input converter.
/// </summary>
internal sealed class ReceivedDataConverter2
    : BasicInputConverter<FrameReceiver, IReceivedMessage>
{

    /// <summary>
    /// Raised for each valid message received.
    /// </summary>
    public event ProtectedEventHandler<IReceivedMessage> Received;

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="factory">The factory creating the received data.</param>
    public ReceivedDataConverter2(IBasicReceivedDataFactory<FrameReceiver, IReceivedMessage> factory) : base(factory)
    {
    }

    #endregion Constructors

    #region Overrides

    #region BasicReceivedDataConverter members

    /// <summary>
    /// Called to check data has passes all checks and is valid.
    /// </summary>
    protected override void OnDataReceived(IReceivedMessage data)
    {
        // The base handling runs first; only valid, non-null messages are published to
        // subscribers.
        base.OnDataReceived(data);

        if (data != null && ((IBasicData)data).IsValid)
        {
            Received.Publish(data);
        }
    }

    #endregion BasicReceivedDataConverter members

    #endregion Overrides

}
#endregion Type

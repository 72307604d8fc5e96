using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Class FrameFactory 
/// </summary>
internal sealed class FrameFactory
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FrameFactory" /> class.
    /// </summary>
    public FrameFactory()
        : base()
    {
    }

    /// <summary>
    /// Creates the received data for the specified frame.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns>The received data, or null.</returns>
    public IDeviceDataReceiver CreateFrame(IFrameMessage data)
    {
        // Returns null for an unknown frame kind, a construction error or an invalid message, so
        // callers must check for null.
        IDeviceDataReceiver receivedData = null;

        try
        {
            DataSourceKind kind = (DataSourceKind)((IFrameReceivedData)data).ID;
            // One kind value is rejected outright; the exception is logged below and the method
            // returns null.
            if ((int)kind == ConstantTable.Get(1))
                throw new System.InvalidOperationException(StringTable.GetString2(28749));

            // Kinds are offset from a base constant, so only the two kinds right after that base
            // produce a message.
            switch ((int)kind - ConstantTable.Get(9))
            {
                case 0:
                    receivedData = new SessionStatusMessage(data);
                    break;
                case 1:
                    receivedData = new ObservationMessage(data);
                    break;
            }
        }
        catch (System.Exception ex)
        {
            Log.Instance<FrameFactory>(this).Error(ex.Message, ex);
        }
        // Messages that were built but failed validation are logged and dropped rather than
        // returned.
        if ((receivedData != null) && !((IBasicData)receivedData).IsValid)
        {
            Log.Instance<FrameFactory>(this).ErrorFormat(StringTable.GetString2(28792), (DataSourceKind)((IFrameReceivedData)data).ID);
            receivedData = null;
        }
        return receivedData;
    }
}

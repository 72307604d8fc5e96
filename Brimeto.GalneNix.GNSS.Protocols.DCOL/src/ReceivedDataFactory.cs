/*
 * Turns a completed frame into a typed message by reading its ID and dispatching to the matching
 * message class. It then discards any message whose IsValid is false. Exceptions from reading the
 * ID or from a message constructor are caught and logged, so callers receive either a valid
 * message or null.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

#region Type

/// <summary>
/// Received data factory.
/// </summary>
internal sealed class ReceivedDataFactory
{
    #region Constructors

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ReceivedDataFactory()
    {
    }

    #endregion Constructors

    #region Member Methods

    /// <summary>
    /// Returns a strongly typed received data instance
    /// from the provided frame.
    /// </summary>
    /// <param name="bfrd">The instance to convert.</param>
    /// <returns>A strongly typed instance.</returns>
    /// <remarks>
    /// If a null instance is provided, the result will be <c>null</c>.
    /// </remarks>
    public IReceivedMessage Create(FrameSource bfrd)
    {
        IReceivedMessage data = null;
        try
        {
            // A null frame, or one that is not IFrameReceivedData, throws here; the exception is
            // caught below and the result is null.
            int id = ((IFrameReceivedData)bfrd).ID;

            EpochSubtype packetID = (EpochSubtype)id;

            switch (packetID)
            {
            case EpochSubtype.None:
                // The None ID is treated as an error: the exception is caught and logged below,
                // and null is returned.
                throw new InvalidOperationException(StringTable.GetString2(32250));

            case EpochSubtype.ReceiverStatus:
                data = new ReceiverStatusFrame(bfrd);
                break;

            case EpochSubtype.Vector:
                data = new VectorReport(bfrd);
                break;

            case EpochSubtype.Position:
                data = new PositionFrame(bfrd);
                break;

            case EpochSubtype.Quaternion:
                data = new QuaternionReport(bfrd);
                break;

            case EpochSubtype.Point:
                data = new PointReport(bfrd);
                break;

            case EpochSubtype.Imu:
                data = new ImuReport(bfrd);
                break;

            default:
                // IDs outside the named subtypes are checked against four more numeric IDs; any
                // other ID leaves data null without logging.
                if ((int)packetID == ConstantTable.Get(18))
                {
                    data = new DeviceStatus(bfrd);
                }
                else if ((int)packetID == ConstantTable.Get(36))
                {
                    data = new ChannelTable(bfrd);
                }
                else if ((int)packetID == ConstantTable.Get(40))
                {
                    data = new SensorFrame(bfrd);
                }
                else if ((int)packetID == ConstantTable.Get(49))
                {
                    data = new SweepBatch(bfrd);
                }
                break;
            }
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }

        // Validity is checked only for a constructed message; an invalid one is logged with its ID
        // and dropped.
        if ((data != null) && !((IBasicData)data).IsValid)
        {
            Log.Instance(this).ErrorFormat(StringTable.GetString2(32228), (EpochSubtype)((IFrameReceivedData)bfrd).ID);
            data = null;
        }

        return data;
    }

    #endregion Member Methods
}
#endregion Type

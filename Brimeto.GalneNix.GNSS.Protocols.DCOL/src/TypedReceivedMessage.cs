/*
 * Base for typed received messages. The constructor checks that the source frame is valid and
 * carries the ID the subclass expects. It then sets the frame's Index to a fixed position, so
 * subclass constructors, which run after this body, read their fields from there. Either failed
 * check throws, and ReceivedDataFactory.Create catches and logs it.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Base class for received data.
/// </summary>
internal abstract class TypedReceivedMessage : ReceivedMessageBase, IBasicData, IBasicDataSource, IReceivedMessage, IBasicReceivedData<FrameParser>, IBasicReceivedData<FrameReceiver>, IBasicReceivedData
{
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public TypedReceivedMessage(FrameSource frame, EpochSubtype packetId)
    {
        // MessageId is set before the checks, so the ID comparison below uses the subclass's
        // expected ID.
        MessageId = packetId;
        if (!((IPublishable)frame).IsValid)
            throw new Exception(StringTable.GetString2(32077));

        if (((IFrameReceivedData)frame).ID == (int)MessageId)
        {
            ((IFrameData)frame).Index = ConstantTable.Get(5);
        }
        else
        {
            throw new Exception(StringTable.GetString2(32101));
        }
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// The message identifier.
    /// </summary>
    public EpochSubtype MessageId
    {
        get { return _messageId; }
        private set { _messageId = value; }
    }

    #endregion Properties

    #region Protected methods

    /// <summary>
    /// Copy constructor.
    /// </summary>
    protected TypedReceivedMessage(TypedReceivedMessage other) : base(other)
    {
        if (other == null)
        {
            throw new ArgumentNullException(StringTable.GetString2(32063));
        }

        // Only MessageId is copied here; everything else comes from the base copy constructor.
        MessageId = other.MessageId;
    }

    #endregion Protected methods

    #region Fields

    private EpochSubtype _messageId;

    #endregion Fields
}

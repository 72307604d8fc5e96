using System;

/// <summary>
/// Base class for received messages.
/// </summary>
internal abstract class ReceivedMessageBase : FrameDataBase
{
    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public ReceivedMessageBase()
    {
        // New messages start with this reply code until a derived class sets another one.
        FrameInfo = (ReplyCode)(ushort)ConstantTable.Get(64);
    }

    #endregion Constructors

    #region Protected methods

    /// <summary>
    /// Copy constructor.
    /// </summary>
    protected ReceivedMessageBase(ReceivedMessageBase other) : base(other)
    {
        if (other == null)
        {
            // Parameter name passed to the exception.
            throw new ArgumentNullException(StringTable.GetString2(32182));
        }
    }

    #endregion Protected methods
}

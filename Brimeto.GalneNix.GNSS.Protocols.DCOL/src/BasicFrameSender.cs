using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;

#region Type

/// <summary>
/// Base class for data sent as frames.
/// </summary>
internal abstract class BasicFrameSender : Brimeto.GalneNix.Device.Framework.Basic.BasicSendDataBase, IBasicData, IDcolBasicSendData
{
    /// <summary>
    /// Returns the command code at a fixed offset, or a default code when the buffer is too short
    /// to hold it.
    /// </summary>
    public static CommandCode ReadKind(byte[] data)
    {
        byte kind = (byte)ConstantTable.Get(1);

        if (data.Length > ConstantTable.Get(6))
        {
            kind = data[ConstantTable.Get(5)];
        }

        return (CommandCode)kind;
    }

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public BasicFrameSender()
    { }

    #endregion Constructors

    #region Properties

    public CommandCode Kind
    {
        get { return _kind; }
        private set { _kind = value; }
    }

    #endregion Properties

    #region IFrameReceivedDataBase members

    /// <summary>
    /// The order matters: the header reserves the length bytes, FillFrame appends the payload, and
    /// Complete patches the length, then adds the checksum and end marker.
    /// </summary>
    public override Brimeto.GalneNix.Device.Framework.Frame.IFrameSendData ConstructFrame()
    {
        ChecksumFrame frameData = new ChecksumFrame(Kind);
        frameData.WriteHeader();
        FillFrame(frameData);
        frameData.Complete();

        return frameData;
    }

    /// <summary>
    /// Constructs the frame.
    /// </summary>
    /// <typeparam name="T">The type of the instance expected.</typeparam>
    /// <returns>
    /// A new frame constructed from this input.
    /// </returns>
    public new T ConstructFrame<T>() where T : ChecksumFrame, new()
    {
        T frameData = (T)System.Activator.CreateInstance(typeof(T), Kind);
        frameData.WriteHeader();
        FillFrame(frameData);
        frameData.Complete();

        return frameData;
    }
    #endregion IFrameReceivedDataBase members

    #region Protected methods

    /// <summary>
    /// Fills the frame with the data to send.
    /// </summary>
    protected abstract void FillFrame(FrameBuffer frame);

    /// <summary>
    /// Constructor.
    /// </summary>
    protected BasicFrameSender(CommandCode packetId)
    {
        // The kind is fixed at construction and copied by the copy constructor; it also decides
        // whether the frame uses a one- or two-byte length field.
        this.Kind = packetId;
        this.Timestamp = new Timestamp();
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    protected BasicFrameSender(BasicFrameSender other) : base(other)
    {
        // The copy shares the command code so the copy builds the same kind of frame.
        this.Kind = other.Kind;
    }

    #endregion Protected methods

    #region Fields

    private CommandCode _kind;

    #endregion Fields
}

#endregion Type

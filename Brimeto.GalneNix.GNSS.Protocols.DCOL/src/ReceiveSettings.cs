/// <summary>
/// This class holds the receive settings and state of the message factory.
/// </summary>
internal sealed class ReceiveSettings
{
    /// <summary>
    /// Defines the default rate.
    /// </summary>
    public const int DefaultRate = 3;

    /// <summary>
    /// Defines the frame length.
    /// </summary>
    public const int FrameLength = 12;

    /// <summary>
    /// Defines the retry limit.
    /// </summary>
    public const int RetryLimit = 3;

    /// <summary>
    /// Defines the checksum length.
    /// </summary>
    public const int ChecksumLength = 3;

    /// <summary>
    /// Field of <see cref="IsValid"/>.
    /// </summary>
    private bool isValid;

    /// <summary>
    /// Field of <see cref="Sequence"/>.
    /// </summary>
    private int sequence;

    /// <summary>
    /// Field of <see cref="Header"/>.
    /// </summary>
    private ReceiverEventHub2 header;

    /// <summary>
    /// Field of <see cref="Config"/>.
    /// </summary>
    private ReceiverReport config;

    /// <summary>
    /// Field of <see cref="Session"/>.
    /// </summary>
    private ReceiverDataView session;

    /// <summary>
    /// Field of <see cref="Payload"/>.
    /// </summary>
    private byte[] payload;

    /// <summary>
    /// Field of <see cref="DataFrame"/>.
    /// </summary>
    private ReceiverConfigMessage dataFrame;

    /// <summary>
    /// Field of <see cref="AckFrame"/>.
    /// </summary>
    private StatusFrame ackFrame;

    /// <summary>
    /// Field of <see cref="PollFrame"/>.
    /// </summary>
    private FrameDecoder2 pollFrame;

    /// <summary>
    /// Field of <see cref="Flags"/>.
    /// </summary>
    private byte flags;

    /// <summary>
    /// Field of <see cref="Mode"/>.
    /// </summary>
    private byte mode;

    /// <summary>
    /// Gets a value indicating whether these settings are valid.
    /// </summary>
    public bool IsValid
    {
        // Set only by the constructor; no other code shown changes it.
        get
        {
            return this.isValid;
        }

        private set
        {
            this.isValid = value;
        }
    }

    /// <summary>
    /// Gets or sets the sequence.
    /// </summary>
    public int Sequence
    {
        get
        {
            return this.sequence;
        }

        // Starts at a value from the constant table, which the constructor assigns.
        set
        {
            this.sequence = value;
        }
    }

    /// <summary>
    /// Gets or sets the header.
    /// </summary>
    public ReceiverEventHub2 Header
    {
        // The constructor leaves this null; callers must assign it before use.
        get
        {
            return this.header;
        }

        set
        {
            this.header = value;
        }
    }

    /// <summary>
    /// Gets or sets the config.
    /// </summary>
    public ReceiverReport Config
    {
        get
        {
            return this.config;
        }

        set
        {
            this.config = value;
        }
    }

    /// <summary>
    /// Gets or sets the session.
    /// </summary>
    public ReceiverDataView Session
    {
        get
        {
            return this.session;
        }

        set
        {
            this.session = value;
        }
    }

    /// <summary>
    /// Gets or sets the payload.
    /// </summary>
    public byte[] Payload
    {
        // Null until assigned. Readers must handle an unset payload.
        get
        {
            return this.payload;
        }

        set
        {
            this.payload = value;
        }
    }

    /// <summary>
    /// Gets or sets the data frame.
    /// </summary>
    public ReceiverConfigMessage DataFrame
    {
        // Holds the last configuration message; null until one is stored.
        get
        {
            return this.dataFrame;
        }

        set
        {
            this.dataFrame = value;
        }
    }

    /// <summary>
    /// Gets or sets the acknowledge frame.
    /// </summary>
    public StatusFrame AckFrame
    {
        // Holds the last status frame; null until one is stored.
        get
        {
            return this.ackFrame;
        }

        set
        {
            this.ackFrame = value;
        }
    }

    /// <summary>
    /// Gets or sets the poll frame.
    /// </summary>
    public FrameDecoder2 PollFrame
    {
        // Holds the last poll frame; null until one is stored.
        get
        {
            return this.pollFrame;
        }

        set
        {
            this.pollFrame = value;
        }
    }

    /// <summary>
    /// Gets or sets the flags.
    /// </summary>
    public byte Flags
    {
        get
        {
            return this.flags;
        }

        set
        {
            this.flags = value;
        }
    }

    /// <summary>
    /// Gets or sets the mode.
    /// </summary>
    public byte Mode
    {
        get
        {
            return this.mode;
        }

        set
        {
            this.mode = value;
        }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiveSettings"/> class.
    /// </summary>
    /// <param name="isValid">if set to <c>true</c> the settings are valid.</param>
    public ReceiveSettings(bool isValid)
    {
        // The validity flag is fixed here because its setter is private. Every object reference
        // starts null, and the counters and byte fields get their defaults from the constant
        // table.
        this.IsValid = isValid;
        this.Sequence = ConstantTable.Get(6);
        this.Header = null;
        this.Config = null;
        this.Session = null;
        this.Payload = null;
        this.DataFrame = null;
        this.AckFrame = null;
        this.PollFrame = null;
        // Flags and Mode start from the same constant table entry.
        this.Flags = (byte)ConstantTable.Get(1);
        this.Mode = (byte)ConstantTable.Get(1);
    }
}

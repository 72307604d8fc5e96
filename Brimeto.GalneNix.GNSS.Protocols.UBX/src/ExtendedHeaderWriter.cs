using System;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Outgoing frame whose parameterless form writes no payload body, which makes it a poll request;
/// the other constructor writes a fixed-layout configuration body.
/// </summary>
internal sealed class ExtendedHeaderWriter :
    OutgoingFrame
{
    private bool skipPayload;
    private byte mode;
    private bool firstOption;
    private bool secondOption;

    public ExtendedHeaderWriter ()
        : base ((FrameCode) (ushort) BitReader.bas (32))
    {
        skipPayload = BitReader.bas (3) != 0;
    }

    public ExtendedHeaderWriter (byte mode, bool firstOption, bool secondOption)
        : base ((FrameCode) (ushort) BitReader.bas (32))
    {
        skipPayload = BitReader.bas (2) != 0;
        this.mode = mode;
        this.firstOption = firstOption;
        this.secondOption = secondOption;
    }

    protected override void WritePayload (BitFrame frame)
    {
        frame.WriteHeader ();

        if (!skipPayload)
        {
            // The base flag word always goes out; each option only ORs an extra bit onto it.
            ushort flags = (ushort) BitReader.bas (25);

            if (firstOption)
            {
                flags = (ushort) (flags | BitReader.bas (31));
            }

            if (secondOption)
            {
                flags = (ushort) (flags | BitReader.bas (33));
            }

            // Field order and widths here set the byte layout of the payload, so reordering or
            // changing a cast moves every later field.
            FrameAccessor.Add (frame, (ushort) BitReader.bas (2));
            FrameAccessor.Add (frame, flags);
            FrameAccessor.Add (frame, (uint) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, mode);
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            // The first option is written both as a flag bit and as its own byte; the two must
            // stay in step.
            FrameAccessor.Add (frame, (byte) (firstOption ? BitReader.bas (3) : BitReader.bas (2)));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (ushort) BitReader.bas (2));
            FrameAccessor.Add (frame, (uint) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) (secondOption ? BitReader.bas (3) : BitReader.bas (2)));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (byte) BitReader.bas (2));
            FrameAccessor.Add (frame, (ushort) BitReader.bas (2));
            FrameAccessor.Add (frame, (uint) BitReader.bas (2));
            FrameAccessor.Add (frame, (uint) BitReader.bas (2));
        }

        frame.Complete ();
    }

    [Flags]
    public enum FrameFlags : ushort
    {
        None = 0,
        Option4 = 4,
        Option8 = 8,
        Option64 = 64,
        Option512 = 512,
        Option8192 = 8192,
        Option16384 = 16384,
    }
}

/// <summary>
/// Outgoing frame with three layouts chosen by the constructor: an empty poll, a category-only
/// poll, or a full body carrying a value and two trailer words.
/// </summary>
internal sealed class PayloadWriter :
    OutgoingFrame
{
    private FrameKind kind;
    private byte category;
    private uint payloadValue;
    private ushort partA;
    private ushort partB;
    private ushort partC;
    private ushort trailerA;
    private ushort trailerB;

    public PayloadWriter ()
        : base ((FrameCode) (ushort) BitReader.bas (4))
    {
        kind = (FrameKind) BitReader.bas (3);
    }

    public PayloadWriter (byte category)
        : base ((FrameCode) (ushort) BitReader.bas (4))
    {
        kind = (FrameKind) BitReader.bas (23);
        this.category = category;
    }

    public PayloadWriter (byte category, uint payloadValue, ushort trailerA, ushort trailerB)
        : base ((FrameCode) (ushort) BitReader.bas (4))
    {
        kind = (FrameKind) BitReader.bas (16);
        this.category = category;
        this.payloadValue = payloadValue;
        // This overload fills the three parts with fixed defaults; the seven-argument overload
        // lets the caller set them.
        partA = (ushort) BitReader.bas (2);
        partB = (ushort) BitReader.bas (25);
        partC = (ushort) BitReader.bas (2);
        this.trailerA = trailerA;
        this.trailerB = trailerB;
    }

    public PayloadWriter (byte category, uint payloadValue, ushort partA, ushort partB, ushort partC, ushort trailerA, ushort trailerB)
        : base ((FrameCode) (ushort) BitReader.bas (4))
    {
        kind = (FrameKind) BitReader.bas (16);
        this.category = category;
        this.payloadValue = payloadValue;
        this.partA = partA;
        this.partB = partB;
        this.partC = partC;
        this.trailerA = trailerA;
        this.trailerB = trailerB;
    }

    public PayloadWriter (byte category, ushort trailerA, ushort trailerB)
        : base ((FrameCode) (ushort) BitReader.bas (4))
    {
        kind = (FrameKind) BitReader.bas (16);
        this.category = category;
        payloadValue = (uint) BitReader.bas (2);
        partA = (ushort) BitReader.bas (2);
        partB = (ushort) BitReader.bas (2);
        partC = (ushort) BitReader.bas (2);
        this.trailerA = trailerA;
        this.trailerB = trailerB;
    }

    protected override void WritePayload (BitFrame frame)
    {
        frame.WriteHeader ();

        // Unknown and Header kinds write nothing between the start call and Complete.
        switch (kind)
        {
            case FrameKind.Body:

                FrameAccessor.Add (frame, category);

                break;
            case FrameKind.Trailer:

                FrameAccessor.Add (frame, category);
                FrameAccessor.Add (frame, (byte) BitReader.bas (2));
                FrameAccessor.Add (frame, (ushort) BitReader.bas (2));

                // The summed parts and the payload value are written only for the First and Second
                // categories; other categories go straight from the header to the trailers, so the
                // frame is shorter.
                switch ((PayloadCategory) category)
                {
                    case PayloadCategory.First:
                    case PayloadCategory.Second:

                        // Widened to uint before adding, so three ushorts near 65535 sum without
                        // wrapping, for example 65535 + 65535 + 1 = 131071.
                        FrameAccessor.Add (frame, (uint) partC + (uint) partA + partB);
                        FrameAccessor.Add (frame, payloadValue);

                        break;
                }

                FrameAccessor.Add (frame, trailerA);
                FrameAccessor.Add (frame, trailerB);
                FrameAccessor.Add (frame, (ushort) BitReader.bas (2));
                FrameAccessor.Add (frame, (ushort) BitReader.bas (2));

                break;
        }

        frame.Complete ();
    }

    /// <summary>
    /// Default and Zero share the value 0, so both names refer to the same category.
    /// </summary>
    public enum PayloadCategory : byte
    {
        Default = 0,
        Zero = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
    }

    [Flags]
    public enum OptionFlags : byte
    {
        None = 0,
        Alpha = 1,
        Beta = 2,
        Gamma = 4,
    }

    [Flags]
    public enum ControlFlags : ushort
    {
        None = 0,
        Empty = 0,
        Bit2 = 4,
        Bit3 = 8,
        Mask = 192,
    }

    [Flags]
    public enum ExtendedFlags : ushort
    {
        None = 0,
        Zero = 0,
        Small = 512,
        Large = 2048,
    }

    [Flags]
    public enum ModeFlags : ushort
    {
        None = 0,
        Zero = 0,
        Wide = 4096,
        Jumbo = 8192,
    }

    private enum FrameKind : int
    {
        Unknown = 0,
        Header = 1,
        Body = 2,
        Trailer = 3,
    }
}

/// <summary>
/// Fixed frame that always carries two bytes of the same constant value.
/// </summary>
internal sealed class SimpleFrameWriter :
    OutgoingFrame
{
    public SimpleFrameWriter ()
        : base ((FrameCode) (ushort) BitReader.bas (34))
    {
    }

    protected override void WritePayload (BitFrame frame)
    {
        frame.WriteHeader ();

        FrameAccessor.Add (frame, (byte) BitReader.bas (2));
        FrameAccessor.Add (frame, (byte) BitReader.bas (2));

        frame.Complete ();
    }
}

internal sealed class NullFrameWriter :
    OutgoingFrame
{
    public NullFrameWriter ()
        : base ((FrameCode) (ushort) BitReader.bas (35))
    {
    }

    /// <summary>
    /// Writes nothing at all, not even the start and Complete calls the other writers make.
    /// </summary>
    protected override void WritePayload (BitFrame frame)
    {
    }
}

internal sealed class CompleteOnlyWriter :
    OutgoingFrame
{
    public CompleteOnlyWriter ()
        : base ((FrameCode) (ushort) BitReader.bas (5))
    {
    }

    /// <summary>
    /// Produces a frame with an empty payload, which still goes through the start and Complete
    /// steps.
    /// </summary>
    protected override void WritePayload (BitFrame frame)
    {
        frame.WriteHeader ();
        frame.Complete ();
    }
}

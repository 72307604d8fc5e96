/*
 * Turns a byte stream into UBX frames one byte at a time, with Build driving a state machine. The
 * states run through two sync characters, class, identifier, a two-byte length, the payload and
 * two checksum bytes, and every accepted byte is added to the base buffer. A running two-byte
 * checksum over class through payload is compared with the trailing pair. On a match the length
 * and combined class/identifier go to the base and the frame is completed. Otherwise Reset clears
 * every parse field and ChecksumError is returned.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Class for accumulating data bytes that make up a received frame.
/// </summary>
internal class UBXFrameReceiver : FrameReceivedDataBase, ReceivedFrame
{
    /// <summary>
    /// States follow the byte order of a UBX frame, and each Build call advances at most one state.
    /// </summary>
    private enum ParseState
    {
        Idle = 0,
        Sync2 = 1,
        Class = 2,
        Identifier = 3,
        LengthLow = 4,
        LengthHigh = 5,
        Payload = 6,
        ChecksumA = 7,
        ChecksumB = 8
    }

    private ParseState parseState;
    /// <summary>
    /// Holds the raw low length byte until the high byte arrives, then the payload length that
    /// Payload counts against.
    /// </summary>
    protected int ExpectedLength;
    /// <summary>
    /// Running checksum over class, identifier, length and payload: for each byte the low sum adds
    /// the byte and the high sum adds the new low sum, both wrapping modulo 256 as bytes.
    /// </summary>
    protected byte checksumLow;
    protected byte checksumHigh;
    protected byte expectedChecksumLow;
    protected byte expectedChecksumHigh;
    /// <summary>
    /// Class goes in the high byte and identifier in the low byte, so class 0x01 with identifier
    /// 0x07 gives 0x0107.
    /// </summary>
    protected int MessageType;
    /// <summary>
    /// payloadBase - 2 is six, the header size: two sync bytes, class, identifier and two length
    /// bytes.
    /// </summary>
    protected int payloadBase = 8;

    /// <summary>
    /// initialises an instance of the received data.
    /// </summary>
    public UBXFrameReceiver()
        :base(ByteOrderType.LSB)
    {
    }

    /// <summary>
    /// Resets the instance, clears state to be ready for receiving data.
    /// </summary>
    public override void Reset()
    {
        // All parse fields are cleared before the base reset, so the next byte is tested as a
        // first sync character.
        parseState = ParseState.Idle;
        ExpectedLength = 0;
        checksumLow = 0;
        checksumHigh = 0;
        expectedChecksumLow = 0;
        expectedChecksumHigh = 0;
        MessageType = 0;
        base.PayloadLength = 0;
        base.Reset();
    }

    /// <summary>
    /// Builds the buffer, identifies the frame as it is received.
    /// </summary>
    /// <param name="data">received byte</param>
    /// <returns>FrameReceivedState</returns>
    public override FrameReceivedState Build(byte data)
    {
        FrameReceivedState state = FrameReceivedState.Receiving;
        switch (parseState)
        {
            case ParseState.Idle:
                AssertCondition(0 == base.Count, "Calling Build where SynchChar1 and Count is already here!");
                // UBX sync character 1
                if (data == 0xB5)
                {
                    Add(data);
                    parseState = ParseState.Sync2;
                }
                else 
                {
                    Reset();
                    state = FrameReceivedState.Discarding;
                }
                break;
            case ParseState.Sync2:
                AssertCondition(0 != base.Count, "Calling Build where SynchChar2 and incorrect Count!");
                // UBX sync character 2; it is not part of the checksum.
                if (data == 0x62)
                {
                    Add(data);
                    parseState = ParseState.Class;
                }
                else if (data == 0xB5)
                {
                    Reset();
                    Add(data);
                    parseState = ParseState.Sync2;
                }
                else
                {
                    Reset();
                    state = FrameReceivedState.Discarding;
                }
                break;
            case ParseState.Class:
                AssertCondition(0 != base.Count, "Calling Build where MessageClass and incorrect Count!");
                Add(data);
                MessageType = data << 8;
                checksumLow += data;
                checksumHigh += checksumLow;
                parseState = ParseState.Identifier;
                break;
            case ParseState.Identifier:
                AssertCondition(0 != base.Count, "Calling Build where MessageIdentifier and incorrect Count!");
                Add(data);
                MessageType += data;
                checksumLow += data;
                checksumHigh += checksumLow;
                parseState = ParseState.LengthLow;
                break;
            case ParseState.LengthLow:
                AssertCondition(0 != base.Count, "Calling Build where LengthBytes and incorrect Count!");
                Add(data);
                checksumLow += data;
                checksumHigh += checksumLow;
                ExpectedLength = data;
                parseState = ParseState.LengthHigh;
                break;
            case ParseState.LengthHigh:
                AssertCondition(0 != base.Count, "Calling Build where Payload and incorrect Count!");
                Add(data);
                checksumLow += data;
                checksumHigh += checksumLow;
                // The shifted value puts the first-received byte in the high half; the converted
                // result is the count Payload waits for.
                ExpectedLength = ByteOrdering.Convert((ushort)((ExpectedLength << 8) + data), ByteOrderType.MSB);
                // With no payload, Payload is skipped because it needs at least one byte to reach
                // its end test.
                if (ExpectedLength == 0)
                {
                   parseState = ParseState.ChecksumA;
                }
                else
                {
                    parseState = ParseState.Payload;
                    // The buffer holds only the six header bytes here, so the payload starts at
                    // index 6.
                    base.PayloadStartIndex = base.Count;
                }
                break;
            case ParseState.Payload:
                AssertCondition(0 != base.Count, "Calling Build where ChecksumCharA and incorrect Count!");
                Add(data);
                checksumLow += data;
                checksumHigh += checksumLow;
                // Example: a length of 4 fills buffer positions 7 to 10, and at Count 10, 10 - 6 =
                // 4 moves on to the checksum.
                if (base.Count - (payloadBase - 2) == ExpectedLength)
                {
                    parseState = ParseState.ChecksumA;
                }
                break;
            case ParseState.ChecksumA:
                AssertCondition(0 != base.Count, "Calling Build where ChecksumCharB and incorrect Count!");
                // Checksum bytes are buffered but are not fed into the running sums.
                Add(data);
                expectedChecksumLow = data;
                parseState = ParseState.ChecksumB;
                break;
            case ParseState.ChecksumB:
                AssertCondition(0 != base.Count, "Calling Build where ChecksumCharA and incorrect Count!");
                Add(data);
                expectedChecksumHigh = data;
                // On success the returned state stays Receiving, and the frame ends through
                // Complete.
                if (checksumLow == expectedChecksumLow && checksumHigh == expectedChecksumHigh)
                {
                    base.PayloadLength = ExpectedLength;
                    base.ID = MessageType;
                    this.Complete();
                }
                else
                {
                    // A mismatch throws away the whole frame, header included.
                    Reset();
                    state = FrameReceivedState.ChecksumError;
                    AssertCondition(false, "Calling Build where checksum does not match!");
                }
                break;
            default:
                state = FrameReceivedState.Discarding;
                AssertCondition(false, "Calling Build where data state is unknown!");
                break;
        }
        return state;
    }

    /// <summary>
    /// Checks a buffer expectation and logs it when it is not met.
    /// <param name="condition">boolean value of the assert state.</param>
    /// <param name="message">string for the assertion, to help with debugging</param>
    /// </summary>
    protected virtual void AssertCondition(bool condition, string message)
    {
        if (condition)
        {
            return;
        }
        // Failed checks are logged only after at least one frame has completed, so misses while
        // first syncing onto a stream stay silent.
        if (CompletedFramesCount != 0)
        {
            Log.Instance(this).Debug("assert:" + message);
        }
    }
}

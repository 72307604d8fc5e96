/*
 * Assembles one frame at a time from single bytes passed to Build, using a state machine kept in
 * m_state. A start byte of 0x02 begins a framed message that passes through sync, identifier,
 * length, an optional second length byte, payload, checksum and end byte. Three other start values
 * complete at once as one-byte frames. Every byte from sync through payload is added to runningSum
 * for the checksum. An unexpected byte resets the parser and returns Failed; a finished frame is
 * signalled through Complete, and Build still returns WaitingData.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;
using Brimeto.GalneNix.Core.Connections;

/// <summary>
/// Builds a received frame byte by byte.
/// </summary>
internal class FrameParser : FrameReceivedDataBase, IFrameSource
{
	#region Constants
    
    public const Int32 ShortLengthBytes = 4;
    public const Int32 MediumLengthBytes = 5;
    public const Int32 LongLengthBytes = 6;
    #endregion

	#region Fields
    private const Int32 SYN_LENGTH = 6;

	private ParseState m_state;
    protected Int32 runningSum;
    /// <summary>
    /// payloadSize is the payload byte count taken from the length byte or bytes; payloadLength is
    /// the header size plus two (6, or 7 with a second length byte), so payloadLength - 2 equals
    /// PayloadStartIndex.
    /// </summary>
    protected Int32 payloadSize;
	protected Int32 payloadLength;
    protected Int32 frameId;
    /// <summary>
    /// Set by AssignAppCheckbyteFlag when the identifier byte arrives and cleared only by Reset; it
    /// decides how the following length byte is handled.
    /// </summary>
    protected Boolean hasExtendedHeader;

    #endregion

	#region enums

	private enum ParseState
	{
		Start,
		Sync,
		Identifier,
		Length,
		ExtendedLength,
		Payload,
		Checksum,
		End
    }

    #endregion
        
    #region Construction
    #region .ctor
    public FrameParser( ) : base(ByteOrderType.Intel) 
    { 
    }
    #endregion
    #endregion

	#region Methods

    #region Public Methods
    
    #region FrameReceivedDataBase

    /// <summary>
    /// Returns to the start state and clears every per-frame counter, including the base
    /// PayloadLength, so the next byte must be a start byte.
    /// </summary>
    public override void Reset()
    {
        m_state = ParseState.Start;
        frameId = 0;
        runningSum = 0;
        payloadSize = 0;
        hasExtendedHeader = false;
        PayloadLength = 0;
        base.Reset();
    }

    public override FrameReceivedState Build(Byte data)
    {
        switch (m_state)
        {
            case ParseState.Start:
                // Only logs; the byte is still processed whatever the check gives.
                ValidateOrLog(Count == 0, StringTable.GetString2(32736));
                if (data == 0x02)
                {
                    // Have the start value. 
                    Add(data);
                    m_state = ParseState.Sync;
                    // The start byte itself is left out of the checksum.
                    runningSum = 0;
                }
                else if ((data == 0x06) || (data == 0x08) || (data == ConstantTable.Get(23)))
				{
					// No checksum or end byte follows; the frame completes on this single byte.
					base.ID = frameId = ConstantTable.Get(618) + data;
					Add(data);
					Complete();
                }
                else
                {
                    Reset();
                    return FrameReceivedState.Failed;
                }
                break;
            case ParseState.Sync:
                ValidateOrLog(Count != 0, StringTable.GetString2(32646));
                Add(data);
                runningSum += data;
                m_state = ParseState.Identifier;
                break;
            case ParseState.Identifier:
                ValidateOrLog(Count != 0, StringTable.GetString2(32672));
                Add(data);
                runningSum += data;
                base.ID = frameId = data;
                // Must run before the Length state so the flag is already known when the length
                // byte arrives.
                AssignAppCheckbyteFlag(ID);
                m_state = ParseState.Length;
                break;
            case ParseState.Length:
                ValidateOrLog(Count != 0, StringTable.GetString2(32582));
                Add(data);
                runningSum += data;
                payloadSize = data;
                // Start, sync, identifier and length bring Count to 4, so PayloadStartIndex is 4
                // and payloadLength - 2 is 4; with a second length byte both become 5.
                payloadLength = 6;
                if (hasExtendedHeader)
                {
                    // A second length byte follows.
                    payloadLength += 1;
                    m_state = ParseState.ExtendedLength;
                }
                else if (payloadSize == 0)
                {
                    // A zero-length payload goes straight to the checksum and PayloadStartIndex is
                    // not set.
                    m_state = ParseState.Checksum;
                }
                else
                {
                    m_state = ParseState.Payload;
                    PayloadStartIndex = Count;
                }
                break;
            case ParseState.ExtendedLength:
                ValidateOrLog(Count != 0, StringTable.GetString2(32611));
                Add(data);
                runningSum += data;
                // The first length byte is the high byte, whatever byte order the base class uses:
                // 0x01 then 0x2C gives 256 + 44 = 300.
                payloadSize = (payloadSize << 8) + data;
                if (payloadSize == 0)
                {
                    m_state = ParseState.Checksum;
                }
                else
                {
                    m_state = ParseState.Payload;
                    PayloadStartIndex = Count;
                }
                break;
            case ParseState.Payload:
                ValidateOrLog(Count != 0, StringTable.GetString2(32572));
                Add(data);
                runningSum += data;
                // Example with one length byte and payloadSize 3: the payload raises Count from 5
                // to 7, and 7 - 4 == 3 moves on to Checksum.
                if ((Count - (payloadLength - 2)) == payloadSize)
                {
                    m_state = ParseState.Checksum;
                }
                break;
            case ParseState.Checksum:
                ValidateOrLog(Count != 0, StringTable.GetString2(31961));
                Add(data);
                // Only the low byte of the sum is compared: sync 0x10, identifier 0x20, length
                // 0x01 and payload 0xF0 sum to 289, and 289 % 256 = 33 (0x21).
                if (data == (Byte)(runningSum % 256))
                {
                    m_state = ParseState.End;
                }
                else
                {
                    Reset();
                    ValidateOrLog(false, StringTable.GetString2(31989));
                    return FrameReceivedState.Failed;
                }
                break;
            case ParseState.End:
                ValidateOrLog(Count != 0, StringTable.GetString2(31892));
                if (data == 0x03)
                {
                    Add(data);
                    // PayloadLength is published only after the end byte is accepted.
                    PayloadLength = payloadSize;
                    Complete();
                }
                else
                {
                    Reset();
                    ValidateOrLog(false, StringTable.GetString2(31925));
                    return FrameReceivedState.Failed;
                }
                break;
            default:
                ValidateOrLog(false, StringTable.GetString2(31911));
                // Unlike the other failures, this path does not reset the parser.
                return FrameReceivedState.Failed;
        }
        return FrameReceivedState.WaitingData;
    }

    #endregion

    #endregion

    #region Protected Methods

    protected virtual void ValidateOrLog(Boolean value, String message)
    {
        // Logging happens only before the first frame has been completed.
        if (!value && CompletedFramesCount == 0)
        {
            Log.Instance<FrameParser>(this).Debug("DCOL Frame Assert: " + message);
        }
    }

    #endregion
    #region Private Methods

    /// <summary>
    /// Set the support for the extended length header based on the Id of the message.
    /// </summary>
    /// <param name="recordId">The Id of the message.</param>
    private void AssignAppCheckbyteFlag(Int32 recordId)
    {
        ReplyCode replyCode = (ReplyCode)(UInt16)recordId;
        // Any other identifier leaves the flag as it is, which after Reset is false.
        if ((UInt16)replyCode != ConstantTable.Get(193))
        {
            return;
        }
        hasExtendedHeader = true;
    }

    #endregion
    #endregion
}

/*
 * Decodes one incoming frame into an immutable ChannelData record. The constructor hands the frame
 * to FrameMessageBase under the identifier from BitReader.bas(21), pulls nine integer fields from
 * it in a fixed order, then copies the frame's timestamp onto the message. A failed decode is only
 * logged, so readers must check Data for null.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

/// <summary>
/// Channel report received from the device
/// </summary>
internal sealed class ChannelReport : FrameMessageBase
{
    /// <summary>
    /// Decoded report content
    /// </summary>
    public ChannelData Data { get; private set; }


    public ChannelReport(ReceivedFrame rawFrameData)
        : base(rawFrameData, (FrameId)(UInt16)BitReader.bas(21))
    {
        // Any exception while reading is logged and swallowed, so the object is still created; in
        // that case Data stays null and SetTimestamp is never reached.
        try
        {
            // The getters take no offset, so values come out in call order. This sequence of nine
            // reads (UInt32, three Int32, two UInt32, Int32, two UInt32) must match the payload
            // layout, and reordering it shifts every later field.
            UInt32 id = rawFrameData.GetUInt32Value();
            Int32 start = rawFrameData.GetInt32Value();
            Int32 stop = rawFrameData.GetInt32Value();
            Int32 step = rawFrameData.GetInt32Value();
            UInt32 width = rawFrameData.GetUInt32Value();
            UInt32 height = rawFrameData.GetUInt32Value();
            Int32 depth = rawFrameData.GetInt32Value();
            UInt32 channel = rawFrameData.GetUInt32Value();
            UInt32 revision = rawFrameData.GetUInt32Value();
            Data = new ChannelData(id, start, stop, step, width, height, depth, channel, revision);
            this.SetTimestamp(rawFrameData.Timestamp);
        }
        catch (Exception ex)
        {
            Log.Instance<ChannelReport>(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Immutable holder for the decoded fields; the setters are private and only the constructor
    /// assigns them.
    /// </summary>
    public class ChannelData
    {
        public UInt32 Id { get; private set; }

        public Int32 Start { get; private set; }

        public Int32 Stop { get; private set; }

        public Int32 Step { get; private set; }

        public UInt32 Width { get; private set; }

        public UInt32 Height { get; private set; }

        public Int32 Depth { get; private set; }

        public UInt32 Channel { get; private set; }

        public UInt32 Revision { get; private set; }

        public ChannelData(UInt32 id, Int32 start, Int32 stop, Int32 step, UInt32 width,
                           UInt32 height, Int32 depth, UInt32 channel, UInt32 revision)
        {
            Id = id;
            Start = start;
            Stop = stop;
            Step = step;
            Width = width;
            Height = height;
            Depth = depth;
            Channel = channel;
            Revision = revision;
        }
    }
}

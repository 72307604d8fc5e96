/*
 * Decodes a configuration datagram of variable length: five leading fields are always read, then
 * each later group is read only while the payload still extends past the current read position.
 * Fields that are absent keep their zero or false defaults. Enabled and Inverted are not read from
 * the frame but derived from which optional groups were present and from the retries value. All
 * values are copied into a new ReceiverConfig and the timestamp is set inside the same try, so an
 * exception is logged and leaves Config null and no timestamp set.
 */
using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;

/// <summary>
/// Represets all the possible configuration data that can exist within a valid DCOL configuration datagram.
/// </summary>
internal sealed class ReceiverConfigMessage
    : FrameDataBase
{
    public const Double DefaultThreshold = 0.15;

    /// <summary>
    /// Field holds the configuration read from the datagram.
    /// </summary>
    private ReceiverConfig m_Config;

    /// <summary>
    /// Gets the <see cref="ReceiverConfig"/> instance associated with this datagram.
    /// </summary>
    public ReceiverConfig Config
    {
        get { return m_Config; }
        private set { m_Config = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ReceiverConfigMessage"/> class. 
    /// </summary>
    /// <param name="frameData">Frame data.</param>
    public ReceiverConfigMessage(IFrameSource frameData)
        : base(frameData, (ReplyCode)ConstantTable.Get(65))
    {
        // The zero and false initial values are what Config reports for any optional field that
        // the payload does not contain.
        Byte status = 0;
        Int16 gain = 0;
        Int16 offset = 0;
        Int16 threshold = 0;
        Int16 period = 0;
        Int16 delay = 0;
        Int16 timeout = 0;
        Boolean enabled = false;
        Int16 retries = 0;
        Byte priority = 0;
        Byte level = 0;
        Int16 limit = 0;
        Int16 interval = 0;
        Byte channel = 0;
        Boolean inverted = false;
        Int16 margin = 0;

        try
        {
            FrameAccessor.GetValue(frameData, out status);
            FrameAccessor.GetValue(frameData, out gain);
            FrameAccessor.GetValue(frameData, out offset);
            FrameAccessor.GetValue(frameData, out threshold);
            FrameAccessor.GetValue(frameData, out period);

            // Converts the frame's Index into a payload position by subtracting a table constant;
            // a PayloadLength greater than that position means more fields remain.
            Int32 position = frameData.Index - ConstantTable.Get(7);
            if (frameData.PayloadLength > position)
            {
                FrameAccessor.GetValue(frameData, out delay);
            }

            // Recomputed before each optional group so that it reflects the reads just made;
            // reusing the old value would test a stale position.
            position = frameData.Index - ConstantTable.Get(7);
            if (frameData.PayloadLength > position)
            {
                FrameAccessor.GetValue(frameData, out timeout);
            }

            position = frameData.Index - ConstantTable.Get(7);
            if (frameData.PayloadLength > position)
            {
                FrameAccessor.GetValue(frameData, out retries);
            }

            // The five fields in this group are read together, so a payload that ends partway
            // through the group throws, and the catch leaves Config null.
            position = frameData.Index - ConstantTable.Get(7);
            if (frameData.PayloadLength > position)
            {
                FrameAccessor.GetValue(frameData, out priority);
                FrameAccessor.GetValue(frameData, out level);
                FrameAccessor.GetValue(frameData, out limit);
                FrameAccessor.GetValue(frameData, out interval);
                FrameAccessor.GetValue(frameData, out channel);

                // Enabled becomes true only when this group is present and retries is nonzero; for
                // example, retries 0 with the group present gives Enabled false.
                enabled = true;
                if (retries == 0)
                {
                    enabled = false;
                }
            }

            // When a margin is present it overrides the earlier result: Enabled is forced to false
            // and Inverted to true, even if the retries group set Enabled.
            position = frameData.Index - ConstantTable.Get(7);
            if (frameData.PayloadLength > position)
            {
                FrameAccessor.GetValue(frameData, out margin);
                enabled = false;
                inverted = true;
            }

            // The config object is created only after every read has succeeded, so a partial parse
            // never replaces Config.
            Config = new ReceiverConfig();
            Config.Status = status;
            Config.Gain = gain;
            Config.Offset = offset;
            Config.Threshold = threshold;
            Config.Period = period;
            Config.Delay = delay;
            Config.Timeout = timeout;
            Config.Enabled = enabled;
            Config.Retries = retries;
            Config.Priority = priority;
            Config.Level = level;
            Config.Limit = limit;
            Config.Interval = interval;
            Config.Channel = channel;
            Config.Inverted = inverted;
            Config.Margin = margin;

            // Set last so that a message whose decoding threw keeps no timestamp.
            SetTimestamp(frameData.Timestamp);
        }
        catch (Exception x)
        {
            Log.Instance<ReceiverConfigMessage>(this).Error(x.Message, x);
        }
    }

    /// <summary>
    /// Holds the configuration values of the remote device.
    /// </summary>
    public class ReceiverConfig
    {
        /// <summary>
        /// Plain storage for the decoded values; it does no validation or conversion, so ranges are
        /// whatever the datagram carried.
        /// </summary>
        private Byte m_Status;
        private Int16 m_Gain;
        private Int16 m_Offset;
        private Int16 m_Threshold;
        private Int16 m_Period;
        private Int16 m_Delay;
        private Int16 m_Timeout;
        private Boolean m_Enabled;
        private Int16 m_Retries;
        private Byte m_Priority;
        private Byte m_Level;
        private Int16 m_Limit;
        private Int16 m_Interval;
        private Byte m_Channel;
        private Boolean m_Inverted;
        private Int16 m_Margin;

        public Byte Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }

        public Int16 Gain
        {
            get { return m_Gain; }
            set { m_Gain = value; }
        }

        public Int16 Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public Int16 Threshold
        {
            get { return m_Threshold; }
            set { m_Threshold = value; }
        }

        public Int16 Period
        {
            get { return m_Period; }
            set { m_Period = value; }
        }

        public Int16 Delay
        {
            get { return m_Delay; }
            set { m_Delay = value; }
        }

        public Int16 Timeout
        {
            get { return m_Timeout; }
            set { m_Timeout = value; }
        }

        public Boolean Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Int16 Retries
        {
            get { return m_Retries; }
            set { m_Retries = value; }
        }

        public Byte Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public Byte Level
        {
            get { return m_Level; }
            set { m_Level = value; }
        }

        public Int16 Limit
        {
            get { return m_Limit; }
            set { m_Limit = value; }
        }

        public Int16 Interval
        {
            get { return m_Interval; }
            set { m_Interval = value; }
        }

        public Byte Channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        public Boolean Inverted
        {
            get { return m_Inverted; }
            set { m_Inverted = value; }
        }

        public Int16 Margin
        {
            get { return m_Margin; }
            set { m_Margin = value; }
        }
    }

    public enum ConfigRole : byte
    {
        Primary = 1,
        Secondary = 2,
    }
}

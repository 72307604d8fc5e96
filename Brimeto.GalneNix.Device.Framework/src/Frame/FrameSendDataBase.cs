using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
    /// <summary>
    /// Represents the frame of sending data to a device, it stored the data to be sent from client.
    /// </summary>
    public abstract class FrameSendDataBase : FrameData, IFrameSendData
    {
        #region field

        private ITimestamp _Timestamp;

        #endregion field

        #region properties

        /// <inheritdoc/>
        public ITimestamp Timestamp
        {
            get
            {
                return this._Timestamp;
            }

            set
            {
                this._Timestamp = value;
            }
        }

        /// <inheritdoc/>
        public virtual bool IsValid
        {
            get
            {
                return this._Timestamp != null && this.IsComplete;
            }

            set
            {
                if (value)
                {
                    this.Timestamp = new Timestamp();
                }
                else
                {
                    this.Timestamp = null;
                }
            }
        }

        #endregion properties

        #region constructors

        /// <summary>
        /// Initializes a new instance of FrameSendDataBase class.
        /// </summary>
        public FrameSendDataBase()
        {
            this.Timestamp = null;
        }

        /// <summary>
        /// Initializes a new instance of FrameSendDataBase class with byte-order set.
        /// </summary>
        /// <param name="byteOrder">The GIS order of bytes in frame (<see cref="T:Brimeto.GalneNix.Core.ByteOrderType"/>).</param>
        public FrameSendDataBase(ByteOrderType byteOrder)
            : base(byteOrder)
        {
            this.Timestamp = null;
        }

        /// <summary>
        /// Initializes a new instance of the FrameSendDataBase class with another <see cref="T:Brimeto.GalneNix.Device.Framework.Frame.FrameSendDataBase"/> instance.
        /// </summary>
        /// <param name="frame">The other <see cref="T:Brimeto.GalneNix.Device.Framework.Frame.FrameSendDataBase"/> instance.</param>
        public FrameSendDataBase(FrameSendDataBase frame)
            : base(frame)
        {
            // Dereferences frame, so a null argument throws NullReferenceException.
            this.Timestamp = frame.Timestamp;
        }

        #endregion constructors

        /// <inheritdoc/>
        public override void Complete()
        {
            base.Complete();
            // Send frames get their timestamp when building completes, not when actually sent.
            this.Timestamp = new Timestamp();
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            base.Reset();
            this.Timestamp = null;
        }

        /// <inheritdoc/>
        public virtual void Add(byte[] data, short length)
        {
            // AddStorage is expected to grow Store by length at its end, since the copy targets
            // the final length bytes.
            this.AddStorage(length);
            // Only the first length bytes of data are copied; data must hold at least that many.
            Array.Copy(data, 0, this.Store, this.Store.Length - length, length);

            this.Index += length;
        }

        /// <inheritdoc/>
        public virtual void Add(byte[] data, short length, bool reverse)
        {
            byte[] valueBytes = data;
            if (reverse)
            {
                // Copied so reversing never changes the caller's array; only the first length
                // bytes are taken, before the reversal.
                valueBytes = new byte[length];
                Array.Copy(data, valueBytes, length);
                Array.Reverse(valueBytes);
            }

            this.Add(valueBytes, length);
        }
    }
}

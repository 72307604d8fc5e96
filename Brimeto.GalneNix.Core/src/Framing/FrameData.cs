using System;

namespace Brimeto.GalneNix.Core.Framing
{
    /// <summary>
    /// FrameData for Sequential store of bytes
    /// </summary>
    public class FrameData : IFrameData
    {
        #region Members

        private int index;
        private bool isComplete;
        private bool isEOF;
        private ByteOrderType byteOrder;
        private byte[] store;

        #endregion

        #region Properties
        /// <summary>
        /// Gets a value indicating whether this instance is complete.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsComplete { get { return this.isComplete; } protected set { this.isComplete = value; } }

        /// <summary>
        /// Gets a value indicating whether this instance is EOF.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is EOF; otherwise, <c>false</c>.
        /// </value>
        public bool IsEOF { get { return this.isEOF; } protected set { this.isEOF = value; } }

        /// <summary>
        /// Gets the byte order.
        /// </summary>
        /// <value>
        /// The byte order.
        /// </value>
        public ByteOrderType ByteOrder { get { return this.byteOrder; } protected set { this.byteOrder = value; } }

        /// <summary>
        /// Gets the store.
        /// </summary>
        /// <value>
        /// The store.
        /// </value>
        public byte[] Store { get { return this.store; } protected set { this.store = value; } }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                if (this.Store == null)
                    return 0;
                else
                    return this.Store.Length;
            }
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index
        {
            get
            {
                return this.index;
            }
            set
            {
                // Check for null store and return EOF
                if (this.Store == null)
                {
                    this.index = 0;
                    this.IsEOF = true;
                }
                // if index increased is out of bounds return EOF and start over
                else if (value > this.Store.Length)
                {
                    // The field is reset to 0 before the throw, so after a failed move the
                    // position is back at the start.
                    this.index = 0;
                    this.IsEOF = true;
                    throw new IndexOutOfRangeException("Trying to access a frame that is beyond its stored data.");
                }
                else if (value == this.Store.Length)
                {
                    this.IsEOF = true;
                }
                else
                {
                    this.IsEOF = false;
                }
                this.index = value;
            }
        }

        #endregion Properties

        #region Methods

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FrameData"/> class.
        /// </summary>
        public FrameData()
        {
            // IsEOF is set before Index. The Index setter then sees a null store and keeps EOF
            // true.
            this.ByteOrder = ByteOrderType.SystemOrder;
            this.IsEOF = true;
            this.Index = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameData"/> class.
        /// </summary>
        /// <param name="byteOrder">The byte order.</param>
        public FrameData(ByteOrderType byteOrder)
        {
            this.ByteOrder = byteOrder;
            this.IsEOF = true;
            this.Index = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameData"/> class.
        /// </summary>
        /// <param name="frame">The frame.</param>
        public FrameData(FrameData frame)
        {
            this.ByteOrder = frame.byteOrder;
            this.IsComplete = frame.IsComplete;
            this.IsEOF = frame.IsEOF;
            this.Store = frame.Store == null ? null : (byte[])frame.Store.Clone();
            // Index is set after Store so the setter checks it against the cloned length.
            this.Index = frame.Index;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameData"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        public FrameData(byte[] store)
        {
            this.ByteOrder = ByteOrderType.SystemOrder;
            this.IsComplete = false;
            // The caller's array is kept as given, not copied, so later changes to it show through
            // this frame.
            this.Store = store;
            // Setting Index to 0 clears EOF when the store is not null.
            this.Index = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameData"/> class.
        /// </summary>
        /// <param name="store">The store.</param>
        /// <param name="byteOrder">The byte order.</param>
        public FrameData(byte[] store, ByteOrderType byteOrder)
        {
            this.ByteOrder = byteOrder;
            this.IsComplete = false;
            this.IsEOF = false;
            this.Store = store;
            this.Index = 0;
        }

        #endregion Constructors

        #region GetValue

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>
        /// ValueObject
        /// </returns>
        public virtual byte GetValue()
        {
            if (this.IsEOF)
                throw new InvalidOperationException("EFO; Error while retrieving X value.");

            return this.Store[this.Index++];
        }

        #endregion  GetValue


        #region Add
        /// <summary>
        /// Adds the storage.
        /// </summary>
        /// <param name="length">The length.</param>
        public void AddStorage(int length)
        {
            if (this.Store == null)
                this.Store = new byte[length];
            else
            {
                byte[] tmp = this.Store;
                // Array.Resize allocates a new array. Any reference held to the old Store no
                // longer sees later writes.
                Array.Resize(ref tmp, this.Store.Length + length);
                this.Store = tmp;
            }
        }

        /// <summary>
        /// Adds the specified newval.
        /// </summary>
        /// <param name="newval">The newval.</param>
        public virtual void Add(byte newval)
        {
            this.AddStorage(1);
            this.Index = this.Store.Length - 1;
            this.Store[this.Index++] = newval;
        }

        /// <summary>
        /// Adds the specified data buffer.
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="count">The count.</param>
        public virtual void Add(byte[] dataBuffer, int startIndex, int count)
        {
            this.AddStorage(count);
            this.Index = this.Store.Length - count;
            for (int i = 0; i < count; i++)
            {
                this.Store[this.Index++] = dataBuffer[startIndex + i];
            }
        }

        #endregion Add

        #region Complete

        /// <summary>
        /// Completes this instance.
        /// </summary>
        public virtual void Complete()
        {
            this.IsComplete = true;
            this.Index = 0;
        }
        #endregion Complete

        #region Reset

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            // After clearing, setting Index to 0 with no store sets EOF.
            this.IsComplete = false;
            this.Store = null;
            this.Index = 0;
        }
        #endregion Reset

        #endregion Methods
    }
}

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;
using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// A generic Basic input converter that builds a frame as well as processes the data into the
    /// basic received data format.
    /// </summary>
    /// <typeparam name="FrameType">A FrameType that implements the
    /// <see cref="IFrameReceivedData"/> interface.</typeparam>
    /// <typeparam name="DataType">A DataType that implements the
    /// <see cref="IBasicReceivedData"/> interface..</typeparam>
    public class BasicInputConverter<FrameType, DataType> 
        : FrameInputConverterBase, IBasicInputConverter
        where FrameType : IFrameReceivedData, new()
        where DataType : IBasicReceivedData<FrameType>
    {

        #region Fields

        /// <summary>
        /// Stores the BasicDataReceived event that will be published when the data is processed.
        /// </summary>
        private ProtectedEventHandler<IBasicReceivedData> m_basicDataReceived = null;

        /// <summary>
        /// Stores the data factory used to process the data.
        /// </summary>
        private IBasicReceivedDataFactory<FrameType, DataType> m_basicFactory
            = null;

        /// <summary>
        /// Stores the FramePendingFrame object that is being worked on by the converter.
        /// </summary>
        private FrameType m_pendingFrame = default(FrameType);
        #endregion

        #region Events
        /// <summary>
        /// Occurs when data has been processed into a basic received data object.
        /// </summary>
        public event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived
        {
            // Uses the same compare-and-swap retry pattern as the other events, so subscription
            // needs no lock.
            add
            {
                ProtectedEventHandler<IBasicReceivedData> current = m_basicDataReceived;
                ProtectedEventHandler<IBasicReceivedData> origin;
                do
                {
                    origin = current;
                    ProtectedEventHandler<IBasicReceivedData> value2 = (ProtectedEventHandler<IBasicReceivedData>)Delegate.Combine(origin, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_basicDataReceived, value2, origin);
                }
                while (current != origin);
            }
            remove
            {
                ProtectedEventHandler<IBasicReceivedData> current = m_basicDataReceived;
                ProtectedEventHandler<IBasicReceivedData> origin;
                do
                {
                    origin = current;
                    ProtectedEventHandler<IBasicReceivedData> value2 = (ProtectedEventHandler<IBasicReceivedData>)Delegate.Remove(origin, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_basicDataReceived, value2, origin);
                }
                while (current != origin);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Converter Key for this input converter.
        /// </summary>
        public override KeyValuePair<int, int> ConverterKey
        {
            get
            {
                // The key is built from the two type hash codes, so every converter with the same
                // FrameType and DataType pair shares one key.
                return new KeyValuePair<int, int>(typeof(FrameType).GetHashCode(),
                                                  typeof(DataType).GetHashCode());
            }
        }
       
        /// <summary>
        /// Gets a reference to the basic factory object.
        /// </summary>
        protected IBasicReceivedDataFactory<FrameType, DataType> BasicFactory
        {
            get { return m_basicFactory; }
            private set { m_basicFactory = value; }
        }

        /// <summary>
        /// Gets a reference to the pending frame object.
        /// </summary>
        protected FrameType PendingFrame
        {
            get { return m_pendingFrame; }
            private set { m_pendingFrame = value; }
        }
        #endregion

        #region Constructors and Destructors
        public BasicInputConverter(IBasicReceivedDataFactory<FrameType, DataType> basicFactory)
        {
            BasicFactory = basicFactory;

            // The factory is dereferenced without a check, so a null factory throws here even
            // though Process later tests BasicFactory for null.
            BasicFactory.DataReceived += OnDataReceived;

            // The new() constraint allows a fresh empty frame to be ready before the first byte
            // arrives.
            PendingFrame = new FrameType();
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Process method for creating a frame.
        /// </summary>
        /// <param name="data">A data byte for processing into the frame.</param>
        /// <returns>A build state result value.</returns>
        public override FrameBuildState Process(byte data)
        {
            if (PendingFrame == null)
            {
                return FrameBuildState.None;
            }
            FrameBuildState buildState = FrameBuildState.InvalidData;
            // The frame decides for itself how each byte advances, and its received state is
            // mapped onto the coarser build state.
            FrameReceivedState receivedState = PendingFrame.Build(data);
            switch (receivedState)
            {
                case FrameReceivedState.ValidData:
                    buildState = FrameBuildState.InProgress;
                    // A byte can be valid without finishing the frame; Complete is reported only
                    // on the byte that completes it.
                    if (PendingFrame.IsComplete == true)
                    {
                        buildState = FrameBuildState.Complete;
                        // Raw-frame subscribers are notified before the factory turns the frame
                        // into typed data.
                        Publish(PendingFrame);
                        if (BasicFactory != null)
                        {
                            BasicFactory.OnDataReceived(PendingFrame);
                        }

                        // A new frame replaces the published one so that later bytes never change
                        // an object that subscribers already hold.
                        PendingFrame = new FrameType();
                    }
                    break;
                case FrameReceivedState.None:
                case FrameReceivedState.InvalidData:
                case FrameReceivedState.InvalidID:
                case FrameReceivedState.InvalidLength:
                case FrameReceivedState.InvalidChecksum:
                case FrameReceivedState.ChecksumMismatch:
                case FrameReceivedState.MissingTerminator:
                // Every failure state reports InvalidData and leaves PendingFrame as it is, so any
                // recovery from a bad byte is up to the frame's own Build.
                default:
                    break;
            }
            
            return buildState;
        }

        /// <summary>
        /// Soft Reset method that Primes the input converter to start building a new frame.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Full reset method which resets the input converter entirely forcing the protocols to start from scratch.
        /// </summary>
        public override void FullReset()
        {
        }
        #endregion

        #region OnEventHandlers
        /// <summary>
        /// Method called when data is received and error checking has completed successfully.
        /// </summary>
        /// <param name="data">A reference to the data object to be processed.</param>
        protected virtual void OnDataReceived(DataType data)
        {
            // Null or invalid results from the factory are dropped here, before the device's own
            // Filter sees them.
            if (data != null)
            {
                if (data.IsValid == true)
                {
                    m_basicDataReceived.Publish(data);
                }
            }
        }
        #endregion


    }
}

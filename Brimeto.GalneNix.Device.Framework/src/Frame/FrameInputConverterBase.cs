using System.Collections.Generic;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Framing;
using Brimeto.GalneNix.Device.Framework.Frame;


namespace Brimeto.GalneNix.Device.Framework.Frame
{
    /// <summary>
    /// This base owns the FrameDataReceived publication, and subclasses supply the byte-by-byte
    /// frame building through Process.
    /// </summary>
    public abstract class FrameInputConverterBase : IFrameInputConverter
    {
        #region Fields

        /// <summary>
        /// Stores the Frame Received Data event that will be published when the data is completed.
        /// </summary>
        private ProtectedEventHandler<IFrameReceivedData> m_frameReceivedData = null;
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Gets the converter Key value for this input converter.
        /// </summary>
        public abstract KeyValuePair<int, int> ConverterKey { get; }

        /// <summary>
        /// Process method for building a frame.
        /// </summary>
        /// <param name="data">A data byte for processing into the frame.</param>
        /// <returns>A build state result value.</returns>
        public abstract FrameBuildState Process(byte data);

        /// <summary>
        /// Soft Reset method that Primes the input converter to start building a new frame.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Hard reset method that Resets the input converter entirely clearing out any impartially built
        /// frames.
        /// </summary>
        public abstract void FullReset();
        #endregion

        #region Events
        /// <summary>
        /// Occurs when a frame has completed being built or received.
        /// </summary>
        public event ProtectedEventHandler<IFrameReceivedData> FrameDataReceived
        {
            // Lock-free subscription: the loop repeats the compare-and-swap until no concurrent
            // add or remove has intervened.
            add
            {
                ProtectedEventHandler<IFrameReceivedData> current = m_frameReceivedData;
                ProtectedEventHandler<IFrameReceivedData> original;
                do
                {
                    original = current;
                    ProtectedEventHandler<IFrameReceivedData> newValue = (ProtectedEventHandler<IFrameReceivedData>)System.Delegate.Combine(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_frameReceivedData, newValue, original);
                }
                while (current != original);
            }
            remove
            {
                ProtectedEventHandler<IFrameReceivedData> current = m_frameReceivedData;
                ProtectedEventHandler<IFrameReceivedData> original;
                do
                {
                    original = current;
                    // If the handler was never added, Remove returns the same delegate and the
                    // loop ends after a single pass.
                    ProtectedEventHandler<IFrameReceivedData> newValue = (ProtectedEventHandler<IFrameReceivedData>)System.Delegate.Remove(original, value);
                    current = System.Threading.Interlocked.CompareExchange(ref m_frameReceivedData, newValue, original);
                }
                while (current != original);
            }
        }
        #endregion


        #region Protected Methods

        /// <summary>
        /// Publishes the FrameDataReceived event.
        /// </summary>
        /// <param name="data">A reference to the data object to be published.</param>
        protected void Publish(IFrameReceivedData data)
        {
            // This is called on whatever thread feeds Process, so handlers run synchronously on
            // that thread.
            m_frameReceivedData.Publish(data);
        }
        #endregion
    }
}

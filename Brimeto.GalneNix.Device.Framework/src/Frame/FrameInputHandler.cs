using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.GalneNix.Core;

namespace Brimeto.GalneNix.Device.Framework.Frame
{
    /// <summary>
    /// Represents the object that handles server input data.
    /// </summary>
    public class FrameInputHandler : IDisposable
    {
        /// <summary>
        /// Occurs when received a data, but it cannot recognize the specific frame in the data.
        /// </summary>
        public event ProtectedEventHandler<int> UnknownDataReceived
        {
            // Lock-free add: the combined delegate is published only if the field still holds the
            // snapshot it was built from; otherwise the loop retries with the value another thread
            // stored, so no concurrent subscription is lost.
            add
            {
                ProtectedEventHandler<int> handler = this._UnknownDataReceivedHandler;
                ProtectedEventHandler<int> newhandler;
                ProtectedEventHandler<int> comparedHandler;

                do
                {
                    comparedHandler = handler;
                    newhandler = (ProtectedEventHandler<int>) Delegate.Combine(comparedHandler, value);
                } while ((handler =
                    Interlocked.CompareExchange(ref this._UnknownDataReceivedHandler, newhandler, comparedHandler)) !=
                         comparedHandler);
            }
            // Same compare-and-swap retry as add; removing a handler that was never added leaves
            // the list unchanged but still completes the exchange.
            remove
            {
                ProtectedEventHandler<int> handler = this._UnknownDataReceivedHandler;
                ProtectedEventHandler<int> newhandler;
                ProtectedEventHandler<int> comparedHandler;

                do
                {
                    comparedHandler = handler;
                    newhandler = (ProtectedEventHandler<int>) Delegate.Remove(comparedHandler, value);
                } while ((handler =
                    Interlocked.CompareExchange(ref this._UnknownDataReceivedHandler, newhandler, comparedHandler)) !=
                         comparedHandler);
            }
        }

        /// <summary>
        /// Gets a flag that indicates whether the handler is start analyzing. 
        /// </summary>
        public bool Started
        {
            // A zero timeout makes this a non-blocking poll of the event's signaled state; after
            // Dispose the event field is null, so reading this property throws.
            get
            {
                return this._StartedEvent.WaitOne(0, false);
            }
        }

        /// <summary>
        /// Initializes a new instance of the FrameInputHandler class.
        /// </summary>
        public FrameInputHandler()
        {
            this._StartedEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Start the analyzing.
        /// </summary>
        public void Start()
        {
            this._StartedEvent.Set();
        }

        /// <summary>
        /// Stop the analyzing.
        /// </summary>
        public void Stop()
        {
            this._StartedEvent.Reset();
        }

        /// <summary>
        /// Analyze the received data from the connection.
        /// </summary>
        /// <param name="data">The received data.</param>
        public void OnConnectionDataReceived(byte data)
        {
            // Bytes arriving while stopped are dropped entirely and are not counted as unknown.
            if (!this.Started)
            {
                return;
            }

            // Process the data.
            this.ProcessGeneral(data);

            // Invoke the event.
            this.InvokeCommonEvents();
        }

        /// <summary>
        /// Add a server analyzer to a specific frame input analyzing handler.
        /// </summary>
        /// <param name="converter">The server analyzer.</param>
        public void InstallConverter(IFrameInputConverter converter)
        {
            // The converter dictionary is iterated on every received byte without a lock, so
            // changing it during analysis could break that enumeration.
            if (this.Started)
            {
                throw new InvalidOperationException(
                    "Can not install a frame input convert while the analysis thread is working.");
            }

            // The dictionary is created lazily on first install; until then every byte is ignored,
            // not counted as unknown.
            if (this._FrameConverters == null)
            {
                this._FrameConverters = new Dictionary<KeyValuePair<int, int>, IFrameInputConverter>
                {
                    { converter.ConverterKey, converter }
                };
            }
            else
            {
                // Dictionary.Add throws on a duplicate ConverterKey, so each key pair may be
                // installed only once.
                this._FrameConverters.Add(converter.ConverterKey, converter);
            }
        }

        /// <summary>
        /// Dispose the resources of the current instance of the FrameInputHandler class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Analyze the data.
        /// </summary>
        /// <param name="data">The data to be analyzed.</param>
        private void ProcessGeneral(byte data)
        {
            // With no converters installed nothing is counted, so UnknownDataReceived never fires.
            if (this._FrameConverters == null)
            {
                return;
            }

            // Each call handles exactly one byte, so every counter step is one.
            const int id = 1;
            FrameBuildState analyzedState = FrameBuildState.WaitingStart;
            int recognizedCount = 0;

            try
            {
                // Every converter sees every byte, so several protocols may claim the same byte;
                // recognizedCount only needs to be non-zero.
                foreach (KeyValuePair<KeyValuePair<int, int>, IFrameInputConverter> kvp in this._FrameConverters)
                {
                    // Any state other than Started or Completed (for example WaitingStart) means
                    // this converter did not claim the byte.
                    analyzedState = kvp.Value.Process(data);
                    switch (analyzedState)
                    {
                        case FrameBuildState.Started:
                            recognizedCount += id; // 增加识别了此次数据的协议的计数。
                            break;

                        case FrameBuildState.Completed:
                            recognizedCount += id; // 增加识别了此次数据的协议的计数。
                            // Reset right after completion so the converter's next byte begins a
                            // new frame.
                            kvp.Value.Reset(); // 清除当前已经识别出的协议的所有数据，重新建立一个新的协议。
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception from one converter stops the loop, so converters after it never see
                // this byte; the byte still counts as unknown if none before it claimed it.
                Log.Instance<FrameInputHandler>(this).Error(exception.Message, exception);
            }

            // 当前此条数据在没有被任何协议识别。
            if (recognizedCount == 0)
            {
                this._UnknownDataReceivedCount += id;
            }
        }

        /// <summary>
        /// Invoke common events.
        /// </summary>
        private void InvokeCommonEvents()
        {
            // The count is per byte and reset after each report, so the event receives 1 for each
            // unrecognized byte rather than a running total.
            if (this._UnknownDataReceivedCount == 0)
            {
                return;
            }

            ProtectedEventHandler<int> handler = this._UnknownDataReceivedHandler;
            if (handler != null)
            {
                // Invokes the local snapshot, so a concurrent removal between the check and the
                // call cannot leave a null delegate here.
                handler(this._UnknownDataReceivedCount);
            }

            // Cleared even when no handler is subscribed, so unreported bytes are discarded rather
            // than accumulated.
            this._UnknownDataReceivedCount = 0;
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">A value that indicates whether the method can release both managed and unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // Dispose the the wait-event.
            EventWaitHandle startedEvent = this._StartedEvent;
            // The field is cleared before closing so a second Dispose finds null and returns
            // early.
            this._StartedEvent = null;
            if (startedEvent == null)
            {
                return;
            }

            // Reset before Close leaves the handler reported as stopped for any holder of the
            // handle.
            startedEvent.Reset();
            startedEvent.Close();
        }

        /// <summary>
        /// The convert stored by the codes.
        /// </summary>
        private Dictionary<KeyValuePair<int, int>, IFrameInputConverter> _FrameConverters;

        /// <summary>
        /// Represents the number of the data that cannot be recognized by any server analyzers.
        /// </summary>
        private int _UnknownDataReceivedCount;

        private EventWaitHandle _StartedEvent;

        /// <summary>
        /// Occurs when received a data, but it cannot recognize the specific frame in the data. Identify how many data that the specific frame cannot recognize. 
        /// </summary>
        private ProtectedEventHandler<int> _UnknownDataReceivedHandler;
    }
}

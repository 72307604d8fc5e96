using System;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections.Streams
{
    /// <summary>
    /// Class for handling byte streams.
    /// </summary>
    public class StreamConnection : Connection
    {
        #region Private state data
        /// <summary>
        /// Declared but not read by the code shown; the read loop paces itself with fixed 500 ms
        /// waits instead.
        /// </summary>
        private const int interval = 10000; // milliseconds
        private Thread _thread;
        private EventWaitHandle _endOfThreadEvent = new ManualResetEvent(false);
        private Stream _dataStream;
        private ConnectionStatus _connStatus;
        /// <summary>
        /// When true, this object closes and disposes the stream when it is replaced or when the
        /// connection is disposed; when false, the caller keeps ownership.
        /// </summary>
        private bool _streamOwnershipTransferRequested = false;
        private EventWaitHandle _sleepEvent = new AutoResetEvent(false);
        #endregion

        #region Connection overrides

        /// <summary>
        /// Starts the reading thread.
        /// </summary>
        protected override bool Start()
        {
            try
            {
                // A second Start while the reader thread is alive does nothing and still returns
                // true.
                if (_thread == null)
                {
                    base.Start();
                    // The end-of-thread event may still be signalled from an earlier Stop, which
                    // would make IsInterrupted true at once and end the new thread before its
                    // first read.
                    if (_endOfThreadEvent != null)
                        _endOfThreadEvent.Reset();
                    Thread thread = new Thread(OnThreadEntry);
                    thread.Name = "Stream Connection";
                    // A foreground thread keeps the process alive until Stop or Dispose signals
                    // the end-of-thread event.
                    thread.IsBackground = false;
                    thread.Start();
                    _thread = thread;
                }
                return true;
            }
            catch(Exception ex)
            {
                Log.Instance<StreamConnection>(this).Error(ex.Message, ex);
                return false;
            }
        }
        /// <summary>
        /// Stops (Connection needs thread.)
        /// </summary>
        protected override void Stop()
        {
            Thread thread = _thread;
            if ( thread != null )
        {
                base.Stop();
                // stop the thread:
                EventWaitHandle ews = EndOfThreadWaitEvent;
                if (ews != null)
                    ews.Set();
                // Joining from the reader thread itself would deadlock, so a Stop reached from
                // inside the read loop only signals and returns.
                if(thread != null && thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId) // To be safe!!
                    thread.Join();
                _thread = null;
            }
        }

        /// <summary>
        /// Returns true once the end-of-connection event is set: it signals the reader to stop and
        /// reports end of connection, flagged as an error if any error status is recorded.
        /// </summary>
        protected virtual bool HandleEOS()
        {
            EventWaitHandle ews = EndOfConnectionEvent;
            if (ews != null && ews.WaitOne(0, false))
            {
                // stop the thread:
                ews = EndOfThreadWaitEvent;
                if(ews != null)
                    ews.Set();
                PublishEndOfConnection(ConnectionStatus.ErrorStatus != Brimeto.GalneNix.Core.Connections.ErrorStatus.None);
                return true;
            }
            return false;
        }

        protected virtual void CheckIdle(ConnectionStatus status, Stopwatch timer)
        {
            // An IdleTimeout of zero disables idle detection. The Idle status is published only on
            // the transition, not on every empty read.
            if (Settings.IdleTimeout != 0 && timer.ElapsedMilliseconds >= Settings.IdleTimeout && status.IdleStatus != IdleStatus.Idle)
            {
                status.IdleStatus = IdleStatus.Idle;
                PublishStatus(status);
            }
        }

        /// <summary>
        /// Returns true only when bytes were read; connectionData is then trimmed to the byte
        /// count, for example 37 of the 1500 allocated. On end of stream or an IO error it sets the
        /// end-of-connection event and leaves connectionData null.
        /// </summary>
        protected virtual bool ReadData(ref byte[] connectionData)
        {
            int bytesRead = 0;
            Stream stream = Stream;
            if (stream == null)
                return false;
            connectionData = new byte[1500];
            try
            {
                // allow for blocking read (which will wake us up when something becomes available!)
                bytesRead = stream.Read(connectionData, 0, connectionData.Length);
                // A zero-byte read on a stream that cannot send is treated as closed; on a
                // writable stream it counts as an empty read.
                if (bytesRead == 0 && !CanSendData)
                    throw new EndOfStreamException("Unexpected end of stream.");
                if(bytesRead < 0)
                    throw new IOException("Receive failed.");
            }
            catch (TimeoutException)
            {
                // Timed out so ignore!
            }
            catch (EndOfStreamException e)
            {
                Log.Instance<StreamConnection>(this).Error(e.Message, e);
                EndOfConnectionEvent.Set();
                connectionData = null;
                return false;
            }
            catch (IOException e)
            {
                Log.Instance<StreamConnection>(this).Error(e.Message, e);
                _connStatus.ErrorStatus = Brimeto.GalneNix.Core.Connections.ErrorStatus.ReadErrors;
                PublishStatus(_connStatus);
                EndOfConnectionEvent.Set();
                connectionData = null;
                return false;
            }
            if (bytesRead == 0)
            {
                connectionData = null;
                return false;
            }
            // Trimming keeps downstream consumers from seeing the unused tail of the 1500-byte
            // buffer.
            if (bytesRead != connectionData.Length)
                Array.Resize(ref connectionData, bytesRead);
            return true;
        }
        protected override void OnSendData(byte[] data)
        {
            if (IsOpen)
            {
                {
                    Stream stream = _dataStream;
                    if(stream != null && data != null && data.Length > 0)
                    {
                        // NOTE: This is not thread-safe without a lock!!!
                        try
                        {
                            stream.Write(data, 0, data.Length);
                        }
                        catch(Exception e)
                        {
                            _connStatus.ErrorStatus = Brimeto.GalneNix.Core.Connections.ErrorStatus.WriteErrors;
                            PublishStatus(_connStatus);
                        }
                    }
                }
            }
        }
        protected override void OnSendData(Transaction transaction)
        {
            try
            {
                base.OnSendData(transaction);
            }
            catch (Exception e)
            {
                _connStatus.ErrorStatus = Brimeto.GalneNix.Core.Connections.ErrorStatus.WriteErrors;
                PublishStatus(_connStatus);
            }
        }

        /// <summary>
        /// Thread main loop.  Reads incoming data and publishes it.
        /// </summary>
        protected virtual void OnThreadEntry()
        {
            // Before each read the loop waits on the resume event, so a reset resume event pauses
            // reading without ending the thread.
            byte[] boxedChunkRead = null;
            bool retryRequest = false;
            ConnectionStatus connStatus;
            // used to measure idle time:
            Stopwatch connTimer = new Stopwatch();
            connTimer.Start();

            while(!IsInterrupted)
            {
                try
                {
                    EventWaitHandle resume = ResumeWaitEvent;
                    if (resume != null && !resume.WaitOne(500, false))
                        continue;
                    if (IsInterrupted)
                        break;
                    connStatus = _connStatus;
                    // This resets the error flag on the status object shared with ReadData, so
                    // each pass starts with no error recorded.
                    connStatus.ErrorStatus = Brimeto.GalneNix.Core.Connections.ErrorStatus.None;
                    // allow for blocking read (which will wake us up when something becomes available!)
                    boxedChunkRead = null;
                    retryRequest = ReadData(ref boxedChunkRead);
                    if (IsInterrupted)
                        break;

                    // Handle the "null" and "zero-length" cases.  If not interrupted, sleep half a second:
                    if (boxedChunkRead == null || boxedChunkRead.Length == 0)
                    {
                        // An empty read either ends the connection or counts toward idle time. The
                        // 500 ms sleep keeps a non-blocking stream from spinning.
                        if (!HandleEOS())
                        {
                            CheckIdle(_connStatus, connTimer);
                            EventWaitHandle ews = _sleepEvent;
                            if (ews != null)
                                ews.WaitOne(500, false);
                        }
                        // The idle timer is reset, which also stops it, whenever data arrives, so
                        // it must be restarted here to measure time since the last data.
                        if(!connTimer.IsRunning)
                            connTimer.Start();
                        continue;
                    }

                    // Data is available so shut down the idle timer:
                    connTimer.Reset();
                    if (IsInterrupted)
                        break;

                    // Publish as "rewindable" bytes:
                    if (retryRequest)
                    {
                        // A layer above can set ShouldRewind while handling the data, and then the
                        // same chunk is published again from the start.
                        do
                        {
                            ShouldRewind = false; // Use flag to rewind across layers
                            PublishDataBuffer(boxedChunkRead);
                            PublishDataBytes(boxedChunkRead);
                        }
                        while (ShouldRewind);
                    }

                    if (connStatus.IdleStatus != IdleStatus.NotIdle)
                    {
                        connStatus.IdleStatus = IdleStatus.NotIdle;
                        PublishStatus(_connStatus);
                    }
                }
                catch(Exception ex)
                {
                    Log.Instance<StreamConnection>(this).Error(ex.Message, ex);
                }
            }
            // Reached only once the end-of-thread event is set or missing, so subscribers get
            // Closed exactly when the loop exits.
            PublishClosed();
        }
        /// <summary>
        /// Publishes bytes one at a time. A byte is skipped, not queued, if the resume event stays
        /// unsignalled for 500 ms.
        /// </summary>
        protected void PublishDataBytes(byte[] data)
        {
            EventWaitHandle ews = ResumeWaitEvent;
            for (int i = 0; i < data.Length; )
            {
                byte ch = data[i];
                i++;

                if (IsInterrupted) return;
                // Look for the "resume" event.  If it has been reset, we wait
                // for it to become signaled (a PublishData() happened at layer above):
                if (ews != null && !ews.WaitOne(500, false))
                    continue;

                PublishData(ch);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CloseInternal();
            // Each wait handle is set before it is closed so that no thread is left blocked on it.
            // Clearing the fields makes IsInterrupted return true.
            EventWaitHandle wsErr = _sleepEvent;
            _sleepEvent = null;
            if (wsErr != null)
            {
                wsErr.Set();
                wsErr.Close();
                wsErr = null;
            }
            wsErr = _endOfThreadEvent;
            _endOfThreadEvent = null;
            if (wsErr != null)
            {
                wsErr.Set();
                wsErr.Close();
                wsErr = null;
            }
            WorkQueue wq = WorkQueue;
            WorkQueue = null;
            if (wq != null)
            {
                wq.Dispose();
                wq = null;
            }
            Stream ds = Stream;
            Stream = null;
            // A borrowed stream is only detached here, never disposed.
            if (ds != null && _streamOwnershipTransferRequested )
            {
                ds.Dispose();
                ds = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Property for the data stream of this connection
        /// </summary>
        public Stream Stream
        {
            get { return _dataStream; }
            private set { _dataStream = value; }
        }
        #endregion

        #region Protected members
        /// <summary>
        /// The old stream is released under its own ownership flag before the new stream and its
        /// flag replace it.
        /// </summary>
        protected void SetStream(Stream stream, bool transferStreamOwnership)
        {
            Stream dataStream = Stream;
            Stream = null;

            if (dataStream != null)
            {
                if(_streamOwnershipTransferRequested)
                {
                    dataStream.Close();
                    dataStream.Dispose();
                }
                dataStream = null;
            }
            Stream = stream;
            _streamOwnershipTransferRequested = transferStreamOwnership;
        }
        protected virtual bool IsInterrupted
        {
            get
            {
                EventWaitHandle ews = EndOfThreadWaitEvent;
                // With no end-of-thread event, for example after Dispose, the thread counts as
                // interrupted, so the loop exits.
                if (ews == null) return true;
                return ews.WaitOne(0, false);
            }
        }
        protected EventWaitHandle EndOfThreadWaitEvent
        {
            get { return _endOfThreadEvent; }
        }
        protected EventWaitHandle SleepWaitEvent
        {
            get { return _sleepEvent; }
        }
        protected ConnectionStatus ConnectionStatus
        {
            get { return _connStatus; }
            set { _connStatus = value; }
        }
        #endregion
        /// <summary>
        /// Default constructor.  Derived classes can construct the pipe later...
        /// </summary>
        protected StreamConnection()
            : base("Stream Connection")
        {
            Stream = null;
            settings = new ConnectionSettings(10);
            ConnectionStatus = new ConnectionStatus();
        }
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public StreamConnection(Stream stream)
            : this(stream, false)
        {
        }
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="name">A name for the connection.</param>
        public StreamConnection(Stream stream, string name) 
            : this(stream, false, name)
        {
        }
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="transferStreamOwnership">Indicates whether this object should transfer ownership of the stream.</param>
        public StreamConnection(Stream stream, bool transferStreamOwnership)
            : this(stream, transferStreamOwnership, "Stream Connection")
        {
        }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public StreamConnection(Stream stream, bool transferStreamOwnership, string name)
            : base(name)
        {
            // A null stream is rejected here because CanSendData is read from it on the next
            // lines.
            if (stream == null)
                throw new ArgumentNullException("stream");
            // No constructor as well as thread.Start necessary because we are Connection derived.
            SetStream(stream, transferStreamOwnership);
            base.CanSendData = stream.CanWrite;
            // No thread start now!!
            settings = new ConnectionSettings(10);
            ConnectionStatus = new ConnectionStatus();
        }
        public override bool Open()
        {
            if (base.Open())
            {
                // Check CanRead after call to Open() to maximize probability of success.
                // Also, make sure that this is done AFTER the open because a derived
                // class may actually need to open before it knows whether it can read or write!
                // Note that the call to Stop() will give us a chance to let go...
                if (!Stream.CanRead)
                {
                    Stop();
                    throw new InvalidOperationException("Can not read from stream.");
                }
                base.CanSendData = Stream.CanWrite;
                return true;
            }
            return false;
        }
    }
}

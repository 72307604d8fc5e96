/*
 * Fetches one HTTP response and streams its body to subscribers on a background thread, using the
 * Connection base for events, resume waits and end-of-connection signalling. Open starts the base
 * and a worker thread. The worker builds a request, raises ResponseReceived with the status, and
 * for a status in the success list reads the body in chunks of up to 4096 bytes, publishing each
 * chunk whole and then byte by byte. The endOfThread manual-reset event is the stop flag shared by
 * Stop and the worker, polled through IsInterrupted after each blocking step; Stop sets it, wakes
 * the sleep event and joins the thread. Sending is not supported: the public constructor sets
 * CanSendData false and the OnSendData overloads throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Connections.Network.HTTP
{
    public class HTTPConnection : Connection
    {
        /// <summary>
        /// Backing delegate for ResponseReceived, changed only through the lock-free accessors
        /// below and invoked by the worker once per response.
        /// </summary>
        private ProtectedEventHandler<HttpStatusCode> responseReceived;
        private Uri uri;
        private Thread workThread;
        /// <summary>
        /// Manual-reset, so once Stop or Dispose sets it every later IsInterrupted check returns
        /// true until Start resets it.
        /// </summary>
        private EventWaitHandle endOfThread;
        /// <summary>
        /// Auto-reset; the worker sleeps on it for 10 ms between empty reads, and Stop sets it so
        /// that sleep ends early.
        /// </summary>
        private EventWaitHandle sleepWait;
        /// <summary>
        /// Statuses whose body is read, filled once by the static constructor and shared by all
        /// instances.
        /// </summary>
        protected static List<HttpStatusCode> goodResponseCodes;
        private HttpStatusCode lastStatusCode;
        private ConnectionStatus connectionStatus;
        protected const int ReadBufferSize = 4096;
        public virtual event ProtectedEventHandler<HttpStatusCode> ResponseReceived
        {
            add
            {
                ProtectedEventHandler<HttpStatusCode> initial;
                ProtectedEventHandler<HttpStatusCode> original;
                do
                {
                    // Combines with the delegate just read and swaps it in only if the field still
                    // holds that value; if another thread changed it meanwhile, CompareExchange
                    // returns the newer value and the loop retries with it.
                    initial = this.responseReceived; ProtectedEventHandler<HttpStatusCode> desired = (ProtectedEventHandler<HttpStatusCode>)Delegate.Combine(original = initial, value);
                    initial = Interlocked.CompareExchange(ref this.responseReceived, desired, original);
                } while (initial != original);
            }

            remove
            {
                ProtectedEventHandler<HttpStatusCode> initial;
                ProtectedEventHandler<HttpStatusCode> original;
                do
                {
                    // Same retry loop using Delegate.Remove; removing a handler that is not
                    // subscribed leaves the list as it was and exits after one pass.
                    initial = this.responseReceived; ProtectedEventHandler<HttpStatusCode> desired = (ProtectedEventHandler<HttpStatusCode>)Delegate.Remove(original = initial, value);
                    initial = Interlocked.CompareExchange(ref this.responseReceived, desired, original);
                } while (initial != original);
            }
        }

        /// <summary>
        /// Holds Continue from the public constructor until the worker stores the status of a
        /// received response.
        /// </summary>
        public HttpStatusCode LastStatusCode { get { return this.lastStatusCode; } private set { this.lastStatusCode = value; } }

        /// <summary>
        /// True once the stop event is signalled or after Dispose has cleared it; otherwise WaitOne
        /// blocks up to 1 ms, so each check in the read loops can cost about a millisecond.
        /// </summary>
        protected virtual bool IsInterrupted { get { return this.EndOfThreadWaitEvent == null ? true : EndOfThreadWaitEvent.WaitOne(1, false); } }
        protected EventWaitHandle EndOfThreadWaitEvent { get { return this.endOfThread; } }
        protected EventWaitHandle SleepWaitEvent { get { return this.sleepWait; } }
        protected ConnectionStatus ConnectionStatus { get { return this.connectionStatus; } set { this.connectionStatus = value; } }

        public HTTPConnection(Uri uri) : base()
        {
            this.endOfThread = new ManualResetEvent(false);
            this.sleepWait = new AutoResetEvent(false);
            this.uri = uri;
            this.CanSendData = false;
            this.settings = new ConnectionSettings(1000);//default 1 second
            this.ConnectionStatus = new ConnectionStatus();
            this.LastStatusCode = HttpStatusCode.Continue;
        }

        /// <summary>
        /// If either step fails, Stop undoes what was started; Stop returns at once when no worker
        /// thread exists.
        /// </summary>
        public override bool Open()
        {
            bool result = base.Start();
            if(result)
            {
                result = base.Open();
            }

            if(!result)
            {
                this.Stop();
            }
            return result;
        }
        
        /// <summary>
        /// Creates only the two wait handles; the Uri, settings, ConnectionStatus and CanSendData
        /// are not set here, unlike in the public constructor.
        /// </summary>
        protected HTTPConnection()
        {
            this.endOfThread = new ManualResetEvent(false);
            this.sleepWait = new AutoResetEvent(false);
        }

        protected override bool Start()
        {
            if(!base.Start())
            {
                return false;
            }

            // With a worker already running, a second Start succeeds without creating another
            // thread.
            if(null != this.workThread)
            {
                return true;
            }

            // Clears a stop signal left by an earlier Stop; otherwise IsInterrupted would be true
            // at once and the new worker's read loop would exit immediately.
            if(null != this.EndOfThreadWaitEvent)
            {
                this.EndOfThreadWaitEvent.Reset();
            }
            this.SleepWaitEvent.Reset();

            this.workThread = new Thread(this.OnThreadEntry);
            this.workThread.Name = "HTTPConnection";
            this.workThread.IsBackground = true;
            this.workThread.Start();

            return true;
        }

        protected override void Stop()
        {
            // Nothing to stop when no worker exists, so a second Stop is harmless.
            if(null == this.workThread)
            {
                return;
            }

            base.Stop();

            if(null != this.WorkQueue)
            {
                this.WorkQueue.Stop();
            }

            // The signals are set before Join so the worker leaves its loops; Join still waits for
            // any GetResponse or Read call already in progress, which these signals do not cut
            // short.
            if(null != this.EndOfThreadWaitEvent)
            {
                this.EndOfThreadWaitEvent.Set();
            }

            if(null != this.SleepWaitEvent)
            {
                this.SleepWaitEvent.Set();
            }

            this.workThread.Join();
            // Cleared so a later Start creates a fresh thread.
            this.workThread = null;
        }

        protected virtual HttpWebRequest CreateRequest(Uri uri)
        {
            HttpWebRequest request = null;

            // Any failure is logged and yields null, which OnThreadEntry treats as end of
            // connection.
            try
            {
                request = (HttpWebRequest)WebRequest.Create(uri);
                request.AllowAutoRedirect = true;
                this.SetProxy(request);

            }
            catch (Exception e)
            {
                Log.Instance(this).Error(e.Message, e);
            }

            return request;
        }

        protected void SetProxy(HttpWebRequest request)
        {
        }

        /// <summary>
        /// Decides what an empty read means: while sending is allowed and no error is recorded it
        /// returns false so the reader keeps polling; otherwise it signals EndOfConnectionEvent,
        /// publishes end of connection and returns true to break the loop. With CanSendData false,
        /// as the public constructor sets it, the first empty read ends the connection.
        /// </summary>
        protected virtual bool HandleEOS()
        {
            if(this.CanSendData && ErrorStatus.None == this.ConnectionStatus.ErrorStatus)
            {
                return false;
            }

            this.EndOfConnectionEvent.Set();
            this.PublishEndOfConnection(true);
            return true;
        }

        /// <summary>
        /// An IdleTimeout of 0 turns the check off. Example: timeout 1000 ms, timer at 1200 ms and
        /// status None gives one Idle publish; later calls while still Idle publish nothing.
        /// </summary>
        protected virtual void CheckIdle(ConnectionStatus status, Stopwatch timer)
        {
            int idleTime = this.Settings.IdleTimeout;
            if(0 == idleTime)
            {
                return;
            }
            long timeElapsed = timer.ElapsedMilliseconds;
            if(timeElapsed >= this.Settings.IdleTimeout)
            {
                if(IdleStatus.Idle != status.IdleStatus)
                {
                    status.IdleStatus = IdleStatus.Idle;
                    this.PublishStatus(status);
                }
            }
        }

        /// <summary>
        /// Reuses the caller's array only if it is exactly ReadBufferSize long. A read exception
        /// records ConnectionFailed and publishes it; end of stream leaves a null buffer. Either
        /// way the caller calls HandleEOS, which ends the connection once the error is set. Every
        /// path returns true.
        /// </summary>
        protected virtual bool ReadData(BinaryReader reader, ref byte[] connectionData)
        {
            int maxReadSize = ReadBufferSize;
            if(null == connectionData || connectionData.Length != maxReadSize)
            {
                connectionData = new byte[maxReadSize];
            }
        
            int byteCount;
            try
            {
                byteCount = reader.Read(connectionData, 0, maxReadSize);
            }
            catch (Exception)
            {
                connectionData = null;
                this.ConnectionStatus.ErrorStatus = ErrorStatus.ConnectionFailed;
                this.PublishStatus(this.ConnectionStatus);
                return true;
            }

            if (0 == byteCount)
            {
                connectionData = null;
                return true;
            }
            else if (byteCount != connectionData.Length)
            {
                // Shrinks a short read to its exact length, so a 1500-byte read leaves a 1500-byte
                // array. Because ReadThreadData nulls the buffer before each call, every chunk is
                // a new array that later reads do not overwrite.
                Array.Resize(ref connectionData, byteCount);
            }

            return true;
        }

        /// <summary>
        /// ResponseReceived is raised before the success check, so subscribers also see statuses
        /// outside the list. GetResponse throws WebException for error statuses such as 404; those
        /// are logged in the catch and end the connection without ResponseReceived.
        /// </summary>
        protected virtual void OnThreadEntry()
        {
            HttpWebRequest request = this.CreateRequest(this.uri);
            if(null == request)
            {
                this.PublishEndOfConnection(true);
                return;
            }

            bool overrun = true;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    this.LastStatusCode = response.StatusCode;

                    this.responseReceived.Publish(this.LastStatusCode);

                    overrun = goodResponseCodes.Contains(this.LastStatusCode);

                    // Only a listed success status has its body read; any other status ends the
                    // connection at once.
                    if (overrun)
                    {
                        using (BinaryReader reader = new BinaryReader(response.GetResponseStream()))
                        {
                            if(null != reader)
                            {
                                this.ReadThreadData(reader);
                            }
                            else
                            {
                                this.PublishEndOfConnection(false);
                            }
                        }
                    }
                    else
                    {
                        this.PublishEndOfConnection(false);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Instance(this).Error(e.Message, e);
                this.PublishEndOfConnection(false);
            }
        }

        /// <summary>
        /// Runs until IsInterrupted turns true or HandleEOS reports the end. IsInterrupted is
        /// rechecked after each wait or read, so data read after a stop request is dropped rather
        /// than published.
        /// </summary>
        protected void ReadThreadData(BinaryReader reader)
        {
            if(null == reader)
            {
                return;
            }

            byte[] connectionData = null;
            bool overrun = true;
            Stopwatch idleTimer = new Stopwatch();
            idleTimer.Start();
            
            while (!this.IsInterrupted)
            {
                try
                {
                    // Waits for the resume event in 500 ms slices, so even while it stays
                    // unsignalled the loop notices a stop within about half a second.
                    if (false == this.ResumeWaitEvent.WaitOne(500, false))
                    {
                        continue;
                    }
                    if (this.IsInterrupted)
                    {
                        continue;
                    }

                    connectionData = null;

                    overrun = this.ReadData(reader, ref connectionData);
                    
                    if (this.IsInterrupted)
                    {
                        continue;
                    }

                    if (null == connectionData || connectionData.Length == 0)
                    {
                        if (!this.HandleEOS())
                        {
                            // No data but not finished: update the idle status, then sleep 10 ms
                            // or until Stop sets the sleep event.
                            this.CheckIdle(this.ConnectionStatus, idleTimer);
                            this.SleepWaitEvent.WaitOne(10, false);
                        }
                        else
                        {
                            break;
                        }
                        // Start has no effect on a running stopwatch and restarts it from zero
                        // after a Reset, so idle time counts from the first empty read after the
                        // last data. Example: with a 1000 ms timeout, Idle is published on the
                        // first empty read past 1000 ms.
                        idleTimer.Start();
                        continue;
                    }

                    // Reset stops and zeroes the timer; it stays stopped until the next empty read
                    // starts it.
                    idleTimer.Reset();

                    if (this.IsInterrupted)
                    {
                        continue;
                    }

                    // ReadData always returns true, so every non-empty chunk is published.
                    if (overrun)
                    {
                        do
                        {
                            // Cleared before each pass; if it is set while the chunk is being
                            // published, the same chunk is published again from the start.
                            this.ShouldRewind = false;
                            //send buffer up
                            this.PublishDataBuffer(connectionData);

                            //also publish as bytes
                            this.PublishDataBytes(connectionData);
                        } while (this.ShouldRewind);
                    }

                    // Data arrived, so an Idle state is cleared, publishing only when the status
                    // actually changes.
                    if(IdleStatus.None != this.ConnectionStatus.IdleStatus)
                    {
                        this.ConnectionStatus.IdleStatus = IdleStatus.None;
                        this.PublishStatus(this.ConnectionStatus);
                    }
                }
                catch (Exception e)
                {
                    // Logged and swallowed, so an exception from a publish or subscriber does not
                    // stop the reader; the loop goes on to the next read.
                    Log.Instance(this).Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Stops as soon as a stop is requested. Before each byte it waits in 500 ms slices for the
        /// resume event, so a pause takes effect between bytes of a chunk. With no resume event it
        /// publishes without waiting.
        /// </summary>
        protected void PublishDataBytes(byte[] data)
        {
            foreach (byte b in data)
            {
                if (this.IsInterrupted)
                {
                    break;
                }

                while (null != this.ResumeWaitEvent)
                {
                    if (this.ResumeWaitEvent.WaitOne(500))
                    {
                        break;
                    }
                }
                
                PublishData(b);
            }
        }

        /// <summary>
        /// For an explicit dispose each handle is set before closing, so a thread waiting on it is
        /// released, and the fields are nulled, which makes IsInterrupted return true from then on.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if(!disposing)
            {
                return;
            }

            EventWaitHandle temp = this.sleepWait;
            if(temp != null)
            {
                temp.Set();
                temp.Close();
                this.sleepWait = null;
            }

            temp = endOfThread;
            if(temp != null)
            {
                temp.Set();
                temp.Close();
                this.endOfThread = null;
            }
        }

        protected override void OnSendData(byte[] data)
        {
            throw new NotImplementedException();
        }

        protected override void OnSendData(Transaction transaction)
        {
            throw new NotImplementedException();
        }

        protected override void OnSendData(EventWaitHandle waitEvent, byte[] data)
        {
            throw new NotImplementedException();
        }

        protected override void OnSendData(EventWaitHandle waitEvent, Transaction transaction)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Lists 200 through 206. HttpWebRequest follows redirects itself because CreateRequest
        /// enables AllowAutoRedirect, so 3xx codes are not listed.
        /// </summary>
        static HTTPConnection()
        {
            goodResponseCodes = new List<HttpStatusCode>();
            List<HttpStatusCode> temp = goodResponseCodes;
            temp.Add(HttpStatusCode.OK);
            temp.Add(HttpStatusCode.Created);
            temp.Add(HttpStatusCode.Accepted);
            temp.Add(HttpStatusCode.NonAuthoritativeInformation);
            temp.Add(HttpStatusCode.NoContent);
            temp.Add(HttpStatusCode.ResetContent);
            temp.Add(HttpStatusCode.PartialContent);
        }
    }
}

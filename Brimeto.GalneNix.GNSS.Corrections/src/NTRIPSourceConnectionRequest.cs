/*
 * Issues an NTRIP stream request on a connection the caller supplies, and passes that connection
 * on once the caster's first reply line is accepted. Start records the mount point and credentials
 * and queues HandleStart, which runs HandleConnection and SetupConnection to subscribe handlers
 * and connect or open as needed, then sends the header with SendHeader.
 * Connection_DataBufferReceived collects bytes in m_RespStream until it can read a first line,
 * then detaches its handlers and either hands the connection off or cleans it up.
 * m_StartCompletedEvent serves as a busy flag shared by Start, the failure paths and
 * Connection_EndOfConnection, and the two bool fields record which steps CleanUp must undo.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Core.Connections;
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.Net;

namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// Sends an NTRIP stream request over a caller-supplied connection and hands that connection on
    /// once the caster's first status line arrives. Events are raised from a thread-pool thread or
    /// the connection's receive callback, not from the caller of Start.
    /// </summary>
    public class NTRIPSourceConnectionRequest : IDisposable
    {
        /// <summary>
        /// Carries an outcome plus a text, which is the reply line, an exception message or empty.
        /// </summary>
        public event ProtectedEventHandler<NTRIPRequestResponse, string> RequestCompleted;

        /// <summary>
        /// Raised by ProcessResponseLine with the parsed status whenever the first line is not the
        /// ICY or blank acceptance.
        /// </summary>
        public event ProtectedEventHandler<HttpStatusCode> HTTPStatusReceived;

        /// <summary>
        /// Raised with the connection once the first line is accepted; the handlers and field
        /// reference are already dropped, so the receiver owns it.
        /// </summary>
        public event ProtectedEventHandler<INetworkConnection> SourceConnectionReceived;

        private INetworkConnection m_NetworkConnection;

        /// <summary>
        /// Set only when this object called Connect itself, so CleanUp disconnects a connection
        /// only if it connected it.
        /// </summary>
        private bool m_ClosedConnection;

        /// <summary>
        /// Set once IsOpen or Open succeeds, including when the connection was already open;
        /// CleanUp then calls Close.
        /// </summary>
        private bool m_OpenedConnection;

        /// <summary>
        /// Accumulates received bytes until the first reply line can be read; null when no request
        /// is waiting for a reply.
        /// </summary>
        private MemoryStream m_RespStream;

        /// <summary>
        /// Signaled means a request is under way; reset on every failure path and on end of
        /// connection so Start can run again.
        /// </summary>
        private EventWaitHandle m_StartCompletedEvent;

        private String m_MountPoint;

        private String m_UserName;

        private String m_Password;

        public NTRIPSourceConnectionRequest()
        {
            m_StartCompletedEvent = new ManualResetEvent(false);    // manually controlled event
        }

        /// <summary>
        /// Returns true once the work is queued, not when the request succeeds; the real outcome
        /// arrives later through the events.
        /// </summary>
        public Boolean Start(INetworkConnection connection, String mountPoint, String username, String password)
        {
            Boolean result = false;

            // WaitOne(0) tests the busy flag without blocking, so a second Start made while a
            // request is running returns false.
            if ((connection == null) || m_StartCompletedEvent.WaitOne(0, false))
            {
                return false;
            }
            else
            {
                m_StartCompletedEvent.Set();   // this will allow the EventWaitHandle to close in this class...
            }

            try
            {
                m_MountPoint = mountPoint;
                m_UserName = username;
                m_Password = password;
                // Connecting and sending run on the thread pool so Start does not block the
                // caller.
                ThreadPool.QueueUserWorkItem(state => HandleStart(connection));
                result = true;
            }
            catch (Exception exp)
            {
                // Clears the busy flag again if queuing threw, so the caller may retry.
                m_StartCompletedEvent.Reset();
                Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
            }

            return result;
        }


        public void Dispose()
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).Trace("Disposing...");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Connection Management

        /// <summary>
        /// Drops any earlier connection, builds a fresh response buffer and sets up the new
        /// connection. m_RespStream is assigned only after SetupConnection succeeds, so data
        /// arriving before that is ignored by the null check in Connection_DataBufferReceived.
        /// </summary>
        private Boolean HandleConnection(INetworkConnection connection)
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).Debug("NTRIPSourceConnectionRequest.handleConnection...");
            MemoryStream respStream = null;

            try
            {
                if (m_NetworkConnection != null)             // If we were still connected -- force disconnect.
                {
                    CleanUp(m_NetworkConnection);
                }

                Log.Instance<NTRIPSourceConnectionRequest>(this).Debug("NTRIPSourceConnectionRequest.handleConnection - Creating the respStream...");
                respStream = new MemoryStream();
                if (SetupConnection(connection))
                {
                    // OK - we worked...
                    m_RespStream = respStream;
                    return true;
                }
                else
                {
                    m_RespStream = null;
                    CloseResponseStream(respStream);
                    m_NetworkConnection = null;   // make sure we do not leave with the (rest) of the connection
                    RequestCompleted.Publish(NTRIPRequestResponse.FailureSystemIssue, "");
                    return false;
                }
            }
            catch (Exception exp)
            {
                Log.Instance<NTRIPSourceConnectionRequest>(this).Debug("NTRIPSourceConnectionRequest.handleConnection - Error Occurred...");
                Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
                RequestCompleted.Publish(NTRIPRequestResponse.FailureSystemIssue, exp.Message);
                m_RespStream = null;
                CloseResponseStream(respStream);
            }

            RequestCompleted.Publish(NTRIPRequestResponse.FailureSystemIssue, "");
            return false;
        }

        /// <summary>
        /// The header is sent only after the connection is set up and the buffer is in place, so
        /// the reply has somewhere to go.
        /// </summary>
        private void HandleStart(INetworkConnection connection)
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).TraceFormat("HandleStart...", new object[0]);
            try
            {
                if (HandleConnection(connection))
                {
                    SendHeader();
                }
                else
                {
                    m_StartCompletedEvent.Reset();
                }
            }
            catch (Exception exp)
            {
                m_StartCompletedEvent.Reset();
                Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
            }
        }


        /// <summary>
        /// The loop body runs at most once: it either sets result and exits or breaks. Handlers are
        /// attached before Connect so no data or end event is missed, and on any failure or
        /// exception the finally block detaches them and undoes whatever connect or open happened.
        /// </summary>
        private Boolean SetupConnection(INetworkConnection connection)
        {
            Boolean result = false;

            try
            {
                while (!result)
                {
                    // Connect to Socket...
                    ConnectionSettings connectionSettings = connection.Settings;

                    // 0.5 minute gives an idle timeout of 30,000 ms.
                    connectionSettings.IdleTimeout = (int)TimeSpan.FromMinutes(0.5).TotalMilliseconds;
                    connection.DataBufferReceived += Connection_DataBufferReceived;
                    connection.EndOfConnection += new ProtectedEventHandler<Boolean>(Connection_EndOfConnection);
                    m_NetworkConnection = connection;

                    // Connect is only called when needed, and m_ClosedConnection marks that this
                    // object did it.
                    if (!m_NetworkConnection.IsConnected)
                    {
                        if (!m_NetworkConnection.Connect())
                        {
                            break;
                        }

                        m_ClosedConnection = true;
                    }

                    if (m_NetworkConnection.IsOpen || m_NetworkConnection.Open())
                    {
                        m_OpenedConnection = true;
                        result = true;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
            }
            finally
            {
                if (!result)
                {
                    CleanUp(m_NetworkConnection);
                }
            }

            return result;
        }


        /// <summary>
        /// Clears the field first, then detaches both handlers and undoes connect and open
        /// according to the flags; a null connection only resets the flags. Removing a newly built
        /// delegate works because delegates compare equal by target and method.
        /// </summary>
        private void CleanUp(INetworkConnection networkConnection)
        {
            m_NetworkConnection = null;

            if (networkConnection != null)
            {
                networkConnection.EndOfConnection -= new ProtectedEventHandler<Boolean>(Connection_EndOfConnection);
                networkConnection.DataBufferReceived -= Connection_DataBufferReceived;

                try
                {
                    if (m_ClosedConnection)
                    {
                        networkConnection.Disconnect();

                    }

                    if (m_OpenedConnection)
                    {
                        networkConnection.Close();
                    }
                }
                catch (Exception exp)
                {
                    Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
                }
            }

            m_OpenedConnection = false;
            m_ClosedConnection = false;
        }


        /// <summary>
        /// Accepts null; close errors are logged rather than thrown.
        /// </summary>
        private void CloseResponseStream(MemoryStream respStream)
        {
            if (respStream == null)
            {
                return;
            }

            try
            {
                if (respStream != null)
                {
                    respStream.Close();
                    respStream.Dispose();
                }

                respStream = null;
            }
            catch (Exception exp)
            {
                Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
            }
        }
        #endregion Connection Management

        /// <summary>
        /// Builds an HTTP/1.0 GET for the mount point, ended by a blank line. With mount point MNT,
        /// user u and password p, the Authorization value is the Base64 of "u:p", namely dTpw.
        /// </summary>
        private void SendHeader()
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).Trace("Sending Header...");
            String headerString;
            // Reads the field once so a concurrent clear cannot take effect between the check and
            // the send.
            INetworkConnection connection = m_NetworkConnection;
            if (connection == null)
            {
                return;
            }

            headerString
                = "GET /" + m_MountPoint + " HTTP/1.0\r\n"
                + "User-Agent: NTRIP Brimeto/1.0\r\n"
                ;

            // Authorization is added only when both the user name and the password are non-empty.
            if (!String.IsNullOrEmpty(m_UserName) && !String.IsNullOrEmpty(m_Password))  //conditional for future, if username and password are not required.. 
            {
                headerString += "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(m_UserName + ':' + m_Password)) + "\r\n";
            }

            headerString += "\r\n";

            // The credential value is masked before logging.
            Log.Instance<NTRIPSourceConnectionRequest>(this).TraceFormat(@"Headerstring: {0}", Regex.Replace(headerString, "Authorization: Basic [^\r\n]*", "Authorization: Basic ****"));
            connection.SendData(Encoding.ASCII.GetBytes(headerString));
        }


        /// <summary>
        /// Turns a first line that is not an acceptance into events; do/while(false) lets each
        /// branch leave early. A line containing ICY anywhere counts as OK, a first token not
        /// starting with http/ yields FailureConnection, and otherwise the second token is the
        /// status, so "HTTP/1.1 401 Unauthorized" gives 401. A missing or non-numeric token, as in
        /// a bare "HTTP/1.0", falls back to BadRequest.
        /// </summary>
        private void ProcessResponseLine(String responseLine)
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).TraceFormat("ProcessResponseLine", responseLine);

            do
            {
                if (String.IsNullOrEmpty(responseLine.Trim().ToLower(CultureInfo.InvariantCulture)))
                {
                    RequestCompleted.Publish(NTRIPRequestResponse.FailureBadResponse, "");
                    return;
                }

                HttpStatusCode status = HttpStatusCode.BadRequest;
                if (responseLine.Contains("ICY"))  //ICY = Shoutcast Mis-indentifying itself as NTRIP Server
                {
                    status = HttpStatusCode.OK;
                }
                else
                {
                    if (!responseLine.Split(' ')[0].Trim().ToLower().StartsWith("http/", StringComparison.Ordinal)) //unlikely an http request at this point
                    {
                        RequestCompleted.Publish(NTRIPRequestResponse.FailureConnection, responseLine);
                        return;
                    }

                    try
                    {
                        status = (HttpStatusCode)Int32.Parse(responseLine.Split(' ')[1].Trim().ToLower(), CultureInfo.InvariantCulture);
                    }
                    catch (Exception exp)
                    {
                        status = HttpStatusCode.BadRequest;
                        Log.Instance<NTRIPSourceConnectionRequest>(this).Error(exp.Message, exp);
                    }
                }

                HTTPStatusReceived.Publish(status);
            }
            while (false);

            // Reached only after a status was published, so the request ends as Unexpected
            // carrying the line.
            RequestCompleted.Publish(NTRIPRequestResponse.Unexpected, responseLine);
        }


        private Boolean HandleLine(String line)
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).TraceFormat("HandleLine: {0}", line);
            // The caster's "ICY 200 OK", or an empty or whitespace-only first line, counts as
            // acceptance and returns true. Any other text line is passed to ProcessResponseLine
            // and returns false.
            switch (line.Trim().ToLower(CultureInfo.InvariantCulture))
            {
                // Matching is done on the trimmed, lower-cased line, so spacing and case do not
                // matter.
                case "icy 200 ok":
                case "":
                    return true;

                default:

                    ProcessResponseLine(line);
                    break;
            }

            return false;
        }

        /// <summary>
        /// Each buffer is appended, the stream is rewound to read its first line and then returned
        /// to the end, so later buffers append after it. ReadLine stops at the first line break or
        /// the end of the buffered data, so only an empty first line waits for more bytes.
        /// </summary>
        private void Connection_DataBufferReceived(Byte[] eventArgument)
        {
            Boolean isTraceEnabled = Log.Instance<NTRIPSourceConnectionRequest>(this).IsTraceEnabled;

            // Runs at most once, and only with tracing on, so the bytes are not formatted
            // otherwise.
            while (isTraceEnabled)
            {
                Log.Instance<NTRIPSourceConnectionRequest>(this).TraceFormat("In Connection_DataBufferReceived: {0}", ByteArrayPrinter.PrettyPrint(eventArgument));
                break;
            }

            INetworkConnection connection = m_NetworkConnection;
            if (connection == null)
            {
                return;
            }
            else
            {
                MemoryStream responseStream = m_RespStream;
                if (responseStream == null)
                {
                    return;
                }
                responseStream.Write(eventArgument, 0, eventArgument.Length);
                responseStream.Seek(0, SeekOrigin.Begin);
                StreamReader streamReader = new StreamReader(responseStream);
                String responseReceived = streamReader.ReadLine();
                responseStream.Seek(0, SeekOrigin.End);

                if (String.IsNullOrEmpty(responseReceived))
                {
                    return;
                }

                // Detaching here keeps later buffers and end events from reaching this object once
                // a line has been judged.
                connection.DataBufferReceived -= Connection_DataBufferReceived;
                connection.EndOfConnection -= new ProtectedEventHandler<bool>(Connection_EndOfConnection);
                connection.Rewind();

                if (!HandleLine(responseReceived))
                {
                    RequestCompleted.Publish(NTRIPRequestResponse.FailureSystemIssue, "");

                    m_RespStream = null;
                    CleanUp(connection);
                    CloseResponseStream(responseStream);

                    return;
                }


                // On success the connection is neither disconnected nor closed: only the field is
                // cleared, which passes ownership to the SourceConnectionReceived handler.
                CloseResponseStream(responseStream);
                m_RespStream = null;
                SourceConnectionReceived.Publish(connection);
                RequestCompleted.Publish(NTRIPRequestResponse.Success, "");
                m_NetworkConnection = null;    // Hand Off the Connection, we're done.
            }
        }

        /// <summary>
        /// handOff is not used; the connection and buffer are released and the busy flag cleared.
        /// </summary>
        private void Connection_EndOfConnection(Boolean handOff)
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).Trace("In Connection_EndOfConnection");
            MemoryStream respStream;

            CleanUp(m_NetworkConnection);
            respStream = m_RespStream;
            m_RespStream = null;
            CloseResponseStream(respStream);

            m_StartCompletedEvent.Reset();
        }
        /// <summary>
        /// Clears and closes the busy-flag event, so Start must not be called after Dispose.
        /// </summary>
        private void Dispose(Boolean isDisposing)
        {
            Log.Instance<NTRIPSourceConnectionRequest>(this).TraceFormat("isDisposing {0}", isDisposing);
            if (isDisposing)
            {
                CleanUp(m_NetworkConnection);

                MemoryStream respStream = m_RespStream;
                m_RespStream = null;
                CloseResponseStream(respStream);

                EventWaitHandle responseWaitEvent = m_StartCompletedEvent;
                m_StartCompletedEvent = null;

                if (responseWaitEvent != null)
                {
                    responseWaitEvent.Close();
                }

                responseWaitEvent = null;
            }
        }
    }
}

using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;

using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Connections.Network;


namespace Brimeto.GalneNix.Connections.Sockets
{
    /// <summary>
    /// This class provides methods to serve socket connection and information exchange with the device. 
    /// </summary>
    public class SocketStream : Stream
    {
        /// <summary>
        /// Indicates server connection  time out value
        /// </summary>
        private const Int32 ConnectTimeout = 30000; // Time out in milliseconds

        /// <summary>
        /// Indicates the size of the socket receive buffer
        /// </summary>
        private const Int32 ReceiveTimeout = 2048;

        /// <summary>
        /// This field specifies memory stream which holds the data to be read and written.
        /// </summary>
        private MemoryStream internalStream = new MemoryStream();

        /// <summary>
        /// This field specifies the lock object to sync the internal stream read and write operations.
        /// </summary>
        private object thisStreamLockSync = new object();

        /// <summary>
        /// This field specifies the internal position of the read operation. 
        /// </summary>
        private long position;

        /// <summary>
        /// This field specifies the status of the asynchronous read operation.
        /// </summary>
        private IAsyncResult asyncRead;

        /// <summary>
        /// This field specifies the status of the asynchronous write operation.
        /// </summary>
        private IAsyncResult asyncWrite;

        /// <summary>
        /// This field specifies the buffer to read the incoming response data from the socket.
        /// </summary>
        private byte[] asyncReadBuffer;

        /// <summary>
        /// This field holds a value to indicate the type of socket.
        /// </summary>
        private Socket socket;

        /// <summary>
        /// This property indicates whether the stream can be read.
        /// </summary>
        public override Boolean CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// This property indicates whether the stream supports the Seek operation.
        /// </summary>
        public override Boolean CanSeek
        {
            get { return false; }
        }

        /// <summary>
        /// This property indicates whether the stream can be written.
        /// </summary>
        public override Boolean CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// This property indicates the length of the data available on the underlying socket.
        /// </summary>
        public override Int64 Length
        {
            // Reports bytes waiting in the socket's receive buffer, not bytes already copied into
            // internalStream. Returns -1 once the connection has been aborted.
            get { return (this.Socket != null) ? this.Socket.Available : -1L; }
        }

        /// <summary>
        /// This property indicates the position of the stream read/write locations. This is currently unsupported in the SocketStream.
        /// </summary>
        public override Int64 Position
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// This property specifies the Socket used internally by the SocketStream.
        /// </summary>
        private Socket Socket
        {
            get { return this.socket; }
            set { this.socket = value; }
        }

        /// <summary>
        /// This constructor creates an instance of the SocketStream class with the given socket.
        /// </summary>
        /// <param name="socket">This parameter specifies the Socket object to be used for the SocketStream.</param>
        public SocketStream(Socket socket)
        {
            if (socket == null)
            {
                throw new ArgumentNullException();
            }
            // A supplied socket is used as it is. The linger and keep-alive options from
            // CreateSocket are not applied, and receiving starts only on the first Read.
            this.Socket = socket;
        }

        /// <summary>
        /// This constructor creates an instance of the SocketStream class with the given IP address and port number.
        /// </summary>
        /// <param name="address">This parameter specifies the IPAddress to be used for the underlying Socket.</param>
        /// <param name="port">This parameter specifies the port to be used for the underlying Socket.</param>
        public SocketStream(IPAddress address, Int32 port)
        {
            // Both connecting constructors throw SocketException when no connection is made within
            // ConnectTimeout.
            this.Connect(address, port);
        }

        /// <summary>
        /// This constructor creates an instance of the SocketStream class with given URI information to create a Socket.
        /// </summary>
        /// <param name="uri">This parameter specifies the URI of the device.</param>
        public SocketStream(Uri uri)
        {
            this.Connect(uri);
        }

        /// <summary>
        ///This method is used to flush the data out from the I/O device buffers connected to this stream.
        /// </summary>
        public override void Flush()
        {
            // Nothing is buffered for writing; Write hands data to BeginSend at once.
            return;
        }

        /// <summary>
        /// This method reads the incoming data from the Socket into the given buffer at the specified offset.
        /// </summary>
        /// <param name="buffer">This parameter specifies the buffer used to store the incoming data from the socket.</param>
        /// <param name="offset">This parameter specifies the offset in the buffer from where the incoming data needs to be stored.</param>
        /// <param name="count">This parameter specifies the number of bytes to be read from the socket and added to the buffer.</param>
        /// <returns> number of bytes read from the socket</returns>
        public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
        { 
            // Read never blocks. It copies data already received. If there is none and no receive
            // is pending, it starts one and returns 0. If a receive is pending, it returns 0.
            // Callers must poll, and a count of 0 or less always returns 0.
            if (count > 0)
            {
                Int32 result = 0;
                lock (this.thisStreamLockSync)
                {
                    Int32 length = (Int32)this.internalStream.Length;
                    if (length > 0)
                    {
                        // position counts bytes of internalStream already handed out. With length
                        // 10 and position 4, 6 bytes are unread; a count of 4 copies 4 and moves
                        // position to 8.
                        Int32 unreadSize = (Int32)(length - this.position);
                        if (unreadSize > 0)
                        {
                            Int32 unreadBytesToRead = (unreadSize < count ? unreadSize : count);

                            this.internalStream.Seek(this.position, SeekOrigin.Begin);
                            result = this.internalStream.Read(buffer, offset, unreadBytesToRead);

                            this.position += result;
                            unreadSize -= result;
                        }
                        // Once everything has been read the buffer is emptied, so it does not keep
                        // growing. The receive callback always appends at the end.
                        if (unreadSize <= 0)
                        {
                            this.internalStream.SetLength(0);
                            this.position = 0;
                        }
                        return result;
                    }
                    else if (this.asyncRead == null)
                    {
                        this.position = 0;
                        // The first receive is sized by the caller's count. Later receives use at
                        // least 2048 bytes, because the callback enlarges the buffer.
                        this.asyncReadBuffer = new Byte[count];
                        try
                        {
                            Socket socket = this.socket;
                            if (socket != null)
                            {
                                // The callback starts the next receive itself, so this single call
                                // keeps data flowing until the connection is aborted. A non-null
                                // asyncRead stops a second chain from starting.
                                this.asyncRead = socket.BeginReceive(this.asyncReadBuffer, 0, count, 0, new AsyncCallback(AsyncReadSocketComplete), null);
                            }
                            else
                            {
                                // Not caught below, so it reaches the caller without an abort.
                                // Data already buffered is still returned by the branch above.
                                throw new EndOfStreamException();
                            }
                        }
                        catch (SocketException)
                        {
                            // The socket is closed and cleared before rethrowing. Later reads find
                            // no socket and throw EndOfStreamException.
                            this.ConnectionAbort();
                            throw;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// This method moves the position within the stream. This is currently unsupported.
        /// </summary>
        /// <param name="offset">This parameter specifies the pointer to move over the stream.</param>
        /// <param name="origin">This parameter specifies the pointer reference from which to move the position within the stream.</param>
        /// <returns>always throws an exception as the stream is currently unsupported</returns>
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This method is currently unsupported.
        /// </summary>
        /// <param name="value">This parameter specifies the length of the stream.</param>
        public override void SetLength(Int64 value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This method wites the outgoing data to the socket from the provided buffer at the specified offset position.
        /// </summary>
        /// <param name="buffer">This parameter specifies the buffer from which the outgoing data needs to be transmitted.</param>
        /// <param name="offset">This parameter specifies the offset in the buffer from where the outgoing data needs to be sent.</param>
        /// <param name="count">This parameter specifies the number of bytes needs to be sent to the socket.</param>
        public override void Write(Byte[] buffer, Int32 offset, Int32 count)
        {
            if (this.socket == null)
            {
                // After an abort, writes are dropped without error.
                return;
            }
            try
            {
                // Returns before the data is sent; a failed send shows up later only as an abort
                // in the callback. Other exceptions, such as bad offset or count, are logged and
                // swallowed.
                this.asyncWrite = this.socket.BeginSend(buffer, offset, count, 0, new AsyncCallback(AsyncWriteSocketComplete), null);
            }
            catch (SocketException)
            {
                this.ConnectionAbort();
                throw;
            }
            catch (Exception ex)
            {
                Log.Instance<SocketStream>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This method is called for disposing the instance of the SocketStream.
        /// </summary>
        /// <param name="disposing">This parameter specifies the boolean flag to indicate if the framework is in the process or disposing.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // Abort comes first so that callbacks finding a null Socket return instead of
                // restarting a receive.
                ConnectionAbort();
                MemoryStream memory;
                lock (this.thisStreamLockSync)
                {
                    // The stream is taken under the same lock used by Read and the receive
                    // callback, so no copy is in progress when it is disposed.
                    memory = this.internalStream;
                    this.internalStream = null;
                }
                if (memory != null)
                {
                    memory.Dispose();
                    memory = null;
                }
            }
        }

        /// <summary>
        /// This method creates and returns the TCP communication socket.
        /// </summary>
        /// <returns>instance of the communication socket</returns>
        private Socket CreateSocket()
        {
            // IPv4 TCP only; the resolved address must be an IPv4 address.
            Socket result = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (result == null)
            {
                return null;
            }
            // On Close, unsent data is given up to one second before the connection is reset.
            LingerOption lingerOption = new LingerOption(true, 1);
            result.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);

            // With keep-alive off, a peer that vanishes silently is noticed only when a send or
            // receive fails.
            result.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, false);

            return result;
        }

        /// <summary>
        /// This method connects the stream to the socket using the given URI information.
        /// </summary>
        /// <param name="uri">This parameter specifies the URI of the device.</param>
        private void Connect(Uri uri)
        {
            Socket socket = this.CreateSocket();
            if (socket != null)
            {
                // When a system proxy applies, the socket connects to the proxy and the device is
                // reached through a CONNECT tunnel.
                Uri addressProxyUri = IPAddressHelper.GetProxy(uri);

                // Connect to the remote network host.
                IPAddress address = IPAddressHelper.FromUri(addressProxyUri);
                {
                    IPEndPoint endPoint = new IPEndPoint(address, addressProxyUri.Port);

                    IAsyncResult connectAsync = socket.BeginConnect(endPoint, null, null);
                    // Waits up to 30 seconds. The wait result is ignored and socket.Connected
                    // alone decides success; a late connect is ended by Close below.
                    connectAsync.AsyncWaitHandle.WaitOne(ConnectTimeout, false);

                    if (socket.Connected)
                    {
                        // A proxy result that differs from the requested uri means a tunnel is
                        // needed. In that case Socket is set only by SendProxyConnect, after a 200
                        // reply.
                        if (!object.Equals(addressProxyUri, uri))
                        {
                            this.SendProxyConnect(socket, uri, addressProxyUri);
                        }
                        else
                        {
                            this.Socket = socket;
                        }
                        if (this.Socket != null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        socket.Close();
                    }
                }
                socket = null;
            }
            // Every failure to connect in time is reported as AddressNotAvailable, whatever the
            // cause.
            throw new SocketException((Int32)SocketError.AddressNotAvailable);
        }

        /// <summary>
        /// This method connects the stream to the socket using the given address and port.
        /// </summary>
        /// <param name="address">This parameter specifies the address of the device.</param>
        /// <param name="port">This parameter specifies the port of the device.</param>
        private void Connect(IPAddress address, Int32 port)
        {
            // The address is rebuilt as a Uri so that proxy detection also applies to raw
            // addresses.
            this.Connect(new UriBuilder("pabx", address.ToString(), port).Uri);
        }

        /// <summary>
        /// This method disconnects the stream from the socket.
        /// </summary>
        private void ConnectionAbort()
        {
            // Socket is cleared before shutdown so callbacks running at the same time stop
            // re-arming. A second call finds null and does nothing.
            Socket socket = this.Socket;
            this.Socket = null;
            if (socket != null)
            {
                try
                {
                    // Shutdown can throw on a socket that is not connected. This is logged and
                    // Close still runs.
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception ex)
                {
                    Log.Instance<SocketStream>(this).Error(ex.Message, ex);
                }
                try
                {
                    socket.Close();
                }
                catch (Exception ex)
                {
                    Log.Instance<SocketStream>(this).Error(ex.Message, ex);
                }
                socket = null;
                this.asyncRead = null;

                this.asyncWrite = null;
                this.asyncReadBuffer = null;
            }
        }

        /// <summary>
        /// This method sends the proxy connect request and waits for the response.
        /// </summary>
        /// <param name="socket">This parameter specifies the active Socket connected to the device.</param>
        /// <param name="preProxyUri">This parameter specifies the device URI requested from the client. This will be different from the actual resolved URI of the device.</param>
        /// <param name="postProxyUri">This parameter specifies the resolved URI of the device.</param>
        private void SendProxyConnect(Socket socket, Uri preProxyUri, Uri postProxyUri)
        {
            // The tunnel request names the device (preProxyUri), not the proxy, and has no
            // headers. Port 9100 gives "CONNECT host:9100 HTTP/1.1" followed by a blank line.
            Int32 written = socket.Send(Encoding.UTF8.GetBytes(string.Format("CONNECT {0}:{1} HTTP/1.1\r\n\r\n", preProxyUri.Host, preProxyUri.Port)));

            Byte[] readBuffer = new Byte[ReceiveTimeout];
            Int32 readLength = 0;

            String connectResponse = "";
            Boolean break_while = false;
            while (!break_while)
            {
                try
                {
                    // No receive timeout is set on this socket, so this waits until the proxy
                    // sends data or closes.
                    readLength = socket.Receive(readBuffer, ReceiveTimeout, SocketFlags.None);
                }
                catch (Exception ex)
                {
                    socket.Close();
                    socket = null;
                    break_while = true;
                    Log.Instance<SocketStream>(this).Error(ex.Message, ex);
                    break;
                }
                if (readLength > 0)
                {
                    connectResponse += Encoding.UTF8.GetString(readBuffer, 0, readLength);
                    // The response may arrive in pieces of up to 2048 bytes. Reading stops at the
                    // blank line that ends the headers.
                    if (connectResponse.Contains("\r\n\r\n"))
                    {
                        break_while = true;
                        // The status is the second space-separated token: "HTTP/1.1 200 Connection
                        // established" gives "200". A malformed status line makes Int32.Parse
                        // throw FormatException.
                        String[] lines = connectResponse.Split(new Char[] { ' ' });
                        HttpStatusCode statusCode = (HttpStatusCode)Int32.Parse(lines[1]);
                        switch (statusCode)
                        {
                            case HttpStatusCode.OK:
                                this.Socket = socket;
                                break;

                            // Any status other than 200 closes the socket and throws HttpException
                            // carrying that status code.
                            default:
                                socket.Close();
                                socket = null;
                                throw new HttpException(String.Format("{0} -> {1}: Unable to connect.", preProxyUri, postProxyUri), statusCode);
                        }
                    }
                }
                else if (socket.Poll(1, SelectMode.SelectRead))
                {
                    // Zero bytes while the socket polls readable means the proxy closed the
                    // connection. The loop ends and Socket stays unset.
                    socket.Close();
                    socket = null;
                    break_while = true;
                }
            }
        }

        /// <summary>
        /// This method is a callback function in the asynchronous read operation.
        /// </summary>
        /// <param name="result">This parameter specifies the result into which the callback operation writes data.</param>
        private void AsyncReadSocketComplete(IAsyncResult result)
        {
            // This runs on a pool thread. A null Socket means the connection was aborted, so it
            // stops without starting another receive.
            Socket socket = this.Socket;
            if (socket == null)
            {
                return;
            }
            Int32 readLength = -1;
            try
            {
                readLength = socket.EndReceive(result);
            }
            catch (Exception ex)
            {
                Log.Instance<SocketStream>(this).Error(ex.Message, ex);
            }
            // -1 means EndReceive threw.
            if (readLength < 0)
            {
                this.ConnectionAbort();
                return;
            }
            // Zero bytes while the socket polls readable means the peer closed the connection
            // gracefully.
            if (readLength == 0 && socket.Poll(1, SelectMode.SelectRead))
            {
                this.ConnectionAbort();
                return;
            }
            Byte[] buffer = this.asyncReadBuffer;
            if (readLength > 0 && buffer != null)
            {
                lock (this.thisStreamLockSync)
                {
                    if (this.internalStream == null)
                    {
                        return;
                    }
                    this.internalStream.Seek(0, SeekOrigin.End);
                    this.internalStream.Write(buffer, 0, readLength);
                }
                // A first buffer sized by Read's count, say 16 bytes, is replaced by a 2048-byte
                // buffer after the first data arrives. It never shrinks.
                if (buffer.Length < ReceiveTimeout)
                {
                    this.asyncReadBuffer = buffer = new Byte[ReceiveTimeout];
                }
            }
            try
            {
                if (buffer != null)
                {
                    // The receive is restarted until the connection is aborted. A zero-byte result
                    // without a close reuses the same buffer.
                    this.asyncRead = socket.BeginReceive(buffer, 0, buffer.Length, 0, new AsyncCallback(AsyncReadSocketComplete), null);
                }
            }
            catch (Exception ex)
            {
                Log.Instance<SocketStream>(this).Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This method is a callback function in the asynchronous write operation.
        /// </summary>
        /// <param name="result">This parameter specifies the result into which the callback operation writes data.</param>
        private void AsyncWriteSocketComplete(IAsyncResult result)
        {
            Socket socket = this.Socket;
            if (socket == null)
            {
                return;
            }
            Int32 count = -1;
            try
            {
                count = socket.EndSend(result);
            }
            catch (Exception ex)
            {
                Log.Instance<SocketStream>(this).Error(ex.Message, ex);
            }
            // A failed or zero-byte send counts as a lost connection. Partial sends are not
            // resumed.
            if (count <= 0)
            {
                this.ConnectionAbort();
            }
        }

        /// <summary>
        /// This enumerator is used to hold Connection error code
        /// </summary>
        private enum SocketFault : int
        {
            TimedOut = 10060
        };
    }

    /// <summary>
    /// Provides additional context or metadata for exceptions that occur in the HTTP stream.
    /// </summary>
    public class HttpException : Exception
    {
        /// <summary>
        /// Gets or sets the HTTP status code returned by a server from an HTTP protocol request against a device.
        /// </summary>
        private HttpStatusCode code;

        /// <summary>
        /// Gets or sets the HTTP status code returned by a server from an HTTP protocol request against a device.
        /// </summary>
        public HttpStatusCode Code
        {
            get { return code; }
            private set { code = value; }
        }

        /// <summary>
        /// Initializes a new instance of the HttpException class with the given http status code.
        /// </summary>
        /// <param name="code">This parameter specifies the status code of the http request.</param>
        public HttpException(HttpStatusCode code)
        {
            this.Code = code;
        }

        /// <summary>
        /// Initializes a new instance of the HttpException class with the given message and http status code.
        /// </summary>
        /// <param name="message">This parameter specifies the exception message.</param>
        /// <param name="code">This parameter specifies the status code of the http request.</param>
        public HttpException(String message, HttpStatusCode code)
            : base(message)
        {
            this.Code = code;
        }

        /// <summary>
        /// Initializes a new instance of the HttpException class with the given message, inner exception and http status code.
        /// </summary>
        /// <param name="message">This parameter specifies the exception message.</param>
        /// <param name="innerException">This parameter specifies the inner exception thrown.</param>
        /// <param name="code">This parameter specifies the status code of the http request.</param>
        public HttpException(String message, Exception innerException, HttpStatusCode code)
            : base(message, innerException)
        {
            this.Code = code;
        }
    }
}

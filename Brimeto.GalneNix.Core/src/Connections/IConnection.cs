using System;
using System.Threading;

namespace Brimeto.GalneNix.Core.Connections
{
    /// <summary>
    /// An interface that represents an object that models a connection.  An Instance of a connection may represent any point-to-point physical or virtual connection that is capable of transmitting or receiving data.
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// This event is called when the connection is opened.
        /// </summary>
        event ProtectedEventHandler Opened;

        /// <summary>
        /// This event is called when the connection is closed.
        /// </summary>
        event ProtectedEventHandler Closed;

        /// <summary>
        /// This event is called when the connection has successfully received a byte of data.
        /// </summary>
        event ProtectedEventHandler<byte> DataReceived;

        /// <summary>
        /// This event is called when the connection has successfully received a buffer of data.
        /// </summary>
        event ProtectedEventHandler<byte[]> DataBufferReceived;

        /// <summary>
        /// This event is called when the connection has changed its status.
        /// </summary>
        event ProtectedEventHandler<ConnectionStatus> StatusChanged;

        /// <summary>
        /// This event is called the transaction completed successfully.
        /// </summary>
        event ProtectedEventHandler<int> TransactionCompleted;

        /// <summary>
        /// This event is called the transaction was aborted.
        /// </summary>
        event ProtectedEventHandler<int> TransactionFailed;

        /// <summary>
        /// This event is called when it is known that no more data will be received from this connection.
        /// </summary>
        event ProtectedEventHandler<bool> EndOfConnection;

        /// <summary>
        /// 'true' if this connection is currently open, ready to transmit data.
        /// </summary>
        bool IsOpen { get; }
        /// <summary>
        /// 'true' if this connection can send data now.  For normal transactions this is equivalent to IsOpen, however there are special circumstances where it is possible to allow data to be received, but for the connection to no longer be able to send data.
        /// For example the network connection send side is shutdown, but the receive side is still open.
        /// </summary>
        bool CanSendData { get; }
        /// <summary>
        /// The friendly name of this connection, based on the connection settings.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The settings of this connection.
        /// </summary>
        ConnectionSettings Settings { get; set; }
        /// <summary>
        /// 'true' if this connection is suspended, preventing other clients from opening this connection.
        /// </summary>
        bool IsSuspended { get; }
        /// <summary>
        /// The work queue associated with this connection.
        /// </summary>
        WorkQueue WorkQueue { get; }
        /// <summary>
        /// This event supports the EndOfConnection event (indicating that no more handshaking will occur). As soon as a connection is determined to have finished creation handshaking, this event is signaled.
        /// </summary>
        EventWaitHandle EndOfConnectionEvent { get; }

        /// <summary>
        /// Open this connection
        /// </summary>
        /// <returns>'true' if the connection is open after this method call, even if it was open before entering this method.  'false' on failure to open.</returns>
        bool Open();
        /// <summary>
        /// Close this connection.
        /// </summary>
        void Close();
        /// <summary>
        /// Rewind this connection.
        /// </summary>
        void Rewind();
        /// <summary>
        /// Send an array of bytes on this connection.
        /// </summary>
        /// <param name="data">The array of bytes to send.</param>
        /// <returns>'true' if the transmit was successful. 'false' otherwise.</returns>
        /// <exception cref="OperationCanceledException">Transmit was cancelled as a result of the connection closing.</exception>
        bool SendData(byte[] data);
        /// <summary>
        /// Send an array of bytes on this connection via a transaction.
        /// </summary>
        /// <param name="transaction">The transaction to transmit on this connection.</param>
        /// <returns>'true' if the transmit was successful. 'false' otherwise.</returns>
        /// <exception cref="OperationCanceledException">Transmit was cancelled as a result of the connection closing.</exception>
        bool SendData(Transaction transaction);
        /// <summary>
        /// Send an array of bytes on this connection with a request to signal when the transmit is complete.
        /// </summary>
        /// <param name="waitEvent">The EventWaitHandle to signal when the transmit is complete. Will be signaled even if there is an error or the transmit did not actually occur.</param>
        /// <param name="data">The array of bytes to send.</param>
        /// <returns>'true' if the transmit was successful. 'false' otherwise.</returns>
        /// <exception cref="OperationCanceledException">Transmit was cancelled as a result of the connection closing.</exception>
        bool SendData(EventWaitHandle waitEvent, byte[] data);
        /// <summary>
        /// Send an array of bytes on this connection via a transaction with a request to signal when  the transmit is complete.
        /// </summary>
        /// <param name="waitEvent">The EventWaitHandle to signal when the transmit is complete. Will be signaled even if there is an error or the transmit did not actually occur.</param>
        /// <param name="transaction">The transaction to transmit.</param>
        /// <returns>'true' if the transmit was successful. 'false' otherwise.</returns>
        /// <exception cref="OperationCanceledException">Transmit was cancelled as a result of the connection closing.</exception>
        bool SendData(EventWaitHandle waitEvent, Transaction transaction);
        /// <summary>
        /// Suspend this connection, preventing other clients from opening it.
        /// </summary>
        void Suspend();
        /// <summary>
        /// Resume this connection, allowing other clients to open it.
        /// </summary>
        void Resume();
    }
}

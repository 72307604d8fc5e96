using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

using Brimeto.GalneNix.Core.Connections;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// The base class for the Basic Output builder objects.
    /// </summary>
    public abstract class BasicOutputBuilderBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="connection">A reference to the connection object.</param>
        public BasicOutputBuilderBase(IConnection connection)
        {
            Connection = connection;
            // The connection is dereferenced at once, so a null connection throws in the
            // constructor even though SendData later checks it for null.
            WorkQueue = Connection.WorkQueue;
        }

        #region Properties
        /// <summary>
        /// Gets a reference to the WorkQueue object.
        /// </summary>
        protected WorkQueue WorkQueue { get; set; }

        protected IConnection Connection { get; set; }
        #endregion

        #region Methods


        /// <summary>
        /// Method to request the Device send the default data.  This is so that calls outside of
        /// this assembly do not have to use the Byte array directly to make the request.
        /// </summary>
        public void SendData(IBasicSendData data)
        {

            var connection = Connection;
            // The connection is read once into a local so that the checks and the send use the
            // same instance.
            if (connection == null || (connection.IsOpen == false) || (connection.CanSendData == false))
            {
                return;
            }
            // A null data argument throws here; a frame that is null or invalid is dropped
            // silently and no error is reported.
            IFrameSendData sendData = data.ConstructFrame();
            if (sendData == null ||
                sendData.IsValid == false)
            {
                return;
            }

            connection.SendData(sendData.Store);
        }

        /// <summary>
        /// Overloaded method to request the device send data, and will raise the provided event once the
        /// device has acknowledged the command.
        /// </summary>
        /// <param name="waitEvent">An Event Wait handle that will be raised once the device says it has received the command.</param>
        public void SendData(EventWaitHandle waitEvent, IBasicSendData data)
        {
            var connection = Connection;
            if (connection == null || (connection.IsOpen == false) || (connection.CanSendData == false))
            {
                return;
            }

            IFrameSendData sendData = data.ConstructFrame();
            if (sendData == null ||
                sendData.IsValid == false)
            {
                return;
            }
            // The wait handle is set only when the device acknowledges the command; if any early
            // return is taken, it is never signalled.
            connection.SendData(waitEvent, sendData.Store);
        }

        /// <summary>
        /// Overloaded method to request the device send the data of a transaction.
        /// </summary>
        /// <param name="transaction">A reference to the transaction to be sent.</param>
        public void SendData(Transaction transaction)
        {
            var connection = Connection;
            if (connection == null || (connection.IsOpen == false) || (connection.CanSendData == false))
            {
                return;
            }

            // Transactions go to the connection as they are, with no frame construction or
            // validity check here.
            connection.SendData(transaction);
        }

        /// <summary>
        /// Overloaded method to request the device send data, and will raise the provided event once the
        /// device has acknowledged the command.
        /// </summary>
        /// <param name="waitEvent">An Event Wait handle that will be raised once the device says it has received the command.</param>
        public void SendData(EventWaitHandle waitEvent, Transaction transaction)
        {
            var connection = Connection;
            if (connection == null || (connection.IsOpen == false) || (connection.CanSendData == false))
            {
                return;
            }

            connection.SendData(waitEvent, transaction);
        }
        #endregion
    }
}

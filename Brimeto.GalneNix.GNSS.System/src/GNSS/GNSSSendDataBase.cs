using System;
using System.Threading;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    #region Class Declaration
    /// <summary>
    /// Base class that defines what a send data message must implement. 
    /// </summary>   
    public abstract class GNSSSendDataBase : PublishableBase, ITransactionable, IGNSSSendData
    {
        #region ITransactionable
        /// <summary>
        /// The wait event that can be set when the message is delivered
        /// </summary>
        public EventWaitHandle WaitEvent { get; set; }
        /// <summary>
        /// For sync transactionable messages
        /// </summary>
        public int TransactionID { get; set; }
        #endregion
        /// <summary>
        /// Default Constructor
        /// </summary>
        protected GNSSSendDataBase()
        {
            // A TransactionID of -1 marks a message with no transaction assigned yet.
            WaitEvent = null;
            TransactionID = -1;
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        protected GNSSSendDataBase(GNSSSendDataBase other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // The wait handle is shared with the source message, not duplicated, so setting it
            // signals waiters on both.
            WaitEvent = other.WaitEvent;
            TransactionID = other.TransactionID;
        }
    }
    #endregion
}

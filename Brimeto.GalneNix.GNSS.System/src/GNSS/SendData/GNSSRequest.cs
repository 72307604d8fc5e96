#region Using directives

using System;
using System.Threading;
using Brimeto.GalneNix.Core;

#endregion
namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// Implementation of GNSS system command.  Used for loading data, starting sessions, etc
    /// </summary>
    public class GNSSRequest : PublishableBase, IGNSSRequest
    {
        /// <summary>
        /// Holds the command identifier, a transaction number and an optional wait handle; none of
        /// them is checked on assignment.
        /// </summary>
        private GNSSRequestID m_requestID;
        private int m_transactionID;
        private EventWaitHandle m_waitEvent;

        /// <summary>
        /// Gets or sets the GNSSRequestID associated with this object.
        /// </summary>
        public GNSSRequestID RequestID
        {
            get { return m_requestID; }
            set { m_requestID = value; }
        }

        /// <summary>
        /// Gets or sets the transaction ID for this object.
        /// </summary>
        public int TransactionID
        {
            get { return m_transactionID; }
            set { m_transactionID = value; }
        }

        /// <summary>
        /// Gets or sets the EventWaitHandle for this object.
        /// </summary>
        public EventWaitHandle WaitEvent
        {
            get { return m_waitEvent; }
            set { m_waitEvent = value; }
        }

        /// <summary>
        /// Initializes a new instance of the GNSSRequest class. 
        /// </summary>
        /// <param name="requestID">The request ID.</param>
        public GNSSRequest(GNSSRequestID requestID)
        {
            RequestID = requestID;
            // -1 is used when no transaction number is given.
            TransactionID = -1;
            WaitEvent = null;
        }

        /// <summary>
        /// Initializes a new instance of the GNSSRequest class. 
        /// </summary>
        /// <param name="requestID">The request ID.</param>
        /// <param name="transactionID">The transaction ID.</param>
        public GNSSRequest(GNSSRequestID requestID, int transactionID)
        {
            RequestID = requestID;
            TransactionID = transactionID;
            WaitEvent = null;
        }

        /// <summary>
        /// Initializes a new instance of the GNSSRequest class. 
        /// </summary>
        /// <param name="requestID">The request ID.</param>
        /// <param name="waitEvent">A wait event.</param>
        public GNSSRequest(GNSSRequestID requestID, EventWaitHandle waitEvent)
        {
            // This overload leaves TransactionID at the int default of 0, not at -1 as the
            // single-argument constructor does.
            RequestID = requestID;
            WaitEvent = waitEvent;
        }

        /// <summary>
        /// Keeps a deep copy of this object.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public object Clone()
        {
            // The copy shares the same wait handle instance, so signalling through the copy also
            // affects the original.
            return new GNSSRequest(this);
        }

        /// <summary>
        /// Initializes a new instance of the GNSSRequest class. 
        /// </summary>
        /// <param name="other">An instance of GNSSRequest.</param>
        protected GNSSRequest(GNSSRequest other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("The specified instance of GNSSRequest is NULL.");
            }
            RequestID = other.RequestID;
            TransactionID = other.TransactionID;
            WaitEvent = other.WaitEvent;
        }

    }
}

/*
 * Collects byte-array messages, each paired with a delay in milliseconds, in first-in first-out
 * order under an integer ID. The queue is created on the first Enqueue, so Enumerator returns null
 * until a message has been added.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Core
{
    public class Transaction
    {
        public enum TransactionID
        {
            Invalid = -1
        }

        #region Fields
        private Queue<Pair<byte[], int>> messages = null;
        #endregion

        #region Properties
        public int ID { get; set; }

        public IEnumerable<Pair<byte[], int>> Enumerator
        {
            get { return messages; }
        }
        #endregion

        #region Public Interface
        public Transaction()
        {
            // Without an ID argument, ID starts at -1, the Invalid value.
            ID = (int)TransactionID.Invalid;
        }

        public Transaction(int id)
        {
            ID = id;
        }

        public void Enqueue(byte[] data)
        {
            // Null and empty arrays both throw ArgumentNullException; otherwise the message is
            // queued with a delay of 0.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException();
            }

            Enqueue(data, 0);
        }

        public void Enqueue(byte[] data, int delayMS)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException();
            }

            if (messages == null)
            {
                messages = new Queue<Pair<byte[], int>>();
            }

            messages.Enqueue(new Pair<byte[], int>(data, delayMS));
        }
        #endregion
    }
}

using System;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Basic;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.GNSS.System
{
    /// <summary>
    /// Contains extension methods for the Transaction class to use in sending basic commands to the
    /// device.
    /// </summary>
    public static class BasicSendDataTransactionExtensions
    {
        /// <summary>
        /// Enqueues the byte stream for a basic send data object ready to be sent to the device.
        /// </summary>
        /// <param name="transaction">A reference to the transaction object.</param>
        /// <param name="data">A reference to the <see cref="IBasicSendData"/> basic data object to broadcast.</param>
        public static void Enqueue(this Transaction transaction, IBasicSendData data)
        {
            // A null transaction is ignored silently, but null data throws, so the two arguments
            // are handled asymmetrically.
            if (transaction == null)
            {
                return;
            }

            if (data == null)
            {
                throw new ArgumentNullException();
            }

            // An invalid or missing frame enqueues nothing, so the transaction simply has one
            // fewer step.
            IFrameSendData sendData = data.ConstructFrame();
            if ((sendData == null) ||
                (sendData.IsValid == false))
            {
                return;
            }
            
            transaction.Enqueue(sendData.Store);
        }

        /// <summary>
        /// Enqueues the byte stream for a basic send data object ready to be sent to the device.
        /// </summary>
        /// <param name="transaction">A reference to the transaction object.</param>
        /// <param name="data">A reference to the <see cref="IBasicSendData"/> basic data object to broadcast.</param>
        /// <param name="delayMS">An amount in milliseconds to delay the transaction after it is sent.</param>
        public static void Enqueue(this Transaction transaction, IBasicSendData data, int delayMS)
        {
            if (transaction == null)
            {
                return;
            }

            if (data == null)
            {
                throw new ArgumentNullException();
            }

            IFrameSendData sendData = data.ConstructFrame();
            if ((sendData == null) ||
                (sendData.IsValid == false))
            {
                return;
            }
            
            // delayMS is passed through unchecked; the pause it sets up comes after this frame is
            // sent.
            transaction.Enqueue(sendData.Store, delayMS);
        }
    }
}

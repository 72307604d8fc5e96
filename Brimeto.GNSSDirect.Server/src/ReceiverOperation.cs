/*
 * Base receiver operation holding its type and an extension flag. Derived operations add their own
 * data and override ToString and Affects.
 */
using System.Globalization;
using Brimeto.GNSSDirect.Server;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

namespace Brimeto.GNSSDirect.Server
{
    public class ReceiverOperation : IReceiverOperation
    {
        #region Properties

        public ReceiverOperationType Operation { get; set; }
        public bool IsExtension { get; set; }

        #endregion

        #region Constructors

        public ReceiverOperation(ReceiverOperationType operation, bool isExtension)
        {
            Operation = operation;
            IsExtension = isExtension;
        }

        #endregion

        #region Overridden methods

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Operation: {0}", Operation);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Defaults to false, so an operation affects no receiver port unless a derived class
        /// overrides this.
        /// </summary>
        public virtual bool Affects(ReceiverPort receiverPort)
        {
            return false;
        }

        #endregion
    }
}

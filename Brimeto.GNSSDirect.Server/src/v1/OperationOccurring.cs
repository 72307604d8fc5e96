using Brimeto.GalneNix.GNSS.Core;

namespace Brimeto.GNSSDirect.Server.v1
{
    /// <summary>
    /// Notice that a receiver operation is occurring.
    /// </summary>
    public class OperationOccurring
    {
        /// <summary>
        /// Gets a value indicating whether this instance is originator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is originator; otherwise, <c>false</c>.
        /// </value>
        public bool IsOriginator { get; private set; }

        /// <summary>
        /// Gets the operation.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        public IReceiverOperation Operation { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationOccurring" /> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="isOriginator">The is originator.</param>
        public OperationOccurring(IReceiverOperation operation, bool isOriginator)
        {
            // Same values as the occurred notice, but sent before the operation runs; the
            // operation is stored without a null check and neither property can change after
            // construction.
            Operation = operation;
            IsOriginator = isOriginator;
        }
    }
}

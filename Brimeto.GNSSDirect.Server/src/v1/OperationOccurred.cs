using Brimeto.GalneNix.GNSS.Core;

namespace Brimeto.GNSSDirect.Server.v1
{
    /// <summary>
    /// Notice that a receiver operation has occurred.
    /// </summary>
    public class OperationOccurred
    {
        /// <summary>
        /// Gets the operation.
        /// </summary>
        /// <value>
        /// The operation.
        /// </value>
        public IReceiverOperation Operation { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="OperationOccurred" /> is originator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if originator; otherwise, <c>false</c>.
        /// </value>
        public bool Originator { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationOccurred" /> class.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="originator">if set to <c>true</c> [is originator].</param>
        public OperationOccurred(IReceiverOperation operation, bool originator)
        {
            // The operation is stored as given, with no null check, and the setters are private,
            // so a notice cannot be changed after it is built; the flag tells handlers whether
            // this client started the operation.
            Operation = operation;
            Originator = originator;
        }
    }
}

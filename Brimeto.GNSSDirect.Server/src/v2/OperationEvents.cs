/*
 * Two data classes, each pairing an IReceiverOperation with an originator flag that is set only in
 * the constructor; the classes differ only in type name and flag name.
 */
namespace Brimeto.GNSSDirect.Server.v2
{
    public class OperationOccurred
    {
        public IReceiverOperation Operation { get; private set; }
        public bool Originator { get; private set; }

        public OperationOccurred(IReceiverOperation operation, bool originator)
        {
            Operation = operation;
            Originator = originator;
        }
    }

    public class OperationOccurring
    {
        /// <summary>
        /// This flag is named IsOriginator here but Originator on OperationOccurred, so code
        /// handling both types must use each name.
        /// </summary>
        public bool IsOriginator { get; private set;  }
        public IReceiverOperation Operation { get; private set; }
        public OperationOccurring(IReceiverOperation operation, bool isOriginator)
        {
            Operation = operation;
            IsOriginator = isOriginator;
        }
    }
}

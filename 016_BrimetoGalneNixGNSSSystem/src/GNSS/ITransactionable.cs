namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    /// <summary>
    /// Data that is sent as part of a numbered transaction.
    /// </summary>
    public interface ITransactionable
    {
        /// <summary>
        /// The transaction number; -1 when no transaction is assigned.
        /// </summary>
        int TransactionID { get; set; }
    }
}

namespace Brimeto.GalneNix.GNSS.System.GNSS
{
    /// <summary>
    /// Data that is sent as part of a numbered transaction.
    /// </summary>
    public interface ITransactionable
    {
        /// <summary>
        /// The number of the transaction that carries this data.
        /// </summary>
        int TransactionID { get; set; }
    }
}

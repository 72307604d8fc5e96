namespace Brimeto.GalneNix.GNSS.Core.CorrectionEngine
{
    /// <summary>
    /// A source of corrections handed to a receiver. Callers only pass it on (the GNSS system's CreateReceiver,
    /// DCOL and UBX receivers) or cast it to the engine they need; nothing is called through it.
    /// </summary>
    public interface ICorrectionEngine
    {
    }
}

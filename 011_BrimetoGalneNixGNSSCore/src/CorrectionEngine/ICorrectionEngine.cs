namespace Brimeto.GalneNix.GNSS.Core.CorrectionEngine
{
    /// <summary>
    /// A source of corrections handed to a receiver. Callers only pass it on (016 CreateReceiver,
    /// 014/015 receivers) or cast it to the engine they need; nothing is called through it.
    /// </summary>
    public interface ICorrectionEngine
    {
    }
}

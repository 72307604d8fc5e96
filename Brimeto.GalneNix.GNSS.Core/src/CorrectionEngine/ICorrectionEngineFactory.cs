namespace Brimeto.GalneNix.GNSS.Core.CorrectionEngine
{
    /// <summary>
    /// Builds correction engines.
    /// </summary>
    public interface ICorrectionEngineFactory
    {
        /// <summary>
        /// Creates a new correction engine.
        /// </summary>
        ICorrectionEngine Create();
    }
}

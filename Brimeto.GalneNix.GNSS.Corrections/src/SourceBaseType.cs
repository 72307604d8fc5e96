namespace Brimeto.GalneNix.GNSS.Corrections
{
    /// <summary>
    /// The kind of base a correction stream comes from. It decides whether the engine sends the
    /// receiver's position to the server. The values follow the wire order of the server
    /// (Auto, SingleBase, VRS).
    /// </summary>
    public enum SourceBaseType
    {
        Auto = 0,
        SingleBase = 1,
        VRS = 2,
        RTX = 3,
    }
}

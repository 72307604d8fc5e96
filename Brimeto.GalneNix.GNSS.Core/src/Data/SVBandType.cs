/*
 * Names satellite signal bands; None is the zero default.
 */
namespace Brimeto.GalneNix.GNSS.Core.Data
{
    public enum SVBandType
    {
        None,
        L1,
        L2,
        L5,
        G1,
        G2,
        G3,
        E1,
        E5A,
        E5B,
        E5AB,
        E6,
        B1,
        B2,
        B3,
        /// <summary>
        /// Same value as L1.
        /// </summary>
        L1C = L1
    }
}

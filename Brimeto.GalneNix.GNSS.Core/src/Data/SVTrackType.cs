/*
 * Names satellite signal tracking types; None is the zero default, and values follow declaration
 * order, so inserting a member renumbers all later ones.
 */
namespace Brimeto.GalneNix.GNSS.Core.Data
{
    public enum SVTrackType
    {
        None,
        CA,
        P,
        L2EnhancedXCorr,
        L2CCM,
        L2CCL,
        L2CCMCL,
        L5I,
        L5Q,
        L5IQ,
        Y,
        M,
        BPSK10PD,
        BPSK10P,
        BPSK10D,
        AltBOCCompPD,
        AltBOCCompP,
        AltBOCCompD,
        AltBOCPD,
        BOCPD,
        BOCP,
        BOCD,
        MBOCPD,
        MBOCP,
        MBOCD,
        BPSK2B1,
        BPSK2B12,
        BPSK2B2,
        BPSK10B3,
        QZSSL1CASBAS,
        QZSSLEX,
        G3PD,
        G3P,
        G3D,
        E6PD,
        E6P,
        E6D
    }
}

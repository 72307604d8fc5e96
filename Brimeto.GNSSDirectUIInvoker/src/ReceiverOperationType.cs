/*
 * Receiver operations the "operation" command picks from its last argument, ignoring case.
 */
namespace Brimeto.GNSSDirectUIInvoker
{
    public enum ReceiverOperationType
    {
        InstallOption,
        PowerDown,
        Reset,
        NMEA,
        NMEAOnConnectedPort
    }
}

/*
 * Names the two permission request kinds: receiver operation and configuration.
 */
namespace Brimeto.GNSSDirectUIInvoker
{
    public enum RequestType
    {
        Operation,
        Configuration
    }
}

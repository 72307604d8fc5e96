/*
 * Reports that user permissions are always handled by the server.
 */
namespace Brimeto.GNSSDirect.Server
{
    public static class UserPermissionHandler
    {
        static public bool HandledByServer { get { return true; } }
    }
}

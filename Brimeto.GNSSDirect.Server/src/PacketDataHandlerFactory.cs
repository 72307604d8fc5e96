/*
 * Maps an API version byte to a new packet data handler for that version, handing the client
 * connection and engine manager straight to its constructor.
 */
namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Unknown versions and version 0 give null; callers must check for null before use.
    /// </summary>
    public class PacketDataHandlerFactory
    {
        public static IPacketDataHandler Create(byte apiVersion, IClientConnection clientConnection, GNSSEngineManager gnssEngineManager)
        {
            // Each call builds a fresh handler; nothing is cached, so connections never share one.
            IPacketDataHandler result = null;
            switch (apiVersion)
            {
                case 1:
                    result = new v1.PacketDataHandler(clientConnection, gnssEngineManager);
                    break;
                case (byte)APIVersion.DirectServerV2:
                    result = new v2.PacketDataHandler(clientConnection, gnssEngineManager);
                    break;
                // Listing 0 changes nothing; it leaves result null, as the default would.
                case 0:
                    break;
            }
            return result;
        }
    }
}

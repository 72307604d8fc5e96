namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Marks a request decoded from a client packet.
    /// </summary>
    public interface IServerRequest
    {
    }
}

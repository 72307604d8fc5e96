namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Names of arguments reported in argument and format exceptions.
    /// </summary>
    internal static class ParameterNames
    {
        internal const string ClientObject = "gnssEngineClient";
    }
}

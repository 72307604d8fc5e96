namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Keys that the server adds to the parameters parsed from a client's connection URI. Parsed
    /// keys are lower case, so a client URI naming this key collides with it.
    /// </summary>
    public static class NewUriParameterKeys
    {
        public const string GNSSDataFolder = "gnssdatafolder";
    }
}

using System;
using Brimeto.GalneNix.GNSS.Corrections;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Internet correction link status; ConnectionError explains why IsConnected is false.
    /// </summary>
    public interface IRTCStatusInternet : ICloneable, IEquatable<IRTCStatusInternet>, IRTCReceivedData
    {
        /// <summary>NTRIP or Direct IP</summary>
        InternetServerType ServerType { get; set; }

        /// <summary>Is the receiver currently connected to the Internet</summary>
        bool IsConnected { get; set; }

        /// <summary>The reason that the Internet connection failed or disconnected</summary>
        InternetConnectionError ConnectionError { get; set; }

        /// <summary>Bytes received from the connection</summary>
        long BytesReceived { get; set; }

        /// <summary>Time connected in milliseconds</summary>
        long TimeConnected { get; set; }
    }
}

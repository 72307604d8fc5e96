using System;
using Brimeto.GalneNix.GNSS.Corrections;

namespace Brimeto.GalneNix.GNSS.System.GNSS.RTC.Settings
{
    public interface IRTCSettingsInternet : IEquatable<IRTCSettingsInternet>
    {
        /// <summary>Defines the type of server connection used for Internet RTC</summary>
        InternetServerType Server { get; set; }

        /// <summary>Defines the source base of the RTC (site, WRS, CORSNet US, etc.)</summary>
        SourceBaseType SourceBase { get; set; }

        /// <summary>
        /// Server address for the Internet connection.
        /// </summary>
        Uri Uri { get; set; }

        /// <summary>The NTRIP settings</summary>
        ISettingsNTRIP NTRIPSettings { get; set; }

        /// <summary>Clones the object</summary>
        IRTCSettingsInternet Clone();
    }
}

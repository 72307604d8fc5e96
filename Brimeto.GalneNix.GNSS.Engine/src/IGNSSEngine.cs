using System;
using Brimeto.GalneNix.GNSS.System.GNSS.SendData;

namespace Brimeto.GalneNix.GNSS.Engine
{
    /// <summary>
    /// A GNSS engine: the receiver state and events of the core, the receiver configuration that
    /// can be changed, and the requests that are sent to the receiver.
    /// </summary>
    public interface IGNSSEngine : IGNSSEngineCore, IDisposable
    {
        /// <summary>
        /// Gets or sets the receiver configuration used by the engine.
        /// </summary>
        new IReceiverConfiguration ReceiverConfiguration { get; set; }

        /// <summary>
        /// Applies the NMEA output settings to the receiver.
        /// </summary>
        void ApplyNMEAOutputSettings(INMEAOutputSettings settings);

        /// <summary>
        /// Requests the installation of an option.
        /// </summary>
        void InstallOption(string optionKey);

        /// <summary>
        /// Requests a receiver reset.
        /// </summary>
        void Reset();

        /// <summary>
        /// Requests the receiver to power down.
        /// </summary>
        void PowerDown();
    }
}

/*
 * Creates GNSS engines that all share one protocol collection and can apply replay-logging options
 * taken from URI parameters. The constructor rejects a null or empty collection and keeps it. Both
 * Create overloads wrap that same collection in a new GNSSEngine, and only the dictionary overload
 * then passes the engine to UpdateParameters. UpdateParameters acts only on engines that implement
 * IGNSSEngineReplayLogging: it parses a semicolon-separated option string, may change the root
 * level of the process-wide log4net repository, and switches replay logging on or off with a
 * target folder.
 */
namespace Brimeto.GalneNix.GNSS.Engine
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;
    using global::System.Threading.Tasks;
    using global::System.IO;
    using Brimeto.GalneNix.GNSS.System.Protocols;

    public class DefaultGNSSEngineFactory : IGNSSEngineFactory
    {
        /// <summary>
        /// Protocol collection handed to every engine this factory builds; it is checked for null
        /// and emptiness only once, in the constructor.
        /// </summary>
        private GNSSProtocolCollection nmea;


        public DefaultGNSSEngineFactory(GNSSProtocolCollection gnssProtocols)
        {
            if (gnssProtocols == null)
            {
                throw new ArgumentNullException(nameof(gnssProtocols));
            }

            if (gnssProtocols.Count == 0)
            {
                throw new ArgumentException(Resources.ErrorMessages.DefaultGNSSEngineFactory_NotEmptyProtocolSet);
            }

            this.nmea = gnssProtocols;
        }

        /// <summary>
        /// The URI is not read, so the engine is returned with no parameters applied.
        /// </summary>
        public virtual IGNSSEngine Create(Uri connectionUri)
        {
            return new GNSSEngine(this.nmea);
        }
        
        public virtual IGNSSEngine Create(IDictionary<string, string> uriParameters)
        {
            IGNSSEngine engine = new GNSSEngine(this.nmea);
            // Options are applied only after the engine exists, because UpdateParameters needs the
            // engine instance to test for replay-logging support.
            this.UpdateParameters(engine, uriParameters);
            return engine;
        }

        public void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters)
        {
            // Engines without replay-logging support come back unchanged, and none of the
            // parameters are looked at.
            IGNSSEngineReplayLogging replayLogging = gnssEngine as IGNSSEngineReplayLogging;
            if (replayLogging == null)
            {
                return;
            }

            if (uriParameters != null)
            {
                string loggingFolder = String.Empty;
                string logLevel = String.Empty;

                // TryGetValue writes null to the out variable when a key is missing, which
                // overwrites the String.Empty initial values; the IsNullOrEmpty checks below treat
                // null and empty alike.
                uriParameters.TryGetValue(Constants.ReplayOptionsParameterName, out logLevel);
                uriParameters.TryGetValue(Constants.ReplayFolderParameterName, out loggingFolder);

                // Without an options string nothing changes, even when a folder parameter is
                // present.
                if (!String.IsNullOrEmpty(logLevel))
                {
                    bool enableLogging = false;
                    // For example, "<enabled>;<level>=<name>", built from the Constants names,
                    // splits into two items: the first sets enableLogging, and the second splits
                    // into key and level name and sets the root level.
                    string[] levels = logLevel.Split(';');
                    foreach (var level in levels)
                    {
                        // An item without '=' yields one part. Extra '=' signs yield more parts,
                        // but only the first two are read.
                        var parts = level.Split('=');
                        if (0 != parts.Length)
                        {
                            switch (parts[0])
                            {
                                // The flag can only be turned on here. An options string that
                                // lacks this item leaves it false, which switches off replay
                                // logging that is currently enabled.
                                case Constants.ReplayLogEnabled:
                                    enableLogging = true;
                                    break;
                                case Constants.ReplayLogLevel:
                                    // A level key with no value after '=' is ignored.
                                    if (parts.Length > 1)
                                    {
                                        // Each case sets the root level of the global log4net
                                        // repository, so the change affects the whole process, not
                                        // just this engine. It then raises ConfigurationChanged
                                        // for listeners. The casts expect the default repository
                                        // to be a log4net Hierarchy. Unknown names match no case
                                        // and change nothing, and when several level items appear,
                                        // the last one wins.
                                        switch (parts[1])
                                        {
                                            case Constants.ReplayLogLevelDefault:
                                            // Default and Trace both map to the Trace level.
                                            case Constants.ReplayLogLevelTrace:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                    = log4net.Core.Level.Trace;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                            case Constants.ReplayLogLevelDebug:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                    = log4net.Core.Level.Debug;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                            case Constants.ReplayLogLevelInfo:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                    = log4net.Core.Level.Info;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                            case Constants.ReplayLogLevelWarning:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                    = log4net.Core.Level.Warn;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                            case Constants.ReplayLogLevelError:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                = log4net.Core.Level.Error;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                            case Constants.ReplayLogLevelFatal:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                    = log4net.Core.Level.Fatal;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                            case Constants.ReplayLogLevelOff:
                                                ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level
                                                    = log4net.Core.Level.Off;
                                                ((log4net.Repository.LoggerRepositorySkeleton)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                                break;
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // The engine is only touched when the requested state differs from the current
                    // one. A new folder given while the state stays the same is therefore not
                    // applied.
                    if (enableLogging != replayLogging.EnableReplayLogging)
                    {
                        if (String.IsNullOrEmpty(loggingFolder))
                        {
                            // An empty or missing folder falls back to the process's working
                            // directory at the time of the call.
                            loggingFolder = Directory.GetCurrentDirectory();
                        }

                        // The folder is assigned before the flag, so it is already in place when
                        // replay logging is switched.
                        replayLogging.LoggingFolder = loggingFolder;
                        replayLogging.EnableReplayLogging = enableLogging;
                    }
                }
            }
        }
    }
}

using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// The LoggerFactory class that contains all the static factory methods
    /// that will be required to create Logger instances.
    /// 
    /// It uses the the Log4NetLoggers.  
    /// </summary>
    public static class LoggerFactory
    {

        /// <summary>
        /// Retrieve the static instance of Log4NetLogger
        /// </summary>
        /// <param name="type">
        /// Type of the class to log with this logger
        /// </param>
        /// <returns>
        /// the appropriate instance of Log4NetLogger.
        /// </returns>
        public static ILogger Create(Type type)
        {
            // A new Log4NetLogger is returned on every call; cache the result when logging often.
            return new Log4NetLogger(type);
        }

        /// <summary>
        /// Creates an instance of Log4NetLogger
        /// </summary>
        /// <param name="type">string value of the receiving class.</param>
        /// <returns>the appropriate instance of Log4NetLogger.</returns>
        public static ILogger Create(string type)
        {
            // Same as the Type overload, keyed by the logger name instead.
            return new Log4NetLogger(type);
        }
    }
}

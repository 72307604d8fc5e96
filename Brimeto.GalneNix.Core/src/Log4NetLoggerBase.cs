#region Using System
using System;
#endregion

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Class that all Log4Net Loggers inherit from.  Performs the 
    /// initialization of the logger
    /// </summary>
    public abstract class Log4NetLoggerBase
    {
        /// <summary>
        /// Instance of the Log4Net logger
        /// </summary>
        protected log4net.ILog Logger { get; private set; }

        /// <summary>
        /// Initializes an instance of the Log4NetLogger class
        /// </summary>
        /// <param name="type">a System.Type object for the type of class being logged.</param>
        protected Log4NetLoggerBase(Type type)
        {
            Logger = log4net.LogManager.GetLogger(type);
            // Throws if log4net returns no logger, so derived classes can use Logger without null
            // checks.
            if (Logger == null) throw new ArgumentNullException();
        }

        /// <summary>
        /// Initializes an instance of the Log4NetLogger class
        /// </summary>
        /// <param name="type">string value of the receiving class.</param>
        protected Log4NetLoggerBase(string type)
        {
            Logger = log4net.LogManager.GetLogger(type);
            if (Logger == null) throw new ArgumentNullException();
        }
    }
}

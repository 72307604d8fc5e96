using System;
using System.Reflection;
using log4net.Core;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// class to wrap the Log4Net Logging for . 
    /// </summary>
    /// <remarks>
    /// Because log4net doesn't support the concept of a Trace Level, (beyond Debug)
    /// we've added the concept here. We do this by setting a non-standard log level.
    /// You can set the trace level in the log4net configuration file using the LEVEL
    /// element. 
    /// 
    /// The format of the configuration element is as follows:
    /// 
    /// <appender name="FileAppender" type="log4net.Appender.RollingFileAppender" >
    /// <file value="Log.txt" />
    /// <appendToFile value="true" />
    /// <rollingStyle value="Size" />
    /// <maxSizeRollBackups value="10" />
    /// <maximumFileSize value="10MB" />
    /// <staticLogFileName value="true" />
    /// <layout type="log4net.Layout.PatternLayout" >
    /// <conversionPattern value="%date [%thread] %-5level %logger - %message%newline" />
    /// </layout>
    /// </appender>
    /// 
    /// <root>
    /// <level value="ALL" />
    /// <!-- Values include ALL, DEBUG, WARN, TRACE, INFO, ERROR, FATAL, and NONE -->
    /// <appender-ref ref="ExceptionFileAppender" />
    /// <appender-ref ref="FileAppender" />
    /// <appender-ref ref="ConsoleAppender" />
    /// </root>
    /// 
    /// Note that the LEVEL element take a value. This value should be the word TRACE (in all segments).
    /// 
    /// </remarks>
    public class Log4NetTraceLogger : Log4NetLoggerBase
    {
        /// <summary>
        /// Returns true if the Logger is currently set to log Trace Level messages.
        /// To check whether the log level can be defined for your use, see
        /// IsTraceEnabled.
        /// </summary>
        /// <remarks>
        /// To check whether the trace level is available see IsTraceEnabled.
        /// </remarks>
        public bool IsTraceEnabled
        {
            get { return Logger.Logger.IsEnabledFor(Level.Trace); }
        }

        /// <summary>
        /// Initializes an instance of the Log4NetLogger class.
        /// </summary>
        /// <param name="type">a System.Type object for the type of class being logged.</param>
        public Log4NetTraceLogger(Type type) : base(type) {}

        /// <summary>
        /// Initializes an instance of the Log4NetLogger class.
        /// </summary>
        /// <param name="type">string value of the receiving class.</param>
        public Log4NetTraceLogger(string type) : base(type) {}

        /// <summary>
        /// Logs a message and exception with the TRACE level
        /// </summary>
        /// <param name="message">message to log</param>
        /// <param name="exception">Exception</param>
        public void Trace(object message, Exception exception)
        {
            // The declaring type is passed as the caller boundary so log4net can skip frames
            // inside this wrapper when it records caller location.
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, exception);
        }

        /// <summary>
        /// Logs a message with the TRACE level
        /// </summary>
        /// <param name="message">message to log</param>
        /// <remarks>
        /// The message is the actual message you wish logged. It could be
        /// something like an object dump string. Realize that object dumps
        /// don't necessarily result in a multi-line log because line breaks
        /// inside objects don't apply to the logger. As such, it may be an
        /// advantage to break that string in to multiple log lines.
        /// 
        /// For example if you have a string that looks like this:
        /// 
        /// This is an example string.
        /// Jumping Jack Flash Right in the $%&!
        /// All the way Home.
        /// 
        /// Could be broken up into three (3) calls to TraceFormat.
        /// </remarks>
        public void Trace(object message)
        {
            // Same as the exception overload, with no exception attached.
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }


        /// <param name="format">
        /// the format string expressed in the classic form where
        /// the substitution fields are {0}, {1}, etc. This string is
        /// passed along to the String.Format() method eventually. Therefore 
        /// this means you can format the string passed in 'format', as long
        /// as it follows that implementation.
        /// 
        /// Valid formatting strings are:
        /// 
        /// Format Operator Placeholders
        /// 
        /// .NET format operator placeholders have the following format: 
        /// 
        ///     String.format(strFormatString, Object_To_Be_Formatted, Another_Object_To_Be_Formatted, etc);
        /// 
        /// </param>
        /// <param name="arg0">the object to format</param>
        public void TraceFormat(string format, object arg0)
        {
            // The message is formatted even when Trace is disabled; check IsTraceEnabled first to
            // avoid that cost. A format string with an index above 0 throws FormatException.
            var message = string.Format(format, arg0);
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }

        /// <param name="format">
        /// the format string expressed in the classic form where
        /// the substitution fields are {0}, {1}, etc. This string is
        /// passed along to the String.Format() method eventually. Therefore 
        /// this means you can format the string passed in 'format', as long
        /// as it follows that implementation.
        /// </param>
        /// <param name="args">the objects to be formatted</param>
        /// <remarks>
        /// Valid formatting strings are:
        /// 
        /// Format Operator Placeholders
        /// 
        /// .NET format operator placeholders have the following format: 
        /// 
        ///     String.format(strFormatString, Object_To_Be_Formatted, Another_Object_To_Be_Formatted, etc);
        /// 
        /// </remarks>
        public void TraceFormat(string format, params object[] args)
        {
            // A null args array or a placeholder index past its end throws FormatException or
            // ArgumentNullException before anything is logged.
            var message = string.Format(format, args);
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }

        /// <param name="provider">the IFormatProvider</param>
        /// <param name="format">
        /// the format string expressed in the classic form where
        /// the substitution fields are {0}, {1}, etc. This string is
        /// passed along to the String.Format() method eventually. Therefore 
        /// this means you can format the string passed in 'format', as long
        /// as it follows that implementation.
        /// </param>
        /// <param name="args">the objects to be formatted</param>
        public void TraceFormat(IFormatProvider provider, string format, params object[] args)
        {
            // The provider decides culture-specific output; for example, 1.5 formats as "1,5"
            // under a culture that uses a comma as the decimal separator.
            var message = string.Format(provider, format, args);
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }

        /// <param name="format">
        /// the format string expressed in the classic form where
        /// the substitution fields are {0}, {1}, etc. This string is
        /// passed along to the String.Format() method eventually. Therefore 
        /// this means you can format the string passed in 'format', as long
        /// as it follows that implementation.
        /// </param>
        /// <param name="arg0">the first object to format</param>
        /// <param name="arg1">the second object to format</param>
        public void TraceFormat(string format, object arg0, object arg1)
        {
            // Placeholders may only be {0} and {1}.
            var message = string.Format(format, arg0, arg1);
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }

        /// <param name="format">
        /// the format string expressed in the classic form where
        /// the substitution fields are {0}, {1}, etc. This string is
        /// passed along to the String.Format() method eventually. Therefore 
        /// this means you can format the string passed in 'format', as long
        /// as it follows that implementation.
        /// </param>
        /// <param name="arg0">the first object to format</param>
        /// <param name="arg1">the second object to format</param>
        /// <param name="arg2">the thrid object to format</param>
        public void TraceFormat(string format, object arg0, object arg1, object arg2)
        {
            // Placeholders may only be {0}, {1} and {2}.
            var message = string.Format(format, arg0, arg1, arg2);
            Logger.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType, Level.Trace, message, null);
        }
    }
}

using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// The logging facade that Log.Instance and LoggerFactory hand out.
    /// </summary>
    public interface ILogger
    {
        bool IsTraceEnabled { get; }
        bool IsInfoEnabled { get; }
        void Trace(object message);
        void Trace(object message, Exception exception);
        void TraceFormat(string format, params object[] args);
        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }
}

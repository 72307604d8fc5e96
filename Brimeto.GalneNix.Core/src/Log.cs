using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// A static wrapper around a logging instance.  Contains 
    /// convenience methods for transitioning from the 'Log4NetWrapper'.
    /// </summary>
    public static class Log 
    {
      /// <summary>
      /// Retrieve the static instance of Log4NetLogger
      /// </summary>
      /// <param name="type">string value of the receiving class.</param>
      /// <returns>the appropriate instance of Log4NetLogger.</returns>
      public static ILogger Instance( string type )
      {
        // Each call builds a new logger wrapper; nothing here is cached.
        return LoggerFactory.Create(type);
      }

      /// <param name="type">a System.Type object for the type of class being logged.</param>
      /// <returns>the appropriate object of Log4NetLogger</returns>
      public static ILogger Instance( Type type )
      {
        return LoggerFactory.Create(type);
      }

      /// <summary>
      /// Extension method for retreiving a generic logger for
      /// an instance of a class.
      /// </summary>
      /// <typeparam name="T">The class that is to be logged by.</typeparam>
      /// <param name="instance">an empty instance object</param>
      /// <returns>an appropriate Logger instance.</returns>
      public static ILogger Instance<T>(this T instance)
      {
          // The instance argument is never read; only its static type T selects the cached logger.
          return TypedLoggerHolder<T>.Instance;
      }

      /// <summary>
      /// Generic method for retrieving a logger for a generic
      /// type.
      /// </summary>
      /// <typeparam name="T">The class that is to be logged by.</typeparam>
      /// <returns>an appropriate Logger instance.</returns>
      public static ILogger Instance<T>()
      {
          return TypedLoggerHolder<T>.Instance;
      }

      /// <summary>
      /// One holder type exists per T, so each T gets one logger, created lazily and thread-safely
      /// by the runtime's static initialisation.
      /// </summary>
      private class TypedLoggerHolder<T>
      {
          private static readonly ILogger logger = LoggerFactory.Create(typeof(T));

          public static ILogger Instance
          {
              get { return logger; }
          }
      }
   }
}

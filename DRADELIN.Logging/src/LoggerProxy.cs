/*
 * Passes every ILogger call unchanged to a wrapped logger. Derived classes can extend it and reach
 * the wrapped instance through the protected Logger property.
 */
using System;

namespace DRADELIN.Logging
{
    public class LoggerProxy : ILogger
    {
        protected ILogger Logger { get; }

        /// <summary>
        /// Because the constructor is protected, only subclasses can create a proxy. A null inner
        /// logger fails here at construction rather than at the first log call.
        /// </summary>
        protected LoggerProxy(ILogger logger)
        {
            this.Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void Log(long logLevel, string message, Exception exception = null)
        {
            Logger.Log(logLevel, message, exception);
        }

        public void Log(LogLevels logLevel, string message, Exception exception = null)
        {
            Logger.Log(logLevel, message, exception);
        }

        public void Debug(string message, Exception exception = null)
        {
            Logger.Debug(message, exception);
        }

        public void Info(string message, Exception exception = null)
        {
            Logger.Info(message, exception);
        }

        public void Warning(string message, Exception exception = null)
        {
            Logger.Warning(message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            Logger.Error(message, exception);
        }

        public void Fatal(string message, Exception exception = null)
        {
            Logger.Fatal(message, exception);
        }
    }
}

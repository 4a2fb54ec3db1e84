using System;

namespace DRADELIN.Logging
{
    /// <summary>
    /// Common logging surface shared by the real, forwarding and discarding loggers.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Log message
        /// </summary>
        void Log(long logLevel, string message, Exception exception = null);

        /// <summary>
        /// Log message
        /// </summary>
        void Log(LogLevels logLevel, string message, Exception exception = null);

        /// <summary>
        /// Debug
        /// </summary>
        void Debug(string message, Exception exception = null);

        /// <summary>
        /// Info
        /// </summary>
        void Info(string message, Exception exception = null);

        /// <summary>
        /// Warning
        /// </summary>
        void Warning(string message, Exception exception = null);

        /// <summary>
        /// Error
        /// </summary>
        void Error(string message, Exception exception = null);

        /// <summary>
        /// Fatal
        /// </summary>
        void Fatal(string message, Exception exception = null);
    }
}

/*
 * Gives subclasses an ILogger base in which they implement only the numeric Log overload. The enum
 * overload and the Debug, Info, Warning, Error and Fatal helpers cast their level to long and pass
 * it to that overload.
 */
using System;

namespace DRADELIN.Logging
{
    public abstract class BaseLogger : ILogger
    {
        /// <summary>
        /// This is the only method subclasses must supply. It receives raw numeric levels, so it
        /// can also get values that match no LogLevels constant.
        /// </summary>
        public abstract void Log(long logLevel, string message, Exception exception = null);

        public void Log(LogLevels logLevel, string message, Exception exception = null)
        {
            Log((long)logLevel, message, exception);
        }

        public void Debug(string message, Exception exception = null)
        {
            Log(LogLevels.Debug, message, exception);
        }

        public void Info(string message, Exception exception = null)
        {
            Log(LogLevels.Info, message, exception);
        }

        public void Warning(string message, Exception exception = null)
        {
            Log(LogLevels.Warning, message, exception);
        }

        public void Error(string message, Exception exception = null)
        {
            Log(LogLevels.Error, message, exception);
        }

        public void Fatal(string message, Exception exception = null)
        {
            Log(LogLevels.Fatal, message, exception);
        }
    }
}

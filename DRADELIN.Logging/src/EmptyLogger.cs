/*
 * Implements ILogger with every method empty. Callers can hold a logger that discards all messages
 * and exceptions instead of checking for null.
 */
using System;

namespace DRADELIN.Logging
{
    public class EmptyLogger : ILogger
    {
        /// <summary>
        /// Nothing is checked here either: any level, null messages and null exceptions are
        /// accepted and ignored.
        /// </summary>
        public void Log(long logLevel, string message, Exception exception = null)
        {
        }

        public void Log(LogLevels logLevel, string message, Exception exception = null)
        {
        }

        public void Debug(string message, Exception exception = null)
        {
        }

        public void Info(string message, Exception exception = null)
        {
        }

        public void Warning(string message, Exception exception = null)
        {
        }

        public void Error(string message, Exception exception = null)
        {
        }

        public void Fatal(string message, Exception exception = null)
        {
        }
    }
}

/*
 * Adapts a log4net ILog to the numeric level scheme by mapping level ranges onto log4net's Debug,
 * Info, Warn, Error and Fatal calls. The ILog is either passed in by the caller or fetched from
 * LogManager by name, and the by-name path also loads XML configuration.
 */
using System;
using log4net;
using log4net.Config;

namespace DRADELIN.Logging
{
    public class Log4NetLogger : BaseLogger
    {
        private ILog Logger { get; }

        public Log4NetLogger(ILog log)
        {
            this.Logger = log ?? throw new ArgumentNullException(nameof(log));
        }

        public Log4NetLogger(string loggerName)
        {
            this.Logger = LogManager.GetLogger(loggerName) ?? throw new ArgumentException(nameof(loggerName));
            XmlConfigurator.Configure();
        }

        public override void Log(long logLevel, string message, Exception exception = null)
        {
            // A call with neither a message nor an exception is dropped. An empty message with an
            // exception attached is still logged.
            if (string.IsNullOrEmpty(message) && exception == null) return;
            // The checks are inclusive upper bounds tested in order: 0 or below is Debug, 1 to
            // 1000 is Info, 1001 to 2000 is Warn, 2001 to 3000 is Error, and anything higher is
            // Fatal. For example, 1500 logs as Warn and 5000 logs as Fatal.
            if (logLevel <= 0) // debug
            {
                if (exception == null)
                {
                    Logger.Debug(message);
                    return;
                }
                // A null message becomes an empty string only on the branches that attach an
                // exception.
                Logger.Debug(message ?? "", exception);
                return;
            }
            if (logLevel <= 1000) // information
            {
                if (exception == null)
                {
                    Logger.Info(message);
                    return;
                }
                Logger.Info(message ?? "", exception);
                return;
            }
            if (logLevel <= 2000) // warning
            {
                if (exception == null)
                {
                    Logger.Warn(message);
                    return;
                }
                Logger.Warn(message ?? "", exception);
                return;
            }
            if (logLevel <= 3000) // error
            {
                if (exception == null)
                {
                    Logger.Error(message);
                    return;
                }
                Logger.Error(message ?? "", exception);
                return;
            }
            // fatal
            if (exception == null)
            {
                Logger.Fatal(message);
                return;
            }
            Logger.Fatal(message ?? "", exception);
        }
    }
}

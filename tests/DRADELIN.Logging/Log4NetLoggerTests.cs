/*
 * Checks that Log4NetLogger writes through its own log4net repository to a temporary file. A
 * numeric level is mapped to a named level, exceptions are appended to their messages, and an
 * empty message is not written.
 */
using System;
using System.IO;
using DRADELIN.Logging;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Xunit;

namespace Back.Tests.Logging
{
    public class Log4NetLoggerTests
    {
        [Fact]
        public void WritesEachLevelRangeToTheLogFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "log4net-" + Guid.NewGuid() + ".log");
            // A fresh repository for each run keeps this file appender out of other tests'
            // logging.
            var repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            // MinimalLock frees the file between writes, so it can be read after shutdown.
            var appender = new FileAppender { File = file, Layout = new PatternLayout("%level %message %exception%newline"), LockingModel = new FileAppender.MinimalLock() };
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
            ILogger logger = new Log4NetLogger(LogManager.GetLogger(repository.Name, "test"));

            // The numeric level 1500 is written as WARN.
            logger.Log(1500, "between info and warning");
            logger.Error("failed", new InvalidOperationException("boom"));
            logger.Info("");
            logger.Fatal("stop");
            // Shutdown flushes and closes the appender before the file is read.
            repository.Shutdown();

            var lines = File.ReadAllText(file);
            Assert.Contains("WARN between info and warning", lines);
            Assert.Contains("ERROR failed System.InvalidOperationException: boom", lines);
            Assert.Contains("FATAL stop", lines);
            // No INFO line appears, so the empty Info message was not written.
            Assert.DoesNotContain("INFO", lines);
        }
    }
}

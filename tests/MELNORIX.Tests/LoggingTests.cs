/*
 * Checks that RollingFileByMaxAgeAppender removes a backup older than two weeks and keeps a newer
 * one when it is activated on a log file, and that it still writes events to that file.
 */
using System;
using System.IO;
using log4net.Core;
using log4net.Layout;
using MELNORIX.Classes.Utils;
using Xunit;

namespace MELNORIX.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void RollingAppenderDeletesBackupsOlderThanTwoWeeks()
        {
            // A fresh directory under the temp path keeps other runs' files out of the age check.
            string dir = Path.Combine(Path.GetTempPath(), "melnorix-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string oldBackup = Path.Combine(dir, "addin.log.1"), newBackup = Path.Combine(dir, "addin.log.2");
            File.WriteAllText(oldBackup, "old");
            File.WriteAllText(newBackup, "new");
            // Both the creation time and the write time are set 20 days back, well past the
            // two-week limit, so either timestamp marks the file as old.
            File.SetCreationTime(oldBackup, DateTime.Today.AddDays(-20));
            File.SetLastWriteTime(oldBackup, DateTime.Today.AddDays(-20));

            var appender = new RollingFileByMaxAgeAppender { File = Path.Combine(dir, "addin.log"), Layout = new PatternLayout("%message%newline") };
            // log4net appenders must have ActivateOptions called after their properties are set
            // and before the first event.
            appender.ActivateOptions();
            appender.DoAppend(new LoggingEvent(new LoggingEventData { Level = Level.Info, Message = "hello", TimeStampUtc = DateTime.UtcNow }));
            // Close releases the log file, so File.ReadAllText below can open it.
            appender.Close();

            Assert.False(File.Exists(oldBackup));
            Assert.True(File.Exists(newBackup));
            Assert.Contains("hello", File.ReadAllText(Path.Combine(dir, "addin.log")));
        }
    }
}

using log4net.Appender;
using System;
using System.IO;

namespace MELNORIX.Classes.Utils
{
    /// <summary>
    /// Rolling file appender that deletes backup file by age
    /// Note: This appender also deletes files outside of the roll file that are older than MAX_AGE_ROLL_BACKUPS
    /// </summary>
    public class RollingFileByMaxAgeAppender : RollingFileAppender
    {
        /// <summary>
        /// Negative on purpose: it is added to today's date to get the cutoff day.
        /// </summary>
        private readonly int MAX_AGE_ROLL_BACKUPS = -14; // max two weeks old logs will be retained

        protected override void AdjustFileBeforeAppend()
        {
            base.AdjustFileBeforeAppend();

            var dir = Path.GetDirectoryName(File);
            if (dir != null)
            {
                // Matches every rolled file in the log directory, including ones from other logs,
                // not just this appender's backups.
                foreach (var file in Directory.GetFiles(dir, "*.log.*"))
                {
                    // Uses creation time, so a file copied in recently counts as new even if its
                    // contents are old.
                    if (System.IO.File.GetCreationTime(file) < DateTime.Today.AddDays(MAX_AGE_ROLL_BACKUPS))
                    {
                        DeleteFile(file);
                    }
                }
            }
        }
    }
}

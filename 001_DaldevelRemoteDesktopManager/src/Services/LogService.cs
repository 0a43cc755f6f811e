/*
 * Appends one timestamped line per call to a single log file. Every public entry point goes
 * through Write. Only LogDebug filters, asking the option service whether the given level is
 * enabled.
 */
using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Writes the application log to a file in the user's data folder.
    /// </summary>
    public class LogService : ILogService
    {
        private readonly object sync = new object();

        /// <summary>
        /// Recomputed on every access from the data folder, so Write always targets the current
        /// location.
        /// </summary>
        public string LogFileName => Path.Combine(DataSourceService.DataFolder, "Application.log");

        public void LogDebug(string message, DebugLevel level = DebugLevel.I)
        {
            if (Kernel.OptionService.IsDebugLevel(level))
            {
                this.Write("DEBUG", message);
            }
        }

        public void LogError(Exception exception) => this.Write("ERROR", exception.ToString());

        public void LogError(string message) => this.Write("ERROR", message);

        public void LogSilentError(Exception exception) => this.Write("ERROR", exception.ToString());

        public void LogSilentError(string message, bool showInDebug = false) => this.Write("ERROR", message);

        /// <summary>
        /// Each line holds the local time to the second, the level tag and the message. An
        /// exception's ToString can make one entry span several lines.
        /// </summary>
        private void Write(string level, string message)
        {
            // The lock makes concurrent calls in this process append one after another instead of
            // contending for the file.
            lock (this.sync)
            {
                // CreateDirectory does nothing when the folder exists, so calling it on every
                // write lets the log work even if the folder was never made or was removed.
                Directory.CreateDirectory(Path.GetDirectoryName(this.LogFileName));
                File.AppendAllText(this.LogFileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{Environment.NewLine}");
            }
        }
    }
}

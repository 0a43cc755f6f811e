using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the log; the body is LogService.
    /// </summary>
    public static class LogManager
    {
        public static void LogDebug(string message, DebugLevel level = DebugLevel.I) => Kernel.LogService.LogDebug(message, level);

        public static void LogError(Exception exception) => Kernel.LogService.LogError(exception);

        /// <summary>
        /// Logs the error and tells the user.
        /// </summary>
        public static void HandleException(Exception exception)
        {
            Kernel.LogService.LogError(exception);
            Kernel.UIService.ShowErrorMessage(exception.Message);
        }

        public static void LogConnectionCheckedIn(Connection connection) => LogDebug("Checked in " + connection.Name);

        public static void LogConnectionPropertiesViewed(Connection connection) => LogDebug("Properties viewed " + connection.Name);
    }
}

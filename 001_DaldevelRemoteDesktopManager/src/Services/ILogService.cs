/*
 * Declares the application log: where it is written, debug messages with a level, and errors given
 * as an exception or a message.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the application log.
    /// </summary>
    public interface ILogService : IService
    {
        string LogFileName { get; }

        /// <summary>
        /// Without a level, debug messages use DebugLevel.I.
        /// </summary>
        void LogDebug(string message, DebugLevel level = DebugLevel.I);

        void LogError(Exception exception);

        void LogError(string message);

        void LogSilentError(Exception exception);

        void LogSilentError(string message, bool showInDebug = false);
    }
}

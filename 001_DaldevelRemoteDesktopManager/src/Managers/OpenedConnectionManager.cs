/*
 * Answers questions about open sessions from the OpenedConnectionService that Kernel holds,
 * matching its OpenedConnections array against entry IDs.
 */
using Daldevel.RemoteDesktopManager.Services.Local;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the open sessions; the body is OpenedConnectionService.
    /// </summary>
    public static class OpenedConnectionManager
    {
        private static OpenedConnectionService Service => (OpenedConnectionService)Kernel.OpenedConnectionService;

        public static bool IsCurrent => Service.IsCurrent;

        public static OpenedConnection[] OpenedConnections => Service.OpenedConnections;

        public static bool IsOpened(Connection connection) => Service.IsOpened(connection);

        /// <summary>
        /// Scans every open session on each call. A session opened outside an embedded view does
        /// not count.
        /// </summary>
        public static bool IsOpenedEmbedded(Connection connection) => Service.OpenedConnections.Any(o => o.Embedded && o.ConnectionID == connection?.ID);

        /// <summary>
        /// Looks at direct children only, not at deeper levels.
        /// </summary>
        public static bool HasOpenedSubConnection(Connection connection) => connection.Children.Any(IsOpened);

        public static bool HasOpenedConnectionOnClose() => Service.OpenedConnections.Length > 0;

        public static void Terminate()
        {
            // The loop runs over the array the property returned, whose length cannot change while
            // sessions close.
            foreach (OpenedConnection openedConnection in Service.OpenedConnections)
            {
                openedConnection.Close();
            }
        }
    }
}

/*
 * Tracks open sessions in a list that the session tabs fill through Add and empty through Remove.
 * Close only asks the first matching session to close and leaves its removal to Remove.
 * LastOpenConnection keeps the connection last passed to Add until ClearLastOpenConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The sessions that are open; the session tabs add and remove themselves.
    /// </summary>
    public class OpenedConnectionService : IOpenedConnectionService
    {
        private readonly List<OpenedConnection> opened = new List<OpenedConnection>();

        public bool IsCurrent => false;

        public Connection LastOpenConnection { get; private set; }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while sessions add or remove themselves.
        /// </summary>
        public OpenedConnection[] OpenedConnections => this.opened.ToArray();

        public void Add(OpenedConnection openedConnection, Connection connection)
        {
            this.opened.Add(openedConnection);
            this.LastOpenConnection = connection;
        }

        public void Remove(Guid connectionId)
        {
            // Removes every entry with this ID, so a connection added twice is fully dropped.
            this.opened.RemoveAll(o => o.ConnectionID == connectionId);
        }

        public bool AllowMultipleConnection(Connection connection) => false;

        public void ClearLastOpenConnection()
        {
            this.LastOpenConnection = null;
        }

        public void Close(Guid connectionId)
        {
            this.opened.FirstOrDefault(o => o.ConnectionID == connectionId)?.Close();
        }

        public ConnectionWatcher Find(Guid id) => null;

        /// <summary>
        /// False for null. Otherwise true while any session with this connection's ID remains in
        /// the list.
        /// </summary>
        public bool IsOpened(Connection connection) => connection != null && this.opened.Any(o => o.ConnectionID == connection.ID);

        public void UpdateOpenedConnections()
        {
        }
    }
}

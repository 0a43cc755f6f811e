/*
 * Tracks open sessions by Guid: Remove and Close take the connection id, and Find returns its
 * ConnectionWatcher. LastOpenConnection stays set until ClearLastOpenConnection is called, and
 * IsOpened tests a Connection directly.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOpenedConnectionService : IService
    {
        bool IsCurrent { get; }

        Connection LastOpenConnection { get; }

        /// <summary>
        /// A session that opened; connection becomes LastOpenConnection.
        /// </summary>
        void Add(OpenedConnection openedConnection, Connection connection);

        void Remove(Guid connectionId);

        bool AllowMultipleConnection(Connection connection);

        void ClearLastOpenConnection();

        void Close(Guid connectionId);

        ConnectionWatcher Find(Guid id);

        bool IsOpened(Connection connection);

        void UpdateOpenedConnections();

        OpenedConnection[] OpenedConnections { get; }
    }

}

/*
 * Declares what the rest of the program uses for the entries of the current data source, as an
 * IService. It covers the current source and its loaded list, lookups, saving with defaults,
 * refreshing, and opening and closing sessions.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The entries of the current data source: loading, finding, saving, opening and closing.
    /// </summary>
    public interface IConnectionService : IService
    {
        BaseConnectionDataSource DataSource { get; set; }

        bool IsReady { get; set; }

        Connection[] Connections { get; }

        void AddConnection(BaseConnectionDataSource dataSource, Connection connection);

        bool CanCloseConnection(Connection[] connections);

        /// <summary>
        /// Builds a group entry from a path without saving it.
        /// </summary>
        Connection CreateVirtualGroupConnection(string group);

        void DisposeAndClearConnections(bool dispose);

        Connection FindConnection(Guid id);

        Connection[] FindConnectionsInGroup(string group);

        /// <summary>
        /// The defaults are no original, the Auto destination and a reload after the save. Pass
        /// refresh false to make several saves before one reload.
        /// </summary>
        void SaveConnection(BaseConnectionDataSource dataSource, Connection connection, Connection original = null, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Auto, bool refresh = true);

        /// <summary>
        /// Answers whether anything changed since the last call, not whether the reload succeeded.
        /// </summary>
        bool RefreshConnections();

        ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter);

        void CloseConnection(Connection connection);
    }
}

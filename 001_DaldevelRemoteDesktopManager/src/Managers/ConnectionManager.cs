/*
 * Forwards static calls about entries to the ConnectionService that Kernel holds, looking it up on
 * every access. It also adds a few helpers computed here from that service's Connections list.
 * Group lookups fall back to a made-up folder entry when no stored one matches, and duplicate
 * names are built with a regular expression. Several overloads take extra arguments that are
 * ignored and reach the same service call.
 */
using Daldevel.RemoteDesktopManager.Services.Local;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Settings;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the entries of the current data source; the bodies shared with
    /// IConnectionService are in ConnectionService.
    /// </summary>
    public static class ConnectionManager
    {
        /// <summary>
        /// The cast runs on every access, so any other implementation held by Kernel throws
        /// InvalidCastException at first use.
        /// </summary>
        private static ConnectionService Service => (ConnectionService)Kernel.ConnectionService;

        public static BaseConnectionDataSource DataSource
        {
            get => Service.DataSource;
            set => Service.DataSource = value;
        }

        /// <summary>
        /// One instance, made when the class is first used and shared by all callers; it is not
        /// tied to the current data source.
        /// </summary>
        public static DataSourceSettings DataSourceSettings { get; } = new DataSourceSettings();

        public static bool IsReady => Service.IsReady;

        public static bool IsReadyOrOffline => Service.IsReady || OfflineManager.IsOffline;

        public static Connection[] Connections => Service.Connections;

        /// <summary>
        /// Built anew on each read from the service's current list, keeping only the credential
        /// entries.
        /// </summary>
        public static Connection[] CredentialsAndCredentialDataEntries => Service.Connections.Where(c => c.ConnectionType == ConnectionType.Credential).ToArray();

        public static Connection[] ConnectionsNoMultiGroup() => Service.Connections;

        public static void AddConnection(BaseConnectionDataSource dataSource, Connection connection) => Service.AddConnection(dataSource, connection);

        /// <summary>
        /// The shorter overloads fill in no original entry, the Auto destination and a refresh, and
        /// then all reach the overload below.
        /// </summary>
        public static void SaveConnection(BaseConnectionDataSource dataSource, Connection connection) => SaveConnection(dataSource, connection, null);

        public static void SaveConnection(BaseConnectionDataSource dataSource, Connection connection, Connection original) => SaveConnection(dataSource, connection, original, ConnectionDataSourceDestination.Auto);

        public static void SaveConnection(BaseConnectionDataSource dataSource, Connection connection, Connection original, ConnectionDataSourceDestination destination, bool refresh = true)
        {
            Service.SaveConnection(dataSource, connection, original, destination, refresh);
        }

        public static void DeleteConnection(BaseConnectionDataSource dataSource, Connection connection) => Service.DeleteConnection(dataSource, connection);

        /// <summary>
        /// Entries of this source stand in one folder only, so a shortcut is the entry itself.
        /// </summary>
        public static void DeleteConnectionShortcut(BaseConnectionDataSource dataSource, Connection connection) => Service.DeleteConnection(dataSource, connection);

        public static Connection FindConnection(Guid id) => Service.FindConnection(id);

        /// <summary>
        /// groupMain is ignored; the lookup is by ID alone.
        /// </summary>
        public static Connection FindConnection(Guid id, string groupMain) => Service.FindConnection(id);

        public static Connection FindConnectionGroup(string group, bool allowNull)
        {
            // Matches the path with ordinal, case-sensitive string equality and takes the first
            // group entry in list order.
            Connection found = Service.Connections.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group && c.Group == group);
            // With allowNull false this calls GetVirtualGroupConnection, which calls back here
            // with allowNull true. The recursion therefore stops after one level and ends in
            // CreateVirtualGroupConnection when nothing matches.
            return found ?? (allowNull ? null : GetVirtualGroupConnection(group));
        }

        public static Connection[] FindConnectionsInGroup(string group) => Service.FindConnectionsInGroup(group);

        public static Connection CreateVirtualGroupConnection(string group) => Service.CreateVirtualGroupConnection(group);

        /// <summary>
        /// The folder entry of that path, or a folder made up for a path that has no entry.
        /// </summary>
        public static Connection GetVirtualGroupConnection(string group) => FindConnectionGroup(group, true) ?? CreateVirtualGroupConnection(group);

        public static Connection CreateConnectionInstance(ConnectionType type) => new Connection { ConnectionType = type };

        public static Connection CreateNewConnection(string group, string name, ConnectionType type)
        {
            Connection connection = CreateConnectionInstance(type);
            // A null group becomes the empty string, so Group is never null on a new entry.
            connection.Group = group ?? string.Empty;
            connection.Name = name;
            return connection;
        }

        public static Connection CloneConnection(Connection connection, bool withSubConnections)
        {
            Connection clone = connection.Clone(false, withSubConnections);
            // Clearing Parent makes the clone a top-level entry, which
            // BaseXmlConnectionDataSource.SaveConnection stores in its own list rather than inside
            // a parent.
            clone.Parent = null;
            return clone;
        }

        /// <summary>
        /// "Name" becomes "Name (copy)", then "Name (copy 2)" and so on.
        /// </summary>
        public static string FormatDuplicateConnectionLabel(string name)
        {
            // Group 1 takes everything before the last copy suffix and group 2 takes its number,
            // if any. "Web" does not match and gives "Web (copy)"; "Web (copy)" gives "Web (copy
            // 2)"; "Web (copy 7)" gives "Web (copy 8)". A null name yields " (copy)".
            Match match = Regex.Match(name ?? string.Empty, @"^(.*) \(copy(?: (\d+))?\)$");
            if (!match.Success)
            {
                return name + " (copy)";
            }
            int number = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) + 1 : 2;
            return $"{match.Groups[1].Value} (copy {number})";
        }

        public static void ClearLoadedDataSource() => Service.DisposeAndClearConnections(false);

        public static bool RefreshConnections() => Service.RefreshConnections();

        public static RefreshConnectionResult RefreshConnections(Connection connection)
        {
            bool changed = Service.RefreshConnections();
            // After the refresh the caller gets the reloaded instance with the same ID, or its own
            // object back when that ID is gone.
            return new RefreshConnectionResult { Connection = Service.FindConnection(connection.ID) ?? connection, HasRefreshed = changed };
        }

        /// <summary>
        /// Only an XML source has a cache to drop. For any other kind the as-cast yields null and
        /// nothing happens.
        /// </summary>
        public static void ResetCache() => (Service.DataSource as BaseXmlConnectionDataSource)?.Reset();

        /// <summary>
        /// The data source argument is ignored; the current source is refreshed.
        /// </summary>
        public static void LoadConnectionsFromOffline(BaseConnectionDataSource dataSource) => Service.RefreshConnections();

        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode mode) => Service.OpenConnection(connection, new OpenConnectionParameter(mode));

        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter, IForm undockedWindow) => Service.OpenConnection(connection, parameter);

        public static void CloseConnection(Connection connection) => Service.CloseConnection(connection);

        /// <summary>
        /// True only while the entry is open in an embedded view.
        /// </summary>
        public static bool CanFocusConnection(Connection connection) => OpenedConnectionManager.IsOpenedEmbedded(connection);

        public static void FocusConnection(Connection connection)
        {
            if (connection != null)
            {
                Kernel.EmbeddedViewService.Focus(connection);
            }
        }
    }
}

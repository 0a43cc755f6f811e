/*
 * Keeps the in-memory list of entries read from the current data source. Every add, save and
 * delete goes either to that source or, for personal entries, to the PrivateConnectionService.
 * Setting DataSource reloads the list and asks the main window to redraw. Saves and deletes to the
 * source set a changed flag and reload. RefreshConnections compares the list before and after a
 * reload, reports that or the flag, then clears the flag. Opening and closing sessions are handed
 * to the EmbeddedViewService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Holds the entries of the current data source, loaded when the source is set and again on
    /// a refresh, and writes each change through to the source.
    /// </summary>
    public class ConnectionService : IConnectionService
    {
        private BaseConnectionDataSource dataSource;
        /// <summary>
        /// This is never null: Load and DisposeAndClearConnections put an empty array in its place,
        /// so readers can enumerate it without checks.
        /// </summary>
        private Connection[] connections = new Connection[0];
        /// <summary>
        /// Set by every save or delete that reaches the data source, and cleared only by
        /// RefreshConnections. A change made through this service is therefore reported even when
        /// the reload leaves an identical list.
        /// </summary>
        private bool changedSinceRefresh;

        public BaseConnectionDataSource DataSource
        {
            get => this.dataSource;
            set
            {
                // The list is loaded before the window is told, so the window redraws from the new
                // entries.
                this.dataSource = value;
                this.Load();
                // When DisableDataSourceChanged is set, or no main form implementing IMainForm
                // exists, the list still reloads but nothing is redrawn.
                if (!Kernel.DataSourceService.DisableDataSourceChanged && Kernel.UIService?.FrmMain is IMainForm form)
                {
                    // The main window shows the entries of the new current source.
                    form.RefreshSelectedDataSource();
                    form.LoadAllConnectionView(false);
                    form.RefreshDashboard();
                }
            }
        }

        /// <summary>
        /// Load sets this: true once a source is set and read without error, false when the source
        /// is null or reading throws.
        /// </summary>
        public bool IsReady { get; set; }

        public Connection[] Connections => this.connections;

        /// <summary>
        /// A new entry goes to the personal vault while its pane is shown.
        /// </summary>
        public void AddConnection(BaseConnectionDataSource dataSource, Connection connection)
        {
            // An entry already marked private stays so. Otherwise it becomes private only while
            // the vault is current, and SaveConnection then sends it there with a reload.
            connection.IsPrivate = connection.IsPrivate || Kernel.PrivateConnectionService.IsCurrent;
            this.SaveConnection(dataSource, connection, null, ConnectionDataSourceDestination.Auto, true);
        }

        /// <summary>
        /// Returns true only when every entry is non-null and currently open. An empty array also
        /// gives true, as All does on no elements.
        /// </summary>
        public bool CanCloseConnection(Connection[] connections) => connections.All(c => c != null && OpenedConnectionManager.IsOpened(c));

        public Connection CreateVirtualGroupConnection(string group)
        {
            // The last part of the backslash path is the name: "Servers\Linux\Web" gives Name
            // "Web", and Group keeps the full path. A null group gives a null Name, because the
            // null-conditional skips the whole chain.
            return new Connection { ConnectionType = ConnectionType.Group, Group = group, Name = group?.Split('\\').Last() };
        }

        public void DisposeAndClearConnections(bool dispose)
        {
            this.connections = new Connection[0];
        }

        public Connection FindConnection(Guid id)
        {
            // Searches top-level entries first, then their children, and returns the first match
            // or null.
            return this.AllConnections().FirstOrDefault(c => c.ID == id);
        }

        public Connection[] FindConnectionsInGroup(string group)
        {
            // Only top-level entries are tested here. Children are not searched, unlike
            // FindConnection.
            return this.connections.Where(c => c.IsInFolder(group)).ToArray();
        }

        public void SaveConnection(BaseConnectionDataSource dataSource, Connection connection, Connection original, ConnectionDataSourceDestination destination, bool refresh)
        {
            // Either condition sends the entry to the personal vault. It is marked private so
            // later saves and deletes take the same route. This path neither sets the changed flag
            // nor reloads the list.
            if (destination == ConnectionDataSourceDestination.PrivateConnections || connection.IsPrivate)
            {
                connection.IsPrivate = true;
                ((PrivateConnectionService)Kernel.PrivateConnectionService).SaveConnection(connection);
                return;
            }
            (dataSource ?? this.dataSource).SaveConnection(connection, destination);
            this.changedSinceRefresh = true;
            // With refresh false, several saves can be made before one reload, and Connections
            // keeps the old entries until then.
            if (refresh)
            {
                this.Load();
            }
        }

        public void DeleteConnection(BaseConnectionDataSource dataSource, Connection connection)
        {
            if (connection.IsPrivate)
            {
                ((PrivateConnectionService)Kernel.PrivateConnectionService).DeleteConnection(connection);
                return;
            }
            (dataSource ?? this.dataSource).DeleteConnection(connection);
            this.changedSinceRefresh = true;
            // A delete to the source always reloads the list; unlike saving, there is no way to
            // defer the reload.
            this.Load();
        }

        /// <summary>
        /// Reads the entries again; answers whether they changed, in the source or through this
        /// service, since the last refresh.
        /// </summary>
        public bool RefreshConnections()
        {
            // The snapshot is taken as XML, so the comparison covers every serialized field, not
            // just the count or object identity.
            string before = SerializationManager.SaveObjectToString(this.connections);
            (this.dataSource as BaseXmlConnectionDataSource)?.Reset();
            this.Load();
            // A save through this service reloads and sets the flag, so the snapshot matches but
            // the answer is still true. An edit made outside the program shows only as a different
            // snapshot.
            bool changed = this.changedSinceRefresh || before != SerializationManager.SaveObjectToString(this.connections);
            this.changedSinceRefresh = false;
            return changed;
        }

        public ConnectionResult OpenConnection(Connection connection, OpenConnectionParameter parameter)
        {
            if (connection == null)
            {
                return null;
            }
            // parameter must not be null, and only its mode is passed on. A null or failed result
            // is returned as it is; only success is logged.
            ConnectionResult result = Kernel.EmbeddedViewService.OpenEmbedded(connection, parameter.OpenConnectionMode);
            if (result?.Success == true)
            {
                LogManager.LogDebug("Opened " + connection.Name);
            }
            return result;
        }

        public void CloseConnection(Connection connection)
        {
            if (connection != null)
            {
                Kernel.EmbeddedViewService.Close(connection);
            }
        }

        public IEnumerable<Connection> AllConnections()
        {
            // This goes one level deep: the children's own children are not included.
            return this.connections.Concat(this.connections.SelectMany(c => c.Children));
        }

        private void Load()
        {
            try
            {
                // A null source gives an empty list with IsReady false. A failure while reading
                // does the same and logs the error, so callers never see the exception.
                this.connections = this.dataSource?.GetConnections() ?? new Connection[0];
                this.IsReady = this.dataSource != null;
            }
            catch (Exception ex)
            {
                this.connections = new Connection[0];
                this.IsReady = false;
                LogManager.LogError(ex);
            }
        }
    }
}

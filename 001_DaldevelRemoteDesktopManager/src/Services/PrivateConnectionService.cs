/*
 * Serves the personal vault from a lazily loaded array of its top-level entries. The first read of
 * Connections loads them through the XML data source and marks them and their direct children
 * private. Saving, deleting or refreshing drops the array, so the next read loads from the file
 * again. Lookups filter that array, and FindConnection also searches one level of children.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The personal vault ("My vault"): a second local data source, in the user's data folder,
    /// whose entries only this user sees. It is current while its pane is shown.
    /// </summary>
    public class PrivateConnectionService : IPrivateConnectionService
    {
        /// <summary>
        /// Null means not yet loaded or out of date. Every write path sets it back to null.
        /// </summary>
        private Connection[] connections;

        public PrivateConnectionService()
        {
            this.PrivateDataSource = new BaseXmlConnectionDataSource
            {
                Name = "My vault",
                FileName = Path.Combine(DataSourceService.DataFolder, "PrivateConnections.xml")
            };
        }

        public BaseXmlConnectionDataSource PrivateDataSource { get; }

        /// <summary>
        /// The ?? stores the result on first use, so the file is read once until the cache is
        /// dropped.
        /// </summary>
        public Connection[] Connections => this.connections ?? (this.connections = this.Load());

        public Connection[] ConnectionsCache => this.Connections;

        /// <summary>
        /// Includes only top-level entries and their direct children. For an entry A with child B,
        /// which has child C, the result is A and B.
        /// </summary>
        public Connection[] ConnectionWithSubConnections => this.Connections.Concat(this.Connections.SelectMany(c => c.Children)).ToArray();

        public Connection[] CredentialsAndCredentialDataEntries => this.Connections.Where(c => c.ConnectionType == ConnectionType.Credential).ToArray();

        public int EntryCount => this.Connections.Length;

        /// <summary>
        /// With no UI service the comparison is against null, so the vault is not current.
        /// </summary>
        public bool IsCurrent => Kernel.UIService?.ViewMode == ViewMode.PersonalConnectionTree;

        public bool IsReadOnly => false;

        public bool IsReady => true;

        public bool IsSupported => true;

        public Connection[] ConnectionsNoMultiGroup() => this.Connections;

        public Connection FindConnection(string connectionId)
        {
            // A string that is not a GUID, such as a name, gives null without searching.
            return Guid.TryParse(connectionId, out Guid id) ? this.ConnectionWithSubConnections.FirstOrDefault(c => c.ID == id) : null;
        }

        public Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            // When several groups share the name, the first in load order wins.
            Connection found = this.FindConnectionGroups(groupName).FirstOrDefault();
            if (found == null && !allowNull)
            {
                // With allowNull false the caller always gets a group. When none exists it is a
                // virtual one, marked private so it counts as part of the vault.
                found = Kernel.ConnectionService.CreateVirtualGroupConnection(groupName);
                found.IsPrivate = true;
            }
            return found;
        }

        public string FindConnectionIDByName(string name) => this.Connections.FirstOrDefault(c => c.Name == name)?.ID.ToString();

        public Connection[] FindConnectionGroups(string groupName) => this.Connections.Where(c => c.ConnectionType == ConnectionType.Group && c.Group == groupName).ToArray();

        public Connection[] FindConnectionsInGroup(string groupName)
        {
            return this.Connections.Where(c => c.IsInFolder(groupName)).ToArray();
        }

        public string GetPrivateConnectionCacheID() => this.PrivateDataSource.ID.ToString();

        public bool IsPrivateConnection(Connection connection) => connection?.IsPrivate == true;

        public void Refresh()
        {
            // Resets the data source and drops the cached array, so the next read parses the file
            // again.
            this.PrivateDataSource.Reset();
            this.connections = null;
        }

        public void SaveConnectionContent(string content)
        {
            // Overwrites the vault file with the raw content, then Refresh makes the next read
            // load the new file.
            File.WriteAllText(this.PrivateDataSource.FileName, content);
            this.Refresh();
        }

        public void SaveConnection(Connection connection)
        {
            this.PrivateDataSource.SaveConnection(connection, ConnectionDataSourceDestination.PrivateConnections);
            this.connections = null;
        }

        public void DeleteConnection(Connection connection)
        {
            this.PrivateDataSource.DeleteConnection(connection);
            this.connections = null;
        }

        private Connection[] Load()
        {
            Connection[] loaded = this.PrivateDataSource.GetConnections();
            // Marks one level of children as private too, matching what
            // ConnectionWithSubConnections searches.
            foreach (Connection connection in loaded.Concat(loaded.SelectMany(c => c.Children)))
            {
                connection.IsPrivate = true;
            }
            return loaded;
        }
    }
}

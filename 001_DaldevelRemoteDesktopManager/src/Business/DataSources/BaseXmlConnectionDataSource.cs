/*
 * Keeps the entries of one XML file in memory and writes the whole list back after each change.
 * Every public method first calls Load, which reads the file once and caches the list until Reset
 * clears it. Edits go to that cached list, then Write serialises it through ConnectionList.
 * Sub-entries are stored inside their top-level parent, so saves and deletes look up the parent by
 * ID first. BeginBatch and EndBatch bracket several changes so the file is written once, at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source kept in a local XML file: the entries are the serialised Connection list.
    /// Each save writes the whole file again, unless a batch is open.
    /// </summary>
    [Serializable]
    public class BaseXmlConnectionDataSource : BaseConnectionDataSource
    {
        /// <summary>
        /// Cached entries. Null means not yet read, so the next Load goes to the file.
        /// </summary>
        private List<Connection> connections;
        /// <summary>
        /// Number of open batches. Write does nothing while this is above zero.
        /// </summary>
        private int batchLevel;

        public string FileName { get; set; }

        /// <summary>
        /// Master key of the file. The file is written as plain XML; these members serve
        /// ActionManager.ChangeMasterKey, which no menu offers.
        /// </summary>
        [XmlIgnore]
        public SecureString MasterKey { get; set; }

        [XmlIgnore]
        public SecureString OldMasterKey { get; set; }

        /// <summary>
        /// Unlike the key members, this one has no XmlIgnore, so it is stored with the data
        /// source's settings; it starts as true.
        /// </summary>
        public bool PromptForMasterKeyPassword { get; set; } = true;

        [XmlIgnore]
        public string MasterKeyPassword { get; set; }

        [XmlIgnore]
        public override DataSourceType DataSourceType => DataSourceType.Xml;

        [XmlIgnore]
        public override bool SupportsChildGroupRename => false;

        public override Connection[] GetConnections()
        {
            this.Load();
            // Each entry goes through Clone and Attach before it is returned, so callers hold what
            // Clone returns rather than the items of the cached list.
            return this.connections.Select(c => this.Attach(c.Clone(true, true))).ToArray();
        }

        public override void SaveConnection(Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.Auto)
        {
            // Load runs even for a null entry, so the rewrite below has the file's contents, or an
            // empty list when no file exists yet.
            this.Load();
            if (connection == null)
            {
                // Writes the file again as it is.
                this.Write();
                return;
            }
            // The stored copy has no Parent link; the parent relation is kept only by nesting the
            // copy in the parent's Children.
            Connection copy = connection.Clone(true, true);
            copy.Parent = null;
            Connection root = connection.Parent;
            if (root != null)
            {
                // A sub-entry is saved as part of its parent.
                Connection stored = this.connections.FirstOrDefault(c => c.ID == root.ID);
                // When the parent is not in the file, nothing is stored and the file is not
                // written.
                if (stored == null)
                {
                    return;
                }
                Connection existing = stored.Children.FirstOrDefault(c => c.ID == connection.ID);
                if (existing != null)
                {
                    // The old child is removed by ID before the copy is added, which keeps one
                    // child per ID.
                    stored.RemoveChild(existing);
                }
                stored.AddChild(copy);
            }
            else
            {
                // Top-level entries are matched by ID. A known ID is replaced at its index,
                // keeping the file's order; a new ID is appended.
                int index = this.connections.FindIndex(c => c.ID == connection.ID);
                if (index < 0)
                {
                    this.connections.Add(copy);
                }
                else
                {
                    this.connections[index] = copy;
                }
            }
            this.Write();
        }

        public override void DeleteConnection(Connection connection)
        {
            this.Load();
            // Same split as SaveConnection: a child is removed from its stored parent. A missing
            // parent or child changes nothing, but the file is still written.
            if (connection.Parent != null)
            {
                Connection stored = this.connections.FirstOrDefault(c => c.ID == connection.Parent.ID);
                Connection existing = stored?.Children.FirstOrDefault(c => c.ID == connection.ID);
                if (existing != null)
                {
                    stored.RemoveChild(existing);
                }
            }
            else
            {
                // RemoveAll drops every top-level entry with that ID, so duplicates go too.
                this.connections.RemoveAll(c => c.ID == connection.ID);
            }
            this.Write();
        }

        public override void BeginBatch()
        {
            // Example: BeginBatch twice, two saves, then EndBatch twice. The first EndBatch leaves
            // the level at 1 and writes nothing; the second brings it to 0 and writes both changes
            // at once.
            this.batchLevel++;
        }

        public override void EndBatch()
        {
            this.batchLevel--;
            this.Write();
        }

        /// <summary>
        /// Drops what was read, so the next read comes from the file.
        /// </summary>
        public void Reset()
        {
            // Changes made inside an open batch that are not yet written are lost, because the
            // next read replaces the list from the file.
            this.connections = null;
        }

        private Connection Attach(Connection connection)
        {
            connection.DataSourceID = this.ID;
            // Only the entry and its direct children are tagged; deeper levels are not walked.
            foreach (Connection child in connection.Children)
            {
                child.DataSourceID = this.ID;
            }
            return connection;
        }

        private void Load()
        {
            if (this.connections != null)
            {
                return;
            }
            // A missing or unnamed file gives an empty list rather than an error, and the first
            // save creates the file.
            if (string.IsNullOrEmpty(this.FileName) || !File.Exists(this.FileName))
            {
                this.connections = new List<Connection>();
                return;
            }
            this.connections = SerializationManager.LoadObjectFromFile<ConnectionList>(this.FileName).Connections;
        }

        private void Write()
        {
            if (this.batchLevel > 0)
            {
                return;
            }
            string folder = Path.GetDirectoryName(Path.GetFullPath(this.FileName));
            // The folder is created first so that a file in a folder that does not exist yet can
            // be written. CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            SerializationManager.SaveObjectToFile(new ConnectionList { Connections = this.connections }, this.FileName);
        }
    }

    /// <summary>
    /// Root element of a data source file.
    /// </summary>
    [Serializable]
    [XmlRoot("ArrayOfConnection")]
    public class ConnectionList
    {
        /// <summary>
        /// With XmlElement on the list, each entry is a Connection element directly under
        /// ArrayOfConnection. That is the same layout XmlSerializer gives a bare List of
        /// Connection.
        /// </summary>
        [XmlElement("Connection")]
        public List<Connection> Connections { get; set; } = new List<Connection>();
    }
}

/*
 * Checks that XML data sources keep their entries apart and keep group paths and sub-entries. Each
 * check reloads a source by assigning a new BaseXmlConnectionDataSource with the same file name,
 * so the assertions see what was saved.
 */
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests.Core
{
    public class DataSourceTests
    {
        [Fact]
        public void EntriesInFoldersAreSavedAndReadBackPerDataSource()
        {
            string folder = CoreServices.Register();
            var first = new BaseXmlConnectionDataSource { Name = "First", FileName = Path.Combine(folder, "first.xml") };
            var second = new BaseXmlConnectionDataSource { Name = "Second", FileName = Path.Combine(folder, "second.xml") };

            // Each source is made current before entries are added to it.
            ConnectionManager.DataSource = first;
            ConnectionManager.AddConnection(first, ConnectionManager.CreateNewConnection("Servers", "Servers", ConnectionType.Group));
            // The group path uses a backslash: web sits in Linux under Servers.
            ConnectionManager.AddConnection(first, ConnectionManager.CreateNewConnection("Servers\\Linux", "web", ConnectionType.SSHShell));
            ConnectionManager.DataSource = second;
            ConnectionManager.AddConnection(second, ConnectionManager.CreateNewConnection(string.Empty, "desktop", ConnectionType.RDPConfigured));

            ConnectionManager.DataSource = new BaseXmlConnectionDataSource { Name = "First", FileName = first.FileName };
            // Only the first source's two entries come back; "desktop" must not appear.
            Assert.Equal(new[] { "Servers", "web" }, ConnectionManager.Connections.Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("Servers\\Linux", ConnectionManager.Connections.Single(c => c.Name == "web").Group);
            // Searching the Servers group must yield exactly one entry named web, though web sits
            // in the Linux subgroup.
            Assert.Single(ConnectionManager.FindConnectionsInGroup("Servers"), c => c.Name == "web");

            ConnectionManager.DataSource = new BaseXmlConnectionDataSource { Name = "Second", FileName = second.FileName };
            Assert.Equal("desktop", ConnectionManager.Connections.Single().Name);
        }

        [Fact]
        public void SubEntryIsSavedInsideItsParentAndDeletedAlone()
        {
            string folder = CoreServices.Register();
            var source = new BaseXmlConnectionDataSource { Name = "Local", FileName = Path.Combine(folder, "local.xml") };
            ConnectionManager.DataSource = source;
            Connection parent = ConnectionManager.CreateNewConnection(string.Empty, "host", ConnectionType.SSHShell);
            ConnectionManager.AddConnection(source, parent);
            Connection child = ConnectionManager.CreateNewConnection(string.Empty, "console", ConnectionType.Telnet);
            // The child is attached to the parent in memory and saved through the parent, not
            // added to the source on its own.
            parent.AddChild(child);
            ConnectionManager.SaveConnection(source, parent);

            // The source holds one top-level entry. The child comes back under it with Parent
            // pointing to the loaded parent.
            Connection loaded = ConnectionManager.Connections.Single();
            Assert.Equal("console", loaded.Children.Single().Name);
            Assert.Same(loaded, loaded.Children.Single().Parent);

            // Deleting the child alone must leave the parent in place with no children.
            ConnectionManager.DeleteConnection(source, loaded.Children.Single());
            Assert.Empty(ConnectionManager.Connections.Single().Children);
        }
    }
}

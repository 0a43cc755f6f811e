using System.Linq;
using Daldevel.RemoteDesktopManager;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;

namespace Tests.Client
{
    public class EntryTests
    {
        [Fact]
        public void AddSessionPicksItsKindAndSavesTheSettingsToTheDataSource()
        {
            using (ClientSession session = new ClientSession())
            {
                ClientSession.When<AddConnectionWindow>(window =>
                {
                    TreeView list = ClientSession.Find<TreeView>(window).Single();
                    list.Model.Foreach((model, path, iter) =>
                    {
                        if ((string)model.GetValue(iter, 0) == "SSH Shell")
                        {
                            list.Selection.SelectIter(iter);
                        }
                        return false;
                    });
                    window.Respond(ResponseType.Accept);
                });
                ClientSession.When<ConnectionSettingsWindow>(window =>
                {
                    ClientSession.Field(window, "Name").Text = "web01";
                    ClientSession.Field(window, "Folder").Text = "Servers\\Linux";
                    ClientSession.Field(window, "Host").Text = "web01.local";
                    ClientSession.Click(window, "Save");
                });
                ActionManager.AddConnection(null, true);

                Connection saved = new BaseXmlConnectionDataSource { FileName = ((BaseXmlConnectionDataSource)ConnectionManager.DataSource).FileName }.GetConnections().Single();
                Assert.Equal(ConnectionType.SSHShell, saved.ConnectionType);
                Assert.Equal("Servers\\Linux", saved.Group);
                Assert.Equal("web01.local", saved.Host);
            }
        }

        [Fact]
        public void AnEmptyNameIsRefusedAndCancelSavesNothing()
        {
            using (ClientSession session = new ClientSession())
            {
                ClientSession.When<AddConnectionWindow>(window => window.Respond(ResponseType.Accept));
                ClientSession.When<ConnectionSettingsWindow>(window =>
                {
                    ClientSession.Answer(ResponseType.Close);
                    ClientSession.Click(window, "Save");
                    Assert.True(window.Visible);
                    ClientSession.Click(window, "Cancel");
                });
                ActionManager.AddConnection(null, true);

                Assert.Empty(ConnectionManager.Connections);
            }
        }

        [Fact]
        public void EditRenameAndDuplicateSaveTheirChangesToTheDataSource()
        {
            using (ClientSession session = new ClientSession())
            {
                Connection entry = ConnectionManager.CreateNewConnection("Servers", "web", ConnectionType.SSHShell);
                ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

                ClientSession.When<ConnectionSettingsWindow>(window =>
                {
                    ClientSession.Field(window, "Host").Text = "web.local";
                    ClientSession.Click(window, "Save");
                });
                Assert.True(ActionManager.EditConnection(ConnectionManager.FindConnection(entry.ID)));

                ClientSession.When<EnterNewNameDialog>(dialog =>
                {
                    ClientSession.Find<Entry>(dialog).Single().Text = "web2";
                    dialog.Respond(ResponseType.Yes);
                });
                ActionManager.RenameConnection(ConnectionManager.FindConnection(entry.ID));

                ClientSession.When<ConnectionSettingsWindow>(window => ClientSession.Click(window, "Save"));
                ActionManager.Clone(ConnectionManager.FindConnection(entry.ID));

                Connection[] saved = new BaseXmlConnectionDataSource { FileName = ((BaseXmlConnectionDataSource)ConnectionManager.DataSource).FileName }.GetConnections();
                Assert.Equal(new[] { "web2", "web2 (copy)" }, saved.Select(c => c.Name).OrderBy(n => n));
                Assert.All(saved, c => Assert.Equal("web.local", c.Host));
                Assert.NotEqual(saved[0].ID, saved[1].ID);
            }
        }

        [Fact]
        public void DeleteAsksThenRemovesTheEntryFromTheDataSource()
        {
            using (new ClientSession())
            {
                Connection entry = ConnectionManager.CreateNewConnection("Servers", "web", ConnectionType.SSHShell);
                ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);

                ClientSession.Answer(ResponseType.No);
                ActionManager.RemoveConnection(ConnectionManager.FindConnection(entry.ID));
                Assert.NotNull(ConnectionManager.FindConnection(entry.ID));

                ClientSession.Answer(ResponseType.Yes);
                ActionManager.RemoveConnection(ConnectionManager.FindConnection(entry.ID));
                ConnectionManager.RefreshConnections();
                Assert.Null(ConnectionManager.FindConnection(entry.ID));
            }
        }

        [Fact]
        public void DeletingAFolderRemovesWhatLiesBelowItOnly()
        {
            using (new ClientSession())
            {
                Connection folder = ConnectionManager.CreateNewConnection("A", "A", ConnectionType.Group);
                foreach (Connection entry in new[] { folder, ConnectionManager.CreateNewConnection("A", "in", ConnectionType.SSHShell), ConnectionManager.CreateNewConnection("A\\B", "deeper", ConnectionType.SSHShell), ConnectionManager.CreateNewConnection("AB", "beside", ConnectionType.SSHShell) })
                {
                    ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
                }

                ClientSession.Answer(ResponseType.Yes);
                ActionManager.RemoveConnection(ConnectionManager.FindConnection(folder.ID));

                Assert.Equal(new[] { "beside" }, ConnectionManager.Connections.Select(c => c.Name));
            }
        }
    }
}

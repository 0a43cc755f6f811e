/*
 * Drives the started client through its entry dialogs and checks what ends up in the data source.
 * Each test opens a ClientSession, registers handlers with ClientSession.When for the windows the
 * action will raise, or queues a reply with Answer, and only then calls the ActionManager method
 * that shows those windows. Results are checked either against ConnectionManager's in-memory list
 * or by reading the data source's XML file back through a new BaseXmlConnectionDataSource. Folders
 * are entries of ConnectionType.Group whose Group path names the folder itself.
 */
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
                // Both handlers are registered before AddConnection runs, because that call shows
                // the windows and the test cannot step in once it has started.
                ClientSession.When<AddConnectionWindow>(window =>
                {
                    TreeView list = ClientSession.Find<TreeView>(window).Single();
                    // Walks every row of the kind list and selects the one whose first column
                    // reads "SSH Shell"; returning false makes Gtk keep visiting rows, so the walk
                    // never stops early.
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
                    // The backslash separates folder levels, so this puts the entry in a Linux
                    // folder inside Servers.
                    ClientSession.Field(window, "Folder").Text = "Servers\\Linux";
                    ClientSession.Field(window, "Host").Text = "web01.local";
                    ClientSession.Click(window, "Save");
                });
                ActionManager.AddConnection(null, true);

                // A fresh data source pointed at the same file rereads it from disk, so the
                // assertions check what was written rather than the client's cached state; Single
                // also fails if more than one entry was saved.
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
                    // The Close reply is queued before Save, since Save with the Name field left
                    // empty is expected to raise a prompt; the window still being visible
                    // afterwards shows the save was refused.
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
        public void ClosingTheSettingsWindowOfANewEntrySavesNothing()
        {
            using (new ClientSession())
            {
                ClientSession.When<AddConnectionWindow>(window => window.Respond(ResponseType.Accept));
                // Closes the window directly instead of pressing Cancel, covering the second way
                // out of the settings window.
                ClientSession.When<ConnectionSettingsWindow>(window => ((Window)window).Close());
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
                // EditConnection reports through its return value whether the edit was saved, and
                // the entry is looked up again by ID each time so every step acts on the stored
                // version.
                Assert.True(ActionManager.EditConnection(ConnectionManager.FindConnection(entry.ID)));

                ClientSession.When<EnterNewNameDialog>(dialog =>
                {
                    ClientSession.Find<Entry>(dialog).Single().Text = "web2";
                    dialog.Respond(ResponseType.Yes);
                });
                ActionManager.RenameConnection(ConnectionManager.FindConnection(entry.ID));

                // Clone opens the settings window for the copy; pressing Save unchanged keeps
                // whatever name and host the copy was given.
                ClientSession.When<ConnectionSettingsWindow>(window => ClientSession.Click(window, "Save"));
                ActionManager.Clone(ConnectionManager.FindConnection(entry.ID));

                Connection[] saved = new BaseXmlConnectionDataSource { FileName = ((BaseXmlConnectionDataSource)ConnectionManager.DataSource).FileName }.GetConnections();
                // Sorting makes the check independent of file order; the copy takes the renamed
                // name plus " (copy)", and the host edited earlier must reach both entries.
                Assert.Equal(new[] { "web2", "web2 (copy)" }, saved.Select(c => c.Name).OrderBy(n => n));
                Assert.All(saved, c => Assert.Equal("web.local", c.Host));
                Assert.NotEqual(saved[0].ID, saved[1].ID);
            }
        }

        [Fact]
        public void RenamingAFolderRenamesItsEntryAndMovesWhatLiesBelowIt()
        {
            using (new ClientSession())
            {
                Connection folder = AddFolder("Prod\\DB");
                // The child entry lives in the folder's own path, Prod\DB, so renaming the folder
                // must move it too.
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Prod\\DB", "db01", ConnectionType.SSHShell));

                ClientSession.When<EnterNewNameDialog>(dialog =>
                {
                    ClientSession.Find<Entry>(dialog).Single().Text = "Databases";
                    dialog.Respond(ResponseType.Yes);
                });
                ActionManager.RenameConnection(folder);

                Connection renamed = ConnectionManager.FindConnection(folder.ID);
                // Renaming DB to Databases replaces only the last path segment: the folder's Group
                // goes from Prod\DB to Prod\Databases, and db01 follows to the same path.
                Assert.Equal("Databases", renamed.Name);
                Assert.Equal("Prod\\Databases", renamed.Group);
                Assert.Equal("Prod\\Databases", ConnectionManager.Connections.Single(c => c.Name == "db01").Group);
            }
        }

        [Fact]
        public void DuplicatingAFolderPutsTheCopyBesideIt()
        {
            using (new ClientSession())
            {
                Connection folder = AddFolder("Prod\\DB");

                ClientSession.When<ConnectionSettingsWindow>(window => ClientSession.Click(window, "Save"));
                ActionManager.Clone(folder);

                // The copy is the only entry with a different ID, and its Group Prod\DB (copy)
                // keeps it under Prod, next to the original.
                Assert.Equal("Prod\\DB (copy)", ConnectionManager.Connections.Single(c => c.ID != folder.ID).Group);
            }
        }

        [Fact]
        public void DeletingAFolderCountsTheEntriesBelowItOnly()
        {
            using (new ClientSession())
            {
                Connection folder = AddFolder("Prod");
                // PreProd contains the text Prod without lying below it, so each folder gets one
                // entry to show that only the entry under Prod is counted.
                AddFolder("PreProd");
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Prod", "in", ConnectionType.SSHShell));
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("PreProd", "beside", ConnectionType.SSHShell));
                // Reloaded after the entries are added, so the menu is built from the stored
                // folder.
                folder = ConnectionManager.FindConnection(folder.ID);

                var menu = new global::Client.Menus.SessionMenu(folder);
                // The delete item is a private field of SessionMenu, read by reflection; its label
                // must end with the count of one entry.
                Assert.EndsWith("(1 entry.)", ((MenuItem)typeof(global::Client.Menus.SessionMenu).GetField("mnuDeleteWidget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu)).Label);

                string question = null;
                ClientSession.When<MessageDialog>(dialog =>
                {
                    question = dialog.Text;
                    // Answering No captures the question without deleting anything.
                    dialog.Respond(ResponseType.No);
                });
                ActionManager.RemoveConnection(folder);
                Assert.Contains("This group contains 1 session.", question);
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
                // After No the entry must still be found.
                Assert.NotNull(ConnectionManager.FindConnection(entry.ID));

                ClientSession.Answer(ResponseType.Yes);
                ActionManager.RemoveConnection(ConnectionManager.FindConnection(entry.ID));
                // The list is refreshed before the final lookup so the check reflects the data
                // source after the Yes answer.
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
                // A holds the folder, an entry in A, and one in A\B one level deeper; AB shares
                // the letter A but is a separate folder.
                foreach (Connection entry in new[] { folder, ConnectionManager.CreateNewConnection("A", "in", ConnectionType.SSHShell), ConnectionManager.CreateNewConnection("A\\B", "deeper", ConnectionType.SSHShell), ConnectionManager.CreateNewConnection("AB", "beside", ConnectionType.SSHShell) })
                {
                    ConnectionManager.AddConnection(ConnectionManager.DataSource, entry);
                }

                ClientSession.Answer(ResponseType.Yes);
                ActionManager.RemoveConnection(ConnectionManager.FindConnection(folder.ID));

                // Only the AB entry survives: the folder itself, its direct entry and the deeper
                // one are all removed.
                Assert.Equal(new[] { "beside" }, ConnectionManager.Connections.Select(c => c.Name));
            }
        }

        /// <summary>
        /// Stores a folder entry and returns it as read back by ID.
        /// </summary>
        private static Connection AddFolder(string path)
        {
            // The folder's name is the last path segment, so "Prod\DB" gives a folder named DB
            // whose Group is the whole path.
            Connection folder = ConnectionManager.CreateNewConnection(path, path.Split('\\').Last(), ConnectionType.Group);
            ConnectionManager.AddConnection(ConnectionManager.DataSource, folder);
            return ConnectionManager.FindConnection(folder.ID);
        }
    }
}

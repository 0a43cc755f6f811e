/*
 * Checks the started client's data source switching, filtering, tree expansion and the side panes.
 * Tests add entries through ConnectionManager or extra XML data sources under the session folder,
 * reload or refresh the main window, and then inspect the Gtk tree models. The first
 * ConnectionTreeView in the window is taken as the shared tree, and row names and expanded-row
 * counts are read from its model with the helpers at the end. Several tests set options or switch
 * panes first, because those settings change how the tree is later built.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.Views.Controls;
using Client.Views.Navigation;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services.Local;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Xunit;

namespace Tests.Client
{
    /// <summary>
    /// The data sources and the navigation panes of the started client.
    /// </summary>
    public class PaneTests
    {
        [Fact]
        public void TheDataSourceListSwitchesTheTreeToTheOtherSource()
        {
            using (ClientSession session = new ClientSession())
            {
                // The second source holds one entry, desktop, at the top level, so seeing that
                // name proves the tree was reloaded from it.
                BaseConnectionDataSource second = AddDataSource(session, "Second", "desktop", string.Empty);

                // The data source list is found as the combo box with exactly two rows once the
                // second source exists; setting Active to 1 chooses the new source.
                ComboBox sources = ClientSession.Find<ComboBox>(session.Window).First(c => c.Model.IterNChildren() == 2);
                sources.Active = 1;

                Assert.Equal(second.ID, ConnectionManager.DataSource.ID);
                Assert.Contains("desktop", Names(SharedTree(session)));
            }
        }

        [Fact]
        public void DataSourcesWindowAddsASourceAndMakesItCurrent()
        {
            using (ClientSession session = new ClientSession())
            {
                string file = Path.Combine(session.Folder, "added.xml");
                ClientSession.When<DataSourceOptionsWindow>(window =>
                {
                    // The editor handler is registered inside the options window's handler, before
                    // Add is clicked, because the Add button is what opens the editor.
                    ClientSession.When<Dialog>(edit =>
                    {
                        ClientSession.Field(edit, "Name").Text = "Added";
                        ClientSession.Field(edit, "File").Text = file;
                        edit.Respond(ResponseType.Accept);
                    });
                    ClientSession.Click(window, "Add");
                    window.Respond(ResponseType.Accept);
                });
                ActionManager.EditDataSource();

                // The added source is appended after the built-in local one, and accepting the
                // options window makes it the current source, pointing at the chosen file.
                Assert.Equal(new[] { "Local data source", "Added" }, OptionManager.Options.DataSourceList.Select(d => d.Name));
                Assert.Equal("Added", ConnectionManager.DataSource.Name);
                Assert.Equal(file, ((BaseXmlConnectionDataSource)ConnectionManager.DataSource).FileName);
            }
        }

        [Fact]
        public void TheSearchBoxNarrowsTheTreeAndClearingItRestoresTheFolders()
        {
            using (ClientSession session = new ClientSession())
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Servers", "web01", ConnectionType.SSHShell));
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Servers", "db01", ConnectionType.SSHShell));
                session.Window.LoadAllConnectionView(false);
                ConnectionTreeView tree = SharedTree(session);
                // The expansion count is taken before filtering so clearing the filter can be
                // checked for giving back the same folders.
                int expandedBefore = Expanded(tree);

                // Filter only stores the text; ApplyFilter is what rebuilds the tree.
                session.Window.Filter = "web";
                session.Window.ApplyFilter();
                Assert.DoesNotContain("db01", Names(tree));
                Assert.Contains("web01", Names(tree));

                session.Window.Filter = string.Empty;
                session.Window.ApplyFilter();
                Assert.Contains("db01", Names(tree));
                Assert.Equal(expandedBefore, Expanded(tree));
            }
        }

        [Fact]
        public void TheExpandedFoldersAreKeptFromOneRunToTheNext()
        {
            using (ClientSession session = new ClientSession())
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Servers\\Linux", "web01", ConnectionType.SSHShell));
                session.Window.LoadAllConnectionView(false);
                SharedTree(session).ExpandAll();
                int expanded = Expanded(SharedTree(session));
                // The tree state is saved before the options are written and the window destroyed;
                // FrmMain is cleared so Program.Start builds a new main window, whose tree must
                // open with the same number of expanded rows.
                session.Window.SaveTreeState();
                OptionManager.SaveOptions(false);
                session.Window.Destroy();
                UIManager.FrmMain = null;

                MainWindow next = global::Client.Program.Start();
                Assert.Equal(expanded, Expanded(ClientSession.Find<ConnectionTreeView>(next).First()));
            }
        }

        [Fact]
        public void SwitchingToAnotherSourceAndBackKeepsTheExpandedFolders()
        {
            using (ClientSession session = new ClientSession())
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Servers", "web01", ConnectionType.SSHShell));
                AddDataSource(session, "Second", "desktop", string.Empty);
                session.Window.LoadAllConnectionView(false);
                SharedTree(session).ExpandAll();
                int expanded = Expanded(SharedTree(session));

                ComboBox sources = ClientSession.Find<ComboBox>(session.Window).First(c => c.Model.IterNChildren() == 2);
                // Switching to the second source and back must restore the expansion recorded
                // before the switch.
                sources.Active = 1;
                sources.Active = 0;

                Assert.Equal(expanded, Expanded(SharedTree(session)));
            }
        }

        [Fact]
        public void WithFoldersLastEachLevelShowsItsEntriesBeforeItsFolders()
        {
            using (ClientSession session = new ClientSession())
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection("Servers", "web01", ConnectionType.SSHShell));
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection(string.Empty, "db01", ConnectionType.SSHShell));
                // The option is set before the view is loaded, since it affects only how the tree
                // is built.
                OptionManager.Options.ShowTreeViewGroupLast = true;
                session.Window.LoadAllConnectionView(false);

                // Skip(1) leaves out the tree's first row; after it the top level lists db01
                // before the Servers folder, and because the model is walked depth first web01
                // follows inside Servers.
                Assert.Equal(new[] { "db01", "Servers", "web01" }, Names(SharedTree(session)).Skip(1));
            }
        }

        [Fact]
        public void MyVaultLoadsWhenShownAndKeepsItsOwnEntries()
        {
            using (ClientSession session = new ClientSession())
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection(string.Empty, "shared", ConnectionType.SSHShell));
                // Showing the My vault pane comes before the second entry is added, so "mine" is
                // created while the vault is shown.
                ClientSession.Find<RadioButton>(session.Window).First(b => b.Label == "My vault").Active = true;
                ConnectionManager.AddConnection(ConnectionManager.DataSource, ConnectionManager.CreateNewConnection(string.Empty, "mine", ConnectionType.SSHShell));
                session.Window.RefreshView(false);

                // The last ConnectionTreeView is the vault's tree, which must show only the entry
                // added there, while the shared list must not contain it.
                ConnectionTreeView personal = ClientSession.Find<ConnectionTreeView>(session.Window).Last();
                Assert.Contains("mine", Names(personal));
                Assert.DoesNotContain("shared", Names(personal));
                Assert.DoesNotContain("mine", ConnectionManager.Connections.Select(c => c.Name));
            }
        }

        [Fact]
        public void TheOpenedSessionsPaneListsASessionWhoseEntryIsNotInTheCurrentSource()
        {
            using (ClientSession session = new ClientSession())
            {
                ClientSession.Find<RadioButton>(session.Window).First(b => b.Label == "Opened sessions").Active = true;
                // The entry is added to no data source, so the pane can only learn of it through
                // the opened-session service.
                Connection entry = new Connection { Name = "elsewhere" };
                OpenedConnectionService sessions = (OpenedConnectionService)Kernel.OpenedConnectionService;
                // The close callback removes the session from the same service by the entry's ID.
                sessions.Add(new OpenedConnection(entry, () => sessions.Remove(entry.ID)), entry);

                NavigationOpenedSessionsView pane = ClientSession.Find<NavigationOpenedSessionsView>(session.Window).Single();
                // The pane is refreshed by hand before its single tree is read.
                pane.RefreshOpenedSessions();
                Assert.Equal(new[] { "elsewhere" }, Names(ClientSession.Find<TreeView>(pane).Single()));
            }
        }

        /// <summary>
        /// Writes one entry of the given name and group into a new XML file in the session folder,
        /// then adds the source to the option list and refreshes the window's source list so it can
        /// be picked.
        /// </summary>
        private static BaseConnectionDataSource AddDataSource(ClientSession session, string name, string entry, string group)
        {
            var dataSource = new BaseXmlConnectionDataSource { Name = name, FileName = Path.Combine(session.Folder, name + ".xml") };
            dataSource.SaveConnection(ConnectionManager.CreateNewConnection(group, entry, ConnectionType.RDPConfigured));
            OptionManager.Options.DataSourceList.Add(dataSource);
            session.Window.RefreshDataSources();
            return dataSource;
        }

        private static ConnectionTreeView SharedTree(ClientSession session) => ClientSession.Find<ConnectionTreeView>(session.Window).First();

        /// <summary>
        /// The names of the rows the tree shows (its model filters out the hidden ones).
        /// </summary>
        private static List<string> Names(TreeView tree)
        {
            var names = new List<string>();
            // Column 1 holds the row name here, unlike the kind list in the add window, which
            // reads column 0.
            tree.Model.Foreach((model, path, iter) =>
            {
                names.Add((string)model.GetValue(iter, 1));
                return false;
            });
            return names;
        }

        private static int Expanded(TreeView tree)
        {
            int count = 0;
            // Walks every row of the model and counts those the view reports as expanded, so two
            // trees compare equal when the same number of folders are open.
            tree.Model.Foreach((model, path, iter) =>
            {
                count += tree.GetRowExpanded(path) ? 1 : 0;
                return false;
            });
            return count;
        }
    }
}

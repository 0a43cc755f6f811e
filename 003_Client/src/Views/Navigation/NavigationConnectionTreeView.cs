/*
 * Hosts the main connection tree with two combo boxes: one picks the active data source and the
 * other picks the repository. The constructor builds the widgets from a builder description, wires
 * the tree's double-click, right-click and selection events, and fills both combos. Picking a data
 * source saves the tree state and hands the new source to ConnectionManager. Picking a repository
 * calls RepositoryManager.ChangeRepository and remembers the choice in currentRepository, where
 * the repository search starts from. ChangeDatasource and RefreshDataSources mark the active row
 * with OnDataSourceChanged detached, so a selection made in code does not switch sources.
 */
using System;
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Navigation
{
    public class NavigationConnectionTreeView : Box
    {
        /// <summary>
        /// Columns of the data-source store as RefreshDataSources fills it: 0 icon, 1 name, 2 the
        /// data-source object. The name constant also indexes the combo's cell renderers.
        /// </summary>
        private const int DATASOURCE_COLUMN_NAME = 1;
        private const int DATASOURCE_LIST_COLUMN_DATASOURCE = 2;

        /// <summary>
        /// The repository store uses the same layout: 0 icon, 1 name, 2 the RepositoryEntity.
        /// </summary>
        private const int REPO_LIST_COLUMN_NAME = 1;
        private const int REPO_LIST_COLUMN_OBJECT = 2;

        [Builder.ObjectAttribute] private readonly ComboBox dataSourceList;
        [Builder.ObjectAttribute] private readonly Box repositoryContainer;
        [Builder.ObjectAttribute] private readonly ComboBox repositoryList;
        /// <summary>
        /// Last repository chosen in the combo; OnRepositorySearch passes it to the selection
        /// dialog and compares the result against its ID.
        /// </summary>
        private RepositoryEntity currentRepository;

        public NavigationConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationConnectionTreeView"))
        {
        }

        private NavigationConnectionTreeView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            // Autoconnect fills the fields marked Builder.Object and binds the builder's signal
            // handlers to methods of this object, so it must run before any of those fields is
            // used.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            ConnectionTree = new ConnectionTreeView(builder.GetRawOwnedObject("connectionTree"));
            ConnectionTree.OnDoubleClick += OnDoubleClick;
            ConnectionTree.OnRightClick += OnRightClick;
            ConnectionTree.OnSelectionChange += OnSelectionChange;

            // RefreshRepositories(false) uses the repository list RepositoryManager already holds
            // instead of refreshing it first.
            RefreshDataSources();
            RefreshRepositories(false);

            // The is-pattern skips ellipsizing when the renderer at that index is not a text
            // renderer; long names are cut with an ellipsis at the end.
            if (repositoryList.Cells[REPO_LIST_COLUMN_NAME] is CellRendererText repocell)
            {
                repocell.Ellipsize = Pango.EllipsizeMode.End;
            }

            if (dataSourceList.Cells[DATASOURCE_COLUMN_NAME] is CellRendererText dscell)
            {
                dscell.Ellipsize = Pango.EllipsizeMode.End;
            }
        }

        public ConnectionTreeView ConnectionTree { get; }

        public void ChangeDatasource()
        {
            // Stays TreeIter.Zero when no row carries the current data source's ID.
            TreeIter selectedEntry = TreeIter.Zero;
            var connId = ConnectionManager.DataSource.ID;

            (dataSourceList.Model as ListStore).Foreach(delegate(ITreeModel model, TreePath treePath, TreeIter iter)
            {
                // Foreach stops at the first callback that returns true, so selectedEntry ends on
                // the first row whose data-source ID equals the active one.
                BaseConnectionDataSource ds = (BaseConnectionDataSource)dataSourceList.Model.GetValue(iter, DATASOURCE_LIST_COLUMN_DATASOURCE);

                if (connId != ds.ID)
                {
                    return false;
                }

                selectedEntry = iter;
                return true;
            });

            // The handler is detached so that selecting the current source does not load it again.
            dataSourceList.Changed -= OnDataSourceChanged;
            dataSourceList.SetActiveIter(selectedEntry);
            dataSourceList.Changed += OnDataSourceChanged;
        }

        public void RefreshDataSources()
        {
            // A model that is not a ListStore leaves store null; rows are then not appended and
            // each parent iter falls back to TreeIter.Zero.
            var store = dataSourceList.Model as ListStore;
            store?.Clear();

            foreach (BaseConnectionDataSource ds in DataSourceManager.DataSources)
            {
                TreeIter parent = store?.AppendValues(ds.ImageSmall.ToPixbuf(), ds.Name, ds) ?? TreeIter.Zero;

                // The active source's row is selected with the change handler detached, for the
                // same reason as in ChangeDatasource.
                if (ds.ID == ConnectionManager.DataSource.ID)
                {
                    dataSourceList.Changed -= OnDataSourceChanged;
                    dataSourceList.SetActiveIter(parent);
                    dataSourceList.Changed += OnDataSourceChanged;
                }
            }
        }

        public void RefreshRepositories(bool reload = false)
        {
            if (reload)
            {
                RepositoryManager.Refresh(true);
            }

            var currentRepo = RepositoryManager.Repository;

            // The picker shows only when switching is supported, there are at least two
            // repositories and the options keep the repository choice out of the navigation pane.
            // With a single repository, for example, it is hidden and the method returns before
            // the list is rebuilt.
            bool visible =
                RepositoryManager.IsSupported &&
                RepositoryManager.RepositorySwitchSupported &&
                RepositoryManager.Repositories.Length > 1 &&
                OptionManager.Options.RepositoryLocation != RepositoryLocation.NavigationPane;

            repositoryContainer.Visible = visible;

            if (!visible)
            {
                return;
            }

            var store = repositoryList.Model as ListStore;
            store?.Clear();

            var pixbuf = ImageResources.RibbonRepositorySmall.ToPixbuf();

            foreach (var repo in RepositoryManager.Repositories)
            {
                var node = store?.AppendValues(pixbuf, repo.Name, repo) ?? TreeIter.Zero;

                // Rows are matched by ID against the repository read before the store was cleared.
                if (repo.ID == currentRepo.ID)
                {
                    repositoryList.SetActiveIter(node);
                }
            }
        }

        private void OnDataSources(object sender, EventArgs args)
        {
            ActionManager.EditDataSource();
        }

        private void OnDataSourceChanged(object sender, EventArgs args)
        {
            // With no active row, as right after the store is cleared, there is nothing to switch
            // to.
            if (!dataSourceList.GetActiveIter(out var iter))
            {
                return;
            }

            var ds = (BaseConnectionDataSource)((ListStore)dataSourceList.Model).GetValue(iter, DATASOURCE_LIST_COLUMN_DATASOURCE);
            // The old source's expanded folders are kept, and its loaded data is cleared, before
            // the new source is assigned.
            this.ConnectionTree.SaveTreeState();
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.DataSource = ds;
        }

        private void OnDoubleClick(Connection connection)
        {
            if (connection != null && !OpenedConnectionManager.IsOpened(connection))
            {
                ActionManager.OpenConnection(connection, OpenConnectionMode.Auto);
            }
        }

        private void OnRepositoryChanged(object sender, EventArgs args)
        {
            if (!repositoryList.GetActiveIter(out var iter))
            {
                return;
            }

            var repo = (RepositoryEntity)((ListStore)repositoryList.Model).GetValue(iter, REPO_LIST_COLUMN_OBJECT);

            if (repo == null)
            {
                return;
            }

            currentRepository = repo;

            RepositoryManager.ChangeRepository(repo.ID);
        }

        private void OnRepositoryRefresh(object sender, EventArgs args)
        {
            RefreshRepositories(true);
        }

        private void OnRepositorySearch(object sender, EventArgs args)
        {
            // The dialog starts from the last combo choice; a null result or the same ID leaves
            // everything unchanged.
            var newRepo = ActionManager.SelectRepository(currentRepository);

            if (newRepo == null || newRepo.ID == currentRepository.ID)
            {
                return;
            }

            // Only the combo's active row is moved here; the switch itself goes through the
            // combo's Changed signal.
            repositoryList.Model.Foreach(delegate(ITreeModel model, TreePath path, TreeIter iter)
            {
                if (((RepositoryEntity)repositoryList.Model.GetValue(iter, REPO_LIST_COLUMN_OBJECT)).ID == newRepo.ID)
                {
                    repositoryList.SetActiveIter(iter);
                    return true;
                }

                return false;
            });
        }

        private void OnRightClick(Connection connection)
        {
            new SessionMenu(connection).Popup();
        }

        private void OnSelectionChange(Connection connection)
        {
            EmbeddedViewManager.ConnectionDidChange(connection);
        }
    }
}

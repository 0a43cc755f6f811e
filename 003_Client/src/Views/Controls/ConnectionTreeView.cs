/*
 * Shows connections and their backslash-separated group folders in a GTK tree. The view's model is
 * a TreeModelFilter over a TreeStore. Callers learn of clicks, activations and selection changes
 * through delegate properties. LoadConnectionList rebuilds the store: it clears the rows and the
 * folder cache, adds one root row, creates folder rows through FindTreeNodeGroup and
 * FindTreeNodeSubGroup, appends entry rows and then restores the saved expansion state.
 * ApplyFilter later rewrites only the visibility column and refilters, so hidden rows stay in the
 * store. Row-building code works on store iters, event and selection code gets filter iters and
 * paths, and ConvertIterToChildIter is used where the two meet.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.Forms;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

using Gdk;
using Gtk;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Views.Controls
{
    public class ConnectionTreeView : TreeView, ITreeConnectionSource, IConnectionSource
    {
        #region Constants

        /// <summary>
        /// Column layout of every store row, in the order AddNode and AppendValues pass values:
        /// icon pixbuf, display text, tag object, visibility flag. The tag is a Connection for
        /// entries, a StringTag with the full group path for folders and message rows, and an
        /// IntTag for the root row.
        /// </summary>
        private const int CONN_TREE_COLUMN_IMAGE = 0;
        private const int CONN_TREE_COLUMN_NAME = 1;
        private const int CONN_TREE_COLUMN_VISIBLE = 3;
        public const int CONN_TREE_COLUMN_TAG = 2;
        /// <summary>
        /// Value of the IntTag put on the root row, which keeps the root out of the StringTag and
        /// Connection checks used elsewhere.
        /// </summary>
        public const int SESSION_ROOT_TAG = 0;

        #endregion

        #region Constructors

        /// <summary>
        /// Built over an existing native widget, so the model is whatever that widget already
        /// holds. The visibility column is bound only when that model is a TreeModelFilter, and
        /// ConnectionStore is null unless the filter's child is a TreeStore.
        /// </summary>
        public ConnectionTreeView(IntPtr raw) : base(raw)
        {
            this.ButtonPressEvent += OnButtonPressed;
            this.RowActivated += OnRowActivated;
            this.Selection.Changed += OnTreeSelectionChanged;

            this.ConnectionTreeStateHelper = new ConnectionTreeStateHelper(this);

            if (this.Model is TreeModelFilter filter)
                filter.VisibleColumn = CONN_TREE_COLUMN_VISIBLE;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Stays false until a LoadConnectionList run gets past its early returns, so the first
        /// rebuild has no tree state to save beforehand.
        /// </summary>
        private bool firstLoadDone = false;
        /// <summary>
        /// Set by ApplyFilter from whether FilterManager.Filter is empty; read through IsFiltered,
        /// which also counts the favorites-only option.
        /// </summary>
        private bool isFiltered = false;

        /// <summary>
        /// Cache of folder rows, keyed first by the iter GetGroupsDictionary picks and then by full
        /// group path. ClearConnectionTree empties it because its iters die with the store rows.
        /// </summary>
        private readonly Dictionary<TreeIter, Dictionary<string, TreeIter>> groupNodes = new Dictionary<TreeIter, Dictionary<string, TreeIter>>();

        #endregion

        #region ITreeList implementation

        #region Properties

        public Connection CurrentConnection
        {
            get
            {
                return GetCurrentConnection();
            }
        }

        public Connection[] CurrentConnections { get; }

        /// <summary>
        /// Returns the selected entry alone, or for a selected folder its group connection followed
        /// by the entries and nested folders beneath it, depth first. The walk runs on the filter
        /// model returned by the selection, so rows hidden by ApplyFilter are left out, and
        /// sub-connection rows under an entry are not gathered. Nothing selected gives an empty
        /// array.
        /// </summary>
        public Connection[] CurrentConnectionsWithGroups
        {
            get
            {
                if (!this.Selection.GetSelected(out var model, out var iter))
                    return new Connection[0];

                var connections = new List<Connection>();
                var connection = model.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;

                if (connection == null)
                {
                    var grpConns = GetGroupConnections(model, iter, true);
                    if (connections.Count == 0)
                        connections.AddRange(grpConns);
                    else
                    {
                        foreach (var conn in grpConns)
                        {
                            if (!connections.Exists(c => c == conn))
                                connections.Add(conn);
                        }
                    }
                }
                else
                    connections.Add(connection);

                return connections.ToArray();
            }
        }

        public Connection CurrentConnectionWithGroup { get; }

        public Connection CurrentFocusedConnection { get; }

        /// <summary>
        /// Three outcomes: the empty string when the root row is selected, null when the selection
        /// is not a folder, and otherwise the GroupMain of the group connection resolved from the
        /// folder's path tag.
        /// </summary>
        public string CurrentGroup
        {
            get
            {
                if (IsConnectionRootSelected)
                    return string.Empty;

                if (!IsGroupSelected)
                    return null;

                return this.GetCurrentConnection()?.GroupMain;
            }
        }

        public ITreeListNode[] CurrentSelectedNodes { get; }

        /// <summary>
        /// Resolves the selected folder to a stored group connection when one exists, else to a
        /// virtual group connection: fetched from ConnectionManager outside the personal tree,
        /// newly created by ConnectionService inside it. Null when no folder is selected, including
        /// when the root row is selected.
        /// </summary>
        public Connection CurrentGroupConnection
        {
            get
            {
                if (!IsGroupSelected)
                    return null;

                var currentGroup = this.CurrentGroup;

                // A null or empty group name skips the lookup and goes straight to the virtual
                // group for that name.
                if (string.IsNullOrEmpty(currentGroup))
                {
                    if (UIService.ViewMode != Daldevel.RemoteDesktopManager.ViewMode.PersonalConnectionTree)
                        return ConnectionManager.GetVirtualGroupConnection(currentGroup);

                    return ConnectionService.CreateVirtualGroupConnection(currentGroup);
                }

                var conn = this.FindConnectionGroup(currentGroup);

                if (conn != null)
                    return conn;

                if (UIService.ViewMode != Daldevel.RemoteDesktopManager.ViewMode.PersonalConnectionTree)
                    return ConnectionManager.GetVirtualGroupConnection(currentGroup);

                return ConnectionService.CreateVirtualGroupConnection(currentGroup);
            }
        }

        public bool IsConnectionRootSelected
        {
            get
            {
                // SessionsRoot is an iter of the child store, while the selection works with
                // filter iters, so the selected iter is converted before the comparison.
                return this.Selection.GetSelected(out var model, out var iter) && model is TreeModelFilter filter && filter.ConvertIterToChildIter(iter).Equals(SessionsRoot);
            }
        }

        /// <summary>
        /// Counts only when UseOptionFilter is on; then the favorites-only filter option decides.
        /// </summary>
        public bool IsFavorites
        {
            get
            {
                if (this.UseOptionFilter)
                    return OptionManager.Options.IncludeOnlyFavoriteOnlyInFilter;

                return false;
            }
        }

        /// <summary>
        /// A favorites-only view reports as filtered even while the text filter is empty. This also
        /// adds the filtered suffix in GetRootText and makes LoadConnectionList skip pre-creating
        /// folders.
        /// </summary>
        public bool IsFiltered
        {
            get
            {
                if (this.IsFavorites)
                    return true;

                return isFiltered;
            }
        }

        /// <summary>
        /// The favorites view never reports a folder selection. Otherwise the selected row must
        /// carry a StringTag; the root row's tag is an IntTag, so the root is not a group here.
        /// </summary>
        public bool IsGroupSelected
        {
            get
            {
                if (this.ViewMode == ConnectionViewMode.Favorites)
                    return false;

                return this.Selection.GetSelected(out var model, out var iter) && model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag;
            }
        }

        public ITreeList TreeView { get; }

        public ConnectionRootType RootType { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Explicit interface members forwarding to the GTK base methods.
        /// </summary>
        void ITreeConnectionSource.CollapseAll()
        {
            base.CollapseAll();
        }

        void ITreeConnectionSource.ExpandAll()
        {
            base.ExpandAll();
        }

        public Action<Connection> OnDoubleClick { get; set; }

        public Action<Connection> OnRightClick { get; set; }

        public Action<Connection> OnSelectionChange { get; set; }

        public bool UseOptionFilter { get; set; }

        public ConnectionViewMode ViewMode { get; set; }

        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Store behind the filter; null when the view model is not a filter over a TreeStore. All
        /// row edits go here, not to the filter.
        /// </summary>
        private TreeStore ConnectionStore
        {
            get
            {
                return (this.Model as TreeModelFilter)?.ChildModel as TreeStore;
            }
        }

        private ConnectionTreeStateHelper ConnectionTreeStateHelper { get; }

        /// <summary>
        /// Store iter of the root row, reassigned by each LoadConnectionList that passes the
        /// message-row checks.
        /// </summary>
        private TreeIter SessionsRoot { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Recomputes every store row's visibility flag, then refilters. Folder rows are judged
        /// through their group connection. Foreach visits a parent before its children, so a
        /// non-matching folder is set false first and turned back to true when a later descendant
        /// matches. For example, if folder A holds entry x and only x matches, x, A and the root
        /// stay shown.
        /// </summary>
        public void ApplyFilter()
        {
            var store = this.ConnectionStore;

            if (string.IsNullOrEmpty(FilterManager.Filter))
            {
                this.isFiltered = false;
                store?.Foreach((model, path, iter) =>
                {
                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, true);
                    return false;
                });
            }
            else
            {
                this.isFiltered = true;
                store?.Foreach((model, path, iter) =>
                {
                    Connection conn;
                    if (model.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection value)
                        conn = value;
                    else if (model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag)
                        conn = this.FindConnectionGroup(tag.Value, false);
                    else
                        conn = null;

                    var isMatch = FilterManager.Include(conn, false);
                    model.SetValue(iter, CONN_TREE_COLUMN_VISIBLE, isMatch);

                    if (isMatch)
                    {
                        // Marks every ancestor visible so a hidden parent cannot hide the match.
                        // Reassigning iter changes only the lambda's copy, not Foreach's position.
                        while (model.IterParent(out var parentIter, iter))
                        {
                            model.SetValue(parentIter, CONN_TREE_COLUMN_VISIBLE, true);
                            iter = parentIter;
                        }
                    }

                    // Returning false keeps Foreach going over all rows.
                    return false;
                });
            }

            (this.Model as TreeModelFilter)?.Refilter();

            // A filtered tree is fully expanded so the matches are in view; an unfiltered one
            // shows just the root's first level.
            if (this.isFiltered)
                this.ExpandAll();
            else
                this.ExpandRoot();
        }

        /// <summary>
        /// Rebuilds the whole tree. The current connection is read before clearing, since clearing
        /// drops the selection, and is reselected at the end. Tree state is saved before clearing
        /// and loaded after filling so expanded folders survive the rebuild, except in the
        /// favorites view; saveState false skips the save.
        /// </summary>
        public void LoadConnectionList(Connection[] connections, bool saveState = true)
        {
            var current = GetCurrentConnection();

            if (this.firstLoadDone && saveState && this.ViewMode != ConnectionViewMode.Favorites)
                this.ConnectionTreeStateHelper.SaveState();

            this.ClearConnectionTree();

            // Without a ready enterprise registration on an enterprise data source, or when
            // connections are not ready and the client is not offline, the tree holds one message
            // row and nothing else, and SessionsRoot is not reassigned.
            if (DataSourceManager.DataSource.IsEnterpriseDataSource)
            {
                if (!RegistrationManager.IsReady || !RegistrationManager.IsEnterpriseEdition)
                {
                    this.AddNode(UIResources.lblNoEnterpriseLicenseFound);
                    return;
                }
            }

            if (!ConnectionManager.IsReady && !OfflineService.IsOffline)
            {
                this.AddNode(RepositoryManager.IsLocked ? UIResources.lblLocked : UIResources.lblNotConnected);
                return;
            }

            // The root row is added through AddNode with a StringTag and then retagged with an
            // IntTag. The folder checks here, in MoveGroupsLast and in FindTreeNodeSubGroup look
            // for StringTag, so they skip it.
            this.SessionsRoot = this.AddNode(this.GetRootText());
            this.ConnectionStore.SetValue(this.SessionsRoot, CONN_TREE_COLUMN_TAG, new IntTag(SESSION_ROOT_TAG));

            // With no connections the root stays collapsed and firstLoadDone is not set.
            if (connections.Length == 0)
            {
                return;
            }

            // Folders are pre-created only when the tree is unfiltered, so empty groups show then;
            // under a filter, folders appear only as entries need them. Terminal-emulation and
            // external-tool groups get a plain folder with no group connection, so they get no
            // custom icon or formatted name.
            if (!this.IsFiltered)
            {
                var groups = Kernel.GroupConnectionService.GetConnectionGroupList(connections, false, true);
                foreach (var group in groups)
                {
                    switch (group.ConnectionType)
                    {
                        case ConnectionType.ExternalTerminalEmulation:
                            this.CreateGroup(this.SessionsRoot, group.GroupMain, null);
                            break;
                        case ConnectionType.ExternalTool:
                            this.CreateGroup(this.SessionsRoot, group.GroupMain, null);
                            break;
                        default:
                            var groupRoot = this.GetGroupRoot(group);
                            this.CreateGroup(groupRoot, group.GroupMain, this.AsGroup(group));
                            break;
                    }
                }
            }

            // A reversed copy is loaded; the caller's array is left as it is.
            if (OptionManager.Options.ShowTreeViewGroupLast)
                connections = connections.Reverse().ToArray();

            // Each connection goes into the folder named by its GroupMain under the root.
            // Terminal-emulation and external-tool entries use SessionsRoot directly, which
            // GetGroupRoot also returns for all others.
            foreach (var conn in connections)
            {
                switch (conn.ConnectionType)
                {
                    case ConnectionType.ExternalTerminalEmulation:
                        this.LoadConnectionInTreeNode(this.SessionsRoot, TreeIter.Zero, conn);
                        break;
                    case ConnectionType.ExternalTool:
                        this.LoadConnectionInTreeNode(this.SessionsRoot, TreeIter.Zero, conn);
                        break;
                    default:
                        Kernel.LogService.LogDebug(conn.ConnectionType == ConnectionType.Group
                            ? $"Loading Group {conn.Name} [{conn.ID}]"
                            : $"Loading Connection {conn.Name} [{conn.ID}]", DebugLevel.I);
                        var rootGroup = GetGroupRoot(conn);
                        this.LoadConnectionInTreeNode(rootGroup, TreeIter.Zero, conn);
                        break;
                }
            }

            // Runs after all rows exist because it only reorders them; with the reversed load it
            // puts entries before folders at each level.
            if (OptionManager.Options.ShowTreeViewGroupLast)
                this.MoveGroupsLast(this.SessionsRoot);

            // A false LoadState is taken as no stored state, in which case only the root is
            // expanded and selected.
            if (this.ViewMode != ConnectionViewMode.Favorites && !this.ConnectionTreeStateHelper.LoadState())
                this.ExpandRoot();

            // Runs last so its selection replaces the one ExpandRoot made.
            if (current != null)
                this.ExpandToSelectedEntry(current);

            if (!this.firstLoadDone)
                this.firstLoadDone = true;
        }

        public void LoadTreeState()
        {
            this.ConnectionTreeStateHelper.LoadState();
        }

        public void SaveTreeState()
        {
            this.ConnectionTreeStateHelper.SaveState();
        }

        /// <summary>
        /// Expands down to and selects the first row whose connection, or whose folder's group
        /// connection, has this connection's ID.
        /// </summary>
        public void SelectConnection(Connection connection, bool extendSelection)
        {
            this.ExpandToSelectedEntry(connection);
        }

        /// <summary>
        /// Finds the entry by ID, group and remote app. The connected icon is set only when the
        /// entry is open embedded and belongs to the current data source; otherwise the icon is
        /// left as it is.
        /// </summary>
        public void UpdateConnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!this.GetConnectionIter(id, groupName, remoteAppName, out var iter))
                return;

            var conn = this.ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;

            if (conn != null && conn.ID == id && conn.IsRemoteApp(remoteAppName) && groupName == conn.GroupMain
                && OpenedConnectionManager.IsOpenedEmbedded(conn) && conn.DataSourceID == ConnectionService.DataSource.ID)
                this.ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
        }

        /// <summary>
        /// Restores the entry's normal icon from ImageManager. No open-state check is made, so this
        /// can be called whatever the entry's state.
        /// </summary>
        public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
        {
            if (!this.GetConnectionIter(id, groupName, remoteAppName, out var iter))
                return;

            var conn = this.ConnectionStore.GetValue(iter, CONN_TREE_COLUMN_TAG) as Connection;

            if (conn == null)
                return;

            var image = ImageManager.GetSmallImage(ImageManager.GetImageIndex(conn, false)).ToPixbuf();
            this.ConnectionStore.SetValue(iter, CONN_TREE_COLUMN_IMAGE, image);
        }

        /// <summary>
        /// ImageManager's index -1 is mapped to image 0 so the folder still gets an icon.
        /// </summary>
        private static Pixbuf GetGroupImage(Connection connectionGroup)
        {
            var imgIndex = ImageManager.GetImageIndex(connectionGroup, false);
            if (imgIndex == -1)
                imgIndex = 0;

            return ImageManager.GetSmallImage(imgIndex).ToPixbuf();
        }

        /// <summary>
        /// Adds a top-level row with no icon, tagged with a StringTag of its own text and starting
        /// visible.
        /// </summary>
        private TreeIter AddNode(string text)
        {
            return this.ConnectionStore.AppendValues(null, text, new StringTag(text), true);
        }

        /// <summary>
        /// Passes the connection through only when it is a group, so non-group entries never set
        /// folder icons or names.
        /// </summary>
        private Connection AsGroup(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != ConnectionType.Group)
                return null;

            return connection;
        }

        /// <summary>
        /// Skips the zero iter and a null group. The folder text, first set to the last path
        /// segment, is replaced only when GroupNameFormatted differs from GroupMain.
        /// </summary>
        private void AssignGroupValues(TreeIter treeNode, Connection connectionGroup)
        {
            if (treeNode.Equals(TreeIter.Zero) || connectionGroup == null)
                return;

            var store = this.ConnectionStore;

            var image = GetGroupImage(connectionGroup);
            store.SetValue(treeNode, CONN_TREE_COLUMN_IMAGE, image);

            if (connectionGroup.GroupMain != connectionGroup.GroupNameFormatted)
                store.SetValue(treeNode, CONN_TREE_COLUMN_NAME, connectionGroup.GroupNameFormatted);
        }

        /// <summary>
        /// The selection handler is detached while the store is cleared, so removing the selected
        /// row raises no OnSelectionChange and no auto-focus, and is reattached after. The folder
        /// cache is cleared too, since its iters pointed at removed rows.
        /// </summary>
        private void ClearConnectionTree()
        {
            this.Selection.Changed -= OnTreeSelectionChanged;

            this.ConnectionStore?.Clear();

            this.groupNodes.Clear();

            this.Selection.Changed += OnTreeSelectionChanged;
        }

        /// <summary>
        /// Empty names are dropped here, so FindTreeNodeGroup's "(Default)" fallback is not reached
        /// through this path.
        /// </summary>
        private void CreateGroup(TreeIter root, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
                return;

            this.FindTreeNodeGroup(root, groupName, connectionGroup);
        }

        /// <summary>
        /// Expands the root only when it has children and always selects it. The store path also
        /// serves the view because the root is the only top-level row LoadConnectionList adds.
        /// </summary>
        private void ExpandRoot()
        {
            var path = this.ConnectionStore.GetPath(this.SessionsRoot);

            if (this.ConnectionStore.IterHasChild(this.SessionsRoot))
                this.ExpandRow(path, false);

            this.Selection.SelectPath(path);
        }

        /// <summary>
        /// Falls back to path "0", the root row, when no connection is given or none matches. The
        /// search compares the IDs of entries and of the group connections behind folder rows; the
        /// first match in Foreach order wins.
        /// </summary>
        private void ExpandToSelectedEntry(Connection selectedEntry)
        {
            var path = new TreePath("0");

            if (selectedEntry != null)
            {
                this.ConnectionStore?.Foreach((model, treePath, iter) =>
                {
                    Connection conn;
                    if (model.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection c)
                        conn = c;
                    else if (model.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag)
                        conn = this.FindConnectionGroup(tag.Value, false);
                    else
                        conn = null;

                    if ((conn?.ID ?? Guid.Empty) != selectedEntry.ID)
                        return false;

                    // Copied so the path outlives the callback it was handed to.
                    path = treePath.Copy();

                    return true;
                });
            }

            this.ExpandToPath(path);
            this.Selection.SelectPath(path);
        }

        /// <summary>
        /// The personal connection tree looks groups up in PrivateConnectionManager; every other
        /// view mode uses ConnectionManager. allowNull is passed through.
        /// </summary>
        private Connection FindConnectionGroup(string currentGroup, bool allowNull = true)
        {
            if (UIService.ViewMode == Daldevel.RemoteDesktopManager.ViewMode.PersonalConnectionTree)
                return PrivateConnectionManager.FindConnectionGroup(currentGroup, allowNull);

            return ConnectionManager.FindConnectionGroup(currentGroup, allowNull);
        }

        /// <summary>
        /// Returns the folder row for a backslash path under treeNode, creating missing levels.
        /// Example: "A\B\" is trimmed to "A\B", split into A and B, and walked as
        /// FindTreeNodeSubGroup(treeNode, "A", "A") then (rowA, "A\B", "B"). Each row shows its own
        /// segment but is tagged and cached by its full path. A cache hit returns at once without
        /// reapplying group values.
        /// </summary>
        private TreeIter FindTreeNodeGroup(TreeIter treeNode, string groupName, Connection connectionGroup)
        {
            if (string.IsNullOrEmpty(groupName))
                groupName = "(Default)";

            groupName = groupName.TrimEnd('\\');

            var groups = this.GetGroupsDictionary(treeNode);
            if (groups.ContainsKey(groupName))
                return groups[groupName];

            var groupsLine = groupName.Split('\\');
            var currentGroup = string.Empty;

            foreach (var currentLine in groupsLine)
            {
                if (!string.IsNullOrEmpty(currentGroup))
                    currentGroup += "\\" + currentLine;
                else
                    currentGroup = currentLine;

                treeNode = this.FindTreeNodeSubGroup(treeNode, currentGroup, currentLine);
            }

            if (connectionGroup != null && !treeNode.Equals(TreeIter.Zero))
                this.AssignGroupValues(treeNode, connectionGroup);

            return treeNode;
        }

        /// <summary>
        /// Puts the folder rows of each level below parent after the entry rows of that level,
        /// each kind keeping its order.
        /// </summary>
        private void MoveGroupsLast(TreeIter parent)
        {
            var store = this.ConnectionStore;
            var firstGroup = TreeIter.Zero;
            var entriesAfter = new List<TreeIter>();

            if (!store.IterChildren(out var child, parent))
                return;

            // Example: children G1, e1, G2, e2 give firstGroup G1 and entriesAfter e1, e2. Moving
            // each before G1 in turn yields e1, e2, G1, G2. Entries already before the first
            // folder stay put, and only folder rows are recursed into.
            do
            {
                if (store.GetValue(child, CONN_TREE_COLUMN_TAG) is StringTag)
                {
                    if (firstGroup.Equals(TreeIter.Zero))
                        firstGroup = child;
                    this.MoveGroupsLast(child);
                }
                else if (!firstGroup.Equals(TreeIter.Zero))
                    entriesAfter.Add(child);
            }
            while (store.IterNext(ref child));

            foreach (var entry in entriesAfter)
                store.MoveBefore(entry, firstGroup);
        }

        /// <summary>
        /// Looks a level's folder up by full path: first in the cache, then among root's children
        /// by StringTag value. Only then does it append a new row, tagged with the full path and
        /// showing the last segment. Folders directly under the root start with image 0; deeper
        /// ones take their group connection's image.
        /// </summary>
        private TreeIter FindTreeNodeSubGroup(TreeIter root, string groupName, string text)
        {
            var key = groupName;
            var groups = this.GetGroupsDictionary(root);

            if (groups.ContainsKey(key))
                return groups[key];

            var store = this.ConnectionStore;
            if (store.IterChildren(out var iter, root))
            {
                do
                {
                    var conn = store.GetValue(iter, CONN_TREE_COLUMN_TAG);
                    if (conn != null)
                    {
                        if (conn is StringTag strTag && strTag.Value == groupName)
                            return iter;
                    }
                }
                while (store.IterNext(ref iter));
            }

            var image = ImageManager.GetSmallImage(0).ToPixbuf();
            if (!root.Equals(this.SessionsRoot))
            {
                var parent = this.FindConnectionGroup(groupName);

                image = GetGroupImage(parent);
            }

            var node = store.AppendValues(root, image, text, new StringTag(groupName), true);

            // The check keeps Add from throwing on an existing key.
            if (!groups.ContainsKey(groupName))
                groups.Add(key, node);

            return node;
        }

        /// <summary>
        /// Used for right clicks: the row under the pointer, or the current selection when the
        /// pointer is over no row.
        /// </summary>
        private Connection GetConnection(int cursorX, int cursorY)
        {
            if (!this.GetPathAtPos(cursorX, cursorY, out var path))
                return GetCurrentConnection();
            else
                return GetConnection(path);
        }

        /// <summary>
        /// Takes a filter-model path. The root row gives null, an entry gives its Connection, a
        /// folder gives its group connection looked up with allowNull false, and any other tag
        /// gives null.
        /// </summary>
        private Connection GetConnection(TreePath path)
        {
            if (!(this.Model is TreeModelFilter filter) || !filter.GetIter(out var iter, path))
                return null;

            if (filter.ConvertIterToChildIter(iter).Equals(this.SessionsRoot))
                return null;

            if (filter.GetValue(iter, CONN_TREE_COLUMN_TAG) is Connection conn)
                return conn;

            if (!(filter.GetValue(iter, CONN_TREE_COLUMN_TAG) is StringTag tag))
                return null;

            return this.FindConnectionGroup(tag.Value, false);
        }

        /// <summary>
        /// Scans the store for the first entry matching ID, group name and remote app.
        /// TreeIter.Zero serves as "not found", and the return value tells the caller whether iter
        /// is usable.
        /// </summary>
        private bool GetConnectionIter(Guid id, string groupName, string remoteAppName, out TreeIter iter)
        {
            var connectionIter = TreeIter.Zero;

            this.ConnectionStore.Foreach((treeModel, path, treeIter) =>
            {
                var conn = treeModel.GetValue(treeIter, CONN_TREE_COLUMN_TAG) as Connection;

                if (conn == null)
                    return false;

                if (conn.ID == id && conn.GroupMain == groupName && conn.IsRemoteApp(remoteAppName))
                {
                    connectionIter = treeIter;
                    return true;
                }

                return false;
            });

            iter = connectionIter;

            return !connectionIter.Equals(TreeIter.Zero);
        }

        /// <summary>
        /// Turns the selected filter iter into a path so GetConnection(TreePath) does the lookup
        /// and the root check.
        /// </summary>
        private Connection GetCurrentConnection()
        {
            if (this.Selection.GetSelected(out var model, out var iter))
                return this.GetConnection(model.GetPath(iter));

            return null;
        }

        /// <summary>
        /// Collects in row order, depth first: the group connection of nodeParam when it is a
        /// folder and includeConnectionGroup is set, then each child entry, recursing into children
        /// that are not entries. Example: folder A with entry x and subfolder A\B holding y yields
        /// A, x, A\B, y. A missing group gets a virtual one, created anew in the private data view
        /// and fetched from ConnectionManager otherwise.
        /// </summary>
        private Connection[] GetGroupConnections(ITreeModel model, TreeIter nodeParam, bool includeConnectionGroup)
        {
            var result = new List<Connection>();

            if (includeConnectionGroup && model.GetValue(nodeParam, CONN_TREE_COLUMN_TAG) is StringTag tag)
            {
                var grp = this.FindConnectionGroup(tag.Value);

                if (grp != null)
                    result.Add(grp);
                else
                    result.Add(this.ViewMode == ConnectionViewMode.PrivateData ? ConnectionManager.CreateVirtualGroupConnection(tag.Value) : ConnectionManager.GetVirtualGroupConnection(tag.Value));
            }

            if (model.IterHasChild(nodeParam))
            {
                var nodeCount = model.IterNChildren(nodeParam);
                for (var n = 0; n < nodeCount; n++)
                {
                    // Stops early if a child index has no row.
                    if (!model.IterNthChild(out var childNode, nodeParam, n))
                        break;

                    var child = model.GetValue(childNode, CONN_TREE_COLUMN_TAG) as Connection;
                    if (child == null)
                    {
                        var groupConnections = this.GetGroupConnections(model, childNode, includeConnectionGroup);

                        if (groupConnections?.Length > 0)
                            result.AddRange(groupConnections);
                    }
                    else
                        result.Add(child);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Keys the cache by the parent of treeNode, or by treeNode itself when it has no parent.
        /// The root and its child folders therefore share one map; their inner keys are full paths
        /// such as "A" and "A\B", which differ between levels.
        /// </summary>
        private Dictionary<string, TreeIter> GetGroupsDictionary(TreeIter treeNode)
        {
            var iterPar = treeNode;

            if (this.ConnectionStore.IterParent(out var par, iterPar))
                iterPar = par;

            if (!groupNodes.ContainsKey(iterPar))
                groupNodes.Add(iterPar, new Dictionary<string, TreeIter>());

            return groupNodes[iterPar];
        }

        /// <summary>
        /// Every connection is placed under the single root row, whatever the connection.
        /// </summary>
        private TreeIter GetGroupRoot(Connection connection)
        {
            return this.SessionsRoot;
        }

        /// <summary>
        /// Builds the root label from the root connection's name, or the data source name when that
        /// name is empty or "[Root]" in any case. The favorites view returns its own label and
        /// skips the suffixes. The private data view replaces the name with the private vault
        /// label. The filtered suffix and then the favorites-only suffix are appended. A
        /// RootException yields the not-connected label.
        /// </summary>
        private string GetRootText()
        {
            try
            {
                var displayRootString = RootConnectionService.RootConnection.Name;

                string lblSource = UIResources.gbSessionList;

                if (displayRootString.ToUpper() == "[Root]".ToUpper() || displayRootString == string.Empty)
                    lblSource = ConnectionManager.DataSource.Name;
                else
                    lblSource = displayRootString;

                switch (this.ViewMode)
                {
                    case ConnectionViewMode.Favorites:
                        return UIResources.lblFavorites;
                    case ConnectionViewMode.PrivateData:
                        lblSource = UIResources.mnuPrivateVault;
                        break;
                }

                if (this.IsFiltered)
                    lblSource += " " + UIResources.lblFilteredWithParenthesis;

                if (this.IsFavorites)
                    lblSource = lblSource + " - " + UIResources.lblFavoritesOnly;

                return lblSource;
            }
            catch (RootException)
            {
                return UIResources.lblNotConnected;
            }
        }

        private bool Include(Connection connection)
        {
            return true;
        }

        /// <summary>
        /// A zero parent marks a top-level call: the entry goes into the folder for its GroupMain,
        /// created if needed. A group connection only makes sure its folder exists and, through
        /// AsGroup, sets the folder's icon and name; it adds no row of its own. A non-zero parent
        /// marks a sub-connection, appended under its parent entry row, with groups skipped.
        /// ExternalDiscovery entries get no row.
        /// </summary>
        private void LoadConnectionInTreeNode(TreeIter root, TreeIter parent, Connection connection)
        {
            var store = this.ConnectionStore;

            if (!this.Include(connection) && parent.Equals(TreeIter.Zero))
            {
                Kernel.LogService.LogDebug("Excluded connection: parent = null && IsExcluded", DebugLevel.P);
                return;
            }

            if (connection.ConnectionType == ConnectionType.ExternalDiscovery)
                return;

            TreeIter curnode;
            if (parent.Equals(TreeIter.Zero))
            {
                var rootNode = root;

                if (!string.IsNullOrEmpty(connection.GroupMain))
                    rootNode = this.FindTreeNodeGroup(root, connection.GroupMain, this.AsGroup(connection));

                if (connection.ConnectionType == ConnectionType.Group)
                    return;

                curnode = store.AppendValues(rootNode, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
            }
            else
            {
                if (connection.ConnectionType == ConnectionType.Group)
                    return;

                curnode = store.AppendValues(parent, connection.SmallImage.ToPixbuf(), connection.Name, connection, true);
            }

            // Entries already open in an embedded view start with the connected icon.
            if (OpenedConnectionManager.IsOpenedEmbedded(connection))
                this.SetNodeConnected(curnode);

            // Sub-connections load recursively with the new row as parent, so they nest as deep as
            // Children goes; GroupMain is applied only to top-level entries.
            if (OptionManager.Options.LoadSubConnectionInTreeView)
            {
                foreach (var subConnection in connection.Children)
                    this.LoadConnectionInTreeNode(root, curnode, subConnection);
            }
        }

        /// <summary>
        /// ConnectBefore runs this ahead of the TreeView's default button handling. Only single
        /// presses of button 3 are handled, and the callback can receive null, for example over the
        /// root row.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnButtonPressed(object sender, ButtonPressEventArgs arg)
        {
            var evnt = arg.Event;

            var x = (int)evnt.X;
            var y = (int)evnt.Y;

            if (evnt.Type == EventType.ButtonPress && evnt.Button == 3)
            {
                var conn = this.GetConnection(x, y);

                this.OnRightClick?.Invoke(conn);
            }
        }

        /// <summary>
        /// Row activation passes a filter path, which is what GetConnection expects.
        /// </summary>
        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            var conn = this.GetConnection(args.Path);

            this.OnDoubleClick?.Invoke(conn);
        }

        /// <summary>
        /// Reports the selection first. Then, when AutoFocusTabOnItemSelect is on, it focuses the
        /// connection's tab unless that tab already has focus or cannot be focused.
        /// </summary>
        private void OnTreeSelectionChanged(object sender, EventArgs args)
        {
            var conn = this.GetCurrentConnection();
            this.OnSelectionChange?.Invoke(conn);

            if (!OptionManager.Options.AutoFocusTabOnItemSelect)
                return;

            if (EmbeddedViewManager.IsConnectionFocused(conn))
                return;

            if (!ConnectionManager.CanFocusConnection(conn))
                return;

            ConnectionManager.FocusConnection(conn);
        }

        /// <summary>
        /// Sets the same connected icon as UpdateConnectedConnection, without its checks.
        /// </summary>
        private void SetNodeConnected(TreeIter node)
        {
            this.ConnectionStore?.SetValue(node, CONN_TREE_COLUMN_IMAGE, ImageResources.StatusConnectedSmall.ToPixbuf());
        }
        #endregion
    }
}

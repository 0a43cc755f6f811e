/*
 * Shows the personal connections in a tree fixed to folder view mode. LoadPersonalConnections
 * refreshes PrivateConnectionManager and then hands its connections to the tree. The tree's events
 * are handled as in the main navigation tree: a double-click opens a connection that is not yet
 * open, a right click pops up the session menu, and a selection change notifies
 * EmbeddedViewManager.
 */
using Client.Helpers;
using Client.Menus;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Navigation
{
    public class NavigationPersonalConnectionTreeView : Box
    {
        public NavigationPersonalConnectionTreeView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationPersonalConnectionTreeView"))
        {
        }

        private NavigationPersonalConnectionTreeView(Builder builder) : base(builder.GetRawOwnedObject("MainView"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);


            ConnectionTree = new ConnectionTreeView(builder.GetRawOwnedObject("connectionTree"))
            {
                ViewMode = ConnectionViewMode.Folder
            };
            ConnectionTree.OnDoubleClick += OnDoubleClick;
            ConnectionTree.OnRightClick += OnRightClick;
            ConnectionTree.OnSelectionChange += OnSelectionChange;
        }

        public ConnectionTreeView ConnectionTree { get; }

        public void LoadPersonalConnections()
        {
            // Refresh runs first so the tree is loaded from the current personal connection list.
            PrivateConnectionManager.Refresh();
            ConnectionTree.LoadConnectionList(PrivateConnectionManager.Connections, true);
        }

        private void OnDoubleClick(Connection connection)
        {
            // Null connections and ones already open are skipped.
            if (connection != null && !OpenedConnectionManager.IsOpened(connection))
            {
                ActionManager.OpenConnection(connection, OpenConnectionMode.Auto);
            }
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

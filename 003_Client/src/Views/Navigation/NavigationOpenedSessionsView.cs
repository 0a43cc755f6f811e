/*
 * Lists the sessions that OpenedConnectionManager reports as open, one row each with the
 * connection image, title, start time and a status icon, and keeps the OpenedConnection object in
 * the last column. A right click opens a session menu for the row under the pointer, and the
 * menu's Refresh callback reloads the list. A timer also reloads it, but only while the
 * opened-sessions view mode is shown. The source combo reloads the list only when the local source
 * is chosen.
 */
using System;
using System.Globalization;
using System.Timers;
using Client.Helpers;
using Client.Menus;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
namespace Client.Views.Navigation
{
    public partial class NavigationOpenedSessionsView : Box
    {
        /// <summary>
        /// Index of the OpenedConnection object, the sixth value appended per row in
        /// LoadLocalOpenedConnections. CB_COLUMN_VALUE is the column of the source combo that holds
        /// the OpenedConnectionSource value.
        /// </summary>
        private const int LIST_COLUMN_CONNECTION = 5;
        private const int CB_COLUMN_VALUE = 1;

        [Builder.ObjectAttribute] private readonly ComboBox cbConnectionSource;
        [Builder.ObjectAttribute] private readonly TreeView connectionList;
        private readonly System.Timers.Timer tmRefresh;

        public NavigationOpenedSessionsView() : this(BuilderHelper.CreateBuilder("Views.Navigation.NavigationOpenedSessionsView"))
        {
        }

        public bool AutoRefresh
        {
            get => tmRefresh.Enabled;
            // The timer is stopped first, and the interval is read again from the options on every
            // set, so a changed option applies the next time AutoRefresh is assigned.
            set
            {
                tmRefresh.Stop();
                tmRefresh.Enabled = value;
                tmRefresh.Interval = OptionManager.Options.OpenedConnectionAutoRefreshInterval;
            }
        }

        public void RefreshOpenedSessions()
        {
            LoadLocalOpenedConnections();
        }

        private OpenedConnection GetConnection(int cursorX, int cursorY)
        {
            var store = connectionList.Model as ListStore;

            if (store == null)
            {
                return null;
            }

            // When no row is under the pointer, for example below the last row, the selected row
            // is used instead, or null if nothing is selected.
            if (!connectionList.GetPathAtPos(cursorX, cursorY, out var path))
            {
                return GetCurrentConnection();
            }

            if (!store.GetIter(out var iter, path))
            {
                return null;
            }

            return (OpenedConnection)store.GetValue(iter, LIST_COLUMN_CONNECTION);
        }

        private OpenedConnection GetCurrentConnection()
        {
            if (connectionList.Selection.GetSelected(out var model, out var iter))
            {
                return (OpenedConnection)model.GetValue(iter, LIST_COLUMN_CONNECTION);
            }

            return null;
        }

        private void LoadLocalOpenedConnections()
        {
            var store = connectionList.Model as ListStore;

            if (store == null)
            {
                return;
            }

            store.Clear();

            foreach (var openedConnection in OpenedConnectionManager.OpenedConnections)
            {
                // An opened connection with no match in the current data source has no image.
                var conn = ConnectionManager.FindConnection(openedConnection.ConnectionID);

                store.AppendValues(
                    conn?.LargeImage.ToPixbuf(),
                    openedConnection.Title,
                    openedConnection.StartTime.ToString(CultureInfo.InvariantCulture),
                    ImageResources.StatusEmbeddedSmall.ToPixbuf(),
                    10,
                    openedConnection
                );
            }
        }

        /// <summary>
        /// ConnectBefore runs this before the tree view's own button handling. Button 3 is the
        /// right mouse button, and the menu may receive null when no row is found.
        /// </summary>
        [GLib.ConnectBefore]
        private void OnButtonPressed(object sender, ButtonPressEventArgs arg)
        {
            var args = arg.Event;

            int x = (int)args.X, y = (int)args.Y;

            if (args.Type == Gdk.EventType.ButtonPress && args.Button == 3)
            {
                new OpenedSessionMenu(GetConnection(x, y))
                {
                    Refresh = OnRefresh
                }.Popup();
            }
        }

        private void OnRefresh()
        {
            RefreshOpenedSessions();
        }

        private void OnSourceChanged(object sender, EventArgs args)
        {
            if (!cbConnectionSource.GetActiveIter(out var iter))
            {
                return;
            }

            // Other sources leave the current rows in place.
            if ((OpenedConnectionSource)cbConnectionSource.Model.GetValue(iter, CB_COLUMN_VALUE) == OpenedConnectionSource.Local)
            {
                LoadLocalOpenedConnections();
            }
        }

        /// <summary>
        /// Ticks are skipped unless this pane is shown.
        /// </summary>
        private void tmRefresh_Tick(object sender, EventArgs e)
        {
            if (UIManager.ViewMode != ViewMode.OpenedConnectionSessions)
            {
                return;
            }

            // The timer is paused while the refresh is handed to ThreadManager and then enabled
            // again, which also restarts its interval count.
            tmRefresh.Enabled = false;
            ThreadManager.Invoke(RefreshOpenedSessions);
            tmRefresh.Enabled = true;
        }
    }
}

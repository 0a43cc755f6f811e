/*
 * Builds a context menu for one opened connection from the "Menus.OpenedSessionMenu" builder
 * resource. The close and focus items act on that connection, and the refresh item calls whatever
 * callback the owner sets through Refresh.
 */
using System;

using Gtk;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Action = System.Action;

using Client.Helpers;

namespace Client.Menus
{
    public class OpenedSessionMenu : Menu
    {
        [Builder.ObjectAttribute] private readonly MenuItem mnuClose;
        [Builder.ObjectAttribute] private readonly MenuItem mnuFocusConnection;

        private readonly OpenedConnection openedConnection;

        public OpenedSessionMenu(OpenedConnection connection) : this(connection, BuilderHelper.CreateBuilder("Menus.OpenedSessionMenu")) { }

        private OpenedSessionMenu(OpenedConnection connection, Builder builder) : base(builder.GetRawOwnedObject("OpenedSessionMenu"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            openedConnection = connection;

            // With no connection, close and focus are disabled. OnFocus reads openedConnection
            // without a null check and relies on this.
            if (connection is null)
            {
                mnuClose.Sensitive = false;
                mnuFocusConnection.Sensitive = false;
            }
        }

        /// <summary>
        /// Write-only callback; if it is never set, the refresh item does nothing.
        /// </summary>
        public Action Refresh { private get; set; }

        private void OnClose(object sender, EventArgs args)
        {
            openedConnection?.Close();
        }

        private void OnFocus(object sender, EventArgs args)
        {
            ConnectionManager.FocusConnection(ConnectionManager.FindConnection(openedConnection.ConnectionID));
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            this.Refresh?.Invoke();
        }
    }
}

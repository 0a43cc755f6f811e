/*
 * Builds the context menu for a single tree entry from the "Menus.SessionMenu" builder resource.
 * Every handler is bound to the connection given at construction rather than to the main window's
 * current selection. The private constructor loads and translates the menu, wraps the action
 * widgets in ActionButton objects, and sets each button's state once through a recursive walk of
 * the menu and its submenus. The public constructor's body runs after that and, for a group with
 * entries under it, rewrites the delete item's label to include the entry count. The export-all
 * handlers ask for confirmation before exporting.
 */
using System;
using System.Collections.Generic;

using Gtk;

using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using Client.Helpers;
using Client.Views.Controls;

namespace Client.Menus
{
    public class SessionMenu : Menu
    {
        /// <summary>
        /// Autoconnect fills this field, and the same builder widget is also wrapped below as
        /// mnuDelete. This field is the one the public constructor relabels.
        /// </summary>
        [Builder.ObjectAttribute] private readonly MenuItem mnuDeleteWidget;

        private readonly ActionButton mnuCloneConnection;
        private readonly ActionButton mnuClose;
        private readonly ActionButton mnuOpen;
        private readonly ActionButton mnuCustomOpen;
        private readonly ActionButton mnuOpenEmbeddedConnection;
        private readonly ActionButton mnuOpenFullScreenConnection;
        private readonly ActionButton mnuDelete;
        private readonly ActionButton mnuAdd;
        private readonly ActionButton mnuAddEntry;
        private readonly ActionButton mnuEdit;
        private readonly ActionButton mnuRename;
        private readonly ActionButton mnuImportConnection;
        private readonly ActionButton mnuExportSelection;
        private readonly ActionButton mnuExportSelectionXml;
        private readonly ActionButton mnuExportAll;
        private readonly ActionButton mnuExportAllXml;

        /// <summary>
        /// The entry this menu was opened for. The public constructor allows it to be null and
        /// skips the relabel in that case.
        /// </summary>
        private readonly Connection connection;

        /// <summary>
        /// This body runs after the private constructor has finished, so the label set here is not
        /// overwritten by its Translate call.
        /// </summary>
        public SessionMenu(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Menus.SessionMenu"))
        {
            // Relabels only a visible delete item for a non-null group. Any other case keeps the
            // label from the builder and translation.
            if (!this.mnuDeleteWidget.Visible || connection == null || connection.ConnectionType != ConnectionType.Group)
            {
                return;
            }

            var childSelection = new List<Connection>();
            // Uses the private connection list when the view mode is PersonalConnectionTree and
            // the shared list otherwise.
            var connections = UIService.ViewMode == ViewMode.PersonalConnectionTree ? PrivateConnectionManager.Connections : ConnectionManager.Connections;

            foreach (var connect2 in connections)
            {
                // The group itself is skipped by ID so it is not counted among its own entries.
                if (connect2.ID == connection.ID)
                {
                    continue;
                }

                // Any entry in the folder counts as a child, including deeper descendants; an
                // entry in a sibling folder "AB" does not count for a folder "A".
                if (connect2.IsInFolder(connection.Group))
                {
                    childSelection.Add(connect2);
                }
            }

            // An empty group keeps its existing label. For example, three children format XEntries
            // with 3, and one child formats XEntry with 1. The label becomes the delete word, the
            // folder word and then that text in parentheses.
            if (childSelection.Count > 0)
            {
                var folderLabel = LocalizationManager.Source.GetTranslation("lblFolder", LocalizationManager.UICulture);
                var deleteLabel = LocalizationManager.Source.GetTranslation("lblDelete", LocalizationManager.UICulture);
                var entries = childSelection.Count > 1 ?
                               string.Format(MsgResources.XEntries, childSelection.Count) :
                               string.Format(MsgResources.XEntry, childSelection.Count);

                this.mnuDeleteWidget.Label = $"{deleteLabel} {folderLabel} ({entries})";
            }
        }

        /// <summary>
        /// Loads the menu, connects handlers, translates it and wraps each action widget by builder
        /// name. The connection must be stored before the final refresh, because that walk reads
        /// it.
        /// </summary>
        private SessionMenu(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("SessionMenu"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            this.mnuClose = new ActionButton(builder.GetRawOwnedObject("mnuClose"))
            {
                ActionState = ActionStateManager.CloseSessionState
            };
            this.mnuOpen = new ActionButton(builder.GetRawOwnedObject("mnuOpen"))
            {
                ActionState = ActionStateManager.OpenSessionState
            };
            this.mnuCustomOpen = new ActionButton(builder.GetRawOwnedObject("mnuCustomOpen"))
            {
                ActionState = ActionStateManager.CustomOpenSessionState
            };
            this.mnuOpenFullScreenConnection = new ActionButton(builder.GetRawOwnedObject("mnuOpenFullScreenConnection"))
            {
                ActionState = ActionStateManager.OpenFullscreenState
            };
            this.mnuOpenEmbeddedConnection = new ActionButton(builder.GetRawOwnedObject("mnuOpenEmbeddedConnection"))
            {
                ActionState = ActionStateManager.OpenEmbeddedState
            };
            this.mnuDelete = new ActionButton(builder.GetRawOwnedObject("mnuDeleteWidget"))
            {
                ActionState = ActionStateManager.DeleteConnectionState
            };
            this.mnuCloneConnection = new ActionButton(builder.GetRawOwnedObject("mnuCloneConnection"))
            {
                ActionState = ActionStateManager.CloneConnectionState
            };
            // The add item and the add-entry item share AddEntryState.
            this.mnuAdd = new ActionButton(builder.GetRawOwnedObject("mnuAdd"))
            {
                ActionState = ActionStateManager.AddEntryState
            };
            this.mnuAddEntry = new ActionButton(builder.GetRawOwnedObject("mnuAddEntry"))
            {
                ActionState = ActionStateManager.AddEntryState
            };
            this.mnuEdit = new ActionButton(builder.GetRawOwnedObject("mnuEdit"))
            {
                ActionState = ActionStateManager.EditConnetionState
            };
            this.mnuRename = new ActionButton(builder.GetRawOwnedObject("mnuRename"))
            {
                ActionState = ActionStateManager.RenameConnectionState
            };
            this.mnuImportConnection = new ActionButton(builder.GetRawOwnedObject("mnuImportConnection"))
            {
                ActionState = ActionStateManager.ImportConnectionState
            };
            this.mnuExportSelection = new ActionButton(builder.GetRawOwnedObject("mnuExportSelection"))
            {
                ActionState = ActionStateManager.ExportSelectionState
            };
            this.mnuExportSelectionXml = new ActionButton(builder.GetRawOwnedObject("mnuExportSelectionXml"))
            {
                ActionState = ActionStateManager.ExportSelectionState
            };
            this.mnuExportAll = new ActionButton(builder.GetRawOwnedObject("mnuExportAll"))
            {
                ActionState = ActionStateManager.ExportAllConnectionsState
            };
            this.mnuExportAllXml = new ActionButton(builder.GetRawOwnedObject("mnuExportAllXml"))
            {
                ActionState = ActionStateManager.ExportAllConnectionsState
            };

            // This is the last step, after every ActionButton above exists. It sets each button's
            // state once, and nothing in this class refreshes it again.
            this.RefreshActionButtons(this);
        }

        /// <summary>
        /// Enumerates the menu's items and lets each ActionButton set its state from the stored
        /// connection. It then descends into any MenuItem whose submenu is a Menu with at least one
        /// child; empty or non-Menu submenus are skipped.
        /// </summary>
        private void RefreshActionButtons(Menu menu)
        {
            foreach (var current in menu)
            {
                if (current is ActionButton actionButton)
                {
                    actionButton.SetControlState(this.connection);
                }

                if (!(current is MenuItem menuItem))
                    continue;

                if (!(menuItem.Submenu is Menu subMenu) || subMenu.Children.Length == 0)
                    continue;

                RefreshActionButtons(subMenu);
            }
        }

        /// <summary>
        /// Each handler from here on passes the stored connection to ActionManager, not the current
        /// selection.
        /// </summary>
        private void OnAddConnection(object sender, EventArgs args)
        {
            ActionManager.AddConnection(this.connection);
        }

        private void OnAddCredential(object sender, EventArgs args)
        {
            ActionManager.AddCredential(this.connection);
        }

        private void OnAddDataEntry(object sender, EventArgs args)
        {
            ActionManager.AddDataEntry(this.connection);
        }

        private void OnAddEntry(object sender, EventArgs args)
        {
            ActionManager.AddEntry(this.connection);
        }

        private void OnAddGroup(object sender, EventArgs args)
        {
            ActionManager.AddGroup(this.connection);
        }

        private void OnClose(object sender, EventArgs args)
        {
            ActionManager.CloseConnection(this.connection);
        }

        private void OnDelete(object sender, EventArgs args)
        {
            ActionManager.RemoveConnection(this.connection);
        }

        private void OnCloneConnection(object sender, EventArgs args)
        {
            ActionManager.Clone(this.connection);
        }

        private void OnOpen(object sender, EventArgs args)
        {
            ActionManager.OpenConnection(this.connection);
        }

        private void OnOpenFullScreen(object sender, EventArgs args)
        {
            ActionManager.OpenConnection(this.connection, OpenConnectionMode.Fullscreen);
        }

        private void OnOpenEmbedded(object sender, EventArgs args)
        {
            ActionManager.OpenConnection(this.connection, OpenConnectionMode.Embedded);
        }

        private void OnEditEntry(object sender, EventArgs args)
        {
            ActionManager.EditConnection(this.connection);
        }

        private void OnRenameEntry(object sender, EventArgs args)
        {
            ActionManager.RenameConnection(this.connection);
        }

        /// <summary>
        /// Import does not use the entry and goes through SessionMenuManager, as the main menu's
        /// import does.
        /// </summary>
        private void OnImport(object sender, EventArgs args)
        {
            SessionMenuManager.DoImport();
        }

        private void OnExportSelection(object sender, EventArgs args)
        {
            ActionManager.ExportConnection(this.connection);
        }

        private void OnExportSelectionXml(object sender, EventArgs args)
        {
            ActionManager.ExportConnection(this.connection, true);
        }

        /// <summary>
        /// Confirms before exporting; declining returns with nothing exported. The Xml variant
        /// below adds true to the same call.
        /// </summary>
        private void OnExportAll(object sender, EventArgs args)
        {
            if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExportAllEntries))
            {
                return;
            }

            ActionManager.ExportAllConnections();
        }

        private void OnExportAllXml(object sender, EventArgs args)
        {
            if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExportAllEntries))
            {
                return;
            }

            ActionManager.ExportAllConnections(true);
        }
    }
}

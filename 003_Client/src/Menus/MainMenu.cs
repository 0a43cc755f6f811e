/*
 * Builds the main window's tabbed menu from the "Menus.MainMenu" builder resource: the root widget
 * becomes this notebook, and Autoconnect fills the attributed popover fields and connects the On*
 * handlers. The constructor translates the notebook and each popover, wraps the action widgets in
 * ActionButton objects tied to ActionStateManager states, and then rewrites label text once.
 * SetControlStates is the refresh entry point. It walks the notebook and every popover and hands
 * the given connection to each ActionButton it finds. Handlers that act on one entry read the main
 * window's CurrentConnection when clicked, not the connection last passed to SetControlStates.
 */
using System;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

using Gtk;

using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Client.Windows;
using Client.Helpers;
using Client.Views.Controls;

namespace Client.Menus
{
    public class MainMenu : Notebook
    {
        /// <summary>
        /// These popovers come from the same builder file. Walking the notebook's children does not
        /// reach a popover, so each one is listed here to be translated and refreshed on its own.
        /// </summary>
        [Builder.ObjectAttribute] private readonly Popover accountSettingsSubmenu;
        [Builder.ObjectAttribute] private readonly PopoverMenu importSubmenu;
        [Builder.ObjectAttribute] private readonly PopoverMenu exportSubmenu;
        [Builder.ObjectAttribute] private readonly Popover templatesSubmenu;
        [Builder.ObjectAttribute] private readonly Popover statusSubmenu;
        [Builder.ObjectAttribute] private readonly Popover playListSubmenu;
        [Builder.ObjectAttribute] private readonly Popover batchEditSubmenu;
        [Builder.ObjectAttribute] private readonly Popover openSessionSubmenu;
        [Builder.ObjectAttribute] private readonly Popover newEntrySubmenu;

        /// <summary>
        /// Each wrapper pairs the builder widget of the same name with one ActionStateManager
        /// state, assigned once in the constructor.
        /// </summary>
        private readonly ActionButton mnuCloneConnection;
        private readonly ActionButton mnuDatabaseSettings;
        private readonly ActionButton mnuDeleteConnection;
        private readonly ActionButton mnuEditConnection;
        private readonly ActionButton mnuOpenConnection;
        private readonly ActionButton mnuOpenEmbeddedConnection;
        private readonly ActionButton mnuOpenFullScreenConnection;
        private readonly ActionButton mnuRenameConnection;
        private readonly ActionButton mnuImportConnection;
        private readonly ActionButton mnuExportSelection;
        private readonly ActionButton mnuExportSelectionXml;
        private readonly ActionButton mnuExportAll;
        private readonly ActionButton mnuExportAllXml;

        /// <summary>
        /// Loads the UI definition and hands it to the private constructor. That lets the same
        /// builder feed the base Notebook constructor and then be reused in the body.
        /// </summary>
        public MainMenu() : this(BuilderHelper.CreateBuilder("Menus.MainMenu")) { }

        private MainMenu(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Must run before the Translate calls below, because it fills the popover fields they
            // use; without it those fields would still be null.
            builder.Autoconnect(this);

            // Translating the notebook covers only its own widget tree, so each popover is
            // translated separately afterwards.
            BuilderHelper.Translate(this);
            BuilderHelper.Translate(this.accountSettingsSubmenu);
            BuilderHelper.Translate(this.importSubmenu);
            BuilderHelper.Translate(this.exportSubmenu);
            BuilderHelper.Translate(this.templatesSubmenu);
            BuilderHelper.Translate(this.statusSubmenu);
            BuilderHelper.Translate(this.playListSubmenu);
            BuilderHelper.Translate(this.batchEditSubmenu);
            BuilderHelper.Translate(this.openSessionSubmenu);
            BuilderHelper.Translate(this.newEntrySubmenu);

            this.mnuDatabaseSettings = new ActionButton(builder.GetRawOwnedObject("mnuDatabaseSettings"))
            {
                ActionState = ActionStateManager.DatabaseSettingsState
            };
            this.mnuOpenConnection = new ActionButton(builder.GetRawOwnedObject("mnuOpenConnection"))
            {
                ActionState = ActionStateManager.OpenConnectionState
            };
            this.mnuOpenEmbeddedConnection = new ActionButton(builder.GetRawOwnedObject("mnuOpenEmbeddedConnection"))
            {
                ActionState = ActionStateManager.OpenEmbeddedState
            };
            this.mnuOpenFullScreenConnection = new ActionButton(builder.GetRawOwnedObject("mnuOpenFullScreenConnection"))
            {
                ActionState = ActionStateManager.OpenFullscreenState
            };
            this.mnuRenameConnection = new ActionButton(builder.GetRawOwnedObject("mnuRenameConnection"))
            {
                ActionState = ActionStateManager.RenameConnectionState
            };
            this.mnuDeleteConnection = new ActionButton(builder.GetRawOwnedObject("mnuDeleteConnection"))
            {
                ActionState = ActionStateManager.DeleteConnectionState
            };
            this.mnuEditConnection = new ActionButton(builder.GetRawOwnedObject("mnuEditConnection"))
            {
                ActionState = ActionStateManager.EditConnetionState
            };
            this.mnuCloneConnection = new ActionButton(builder.GetRawOwnedObject("mnuCloneConnection"))
            {
                ActionState = ActionStateManager.CloneConnectionState
            };
            this.mnuImportConnection = new ActionButton(builder.GetRawOwnedObject("mnuImportConnection"))
            {
                ActionState = ActionStateManager.ImportConnectionState
            };
            this.mnuExportSelection = new ActionButton(builder.GetRawOwnedObject("mnuExportSelection"))
            {
                ActionState = ActionStateManager.ExportSelectionState
            };
            // The two selection-export items share ExportSelectionState, and the two export-all
            // items below share ExportAllConnectionsState, so each plain variant and its Xml
            // variant follow the same state.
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

            // Runs once, after translation, so it works on translated text. Calling it again would
            // append a second arrow to every menu button label. It walks only the notebook's own
            // tree, not the popovers.
            this.PrepareWidgetLabels(this);
        }

        /// <summary>
        /// Call this when the relevant connection changes. The connection is passed unchanged to
        /// every ActionButton found under the notebook and under each of the nine popovers, one
        /// recursive walk per root.
        /// </summary>
        public void SetControlStates(Connection connection)
        {
            RefreshActionButtons(connection, this);
            RefreshActionButtons(connection, this.accountSettingsSubmenu);
            RefreshActionButtons(connection, this.importSubmenu);
            RefreshActionButtons(connection, this.exportSubmenu);
            RefreshActionButtons(connection, this.templatesSubmenu);
            RefreshActionButtons(connection, this.statusSubmenu);
            RefreshActionButtons(connection, this.playListSubmenu);
            RefreshActionButtons(connection, this.batchEditSubmenu);
            RefreshActionButtons(connection, this.openSessionSubmenu);
            RefreshActionButtons(connection, this.newEntrySubmenu);
        }

        private void OnAbout(object sender, EventArgs args)
        {
            UIManager.ShowAbout();
        }

        /// <summary>
        /// Passes false to ActionManager.CheckForUpdate, and the meaning of that flag is decided
        /// there.
        /// </summary>
        private void OnCheckForUpdates(object sender, EventArgs args)
        {
            ActionManager.CheckForUpdate(false);
        }

        /// <summary>
        /// Acts on the main window's selection at the moment of the click, as do the open, edit,
        /// rename, delete and export-selection handlers below.
        /// </summary>
        private void OnCloneConnection(object sender, EventArgs args)
        {
            ActionManager.Clone(UIManager.FrmMain.CurrentConnection);
        }

        private void OnDataSources(object sender, EventArgs args)
        {
            ActionManager.EditDataSource();
        }

        private void OnDelete(object sender, EventArgs args)
        {
            ActionManager.RemoveConnection(UIManager.FrmMain.CurrentConnection);
        }

        private void OnEditEntry(object sender, EventArgs args)
        {
            ActionManager.EditConnection(UIManager.FrmMain.CurrentConnection);
        }

        private void OnHomePage(object sender, EventArgs args)
        {
            ActionManager.ShowHome();
        }

        private void OnQuit(object sender, EventArgs args)
        {
            ActionManager.QuitApplication();
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            ActionManager.RefreshConnections();
        }

        private void OnRegisterProduct(object sender, EventArgs args)
        {
            ActionManager.RegisterVersion();
        }

        private void OnRename(object sender, EventArgs args)
        {
            ActionManager.RenameConnection(UIManager.FrmMain.CurrentConnection);
        }

        private void OnShowHelp(object sender, EventArgs args)
        {
            ActionManager.ShowHelp();
        }

        private void OnSystemSettings(object sender, EventArgs args)
        {
            ActionManager.DataSourceSystemSettings();
        }

        /// <summary>
        /// The sender must be a ToggleButton or the cast throws. Its Active value is taken as the
        /// state to apply: true opens the dashboard and false closes it.
        /// </summary>
        private void OnToggleDashboard(object sender, EventArgs args)
        {
            if (((ToggleButton)sender).Active)
            {
                EmbeddedViewManager.OpenDashboard();
            }
            else
            {
                EmbeddedViewManager.CloseDashboard();
            }
        }

        /// <summary>
        /// Follows the dashboard toggle's pattern, applied to the thumbnail overview.
        /// </summary>
        private void OnToggleThumbnails(object sender, EventArgs args)
        {
            if (((ToggleButton)sender).Active)
            {
                EmbeddedViewManager.OpenThumbnailOverview();
            }
            else
            {
                EmbeddedViewManager.CloseThumbnailOverview();
            }
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            UIManager.ShowPasswordGenerator();
        }

        private void OnApplicationLogs(object sender, EventArgs args)
        {
            ActionManager.ApplicationLogs();
        }

        private void OnVisitForum(object sender, EventArgs args)
        {
            ActionManager.ShowForum();
        }

        private void OnOpen(object sender, EventArgs args)
        {
            ActionManager.OpenConnection(UIManager.FrmMain.CurrentConnection);
        }

        private void OnOpenEmbedded(object sender, EventArgs args)
        {
            ActionManager.OpenConnection(UIManager.FrmMain.CurrentConnection, OpenConnectionMode.Embedded);
        }

        private void OnOpenFullscreen(object sender, EventArgs args)
        {
            ActionManager.OpenConnection(UIManager.FrmMain.CurrentConnection, OpenConnectionMode.Fullscreen);
        }

        /// <summary>
        /// The new window is created but not stored, so the menu keeps no reference to it.
        /// </summary>
        private void OnPreferences(object sender, EventArgs args)
        {
            new PreferencesWindow();
        }

        private void OnImport(object sender, EventArgs args)
        {
            SessionMenuManager.DoImport();
        }

        private void OnExportSelection(object sender, EventArgs args)
        {
            ActionManager.ExportConnection(UIManager.FrmMain.CurrentConnection);
        }

        /// <summary>
        /// Differs from OnExportSelection only by passing true to ExportConnection.
        /// </summary>
        private void OnExportSelectionXml(object sender, EventArgs args)
        {
            ActionManager.ExportConnection(UIManager.FrmMain.CurrentConnection, true);
        }

        /// <summary>
        /// Asks for confirmation first; declining returns without exporting anything.
        /// </summary>
        private void OnExportAll(object sender, EventArgs args)
        {
            if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExportAllEntries))
            {
                return;
            }

            ActionManager.ExportAllConnections();
        }

        /// <summary>
        /// Uses the same confirmation as OnExportAll, then passes true like the other Xml handler.
        /// </summary>
        private void OnExportAllXml(object sender, EventArgs args)
        {
            if (!UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToExportAllEntries))
            {
                return;
            }

            ActionManager.ExportAllConnections(true);
        }

        /// <summary>
        /// Depth-first walk. A child that is a container is descended into and then skipped by
        /// continue, so the ActionButton test runs only on children that are not containers.
        /// </summary>
        private void RefreshActionButtons(Connection connection, Container widget)
        {
            foreach (var current in widget.Children)
            {
                if (current is Container container)
                {
                    this.RefreshActionButtons(connection, container);
                    continue;
                }

                if (current is ActionButton actionButton)
                {
                    actionButton.SetControlState(connection);
                }
            }
        }

        /// <summary>
        /// Depth-first label rewrite in which every Label's text goes through StringUtils.TrimDots.
        /// A MenuButton's subtree is processed before its arrow is added, so the trim never sees
        /// the arrow text.
        /// </summary>
        private void PrepareWidgetLabels(Container widget)
        {
            foreach (var current in widget.Children)
            {
                if (current is Container container)
                {
                    this.PrepareWidgetLabels(container);

                    if (current is MenuButton menuButton)
                    {
                        this.AddArrowToWidgetLabels(menuButton);
                    }
                    continue;
                }

                if (current is Label label)
                {
                    label.Text = StringUtils.TrimDots(label.Text);
                }
            }
        }

        /// <summary>
        /// Appends the arrow to every Label anywhere under the given menu button, including nested
        /// containers. The text changes in place on every call.
        /// </summary>
        private void AddArrowToWidgetLabels(Container widget)
        {
            foreach (var current in widget.Children)
            {
                if (current is Container container)
                {
                    this.AddArrowToWidgetLabels(container);
                    continue;
                }

                if (current is Label label)
                {
                    label.Text += " ▼";
                }
            }
        }
    }
}

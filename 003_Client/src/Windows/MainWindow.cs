/*
 * Runs the application's main window. It packs the main menu into the header, hands the tab
 * notebook to EmbeddedViewManager, opens the dashboard, runs the registration and optional update
 * checks, registers itself as UIManager.FrmMain and then shows the vault tree. Three navigation
 * views (the vault tree, the personal vault tree and the opened sessions list) are created lazily
 * when first chosen and added to navigationStack under their type names. UIManager.ViewMode
 * records the visible view, and most tree queries, filtering and refreshes dispatch on it. The
 * search text lives in FilterManager, which also remembers the last applied filter for saving tree
 * state.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Menus;
using Client.Views.Navigation;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using System;
using System.Collections.Generic;
using GLib;

namespace Client.Windows
{
	public class MainWindow : Client.Windows.BaseWindow, ILinuxMainForm
	{
		[Builder.Object]
		private Button butMyVault;
		[Builder.Object]
		private Notebook tabContainer;
		[Builder.Object]
		private Box headerBox;
		[Builder.Object]
		private Gtk.Stack navigationStack;

		private NavigationConnectionTreeView connectionTreeView;
		private NavigationOpenedSessionsView openedSessionsView;
		private NavigationPersonalConnectionTreeView personalConnectionTreeView;

		public MainWindow() : this (BuilderHelper.CreateBuilder("Windows.MainWindow")) { }

		/// <summary>
		/// Created by the field initializer, before the constructor body packs it into headerBox.
		/// </summary>
		private readonly MainMenu mainMenu = new MainMenu();

		private MainWindow (Builder builder) : base (builder.GetRawOwnedObject ("MainWindow"))
		{
			builder.Autoconnect (this);

			BuilderHelper.Translate(this);

			this.headerBox.PackStart(this.mainMenu, false, true, 0);

			EmbeddedViewManager.TabContainer = this.tabContainer;
			EmbeddedViewManager.OpenDashboard();
			MainFormManager.CheckRegistration();

			// The update check runs only when checking at startup is on and auto update is not
			// disabled.
			if (OptionManager.Options.CheckForUpdateAtStartup && !OptionManager.Options.DisableAutoUpdate)
			{
				UpdateService.CheckForUpdateAsync(true, true);
			}

			UIManager.FrmMain = this;

			UIService.MainFormReady = true;

			// Opening the vault view here creates connectionTreeView, so members that use it
			// without a null check rely on construction having finished.
			OnNavVault();
		}

		public IForm ActiveMdiChild { get; }
		public bool IsMinimised { get; }
		public IEnumerable<IForm> MdiChildren { get; }
		/// <summary>
		/// Dispatches on ViewMode: in any mode other than the personal tree it reads the vault
		/// tree, and the null-conditional gives null while that view has not been created.
		/// </summary>
		public Connection CurrentConnection => UIManager.ViewMode == ViewMode.PersonalConnectionTree ? this.personalConnectionTreeView?.ConnectionTree.CurrentConnection : this.connectionTreeView?.ConnectionTree.CurrentConnection;
		public Connection[] CurrentConnections { get; }
		/// <summary>
		/// When the tree of the current vault does not exist yet, this returns an empty array instead of null.
		/// </summary>
		public Connection[] CurrentConnectionsWithGroups => (UIManager.ViewMode == ViewMode.PersonalConnectionTree ? this.personalConnectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups : this.connectionTreeView?.ConnectionTree.CurrentConnectionsWithGroups) ?? new Connection[0];
		public Connection CurrentConnectionWithGroup { get; }
		public Connection CurrentFocusedConnection { get; }
		public string CurrentGroup => UIManager.ViewMode == ViewMode.PersonalConnectionTree ? this.personalConnectionTreeView?.ConnectionTree.CurrentGroup : this.connectionTreeView?.ConnectionTree.CurrentGroup;
		public Connection CurrentGroupConnection => UIManager.ViewMode == ViewMode.PersonalConnectionTree ? this.personalConnectionTreeView?.ConnectionTree.CurrentGroupConnection : this.connectionTreeView?.ConnectionTree.CurrentGroupConnection;
		/// <summary>
		/// Comparing with true turns the null from a view not yet created into false.
		/// </summary>
		public bool IsConnectionRootSelected => UIManager.ViewMode == ViewMode.PersonalConnectionTree ? this.personalConnectionTreeView?.ConnectionTree.IsConnectionRootSelected == true : this.connectionTreeView?.ConnectionTree.IsConnectionRootSelected == true;
		public bool IsGroupSelected => UIManager.ViewMode == ViewMode.PersonalConnectionTree ? this.personalConnectionTreeView?.ConnectionTree.IsGroupSelected == true : this.connectionTreeView?.ConnectionTree.IsGroupSelected == true;
		public ConnectionRootType RootType { get; }
		public string FilterText => Filter;
		public ITreeConnectionSource CurrentAllConnectionTree { get; }
		public bool ExecutingFirstLoad { get; set; }
		public string Filter { get => FilterManager.Filter; set => FilterManager.Filter = value; }
		public ITreeConnectionSource TreeSource { get; }

		public void RefreshView(bool checkOnline) => this.RefreshViewBase(checkOnline);
		public void RefreshViewChangeRepository(bool checkOnline)
		{
			this.RefreshViewBase(checkOnline);
		}
		/// <summary>
		/// These members always use the vault tree, whatever ViewMode is.
		/// </summary>
		public void SaveTreeState() => this.connectionTreeView.ConnectionTree.SaveTreeState();
		public void SelectConnection(Connection connection, bool extendSelection) => this.connectionTreeView.ConnectionTree.SelectConnection(connection, extendSelection);
		public void SelectConnection(Connection connection) => this.SelectConnection(connection, false);
		/// <summary>
		/// A group is selected through the virtual connection that ConnectionManager returns for
		/// its name.
		/// </summary>
		public void SelectGroup(string group) => this.SelectConnection(ConnectionManager.GetVirtualGroupConnection(group));

		public void ApplyFilter()
		{
			// The tree state is saved only when no filter was applied before, or when smart auto
			// expand is off. Example: with the last filter empty, typing "a" saves the state,
			// filters the tree and records "a". Typing "ab" then saves nothing. Clearing the text
			// restores, in the vault tree, the state saved before "a".
			if (string.IsNullOrEmpty(FilterManager.LastAppliedFilter) || OptionManager.Options.DisableSmartAutoExpandFilter)
			{
				this.SaveTreeState();
			}

			// The opened sessions view has no case here, so in that mode only LastAppliedFilter is
			// updated.
			switch (UIManager.ViewMode)
			{
				case ViewMode.ConnectionTree:
					this.connectionTreeView.ConnectionTree.ApplyFilter();
					if (string.IsNullOrEmpty(Filter))
					{
						this.connectionTreeView.ConnectionTree.LoadTreeState();
					}
					break;
				case ViewMode.PersonalConnectionTree:
					this.personalConnectionTreeView.ConnectionTree.ApplyFilter();
					break;
			}

			FilterManager.LastAppliedFilter = Filter;
		}
		public void LoadAllConnectionView(bool saveState) => this.connectionTreeView.ConnectionTree.LoadConnectionList(ConnectionManager.Connections, saveState);
		public void RefreshAllConnectionView(bool saveState, bool checkOnline)
		{
			// The tree is reloaded only when RefreshConnections reports true, and connection
			// states are refreshed first.
			if (ConnectionManager.RefreshConnections())
			{
				ConnectionStateManager.RefreshConnectionStates();
				this.LoadAllConnectionView(saveState);
			}
		}

		public void RefreshDataSources()
		{
			this.connectionTreeView.RefreshDataSources();
			this.connectionTreeView.RefreshRepositories();
		}
		public void RefreshDashboard()
		{
			EmbeddedViewManager.RefreshDashboard();
		}
		public void RefreshRepositories() => this.connectionTreeView.RefreshRepositories();
		public void RefreshSelectedDataSource() => this.connectionTreeView.ChangeDatasource();

		public void SetControlStates()
		{
			this.mainMenu.SetControlStates(this.CurrentConnection);
			// The personal vault button shows only when a data source is set and private
			// connections are supported.
			this.butMyVault.Visible = DataSourceManager.DataSource != null && PrivateConnectionManager.IsSupported;
		}
		public void UpdateConnectedConnection (Guid id, string groupName, string remoteAppName)
		{
			// The vault tree is updated in every mode; then the shown view is refreshed if it is
			// the sessions list or the personal tree.
			this.connectionTreeView.ConnectionTree.UpdateConnectedConnection(id, groupName, remoteAppName);
			this.RefreshOtherViews();
		}
		public void UpdateDisconnectedConnection(Guid id, string groupName, string remoteAppName)
		{
			this.connectionTreeView.ConnectionTree.UpdateDisconnectedConnection(id, groupName, remoteAppName);
			this.RefreshOtherViews();
		}

		protected void RefreshOtherViews()
		{
			switch (UIManager.ViewMode)
			{
				case ViewMode.OpenedConnectionSessions:
					this.RefreshOpenedConnectionView(true);
					break;

				case ViewMode.PersonalConnectionTree:
					this.personalConnectionTreeView.LoadPersonalConnections();
					break;
			}
		}


		/// <summary>
		/// ConnectBefore runs this ahead of the default handler; only button 3, the right mouse
		/// button, opens the embedded menu.
		/// </summary>
		[GLib.ConnectBefore]
		private void OnTabClicked(object sender, ButtonPressEventArgs args)
		{
			if (args.Event.Button != 3)
				return;

			EmbeddedViewManager.OpenEmbeddedMenu();
		}

		private void OnNavOpenedSessions(object sender, EventArgs args)
		{
			// Radio buttons in a group also report a change when they are turned off, so only a
			// sender that is now active goes on.
			if (!(sender is RadioButton button) || !button.Active)
				return;

			this.OnNavOpenedSessions();
		}

		private void OnNavOpenedSessions()
		{
			// Created, added to the stack under its type name and loaded only on the first visit;
			// later visits just show it and refresh the sessions.
			if (this.openedSessionsView == null)
			{
				this.openedSessionsView = new NavigationOpenedSessionsView();
				this.navigationStack.AddNamed(this.openedSessionsView, this.openedSessionsView.GetType().ToString());
				this.RefreshOpenedConnectionView(true);
			}

			this.navigationStack.SetVisibleChildFull(this.openedSessionsView.GetType().ToString(), StackTransitionType.None);
			UIManager.ViewMode = ViewMode.OpenedConnectionSessions;
			this.openedSessionsView.RefreshOpenedSessions();
		}

		private void OnNavPersonalVault(object sender, EventArgs args)
		{
			if (!(sender is RadioButton button) || !button.Active)
				return;

			this.OnNavPersonalVault();
		}

		private void OnNavPersonalVault()
		{
			// Created and loaded on the first visit only; after that, its content is renewed by
			// RefreshOtherViews and RefreshViewBase.
			if (this.personalConnectionTreeView == null)
			{
				this.personalConnectionTreeView = new NavigationPersonalConnectionTreeView();
				this.navigationStack.AddNamed(this.personalConnectionTreeView, this.personalConnectionTreeView.GetType().ToString());
				this.personalConnectionTreeView.LoadPersonalConnections();
			}

			this.navigationStack.SetVisibleChildFull(this.personalConnectionTreeView.GetType().ToString(), StackTransitionType.None);
			UIManager.ViewMode = ViewMode.PersonalConnectionTree;
		}

		private void OnNavVault(object sender, EventArgs args)
		{
			if (!(sender is RadioButton button) || !button.Active)
				return;

			this.OnNavVault();
		}

		private void OnNavVault()
		{
			// Unlike the other two views, nothing is loaded here when the view is created.
			if (this.connectionTreeView == null)
			{
				this.connectionTreeView = new NavigationConnectionTreeView();
				this.navigationStack.AddNamed(this.connectionTreeView, this.connectionTreeView.GetType().ToString());
			}

			this.navigationStack.SetVisibleChildFull(this.connectionTreeView.GetType().ToString(), StackTransitionType.None);
			UIManager.ViewMode = ViewMode.ConnectionTree;
		}

		private void OnSearchChanged(object sender, EventArgs args)
		{
			if (!(sender is SearchEntry entry))
				return;

			// Every text change sets the filter and applies it at once.
			this.Filter = entry.Text;
			this.ApplyFilter();
		}

		private void RefreshOpenedConnectionView (bool? autoRefresh)
		{
			// A null argument only refreshes the list. Otherwise connections are refreshed,
			// AutoRefresh is off while the list refreshes, and then it is set to the given value.
			if (autoRefresh == null)
			{
				this.openedSessionsView.RefreshOpenedSessions();
				return;
			}

			ConnectionManager.RefreshConnections();
			this.openedSessionsView.AutoRefresh = false;
			this.openedSessionsView.RefreshOpenedSessions();
			this.openedSessionsView.AutoRefresh = autoRefresh.Value;
		}

		private void RefreshViewBase(bool checkOnline)
		{
			// Exceptions from a refresh are written to the console rather than thrown, and the
			// finally block updates control states either way.
			try
			{
				switch (UIManager.ViewMode)
				{
					case ViewMode.ConnectionTree:
						this.RefreshAllConnectionView(true, checkOnline);
						break;

					case ViewMode.PersonalConnectionTree:
						this.personalConnectionTreeView.LoadPersonalConnections();
						break;
					
					case ViewMode.OpenedConnectionSessions:
						this.openedSessionsView.RefreshOpenedSessions();
						break;
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex);
			}
			finally
			{
				this.SetControlStates();
			}
		}

		private void OnTabChanged(object sender, SwitchPageArgs args)
		{
			// Nothing happens when the option is off, when the current connection is already
			// focused, or when the new page holds no embedded connection. Otherwise the tab's
			// connection is selected in the vault tree, extending the selection.
			if (!OptionManager.Options.AutoFocusItemOnTabSelect)
				return;

			if (EmbeddedViewManager.IsConnectionFocused(this.CurrentConnection))
				return;

			if (!(this.tabContainer.CurrentPageWidget is IFormConnectionContainer container))
				return;

			var connection = container.EmbeddedView.Connection;
			this.connectionTreeView.ConnectionTree.SelectConnection(connection, true);
		}

		private void Window_DeleteEvent(object sender, DeleteEventArgs a)
		{
			// RetVal true cancels the close when QuitApplication returns false, so the window
			// stays open.
			if (!ActionManager.QuitApplication())
				a.RetVal = true;
		}
	}
}

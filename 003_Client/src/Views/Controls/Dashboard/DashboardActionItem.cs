/*
 * Builds the dashboard's set of action tiles and routes their clicks to ActionManager.
 * DashboardActionList creates one DashboardActionItem per allowed action type, in the list's
 * order, and wires each tile's click to a handler that passes the current Connection. The tiles
 * are laid out at most three per line. Callers set Connection and then call RefreshActionButtons
 * so each tile updates its state for that connection. DashboardActionItem is a builder-loaded
 * button that exposes its image, title and click event.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Client.Enums;
using Client.Helpers;
using Action = System.Action;

namespace Client.Views.Controls.Dashboard
{
	public class DashboardActionList : FlowBox
	{
		private readonly DashboardActionItem closeSession;
		private readonly DashboardActionItem editSession;
		private readonly DashboardActionItem openSession;
		private readonly DashboardActionItem addDataEntry;
		private readonly DashboardActionItem addEntry;
		private readonly DashboardActionItem addSession;
		private readonly DashboardActionItem addFolder;
		private readonly DashboardActionItem addCredential;
		private readonly DashboardActionItem adminSettings;

		/// <summary>
		/// allowedActions is stored and walked once here, so changing the list afterwards adds or
		/// removes no tiles. A type with no case adds nothing. A type listed twice adds two tiles,
		/// and the field keeps only the later one.
		/// </summary>
		public DashboardActionList(List<DashboardActionType> allowedActions)
		{
			Valign = Align.Start;
			Orientation = Orientation.Horizontal;
			// With all nine types allowed, this gives three rows of three tiles.
			MaxChildrenPerLine = 3;
			AllowedActions = allowedActions;

			foreach (var type in AllowedActions)
			{
				switch (type)
				{
					case DashboardActionType.OPEN_SESSION:
						openSession = new DashboardActionItem
							{
								Title = UIResources.mnuOpenConnection,
								Image = ImageResources.RibbonConnectLarge,
								ActionState = ActionStateManager.OpenSessionState
							};
						openSession.OnClicked += OnOpen;
						Add(openSession);
						break;

					case DashboardActionType.CLOSE_SESSION:
						closeSession = new DashboardActionItem
							{
								Title = UIResources.mnuClose,
								Image = ImageResources.RibbonDisconnectLarge,
								ActionState = ActionStateManager.CloseSessionState
							};
						closeSession.OnClicked += OnClose;
						Add(closeSession);
						break;

					case DashboardActionType.EDIT_SESSION:
						editSession = new DashboardActionItem
							{
								Title = UIResources.mnuEditConnection,
								Image = ImageResources.RibbonEditLarge,
								ActionState = ActionStateManager.EditConnetionState
							};
						editSession.OnClicked += OnEdit;
						Add(editSession);
						break;

					case DashboardActionType.ADD_ENTRY:
						addEntry = new DashboardActionItem
							{
								Title = UIResources.mnuAddEntry,
								Image = ImageResources.RibbonAddLarge,
								ActionState = ActionStateManager.AddEntryState,
							};
						addEntry.OnClicked += OnAddEntry;
						Add(addEntry);
						break;

					case DashboardActionType.ADD_SESSION:
						addSession = new DashboardActionItem
							{
								Title = UIResources.mnuAddConnection,
								Image = ImageResources.RibbonSessionLarge,
								ActionState = ActionStateManager.AddSessionState,
							};
						addSession.OnClicked += OnAddSession;
						Add(addSession);
						break;

					case DashboardActionType.ADD_FOLDER:
						addFolder = new DashboardActionItem
							{
								Title = UIResources.mnuAddGroup,
								Image = ImageResources.RibbonGroupLarge,
								ActionState = ActionStateManager.AddFolderState,
							};
						addFolder.OnClicked += OnAddFolder;
						Add(addFolder);
						break;

					case DashboardActionType.ADD_CREDENTIALS:
						addCredential = new DashboardActionItem
							{
								Title = UIResources.mnuAddCredential,
								Image = ImageResources.RibbonCredentialsLarge,
								ActionState = ActionStateManager.AddCredentialState,
							};
						addCredential.OnClicked += OnAddCredential;
						Add(addCredential);
						break;

					case DashboardActionType.ADD_DATA_ENTRY:
						addDataEntry = new DashboardActionItem
							{
								Title = UIResources.mnuAddDataEntry,
								Image = ImageResources.RibbonDataEntryLarge,
								ActionState = ActionStateManager.AddDataEntryState,
							};
						addDataEntry.OnClicked += OnAddDataEntry;
						Add(addDataEntry);
						break;

					case DashboardActionType.ADMIN_SYSTEM_SETTINGS:
						// This title alone goes through TrimDots before it is displayed.
						adminSettings = new DashboardActionItem
							{
								Title = UIResources.mnuDatabaseSettings.TrimDots(),
								Image = ImageResources.RibbonDataSourceSettingsLarge,
								ActionState = ActionStateManager.DatabaseSettingsState,
							};
						adminSettings.OnClicked += OnSystemSettings;
						Add(adminSettings);
						break;
				}
			}

			// This runs while Connection is still unset, so each tile's first state is computed
			// for a null connection.
			RefreshActionButtons();
		}

		/// <summary>
		/// Setting this does not reach the tiles on its own; RefreshActionButtons must be called
		/// afterwards for the tiles to reflect the new value.
		/// </summary>
		public Connection Connection { get; set;}
		private List<DashboardActionType> AllowedActions { get; }

		public void RefreshActionButtons()
		{
			// The as-cast skips any child that is not a DashboardActionItem.
			Children.ForEach(widget => (widget as DashboardActionItem)?.SetControlState(Connection));
		}

		private void OnClose(object sender, EventArgs args)
		{
			ActionManager.CloseConnection(Connection);
		}

		private void OnEdit(object sender, EventArgs args)
		{
			ActionManager.EditConnection(Connection);
		}

		private void OnOpen(object sender, EventArgs args)
		{
			ActionManager.OpenConnection(Connection);
		}

		/// <summary>
		/// The add handlers pass true as a second argument. Open, edit and close pass only the
		/// connection, and the system settings handler passes nothing.
		/// </summary>
		private void OnAddEntry(object sender, EventArgs args)
		{
			ActionManager.AddEntry(Connection, true);
		}

		private void OnAddSession(object sender, EventArgs args)
		{
			ActionManager.AddConnection(Connection, true);
		}

		private void OnAddFolder(object sender, EventArgs args)
		{
			ActionManager.AddGroup(Connection, true);
		}

		private void OnAddCredential(object sender, EventArgs args)
		{
			ActionManager.AddCredential(Connection, true);
		}

		private void OnAddDataEntry(object sender, EventArgs args)
		{
			ActionManager.AddDataEntry(Connection, true);
		}

		private void OnSystemSettings(object sender, EventArgs args)
		{
			ActionManager.DataSourceSystemSettings();
		}
	}

	/// <summary>
	/// A single dashboard tile loaded from its builder resource. ActionState and SetControlState
	/// come from ActionButton, and the list sets both.
	/// </summary>
	public class DashboardActionItem : ActionButton
	{
		[Builder.Object] private readonly Button button;
		[Builder.Object] private readonly Image imgConnection;
		[Builder.Object] private readonly Label lblTitle;

		public DashboardActionItem() : this(BuilderHelper.CreateBuilder("Views.Controls.Dashboard.DashboardActionItem"))
		{
		}

		/// <summary>
		/// Autoconnect fills the three [Builder.Object] fields, so the properties below only work
		/// after it has run.
		/// </summary>
		private DashboardActionItem(Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
		}

		/// <summary>
		/// Subscriptions are forwarded straight to the inner button's Clicked event, so a handler
		/// receives that button as its sender, not this item.
		/// </summary>
		public event EventHandler OnClicked
		{
			add => button.Clicked += value;
			remove => button.Clicked -= value;
		}

		public Pixbuf Image
		{
			get => imgConnection.Pixbuf;
			set => imgConnection.Pixbuf = value;
		}

		public string Title
		{
			get => lblTitle.Text;
			set => lblTitle.Text = value;
		}
	}
}

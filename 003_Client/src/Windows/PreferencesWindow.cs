/*
 * Shows a modal check box for each boolean option and an entry for the update address, all filled
 * from OptionManager.Options when the window is built. Nothing is written until the Save response.
 * OnResponse then copies every control back onto the same Options object, saves it, and reloads
 * and refreshes the main window's tree. Every response, Save or not, ends with the window
 * disposing itself.
 */
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// The options the program reads, shown when the window is made; Save writes them.
	/// </summary>
	public class PreferencesWindow : Dialog
	{
		/// <summary>
		/// Captured once at construction; OnResponse writes the controls back onto this same
		/// reference.
		/// </summary>
		private readonly Options options = OptionManager.Options;
		private readonly CheckButton chkConfirmExit;
		private readonly CheckButton chkCheckOpened;
		private readonly CheckButton chkCheckCheckedOut;
		private readonly CheckButton chkReOpenLast;
		private readonly CheckButton chkCheckForUpdate;
		private readonly CheckButton chkAutoFocusTab;
		private readonly CheckButton chkAutoFocusItem;
		private readonly CheckButton chkAutoCloseTab;
		private readonly CheckButton chkSubConnections;
		private readonly CheckButton chkGroupLast;
		private readonly CheckButton chkRefreshBeforeEdit;
		private readonly CheckButton chkRdpLogOff;
		private readonly CheckButton chkFavoritesOnly;
		private readonly CheckButton chkNoSmartExpand;
		/// <summary>
		/// A null UpdateUrl is shown as an empty field.
		/// </summary>
		private readonly Entry txtUpdateUrl;

		public PreferencesWindow() : base("Preferences", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			Box box = new Box(Orientation.Vertical, 4) { BorderWidth = 12 };
			this.chkConfirmExit = Add(box, "Confirm on exit", this.options.ConfirmExit);
			this.chkCheckOpened = Add(box, "Warn about opened sessions on exit", this.options.CheckOpenedConnectionOnClose);
			this.chkCheckCheckedOut = Add(box, "Warn about checked-out entries on exit", this.options.CheckCheckedOutConnectionOnClose);
			this.chkReOpenLast = Add(box, "Reopen the last data source", this.options.ReOpenLastDatasource);
			this.chkCheckForUpdate = Add(box, "Check for updates at startup", this.options.CheckForUpdateAtStartup);
			this.chkAutoFocusTab = Add(box, "Focus the tab of the selected entry", this.options.AutoFocusTabOnItemSelect);
			this.chkAutoFocusItem = Add(box, "Select the entry of the focused tab", this.options.AutoFocusItemOnTabSelect);
			this.chkAutoCloseTab = Add(box, "Close the tab when a session disconnects", this.options.AutoCloseTabOnDisconnect);
			this.chkSubConnections = Add(box, "Show sub-entries in the tree", this.options.LoadSubConnectionInTreeView);
			this.chkGroupLast = Add(box, "Show folders after entries", this.options.ShowTreeViewGroupLast);
			this.chkRefreshBeforeEdit = Add(box, "Refresh an entry before editing it", this.options.RefreshBeforeEdit);
			this.chkRdpLogOff = Add(box, "Log off RDP sessions when disconnecting", this.options.RDPLogOffWhenDisconnecting);
			this.chkFavoritesOnly = Add(box, "Search only the favorites", this.options.IncludeOnlyFavoriteOnlyInFilter);
			this.chkNoSmartExpand = Add(box, "Disable smart folder expansion when searching", this.options.DisableSmartAutoExpandFilter);
			box.PackStart(new Label("Update manifest address") { Xalign = 0 }, false, false, 0);
			this.txtUpdateUrl = new Entry { Text = this.options.UpdateUrl ?? string.Empty, WidthChars = 50 };
			box.PackStart(this.txtUpdateUrl, false, false, 0);
			this.ContentArea.PackStart(box, true, true, 0);
			this.AddButton("Cancel", ResponseType.Cancel);
			this.AddButton("Save", ResponseType.Accept);
			// The window handles its own response instead of leaving it to the caller of Run, so
			// closing it also passes through OnResponse.
			this.Response += this.OnResponse;
			this.ShowAll();
		}

		/// <summary>
		/// Controls are packed in call order, so the order of calls in the constructor is the order
		/// on screen.
		/// </summary>
		private static CheckButton Add(Box box, string label, bool active)
		{
			CheckButton check = new CheckButton(label) { Active = active };
			box.PackStart(check, false, false, 0);
			return check;
		}

		private void OnResponse(object sender, ResponseArgs args)
		{
			// Only Save answers Accept; Cancel and closing the window go straight to Dispose with
			// the options unchanged.
			if (args.ResponseId == ResponseType.Accept)
			{
				this.options.ConfirmExit = this.chkConfirmExit.Active;
				this.options.CheckOpenedConnectionOnClose = this.chkCheckOpened.Active;
				this.options.CheckCheckedOutConnectionOnClose = this.chkCheckCheckedOut.Active;
				this.options.ReOpenLastDatasource = this.chkReOpenLast.Active;
				this.options.CheckForUpdateAtStartup = this.chkCheckForUpdate.Active;
				this.options.AutoFocusTabOnItemSelect = this.chkAutoFocusTab.Active;
				this.options.AutoFocusItemOnTabSelect = this.chkAutoFocusItem.Active;
				this.options.AutoCloseTabOnDisconnect = this.chkAutoCloseTab.Active;
				this.options.LoadSubConnectionInTreeView = this.chkSubConnections.Active;
				this.options.ShowTreeViewGroupLast = this.chkGroupLast.Active;
				this.options.RefreshBeforeEdit = this.chkRefreshBeforeEdit.Active;
				this.options.RDPLogOffWhenDisconnecting = this.chkRdpLogOff.Active;
				this.options.IncludeOnlyFavoriteOnlyInFilter = this.chkFavoritesOnly.Active;
				this.options.DisableSmartAutoExpandFilter = this.chkNoSmartExpand.Active;
				// Stored trimmed; an empty field stores an empty string, not null.
				this.options.UpdateUrl = this.txtUpdateUrl.Text.Trim();
				// Called after every field is assigned, so all the values above are included in
				// what is saved.
				OptionManager.SaveOptions(false);
				// The tree is loaded again, as its order and sub-entries follow the options.
				UIManager.FrmMain?.LoadAllConnectionView(true);
				// With no main window, both view calls are skipped and only the saved options
				// change.
				UIManager.FrmMain?.RefreshView(false);
			}
			// Dispose, not Destroy: the window was made in code (see UIManager).
			this.Dispose();
		}
	}
}

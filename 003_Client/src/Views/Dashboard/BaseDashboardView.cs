/*
 * Dashboard pages shown for the selected item: a vertical box with a title, a details line and a
 * DashboardActionList of action buttons. Each subclass fixes its name and action set and may
 * override GetDetails. Callers load the text with LoadConnectionOverview and update the buttons
 * with SetControlState.
 */
using System.Collections.Generic;
using Client.Enums;
using Client.Views.Controls.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Dashboard
{
	/// <summary>
	/// A dashboard page: a title and description of the selection over a grid of action buttons.
	/// </summary>
	public abstract class BaseDashboardView : Box
	{
		private readonly Label lblTitle = new Label { Xalign = 0 };
		private readonly Label lblDetails = new Label { Xalign = 0, Wrap = true };
		private readonly DashboardActionList actionList;

		protected BaseDashboardView(string dashboardName, params DashboardActionType[] actions) : base(Orientation.Vertical, 12)
		{
			this.DashboardName = dashboardName;
			this.BorderWidth = 24;
			this.actionList = new DashboardActionList(new List<DashboardActionType>(actions));
			this.PackStart(this.lblTitle, false, false, 0);
			this.PackStart(this.lblDetails, false, false, 0);
			this.PackStart(this.actionList, false, false, 0);
			this.ShowAll();
		}

		public string DashboardName { get; }

		public virtual void LoadConnectionOverview(Connection connection)
		{
			// The name is escaped before going into the markup, so a name like A<B> shows exactly
			// as typed. A null connection gives an empty title.
			this.lblTitle.Markup = "<big><b>" + GLib.Markup.EscapeText(connection?.Name ?? string.Empty) + "</b></big>";
			this.lblDetails.Text = this.GetDetails(connection) ?? string.Empty;
		}

		public void SetControlState(Connection connection)
		{
			// The connection is set before the refresh so that the buttons are worked out for the
			// new selection.
			this.actionList.Connection = connection;
			this.actionList.RefreshActionButtons();
		}

		/// <summary>
		/// The base handles a null connection, but the overrides below read its members directly
		/// and need one.
		/// </summary>
		protected virtual string GetDetails(Connection connection) => connection?.Description;
	}

	public class DashboardRootView : BaseDashboardView
	{
		public DashboardRootView() : base("root", DashboardActionType.ADD_SESSION, DashboardActionType.ADD_FOLDER, DashboardActionType.ADD_CREDENTIALS, DashboardActionType.ADD_DATA_ENTRY, DashboardActionType.ADMIN_SYSTEM_SETTINGS)
		{
		}

		public override void LoadConnectionOverview(Connection connection)
		{
			// Ignores the argument and always shows the root connection.
			base.LoadConnectionOverview(Daldevel.RemoteDesktopManager.Kernel.RootConnectionService.RootConnection);
		}
	}

	public class DashboardConnectionView : BaseDashboardView
	{
		public DashboardConnectionView() : base("connection", DashboardActionType.OPEN_SESSION, DashboardActionType.CLOSE_SESSION, DashboardActionType.EDIT_SESSION, DashboardActionType.ADD_ENTRY)
		{
		}

		protected override string GetDetails(Connection connection)
		{
			// For the Mac type the host comes from the VNC settings. With a descriptor named RDP
			// and host srv1, this gives RDP: srv1 with the description on the next line. A missing
			// descriptor leaves the part before the colon empty.
			string host = connection.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.Mac ? connection.VNC.Host : connection.Host;
			return $"{Daldevel.RemoteDesktopManager.Managers.ConnectionTypeManager.GetDescriptor(connection)?.Name}: {host}\n{connection.Description}";
		}
	}

	public class DashboardCredentialView : BaseDashboardView
	{
		public DashboardCredentialView() : base("credential", DashboardActionType.EDIT_SESSION)
		{
		}

		/// <summary>
		/// Shows only the user name from the entry's Credentials part.
		/// </summary>
		protected override string GetDetails(Connection connection) => connection.Credentials.UserName;
	}

	public class DashboardDataEntryView : BaseDashboardView
	{
		public DashboardDataEntryView() : base("dataentry", DashboardActionType.EDIT_SESSION)
		{
		}
	}

	public class DashboardGroupView : BaseDashboardView
	{
		public DashboardGroupView() : base("group", DashboardActionType.EDIT_SESSION, DashboardActionType.ADD_SESSION, DashboardActionType.ADD_FOLDER, DashboardActionType.ADD_CREDENTIALS, DashboardActionType.ADD_DATA_ENTRY)
		{
		}

		protected override string GetDetails(Connection connection) => connection.Group;
	}

	public class DashboardUnsupportedConnectionView : BaseDashboardView
	{
		/// <summary>
		/// No actions, and fixed details text in place of the description.
		/// </summary>
		public DashboardUnsupportedConnectionView() : base("unsupported")
		{
		}

		protected override string GetDetails(Connection connection) => "This kind of entry is not supported on this platform.";
	}
}

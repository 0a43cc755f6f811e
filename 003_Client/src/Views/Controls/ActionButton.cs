using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Controls
{
	/// <summary>
	/// A command widget of a menu or dashboard whose visibility and sensitivity follow an
	/// ActionState.
	/// </summary>
	public class ActionButton : Widget
	{
		public ActionButton(IntPtr raw) : base(raw)
		{
		}

		public ActionState ActionState { get; set; }

		public void SetControlState(Connection connection)
		{
			if (this.ActionState?.IsVisible != null)
			{
				this.Visible = this.ActionState.IsVisible(connection);
			}
			if (this.ActionState?.IsSensitive != null)
			{
				this.Sensitive = this.ActionState.IsSensitive(connection);
			}
		}
	}
}

using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// When a command is shown and when it can be used, for the selected entry (which may be
	/// null). A missing rule leaves the widget as it is.
	/// </summary>
	public class ActionState
	{
		public Func<Connection, bool> IsVisible { get; set; }

		public Func<Connection, bool> IsSensitive { get; set; }
	}
}

/*
 * Settings page that edits an entry's description and its clipboard switch, with rows added
 * through the SettingsGrid helpers.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
	/// <summary>
	/// Advanced page of any entry: its description and whether its credentials may be copied.
	/// </summary>
	public class ConnectionAdvancedSettingsView : SettingsGrid, ISettingPage
	{
		private readonly Entry txtDescription;
		private readonly CheckButton chkAllowClipboard;

		public ConnectionAdvancedSettingsView(Connection connection) : base(connection)
		{
			this.txtDescription = this.AddEntry("Description", connection.Description);
			this.chkAllowClipboard = new CheckButton("Allow copying the credentials") { Active = connection.AllowClipboard };
			// The switch gets a row with an empty label.
			this.AddRow(string.Empty, this.chkAllowClipboard);
			this.ShowAll();
		}

		public bool Save()
		{
			// Writes straight into the connection and always reports success, since there is
			// nothing to validate.
			this.Connection.Description = this.txtDescription.Text;
			this.Connection.AllowClipboard = this.chkAllowClipboard.Active;
			return true;
		}
	}
}

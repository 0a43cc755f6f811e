/*
 * Settings page for a data entry's name, folder and the credential fields of its kind. The
 * constructor and Save both switch on DataEntry.ConnectionType, and only the fields of the
 * matching case are created. So each Save case may read only the entries its constructor case
 * made.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.DataEntrySettings
{
	/// <summary>
	/// General page of a data entry: the fields of its kind.
	/// </summary>
	public class DataEntryGeneralSettingsView : SettingsGrid, ISettingPage
	{
		private readonly Gtk.Entry txtName;
		private readonly Gtk.Entry txtFolder;
		private readonly Gtk.Entry txtUrl;
		private readonly Gtk.Entry txtUserName;
		private readonly Gtk.Entry txtPassword;

		public DataEntryGeneralSettingsView(Connection connection, string group) : base(connection)
		{
			DataEntryConnection entry = connection.DataEntry;
			this.txtName = this.AddEntry("Name", connection.Name);
			this.txtFolder = this.AddEntry("Folder", group);
			// Website gets URL, user name and password, and InternetServer reuses the user name
			// field for the email. Wifi has only a password, and other kinds use the generic user
			// name and password. txtUrl and txtUserName stay null wherever their case does not
			// create them.
			switch (entry.ConnectionType)
			{
				case DataEntryConnectionType.Website:
					this.txtUrl = this.AddEntry("URL", entry.Url);
					this.txtUserName = this.AddEntry("User name", entry.WebUserName);
					this.txtPassword = this.AddEntry("Password", entry.WebPassword, true);
					break;
				case DataEntryConnectionType.InternetServer:
					this.txtUserName = this.AddEntry("Email", entry.Email);
					this.txtPassword = this.AddEntry("Password", entry.EmailIMAPPassword, true);
					break;
				case DataEntryConnectionType.Wifi:
					this.txtPassword = this.AddEntry("Password", entry.WifiWirelessNetworkPassword, true);
					break;
				default:
					this.txtUserName = this.AddEntry("User name", entry.UserName);
					this.txtPassword = this.AddEntry("Password", entry.Password, true);
					break;
			}
			this.ShowAll();
		}

		public bool Save()
		{
			// A rejected name stops the save before any field is written.
			if (!CheckName(this.txtName))
			{
				return false;
			}
			DataEntryConnection entry = this.Connection.DataEntry;
			this.Connection.Name = this.txtName.Text.Trim();
			this.Connection.Group = FolderPath(this.txtFolder.Text);
			// Must list the same cases as the constructor, or a case would read a field that was
			// never created.
			switch (entry.ConnectionType)
			{
				case DataEntryConnectionType.Website:
					entry.Url = this.txtUrl.Text;
					entry.WebUserName = this.txtUserName.Text;
					entry.WebPassword = this.txtPassword.Text;
					break;
				case DataEntryConnectionType.InternetServer:
					entry.Email = this.txtUserName.Text;
					entry.EmailIMAPPassword = this.txtPassword.Text;
					break;
				case DataEntryConnectionType.Wifi:
					entry.WifiWirelessNetworkPassword = this.txtPassword.Text;
					break;
				default:
					entry.UserName = this.txtUserName.Text;
					entry.Password = this.txtPassword.Text;
					break;
			}
			return true;
		}
	}
}

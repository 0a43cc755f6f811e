/*
 * Settings page for a credential entry: the entry's name and folder, and the user name, domain and
 * password stored in its Credentials part.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.CredentialSettings
{
	/// <summary>
	/// General page of a credential entry.
	/// </summary>
	public class CredentialGeneralSettingsView : SettingsGrid, ISettingPage
	{
		private readonly Gtk.Entry txtName;
		private readonly Gtk.Entry txtFolder;
		private readonly Gtk.Entry txtUserName;
		private readonly Gtk.Entry txtDomain;
		private readonly Gtk.Entry txtPassword;

		public CredentialGeneralSettingsView(Connection connection, string group) : base(connection)
		{
			this.txtName = this.AddEntry("Name", connection.Name);
			this.txtFolder = this.AddEntry("Folder", group);
			this.txtUserName = this.AddEntry("User name", connection.Credentials.UserName);
			this.txtDomain = this.AddEntry("Domain", connection.Credentials.Domain);
			this.txtPassword = this.AddEntry("Password", connection.Credentials.Password, true);
			this.ShowAll();
		}

		public bool Save()
		{
			// Nothing is written when CheckName rejects the name. Otherwise the name is trimmed,
			// the folder goes through FolderPath, and the credential fields are kept as typed.
			if (!CheckName(this.txtName))
			{
				return false;
			}
			this.Connection.Name = this.txtName.Text.Trim();
			this.Connection.Group = FolderPath(this.txtFolder.Text);
			this.Connection.Credentials.UserName = this.txtUserName.Text;
			this.Connection.Credentials.Domain = this.txtDomain.Text;
			this.Connection.Credentials.Password = this.txtPassword.Text;
			return true;
		}
	}
}

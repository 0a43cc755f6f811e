/*
 * Settings page for a private key credential, editing the key file name and the override user name
 * and password kept in the entry's Credentials part.
 */
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.CredentialSettings
{
	/// <summary>
	/// Page of a private key credential: the key file, and the user name and password that go
	/// with it.
	/// </summary>
	[EditorForTypeDescriptor(typeof(PrivateKeyCredentialResolverConnectionTypeDescriptor))]
	public class PrivateKeyCredentialSettingsView : SettingsGrid, ISettingPage
	{
		private readonly Gtk.Entry txtPrivateKeyFileName;
		private readonly Gtk.Entry txtUserName;
		private readonly Gtk.Entry txtPassword;

		public PrivateKeyCredentialSettingsView(Connection connection) : base(connection)
		{
			CredentialsConnection credentials = connection.Credentials;
			this.txtPrivateKeyFileName = this.AddEntry("Private key file", credentials.PrivateKeyFileName);
			this.txtUserName = this.AddEntry("Override user name", credentials.PrivateKeyOverrideUsername);
			// The override password row is added with true, as the password rows of the other
			// pages are.
			this.txtPassword = this.AddEntry("Override password", credentials.PrivateKeyOverridePassword, true);
			this.ShowAll();
		}

		public bool Save()
		{
			CredentialsConnection credentials = this.Connection.Credentials;
			// Only the file name is trimmed; the overrides are stored as typed. The page has no
			// name check, so it always accepts its values.
			credentials.PrivateKeyFileName = this.txtPrivateKeyFileName.Text.Trim();
			credentials.PrivateKeyOverrideUsername = this.txtUserName.Text;
			credentials.PrivateKeyOverridePassword = this.txtPassword.Text;
			return true;
		}
	}
}

/*
 * Settings page for a session's name, folder, address and credentials. For the Mac type, every
 * address and credential field is read from and written to the VNC settings instead of the host
 * ones. The credential combo lists the credential and credential data entries after a first (Typed
 * below) item. Save indexes the snapshot kept in credentials, so combo positions and array
 * positions are always one apart.
 */
using System.Linq;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
	/// <summary>
	/// General page of a session: where it connects, and with which credentials, typed here or
	/// taken from a credential entry.
	/// </summary>
	public class ConnectionGeneralSettingsView : SettingsGrid, ISettingPage
	{
		private readonly Entry txtName;
		private readonly Entry txtFolder;
		private readonly Entry txtHost;
		private readonly SpinButton spinPort;
		private readonly Entry txtUserName;
		private readonly Entry txtDomain;
		private readonly Entry txtPassword;
		private readonly ComboBoxText cbCredential;
		private readonly Connection[] credentials;

		public ConnectionGeneralSettingsView(Connection connection, string group) : base(connection)
		{
			bool vnc = connection.ConnectionType == ConnectionType.Mac;
			this.txtName = this.AddEntry("Name", connection.Name);
			this.txtFolder = this.AddEntry("Folder", group);
			this.txtHost = this.AddEntry("Host", vnc ? connection.VNC.Host : connection.Host);
			// Ports range from 0 to 65535, and the label gives 0 as the default port.
			this.spinPort = new SpinButton(0, 65535, 1) { Value = vnc ? connection.VNC.Port : connection.HostPort };
			this.AddRow("Port (0 = default)", this.spinPort);
			this.cbCredential = new ComboBoxText();
			this.cbCredential.AppendText("(Typed below)");
			this.credentials = ConnectionManager.CredentialsAndCredentialDataEntries;
			foreach (Connection credential in this.credentials)
			{
				this.cbCredential.AppendText(credential.Name);
			}
			int index = System.Array.FindIndex(this.credentials, c => c.ID.ToString() == connection.CredentialConnectionID);
			// FindIndex gives -1 when no entry's ID matches, so Active becomes 0, the typed
			// credentials. A match at array position 2 selects combo item 3.
			this.cbCredential.Active = index + 1;
			this.AddRow("Credentials", this.cbCredential);
			this.txtUserName = this.AddEntry("User name", vnc ? connection.VNC.MsUser : connection.HostUserName);
			this.txtDomain = this.AddEntry("Domain", vnc ? connection.VNC.MsDomain : connection.HostDomain);
			// For the Mac type with no user name the field holds VNC.Password, otherwise
			// VNC.MsPassword. Save picks the same field by the same test.
			this.txtPassword = this.AddEntry("Password", vnc ? (string.IsNullOrEmpty(connection.VNC.MsUser) ? connection.VNC.Password : connection.VNC.MsPassword) : connection.HostPassword, true);
			this.ShowAll();
		}

		public bool Save()
		{
			// A name that CheckName rejects stops the save before anything is written.
			if (!CheckName(this.txtName))
			{
				return false;
			}
			Connection connection = this.Connection;
			connection.Name = this.txtName.Text.Trim();
			connection.Group = FolderPath(this.txtFolder.Text);
			// Item 0, or no selection, clears the link; item n links the credential at array
			// position n - 1.
			connection.CredentialConnectionID = this.cbCredential.Active > 0 ? this.credentials[this.cbCredential.Active - 1].ID.ToString() : null;
			if (connection.ConnectionType == ConnectionType.Mac)
			{
				connection.VNC.Host = this.txtHost.Text.Trim();
				connection.VNC.Port = this.spinPort.ValueAsInt;
				connection.VNC.MsUser = this.txtUserName.Text;
				connection.VNC.MsDomain = this.txtDomain.Text;
				// The test uses the user name just typed, so clearing the user name sends the
				// password to VNC.Password.
				if (string.IsNullOrEmpty(this.txtUserName.Text))
				{
					connection.VNC.Password = this.txtPassword.Text;
				}
				else
				{
					connection.VNC.MsPassword = this.txtPassword.Text;
				}
			}
			else
			{
				// Host and name are trimmed; user name, domain and password are kept exactly as
				// typed.
				connection.Host = this.txtHost.Text.Trim();
				connection.HostPort = this.spinPort.ValueAsInt;
				connection.HostUserName = this.txtUserName.Text;
				connection.HostDomain = this.txtDomain.Text;
				connection.HostPassword = this.txtPassword.Text;
			}
			return true;
		}
	}
}

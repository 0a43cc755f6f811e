using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Controls.Sessions
{
	/// <summary>
	/// An Apple Remote Desktop session: a VNC session with Apple's authentication.
	/// </summary>
	public class ARDControl : VNCControl
	{
		/// <summary>
		/// As VNCControl.Setup; a credential entry linked through CredentialConnectionID gives
		/// the user name, domain and password instead of the entry's VNC fields.
		/// </summary>
		public new bool Setup(Connection connection)
		{
			Connection credential = Kernel.CredentialTypeService.GetInheritedCredentialConnection(connection);
			if (credential == null)
			{
				return base.Setup(connection);
			}
			Connection resolved = connection.Clone(true, false);
			resolved.VNC.MsUser = credential.Credentials.UserName;
			resolved.VNC.MsDomain = credential.Credentials.Domain;
			resolved.VNC.MsPassword = credential.Credentials.Password;
			resolved.VNC.Password = credential.Credentials.Password;
			return base.Setup(resolved);
		}
	}
}

using System;
using System.Linq;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Commands shared by the menus.
	/// </summary>
	public static class SessionMenuManager
	{
		/// <summary>
		/// Asks for a file of exported entries, and its master key when it has one, then adds its
		/// entries to the vault shown, with new identifiers.
		/// </summary>
		public static void DoImport()
		{
			string fileName;
			using (FileChooserDialog chooser = new FileChooserDialog("Import", UIManager.FrmMain as Window, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Import", ResponseType.Accept))
			{
				fileName = chooser.Run() == (int)ResponseType.Accept ? chooser.Filename : null;
				chooser.Destroy();
			}
			if (fileName == null)
			{
				return;
			}
			SecureString masterKey = null;
			if (Kernel.ImportExportService.IsEncrypted(fileName))
			{
				string key = Kernel.UIService.ShowLoginPassword();
				if (string.IsNullOrEmpty(key))
				{
					return;
				}
				masterKey = key.ToSecureString();
			}
			Connection[] connections;
			try
			{
				connections = Kernel.ImportExportService.ImportFromFile(fileName, masterKey);
			}
			catch (Exception ex)
			{
				LogManager.LogDebug("Import failed: " + ex.Message);
				UIManager.ShowErrorMessage(ex.Message);
				return;
			}
			// The entries get new identifiers; links between them (a session's credential entry)
			// follow. They go to the vault shown.
			Connection[] copies = connections.Select(c => c.Clone(false, true)).ToArray();
			for (int i = 0; i < connections.Length; i++)
			{
				foreach (Connection copy in copies.Where(c => c.CredentialConnectionID == connections[i].ID.ToString()))
				{
					copy.CredentialConnectionID = copies[i].ID.ToString();
				}
			}
			ConnectionDataSourceDestination destination = PrivateConnectionManager.IsCurrent ? ConnectionDataSourceDestination.PrivateConnections : ConnectionDataSourceDestination.RootConnections;
			ConnectionManager.DataSource.BeginBatch();
			try
			{
				foreach (Connection copy in copies)
				{
					ConnectionManager.SaveConnection(ConnectionManager.DataSource, copy, null, destination, false);
				}
			}
			finally
			{
				ConnectionManager.DataSource.EndBatch();
			}
			UIManager.FrmMain.RefreshView(false);
		}
	}
}

using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.GroupSettings
{
	/// <summary>
	/// General page of a folder: its name and the folder that holds it. A folder's Group is its
	/// own full path.
	/// </summary>
	public class GroupGeneralSettingsView : SettingsGrid, ISettingPage
	{
		private readonly Gtk.Entry txtName;
		private readonly Gtk.Entry txtParent;

		public GroupGeneralSettingsView(Connection connection, bool isNew) : base(connection)
		{
			this.txtName = this.AddEntry("Name", connection.Name);
			this.txtParent = this.AddEntry("Folder", isNew ? connection.Group : connection.ParentGroupName);
			this.ShowAll();
		}

		public bool Save()
		{
			if (!CheckName(this.txtName))
			{
				return false;
			}
			string parent = FolderPath(this.txtParent.Text);
			this.Connection.Name = this.txtName.Text.Trim();
			this.Connection.Group = parent.Length == 0 ? this.Connection.Name : parent + "\\" + this.Connection.Name;
			return true;
		}
	}
}

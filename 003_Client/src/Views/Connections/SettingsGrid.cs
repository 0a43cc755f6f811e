using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
namespace Client.Views.Connections
{
	/// <summary>
	/// A settings page laid out as rows of a label and a field.
	/// </summary>
	public class SettingsGrid : Grid
	{
		private int rows;

		protected SettingsGrid(Connection connection)
		{
			this.Connection = connection;
			this.RowSpacing = 6;
			this.ColumnSpacing = 12;
			this.BorderWidth = 12;
		}

		protected Connection Connection { get; }

		protected Entry AddEntry(string label, string text, bool secret = false)
		{
			Entry entry = new Entry { Text = text ?? string.Empty, Visibility = !secret, Hexpand = true };
			this.AddRow(label, entry);
			return entry;
		}

		protected void AddRow(string label, Widget field)
		{
			this.Attach(new Label(label) { Xalign = 0 }, 0, this.rows, 1, 1);
			this.Attach(field, 1, this.rows, 1, 1);
			this.rows++;
		}

		/// <summary>
		/// The name is required: an empty one is refused with a message.
		/// </summary>
		protected static bool CheckName(Entry name)
		{
			if (string.IsNullOrWhiteSpace(name.Text))
			{
				UIManager.ShowErrorMessage("The name is required.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Folder paths are separated by backslashes; empty means the root.
		/// </summary>
		protected static string FolderPath(string text) => (text ?? string.Empty).Trim().Trim('\\');
	}
}

using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// Asks for a new name, prefilled with the current one. OK answers Yes.
	/// </summary>
	public class EnterNewNameDialog : Dialog
	{
		private readonly Entry txtName;

		public EnterNewNameDialog(string currentName) : base("Rename", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			this.txtName = new Entry { Text = currentName ?? string.Empty, ActivatesDefault = true, WidthChars = 40 };
			this.ContentArea.PackStart(new Label("New name") { Xalign = 0 }, false, false, 6);
			this.ContentArea.PackStart(this.txtName, false, false, 6);
			this.AddButton("Cancel", ResponseType.Cancel);
			this.AddButton("OK", ResponseType.Yes);
			this.DefaultResponse = ResponseType.Yes;
			this.ShowAll();
		}

		/// <summary>
		/// The name typed; hides the widget's own name.
		/// </summary>
		public new string Name => this.txtName.Text;
	}
}

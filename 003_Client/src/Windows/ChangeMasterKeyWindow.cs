/*
 * Modal dialog with two masked entries; OK is enabled only while both texts are equal, and
 * MasterKey returns the first entry's text.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Windows
{
	/// <summary>
	/// Asks for a new master key twice; OK stays off until both match.
	/// </summary>
	public class ChangeMasterKeyWindow : Dialog
	{
		private readonly Entry txtKey = new Entry { Visibility = false };
		private readonly Entry txtConfirm = new Entry { Visibility = false };

		public ChangeMasterKeyWindow() : base("Change master key", UIManager.FrmMain as Window, DialogFlags.Modal)
		{
			this.ContentArea.PackStart(new Label("New master key") { Xalign = 0 }, false, false, 3);
			this.ContentArea.PackStart(this.txtKey, false, false, 3);
			this.ContentArea.PackStart(new Label("Confirm") { Xalign = 0 }, false, false, 3);
			this.ContentArea.PackStart(this.txtConfirm, false, false, 3);
			this.AddButton("Cancel", ResponseType.Cancel);
			Widget ok = this.AddButton("OK", ResponseType.Accept);
			// OK starts disabled because the handlers below run only on a change. Once edited, two
			// empty fields also count as equal, so an empty key can be accepted.
			ok.Sensitive = false;
			this.txtKey.Changed += (sender, args) => ok.Sensitive = this.txtKey.Text == this.txtConfirm.Text;
			this.txtConfirm.Changed += (sender, args) => ok.Sensitive = this.txtKey.Text == this.txtConfirm.Text;
			this.ShowAll();
		}

		/// <summary>
		/// Reads only the first entry; it matches the confirmation only if the dialog ended through
		/// OK.
		/// </summary>
		public string MasterKey => this.txtKey.Text;
	}
}

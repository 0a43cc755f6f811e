using System;

namespace Client.Windows
{
	/// <summary>
	/// Base of the modal dialogs built from a GtkBuilder definition: callers Run() them, read the
	/// response and Destroy() them. The dialog is made modal over the main window. The handle comes
	/// from Builder.GetRawOwnedObject (see BaseWindow).
	/// </summary>
	public class BaseModalDialog : Gtk.Dialog
	{
		public BaseModalDialog(IntPtr raw) : base(raw)
		{
			this.Modal = true;
			if (Daldevel.RemoteDesktopManager.Managers.UIManager.FrmMain is Gtk.Window parent)
			{
				this.TransientFor = parent;
			}
		}
	}
}

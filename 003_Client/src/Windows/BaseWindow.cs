using System;

namespace Client.Windows
{
	/// <summary>
	/// Base of the top-level windows built from a GtkBuilder definition.
	/// </summary>
	public class BaseWindow : Gtk.Window
	{
		public BaseWindow(IntPtr raw) : base(raw)
		{
		}
	}
}

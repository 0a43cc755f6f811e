using System;

namespace Client.Windows
{
	/// <summary>
	/// Base of the top-level windows built from a GtkBuilder definition. The handle comes from
	/// Builder.GetRawOwnedObject: the wrapper takes over a reference of its own, where the
	/// Handle of Builder.GetObject would take the builder's and abort the program later.
	/// </summary>
	public class BaseWindow : Gtk.Window
	{
		public BaseWindow(IntPtr raw) : base(raw)
		{
		}
	}
}

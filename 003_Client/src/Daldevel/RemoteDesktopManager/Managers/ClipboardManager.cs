using System;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// The desktop's clipboard for the sessions: Listeners hear each new text copied on this
	/// computer; SetText puts a session's text there. Use on the main thread.
	/// </summary>
	public static class ClipboardManager
	{
		private static EventHandler<string> listeners;
		private static Clipboard clipboard;
		private static string lastSetText;

		/// <summary>
		/// Raised with the clipboard's text when it changes, except for the text SetText put there.
		/// </summary>
		public static event EventHandler<string> Listeners
		{
			add
			{
				Watch();
				listeners += value;
			}
			remove => listeners -= value;
		}

		public static void SetText(string text)
		{
			if (text == null)
			{
				return;
			}
			lastSetText = text;
			Watch();
			clipboard.Text = text;
		}

		private static void Watch()
		{
			if (clipboard != null)
			{
				return;
			}
			clipboard = Clipboard.Get(Gdk.Atom.Intern("CLIPBOARD", false));
			clipboard.OwnerChange += (sender, args) => clipboard.RequestText((board, text) =>
			{
				// The text a session sent is not sent back to it.
				if (text == null || text == lastSetText)
				{
					return;
				}
				lastSetText = null;
				listeners?.Invoke(null, text);
			});
		}
	}
}

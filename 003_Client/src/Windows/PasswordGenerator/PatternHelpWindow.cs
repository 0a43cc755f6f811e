using System;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Windows.PasswordGenerator
{
	/// <summary>
	/// Modal help listing the pattern syntax of PasswordGeneratorManager. It destroys itself when it
	/// responds (Close or the window's close button), since its caller only calls Run().
	/// </summary>
	public class PatternHelpWindow : BaseModalDialog
	{
#pragma warning disable 0649
		[Builder.Object] private readonly Grid syntaxGrid;
#pragma warning restore 0649

		public PatternHelpWindow() : this(BuilderHelper.CreateBuilder("Windows.PasswordGenerator.PatternHelpWindow"))
		{
		}

		private PatternHelpWindow(Builder builder) : base(builder.GetRawOwnedObject(nameof(PatternHelpWindow)))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			// Stays above the modal window it was opened from (the generator) rather than the main window.
			Gtk.Window opener = Gtk.Window.ListToplevels().FirstOrDefault(w => w != this && w.Modal && w.Visible);
			if (opener != null)
			{
				TransientFor = opener;
			}

			// One row per syntax element: the element in monospace, then its meaning.
			int row = 0;
			foreach (string line in PasswordGeneratorManager.PatternSyntax.Split('\n'))
			{
				string[] parts = line.Split(new[] { '\t' }, 2);
				var element = new Label { Xalign = 0, Selectable = true };
				element.Markup = "<tt>" + GLib.Markup.EscapeText(parts[0]) + "</tt>";
				// Text, not the Label(string) constructor, which would take "_" as a mnemonic mark.
				var meaning = new Label { Text = parts.Length > 1 ? parts[1] : string.Empty, Xalign = 0 };
				syntaxGrid.Attach(element, 0, row, 1, 1);
				syntaxGrid.Attach(meaning, 1, row, 1, 1);
				row++;
			}
			syntaxGrid.ShowAll();
		}

		private void OnClose(object sender, EventArgs args)
		{
			Respond(ResponseType.Close);
		}

		private void OnDialogResponse(object sender, ResponseArgs args)
		{
			Destroy();
		}
	}
}

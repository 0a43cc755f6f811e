using System;
using System.IO;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Helpers
{
	/// <summary>
	/// Loads the GtkBuilder definitions that sit next to their classes as embedded resources named
	/// by their dotted path (for example "Windows.MainWindow.ui"), and translates their texts.
	/// </summary>
	public static class BuilderHelper
	{
		static BuilderHelper()
		{
			// Registers the boxed "GtkSharpValue" type that object columns in .ui models use.
			GLib.GType _ = (GLib.GType)typeof(object);
		}

		public static Builder CreateBuilder(string name)
		{
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name + ".ui"))
			{
				if (stream == null)
				{
					throw new ArgumentException("No user interface definition named " + name, nameof(name));
				}
				using (StreamReader reader = new StreamReader(stream))
				{
					Builder builder = new Builder();
					builder.AddFromString(reader.ReadToEnd());
					return builder;
				}
			}
		}

		/// <summary>
		/// Replaces the text of every label, button and window title below the widget by its
		/// translation, when the localization source has one.
		/// </summary>
		public static void Translate(object widget)
		{
			switch (widget)
			{
				case Window window when window.Title != null:
					window.Title = TranslateText(window.Title);
					break;
				case Label label when !label.UseMarkup:
					label.Text = TranslateText(label.Text);
					break;
				case Button button when button.Label != null:
					button.Label = TranslateText(button.Label);
					break;
				case MenuItem menuItem when menuItem.Child is Label itemLabel:
					itemLabel.Text = TranslateText(itemLabel.Text);
					break;
			}
			if (widget is Container container)
			{
				foreach (Widget child in container.Children)
				{
					Translate(child);
				}
			}
		}

		private static string TranslateText(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			return LocalizationManager.Source.GetTranslationWithNull(text, LocalizationManager.UICulture) ?? text;
		}
	}
}

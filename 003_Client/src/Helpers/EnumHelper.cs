using System;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Helpers
{
	/// <summary>
	/// Lists enum values with their localized display text, for combo boxes whose model is
	/// [text, value].
	/// </summary>
	public static class EnumHelper
	{
		public static string GetLocalizedText<T>(T value)
		{
			string key = typeof(T).Name + "_" + value;
			return LocalizationManager.Source.GetTranslationWithNull(key, LocalizationManager.UICulture) ?? LocalizationManager.SplitWords(value.ToString());
		}

		/// <summary>
		/// Calls each for every value of T, or of the given values when there are some.
		/// </summary>
		public static void EachLocalizedValue<T>(Action<T, string> each, T[] values)
		{
			EachLocalizedValuesFromList(values ?? (T[])Enum.GetValues(typeof(T)), each);
		}

		public static void EachLocalizedValuesFromList<T>(T[] list, Action<T, string> each)
		{
			foreach (T value in list)
			{
				each(value, GetLocalizedText(value));
			}
		}

		/// <summary>
		/// Fills the combo box with every value of T and makes the one matching isDefault active.
		/// The combo box gets a [text, value] ListStore with a text renderer when it has no model.
		/// </summary>
		public static void PopulateLocalized<T>(ComboBox comboBox, Predicate<T> isDefault)
		{
			if (!(comboBox.Model is ListStore store))
			{
				store = new ListStore(typeof(string), typeof(object));
				comboBox.Model = store;
				CellRendererText renderer = new CellRendererText();
				comboBox.PackStart(renderer, true);
				comboBox.AddAttribute(renderer, "text", 0);
			}
			EachLocalizedValue<T>((value, text) =>
			{
				TreeIter iter = store.AppendValues(text, value);
				if (isDefault(value))
				{
					comboBox.SetActiveIter(iter);
				}
			}, null);
		}
	}
}

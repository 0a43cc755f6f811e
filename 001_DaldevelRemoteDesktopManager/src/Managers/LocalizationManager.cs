using System.Globalization;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Translations of the program's texts. The program ships in English only, so the source
    /// knows no translation and the English text stays.
    /// </summary>
    public static class LocalizationManager
    {
        public static CultureInfo UICulture => CultureInfo.CurrentUICulture;

        public static LocalizationSource Source { get; } = new LocalizationSource();

        /// <summary>
        /// "OpenEmbedded" becomes "Open embedded".
        /// </summary>
        public static string SplitWords(string value)
        {
            string words = Regex.Replace(value ?? string.Empty, "(?<=[a-z0-9])([A-Z])", " $1");
            return words.Length == 0 ? words : words.Substring(0, 1) + words.Substring(1).ToLowerInvariant();
        }
    }

    public class LocalizationSource
    {
        public string GetTranslationWithNull(string key, CultureInfo culture) => null;

        /// <summary>
        /// The translation, or the English words of the key without its prefix ("lblFolder"
        /// gives "Folder").
        /// </summary>
        public string GetTranslation(string key, CultureInfo culture)
        {
            return this.GetTranslationWithNull(key, culture) ?? LocalizationManager.SplitWords(Regex.Replace(key, "^(lbl|mnu|but)", string.Empty));
        }
    }
}

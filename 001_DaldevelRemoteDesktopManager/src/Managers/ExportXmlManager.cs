using System.Xml.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the fields of an entry for an XML export.
    /// </summary>
    public static class ExportXmlManager
    {
        /// <summary>
        /// One element holding the value, escaped; a null value gives an empty element.
        /// </summary>
        public static string GetXmlNode(string name, string value)
        {
            return new XElement(name, value ?? string.Empty).ToString();
        }
    }
}

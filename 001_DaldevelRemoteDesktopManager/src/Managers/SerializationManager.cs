/*
 * Turns objects into XML text with XmlSerializer and back, and saves or loads that text as UTF-8
 * files. The file methods are built on the string ones, so a file holds exactly what
 * SaveObjectToString returns. Loading must name the same type T that was saved.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Reads and writes objects as XML.
    /// </summary>
    public static class SerializationManager
    {
        public static string SaveObjectToString<T>(T value)
        {
            // A new serializer is built on each call for typeof(T). The constructor throws
            // InvalidOperationException if T cannot be handled by XmlSerializer.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T LoadObjectFromString<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xml))
            {
                // XmlSerializer throws InvalidOperationException for malformed XML or a root that
                // does not match T. ImportFromFile relies on this to report a file with no
                // entries.
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes to a temporary file first, so a failed write leaves the previous file whole.
        /// </summary>
        public static void SaveObjectToFile<T>(T value, string fileName)
        {
            // The temporary name sits beside the target, for example vault.xml becomes
            // vault.xml.tmp. A leftover file of that name is overwritten by WriteAllText.
            string temporary = fileName + ".tmp";
            File.WriteAllText(temporary, SaveObjectToString(value), Encoding.UTF8);
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            // File.Move throws if the target exists, which is why the target is deleted first.
            File.Move(temporary, fileName);
        }

        public static T LoadObjectFromFile<T>(string fileName)
        {
            return LoadObjectFromString<T>(File.ReadAllText(fileName, Encoding.UTF8));
        }
    }
}

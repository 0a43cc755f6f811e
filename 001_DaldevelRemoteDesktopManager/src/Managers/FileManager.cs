/*
 * Replaces each character the platform forbids in file names with an underscore; null gives the
 * empty string.
 */
using System.IO;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FileManager
    {
        public static string ReplaceInvalidChars(string fileName)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string((fileName ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}

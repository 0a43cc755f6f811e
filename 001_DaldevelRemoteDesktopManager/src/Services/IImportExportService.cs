using System.Security;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for writing entries to a file and reading them back.
    /// </summary>
    public interface IImportExportService : IService
    {
        /// <summary>
        /// Writes the entries to the file; without includeCredentials their passwords are left
        /// out, and with a master key the content is encrypted with it.
        /// </summary>
        void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool withSubConnections, bool withFolders, SecureString masterKey);

        bool IsEncrypted(string fileName);

        /// <summary>
        /// Reads the entries of a file; throws when the master key does not open it.
        /// </summary>
        Connection[] ImportFromFile(string fileName, SecureString masterKey);
    }
}

/*
 * Answers every offline query with a fixed value. The flags report online and writable, the mode
 * is None, and each action does nothing. Callers that branch on these values therefore always take
 * the online path. Methods that report success return true, while queries for files, engines or
 * connection strings return null, zero or an empty array.
 */
using System;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Offline mode keeps a cache of a server data source. The local sources of this program are
    /// always at hand, so the program is never offline and there is no cache to merge or clear.
    /// </summary>
    public class OfflineService : IOfflineService
    {
        public bool AllowExport => false;
        public bool HasOfflineChanges => false;
        public bool IsOffline => false;
        /// <summary>
        /// True, so callers that allow edits only when online or writable offline always allow
        /// them.
        /// </summary>
        public bool IsOnlineOrWritableOffline => true;
        public OfflineMode OfflineMode => OfflineMode.None;
        /// <summary>
        /// There is no offline password, so callers get null rather than an empty secure string.
        /// </summary>
        public SecureString Password => null;

        public bool AllowOffline(BaseConnectionDataSource dataSource, OfflineMode mode = OfflineMode.ReadOnly, bool acceptUnknownLastKnownOfflineMode = true) => false;
        public bool AllowOffline(OfflineMode mode = OfflineMode.Local) => false;
        public void ChangeOfflineSecurity(OfflineSecurity offlineSecurity, string offlinePassword, bool promptForPassword) { }
        public void ClearAllOfflineFiles() { }
        /// <summary>
        /// True reports the clear as succeeded even though nothing is cleared, and the report
        /// callback is never called.
        /// </summary>
        public bool ClearCache(BaseConnectionDataSource dataSource, Action<string> report = null) => true;
        public void ClearOfflineFile(BaseConnectionDataSource connectionDataSource = null) { }
        public string ConnectionString(BaseConnectionDataSource dataSource) => null;
        /// <summary>
        /// Reported as healthy; LoadSecurity below likewise answers success.
        /// </summary>
        public bool DiagnoseOfflineCache(BaseConnectionDataSource dataSource) => true;
        public BaseOfflineEngine GetOfflineEngine(BaseConnectionDataSource dataSource) => null;
        /// <summary>
        /// An empty array rather than null, so callers can enumerate the result without a null
        /// check.
        /// </summary>
        public RepositoryEntity[] GetOfflineRepositories() => new RepositoryEntity[0];
        public void GoOffline(BaseConnectionDataSource connectionDataSource) { }
        public bool GoOfflineFromException() => false;
        public void GoOnline() { }
        public bool LoadSecurity(BaseConnectionDataSource dataSource) => true;
        /// <summary>
        /// The Log* methods discard the session, credential, macro and VPN events they receive, so
        /// nothing is recorded here.
        /// </summary>
        public void LogConnectionClosed(LogConnectionClosedInfo logConnectionClosedInfo) { }
        public void LogConnectionInformation(Connection connection, string dataSourceID, string message) { }
        public void LogConnectionOpened(LogConnectionOpenedInfo logConnectionOpenedInfo) { }
        public void LogCredentialsSentToPlugin(LogCredentialsSentToPluginInfo logCredentialsSentToPluginInfo) { }
        public void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo logMacroScriptToolExecutionInfo) { }
        public void LogVPNClosed(LogVPNClosedInfo logVpnClosedInfo) { }
        public void LogVPNOpened(LogVPNOpenedInfo logVpnOpenedInfo) { }
        public void MergeOfflineChanges() { }
        public string OfflineFileName(BaseConnectionDataSource dataSource) => null;
        public long OfflineFileSize(BaseConnectionDataSource dataSource) => 0;
        public bool OfflineModeAvailable(BaseConnectionDataSource connectionDataSource) => false;
        public void SaveOfflineRepositories(RepositoryEntity[] entities) { }
        public void SetUserOverrides(string content) { }
    }
}

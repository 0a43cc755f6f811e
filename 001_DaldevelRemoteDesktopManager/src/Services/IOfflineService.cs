/*
 * Declares how a connection data source works while offline. Properties report whether the
 * application is offline, its OfflineMode and whether local changes are pending. Methods switch
 * between offline and online, manage offline files and caches for each data source, and log
 * connection, VPN, macro and credential events. GoOffline takes a data source but GoOnline takes
 * none, so implementations hold a single current offline state that the other members read.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using System;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOfflineService : IService
    {
        bool AllowExport { get; }

        bool HasOfflineChanges { get; }

        bool IsOffline { get; }

        bool IsOnlineOrWritableOffline { get; }

        OfflineMode OfflineMode { get; }

        SecureString Password { get; }


        /// <summary>
        /// A call that passes only the data source asks for ReadOnly mode and accepts an unknown
        /// last-known offline mode; pass false to refuse that case.
        /// </summary>
        bool AllowOffline(BaseConnectionDataSource dataSource, OfflineMode mode = OfflineMode.ReadOnly,
            bool acceptUnknownLastKnownOfflineMode = true);

        /// <summary>
        /// This overload takes no data source, and its default mode is Local rather than ReadOnly.
        /// </summary>
        bool AllowOffline(OfflineMode mode = OfflineMode.Local);

        void ChangeOfflineSecurity(OfflineSecurity offlineSecurity, string offlinePassword, bool promptForPassword);

        void ClearAllOfflineFiles();

        /// <summary>
        /// The report callback receives string messages and defaults to null, so callers may leave
        /// it out.
        /// </summary>
        bool ClearCache(BaseConnectionDataSource dataSource, Action<string> report = null);

        /// <summary>
        /// The data source defaults to null, so a call with no argument is valid.
        /// </summary>
        void ClearOfflineFile(BaseConnectionDataSource connectionDataSource = null);

        string ConnectionString(BaseConnectionDataSource dataSource);

        bool DiagnoseOfflineCache(BaseConnectionDataSource dataSource);

        BaseOfflineEngine GetOfflineEngine(BaseConnectionDataSource dataSource);

        RepositoryEntity[] GetOfflineRepositories();

        void GoOffline(BaseConnectionDataSource connectionDataSource);

        bool GoOfflineFromException();

        void GoOnline();

        bool LoadSecurity(BaseConnectionDataSource dataSource);


        void LogConnectionClosed(LogConnectionClosedInfo logConnectionClosedInfo);

        void LogConnectionInformation(Business.Connection connection, string dataSourceID, string message);

        void LogConnectionOpened(LogConnectionOpenedInfo logConnectionOpenedInfo);

        void LogCredentialsSentToPlugin(LogCredentialsSentToPluginInfo logCredentialsSentToPluginInfo);

        void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo logMacroScriptToolExecutionInfo);

        void LogVPNClosed(LogVPNClosedInfo logVpnClosedInfo);

        void LogVPNOpened(LogVPNOpenedInfo logVpnOpenedInfo);

        void MergeOfflineChanges();

        string OfflineFileName(BaseConnectionDataSource dataSource);

        long OfflineFileSize(BaseConnectionDataSource dataSource);

        bool OfflineModeAvailable(BaseConnectionDataSource connectionDataSource);

        void SaveOfflineRepositories(RepositoryEntity[] entities);

        void SetUserOverrides(string content);
    }
}

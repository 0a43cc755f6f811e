/*
 * Works through an IRDMOClient proxy. It exposes login state and creates a cloud client. It backs
 * up a data source's connection string with entry and item counts and a manual flag, lists backup
 * history by data source name, and restores Connections by history ID. Login takes a forced-prompt
 * flag and a first-login flag.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMOService : IService
    {
        bool DisableGoOfflineFromLucidLogin { get; set; }
        bool IsLogged { get; }

        IRDMOClient WebProxy { get; }

        IRDMOClient CreateCloudClient();

        RDMOSaveBackupResult Backup(BaseConnectionDataSource dataSource, string connections, int entryCount,
            int itemCount, bool manualBackup);

        RDMOBackupHistory[] GetBackupHistory(string dataSourceName);

        void Login(bool forcePromptLucid, bool isFirstLogin);

        Connection[] Restore(string dataSourceName, int historyId);
    }
}

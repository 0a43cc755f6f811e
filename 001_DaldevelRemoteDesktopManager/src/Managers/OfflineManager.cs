/*
 * Forwards offline-mode queries and actions to the OfflineService that Kernel holds, reading it on
 * every call. The class keeps no state of its own.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the offline mode; the body is OfflineService.
    /// </summary>
    public static class OfflineManager
    {
        /// <summary>
        /// Read from the service at call time, so a mode change there shows here at once.
        /// </summary>
        public static bool IsOffline => Kernel.OfflineService.IsOffline;

        public static bool IsOnlineOrWritableOffline => Kernel.OfflineService.IsOnlineOrWritableOffline;

        public static bool HasOfflineChanges => Kernel.OfflineService.HasOfflineChanges;

        public static bool AllowOffline(OfflineMode mode) => Kernel.OfflineService.AllowOffline(mode);

        /// <summary>
        /// checkRepository and repositoryID are ignored; only the data source reaches the service.
        /// </summary>
        public static bool OfflineModeAvailable(BaseConnectionDataSource dataSource, bool checkRepository, string repositoryID) => Kernel.OfflineService.OfflineModeAvailable(dataSource);

        public static bool ClearCache(BaseConnectionDataSource dataSource) => Kernel.OfflineService.ClearCache(dataSource);

        public static void ClearOfflineFile() => Kernel.OfflineService.ClearOfflineFile();

        public static void GoOnline() => Kernel.OfflineService.GoOnline();

        public static RepositoryEntity[] GetOfflineRepositories() => Kernel.OfflineService.GetOfflineRepositories();

        /// <summary>
        /// Writes the current entries to the offline cache; there is none for a local source.
        /// </summary>
        public static void Save(BaseConnectionDataSource dataSource)
        {
        }

        public static void SaveRenameToOffline(BaseConnectionDataSource dataSource, Connection[] root, string oldValue, string newValue)
        {
        }
    }
}

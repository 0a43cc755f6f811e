/*
 * Tracks which repository of the current data source is active and caches repository lists for the
 * UI and for access checks. The RepositoryID setter writes the choice into the data source,
 * carries offline engine info across, saves offline state and raises RepositoryChanged.
 * ChangeRepository builds on that setter and then reloads connections. GetAllRepositories keeps
 * the unfiltered server list and reuses it while the connection cache ID still matches or for 30
 * seconds. Refresh builds a separate sorted list filtered by the user's rights, and ResetCache
 * clears both lists after each save or delete. Transfer moves connections, shortcuts and folders
 * into another repository, and ValidateMasterPassword prompts until a repository's master password
 * verifies or the user gives up.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static, so every field below is process-wide state shared by all callers.
    /// </summary>
    public static class RepositoryManager
    {
        /// <summary>
        /// Started by GetAllRepositories when it stores a fresh list; ResetCache stops and zeroes
        /// it, so a stopped watch never keeps the cache alive.
        /// </summary>
        static readonly Stopwatch repositoryCacheStopwatch = new Stopwatch();
        /// <summary>
        /// Unfiltered list from the security data source, default repository included; null means
        /// not fetched yet. Callers only receive array clones of it through
        /// GetRepositoriesFromCache.
        /// </summary>
        static RepositoryEntity[] allRepositories;
        /// <summary>
        /// ConnectionCacheID of the data source when allRepositories was fetched; while it still
        /// matches, the cache is reused past the 30-second window.
        /// </summary>
        static string allRepositoriesCacheID;

        /// <summary>
        /// List built by Refresh, sorted and filtered to what the user may access; null until
        /// Refresh runs or after ResetCache, which Repositories turns into an empty array.
        /// </summary>
        static RepositoryEntity[] repositories;
        /// <summary>
        /// Repositories the current user has rights on, read by HasAccessToRepository.
        /// </summary>
        static Repository[] userRepositoryInfos = new Repository[] { };
        /// <summary>
        /// Per-repository lock flag and last confirmed master password hash, created lazily and
        /// filled by ValidateMasterPassword.
        /// </summary>
        static List<RepositorySecurity> repositorySecurities;

        static RepositoryManager()
        {
            // Starts with one entry for the empty GUID, so until user rights are loaded, a
            // non-administrator passes HasAccessToRepository only for the default repository.
            UserRepositoryInfos = new[] { new Repository(Guid.Empty) };
            // Fixed identifier, different from both the default ID (empty GUID) and
            // NoneRepositoryID.
            GlobalRepositoryID = new Guid("00000000-0000-0000-0000-000000910BA1");
        }

        /// <summary>
        /// Raised with the new RepositoryEntity as sender and empty args; the sender is null when
        /// the entity is not in the Refresh-built list.
        /// </summary>
        public static event EventHandler RepositoryChanged;

        public static string DefaultName
        {
            get
            {
                return UIResources.lblDefault;
            }
        }

        public static Guid DefaultRepositoryID
        {
            get
            {
                return Guid.Empty;
            }
        }

        public static string DefaultRepositoryIDString
        {
            get
            {
                // Lower case so it compares equal with plain == to RepositoryID, which is also
                // lower-cased, as IsCurrentRepository relies on.
                return DefaultRepositoryID.ToString().ToLowerInvariant();
            }
        }

        public static Guid GlobalRepositoryID { get; private set; }

        public static bool HasMultipleRepositories
        {
            get
            {
                // Null means Refresh has not run or the cache was reset, which counts as not
                // having several repositories.
                if (repositories == null)
                {
                    return false;
                }

                return repositories.Length > 1;
            }
        }

        public static bool IsCurrentDefault
        {
            get
            {
                return IsDefault(RepositoryID);
            }
        }

        public static bool IsGetRepositoryNameSupported
        {
            get
            {
                return ConnectionService.DataSource.Security.IsGetRepositoryNameSupported;
            }
        }

        /// <summary>
        /// Set by CheckRootMasterPassword when the first load was cancelled or the master password
        /// check failed.
        /// </summary>
        public static bool IsLocked { get; set; }

        public static bool IsSupported
        {
            get
            {
                // With no data source, repository features count as off, and most methods below
                // return empty or default results early.
                if (DataSourceService.DataSource == null) return false;

                return DataSourceService.DataSource.Security.IsRepositorySupported;
            }
        }

        public static bool IsTransferRepositorySupported
        {
            get
            {
                // The && chain checks readiness and offline state before it reads the data
                // source's security settings.
                return ConnectionService.IsReady && !OfflineService.IsOffline && IsSupported && ConnectionService.DataSource.Security.IsTransferRepositorySupported;
            }
        }

        /// <summary>
        /// True only while ChangeRepository reloads connections, reflecting whether it was offline
        /// at the switch; ChangeRepository clears it in a finally block.
        /// </summary>
        public static bool KeepOfflineMode { get; set; }

        public static Guid NoneRepositoryID
        {
            get
            {
                // Sentinel all-ones GUID, distinct from the empty GUID that stands for the default
                // repository.
                return new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
            }
        }

        public static RepositoryEntity[] Repositories
        {
            get
            {
                if (repositories == null)
                {
                    // A new empty array on each call, so callers can enumerate without a null
                    // check.
                    return new RepositoryEntity[0];
                }

                return repositories;
            }
        }

        public static List<RepositorySecurity> RepositorySecurities
        {
            get
            {
                if (repositorySecurities == null)
                {
                    repositorySecurities = new List<RepositorySecurity>();
                }

                return repositorySecurities;
            }
        }

        public static RepositoryEntity Repository
        {
            get
            {
                if (Repositories == null)
                {
                    return null;
                }

                foreach (var rep in Repositories)
                {
                    // Only the filtered, Refresh-built list is searched, so a repository the user
                    // cannot access, or one Refresh has not loaded yet, gives null.
                    if (rep.IDString == RepositoryID)
                    {
                        return rep;
                    }
                }

                return null;
            }
        }

        public static string RepositoryID
        {
            get
            {
                if (DataSourceService.DataSource == null)
                {
                    // Empty string, not the default ID, when no data source is open, so IsDefault
                    // still treats it as default but a plain compare with
                    // DefaultRepositoryIDString fails.
                    return string.Empty;
                }
                else
                {
                    if (string.IsNullOrEmpty(DataSourceService.DataSource.RepositoryID))
                    {
                        // An unset ID on the data source means the default repository, e.g. null
                        // gives "00000000-0000-0000-0000-000000000000".
                        return DefaultRepositoryIDString;
                    }
                    else
                    {
                        return DataSourceService.DataSource.RepositoryID.ToLowerInvariant();
                    }
                }
            }
            set
            {
                if (DataSourceService.DataSource == null)
                {
                    return;
                }

                // If we are in offline mode, we only allow switching to available repositories
                if (OfflineManager.IsOffline && !OfflineManager.OfflineModeAvailable(DataSourceService.DataSource, true, value))
                {
                    // The warning is shown only on the main thread; on other threads the switch is
                    // refused without a message.
                    if (ThreadManager.IsMainThread)
                    {
                        UIService.ShowWarningMessage(MsgResources.VaultNotAvailableOffline);
                    }

                    return;
                }

                // Lower-cased before comparing, so a case-only difference does not count as a
                // change and does not raise the event.
                value = value?.ToLowerInvariant();
                var hasChanged = DataSourceService.DataSource.RepositoryID != value;

                // Captured before the repository is reassigned, so the values present before the
                // switch can be put back onto whatever offline engine the data source holds
                // afterwards.
                var offlineSecurityInfo = DataSourceService.DataSource.OfflineEngine?.SecurityInfoObject;
                var webServerInfo = DataSourceService.DataSource.OfflineEngine?.WebServerInfo;

                // A value that is not a GUID, such as an empty string or null, leaves the data
                // source with no repository entity but still stores the string as its ID.
                if (Guid.TryParse(value, out Guid guid))
                {
                    // GetRepository goes through GetAllRepositories, so this can hit the server or
                    // the 30-second cache.
                    DataSourceService.DataSource.Repository = GetRepository(guid);
                }
                else
                {
                    DataSourceService.DataSource.Repository = null;
                }
                
                DataSourceService.DataSource.RepositoryID = value;

                if (OfflineManager.AllowOffline(OfflineMode.Default))
                {
                    if (DataSourceService.DataSource.OfflineEngine is BaseOfflineEngine offlineEngine)
                    {
                        // Keeps the data source's cache version and ID in step with the offline
                        // engine; the cache ID is what GetAllRepositories compares against
                        // allRepositoriesCacheID.
                        DataSourceService.DataSource.ConnectionCacheVersion = offlineEngine.Version;
                        DataSourceService.DataSource.ConnectionCacheID = offlineEngine.CacheID.ToString();

                        // Only update offline security info if it already had values
                        if (offlineSecurityInfo != null)
                        {
                            // Replaced only when the engine has no security info or a different
                            // hash, so an engine already holding the same hash keeps its own
                            // object.
                            if (offlineEngine.SecurityInfoObject == null || offlineEngine.SecurityInfoObject.OfflineHash != offlineSecurityInfo.OfflineHash)
                            {
                                offlineEngine.OfflineHash = offlineSecurityInfo.OfflineHash;
                                offlineEngine.SecurityInfoObject = offlineSecurityInfo;
                            }
                        }

                        if (webServerInfo != null)
                        {
                            offlineEngine.WebServerInfo = webServerInfo;
                        }
                    }

                    // Saved whenever the default offline mode is allowed, even when the ID did not
                    // change.
                    OfflineManager.Save(DataSourceService.DataSource);
                }

                // The event fires only for a real change and only after offline state is saved.
                if (hasChanged)
                {
                    // Repository searches the filtered list, so listeners can receive null when
                    // Refresh has not loaded the new ID.
                    InvokeRepositoryChanged(Repository);
                }
            }
        }

        public static string RepositoryName
        {
            get
            {
                return GetRepositoryName(RepositoryID);
            }
        }

        public static bool RepositorySwitchSupported
        {
            get
            {
                if (!IsSupported || DataSourceService.DataSource == null) return false;

                return DataSourceService.DataSource.Security.IsRepositorySwitchSupported;
            }
        }

        public static Repository[] UserRepositoryInfos
        {
            get { return userRepositoryInfos; }
            internal set { userRepositoryInfos = value; }
        }

        /// <summary>
        /// Reads ConnectionService rather than DataSourceService; null when no connection data
        /// source is open, and each caller treats that as failure: false, an empty list or
        /// SaveDataRowResult.Failure.
        /// </summary>
        private static SecuritySubDataSource SecurityDataSource
        {
            get
            {
                if (ConnectionService.DataSource == null)
                {
                    return null;
                }

                return ConnectionService.DataSource.Security;
            }
        }

        /// <summary>
        /// Returns false when repositories are unsupported or the ID is already current
        /// (case-insensitive); otherwise true only if the ID still holds after the connection
        /// refresh.
        /// </summary>
        public static bool ChangeRepository(Guid repositoryID)
        {
            if (!IsSupported)
            {
                return false;
            }

            if (string.Equals(ConnectionService.DataSource.RepositoryID, repositoryID.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // The setter can refuse, for example offline with the repository unavailable, and then
            // the check after the refresh returns false.
            RepositoryID = repositoryID.ToString();
            KeepOfflineMode = OfflineService.IsOffline;

            try
            {
                ActionService.RefreshConnections(false, false, false, true);
                // Guid.ToString gives lower case, the same as the lower-cased getter, so after a
                // successful switch this comparison holds.
                return RepositoryID == repositoryID.ToString();
            }
            finally
            {
                KeepOfflineMode = false;
            }
        }

        /// <summary>
        /// Passes newRepositoryID straight to the security data source; the finally clears the
        /// caches even if the delete throws, so the next read goes back to the source.
        /// </summary>
        public static bool DeleteRepository(Guid repositoryID, Guid? newRepositoryID)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            try
            {
                return SecurityDataSource.DeleteRepository(repositoryID, newRepositoryID);
            }
            finally
            {
                ResetCache();
            }
        }

        /// <summary>
        /// Order of fallbacks: empty when the security source or user support is missing; the
        /// offline list when not connected but offline; a cache clone when still valid; otherwise a
        /// fresh fetch that restarts the timer.
        /// </summary>
        public static RepositoryEntity[] GetAllRepositories()
        {
            if (SecurityDataSource == null || !SecurityDataSource.IsUserSupported)
            {
                return new RepositoryEntity[] { };
            }

            if (!ConnectionService.IsReady)
            {
                if (OfflineManager.IsOffline)
                {
                    return OfflineManager.GetOfflineRepositories();
                }

                return new RepositoryEntity[] { };
            }

            if (allRepositories != null)
            {
                // An empty connection cache ID never matches, so in that case only the 30-second
                // timer can keep the cache.
                if (!string.IsNullOrEmpty(ConnectionService.DataSource.ConnectionCacheID) && allRepositoriesCacheID == ConnectionService.DataSource.ConnectionCacheID)
                {
                    return GetRepositoriesFromCache(true);
                }

                if (repositoryCacheStopwatch.IsRunning && repositoryCacheStopwatch.ElapsedMilliseconds <= 30000) // 30 secondes cache
                {
                    return GetRepositoriesFromCache(true);
                }
            }

            if (OfflineService.IsOffline)
            {
                // Offline while connected returns the offline list and leaves the cache and timer
                // untouched.
                return OfflineService.GetOfflineRepositories();
            }

            allRepositories = SecurityDataSource.GetRepositories(true);
            if (allRepositories == null)
            {
                // A null fetch leaves allRepositories null and skips the cache ID and timer
                // updates, so the next call fetches again.
                return new RepositoryEntity[] { };
            }

            allRepositoriesCacheID = ConnectionService.DataSource.ConnectionCacheID;
            repositoryCacheStopwatch.Restart();

            return GetRepositoriesFromCache(true);
        }

        public static RepositoryEntity GetNoneRepository()
        {
            // A new entity on each call, with a localized label and the none ID taken from the
            // business repository service.
            return new RepositoryEntity { Name = UIResources.lblNone, ID = BusinessManager.RepositoryService.NoneRepositoryID };
        }

        public static Repository[] GetRepositoriesFromRole(string roleID)
        {
            // Returns an empty array, never null, when unsupported or when the role is not found.
            if (!IsSupported) return new Repository[] { };

            var roleOption = RoleManager.GetRole(roleID);
            if (roleOption == null) return new Repository[] { };

            return (roleOption).UserSecurity.GetRepositories();
        }

        public static void UnlockRepository(Guid id, byte[] hash)
        {
            // Does nothing for an ID with no RepositorySecurity entry; ValidateMasterPassword adds
            // the entry before it can call this.
            var repositorySecurity = RepositorySecurities.FirstOrDefault(r => r.ID == id);
            if (repositorySecurity != null)
            {
                repositorySecurity.Locked = false;
                repositorySecurity.LastConfirmedPasswordHash = hash;
            }
        }

        public static RepositoryEntity GetRepository(Guid? repositoryId)
        {
            if (!IsSupported)
            {
                return null;
            }

            // Null means the default repository, Guid.Empty.
            if (!repositoryId.HasValue)
            {
                repositoryId = Guid.Empty;
            }

            // Searches the unfiltered list, so this returns repositories the user has no rights
            // on.
            var repositories = GetAllRepositories();

            foreach (var repository in repositories)
            {
                if (repository.ID == repositoryId)
                {
                    return repository;
                }
            }

            return null;
        }

        public static string GetRepositoryName(string repositoryId)
        {
            if (!IsSupported)
            {
                return string.Empty;
            }

            // A null string means the default repository; any other string goes through ToGuid
            // before the lookup.
            if (repositoryId == null)
            {
                return GetRepositoryName(Guid.Empty);
            }
            return GetRepositoryName(repositoryId.ToGuid());
        }

        public static string GetRepositoryName(Guid? repositoryId)
        {
            if (!IsSupported)
            {
                return string.Empty;
            }

            if (!repositoryId.HasValue)
            {
                repositoryId = Guid.Empty;
            }

            var repositories = GetAllRepositories();
            foreach (var repository in repositories)
            {
                if (repository.ID == repositoryId)
                {
                    return repository.Name;
                }
            }

            // Empty string, not null, when the ID is not in the list.
            return string.Empty;
        }

        public static bool HasAccessToRepository(string repositoryID)
        {
            // Everyone has access when repositories are unsupported or the user is an
            // administrator.
            if (!IsSupported || SecurityManager.IsAdministrator)
            {
                return true;
            }

            if (UserRepositoryInfos == null)
            {
                return false;
            }

            Guid repositoryIDGuid;
            // Empty means the default repository and a string that is not a GUID is denied; e.g.
            // with only Guid.Empty in UserRepositoryInfos, "" passes and any other GUID fails.
            if (string.IsNullOrEmpty(repositoryID))
            {
                repositoryIDGuid = Guid.Empty;
            }
            else if (!Guid.TryParse(repositoryID, out repositoryIDGuid))
            {
                return false;
            }

            return UserRepositoryInfos.Any(r => r.ID == repositoryIDGuid);
        }

        public static void InvokeRepositoryChanged(RepositoryEntity repositoryChanged)
        {
            // Copying the delegate into a local before the null check stops an unsubscribe in
            // between from turning it null before the call.
            var _event = RepositoryChanged;
            _event?.Invoke(repositoryChanged, EventArgs.Empty);
        }

        public static bool HasAccessToRepositoryAndExists(string repositoryID)
        {
            if (!HasAccessToRepository(repositoryID)) return false;

            Guid repositoryIDGuid;
            if (string.IsNullOrEmpty(repositoryID))
            {
                repositoryIDGuid = Guid.Empty;
            }
            else if (!Guid.TryParse(repositoryID, out repositoryIDGuid))
            {
                return false;
            }

            // Existence is checked against the unfiltered full list, after the ID is parsed the
            // same way HasAccessToRepository does.
            return GetAllRepositories().Any(r => r.ID == repositoryIDGuid);
        }

        public static bool IsCurrentRepository(string dataSourceId, string repositoryId)
        {
            // Both the data source and the repository must match.
            if (DataSourceService.DataSourceID != dataSourceId)
            {
                return false;
            }

            if (string.IsNullOrEmpty(repositoryId))
            {
                repositoryId = DefaultRepositoryIDString;
            }

            // Case-sensitive against the lower-cased current ID, so an upper-case GUID string
            // never matches here.
            if (RepositoryID != repositoryId)
            {
                return false;
            }

            return true;
        }

        public static bool IsDefault(string repositoryId)
        {
            if (string.IsNullOrEmpty(repositoryId))
            {
                return true;
            }

            // Any case of the empty-GUID string counts as default, as does null or empty.
            return string.Equals(repositoryId, DefaultRepositoryIDString, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsRepositoryEmpty(Guid repositoryID)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            return SecurityDataSource.IsRepositoryEmpty(repositoryID);
        }

        /// <summary>
        /// Builds the filtered list once; later calls return at once unless force is true or
        /// ResetCache has cleared it.
        /// </summary>
        public static void Refresh(bool force = false)
        {
            if (!IsSupported)
            {
                // Unsupported leaves an empty array rather than null, so later non-forced calls
                // skip the rebuild.
                repositories = new RepositoryEntity[] { };
                return;
            }

            if (repositories != null && !force)
            {
                return;
            }

            RepositoryEntity[] allRepos;

            if (OfflineService.IsOffline)
            {
                allRepos = OfflineService.GetOfflineRepositories();
            }
            else
            {
                allRepos = DataSourceService.DataSource.Security.GetRepositories(true);
                // Online fetches are also stored for offline use, before the empty check below.
                OfflineService.SaveOfflineRepositories(allRepos);
            }

            if (ArrayUtils.IsNullOrEmpty(allRepos))
            {
                repositories = new RepositoryEntity[] { };
                return;
            }

            // OrderByDescending on a bool puts true first, so the empty-GUID entry leads and the
            // rest follow by name; e.g. default "Z", "B", "A" becomes "Z", "A", "B".
            var tmp = allRepos.OrderByDescending(r => r.ID == Guid.Empty).ThenBy(r => r.Name).ToList();

            // Walks backwards, so removing an item does not shift the items still to be checked.
            for (int i = tmp.Count - 1; i >= 0; i--)
            {
                var rep = tmp[i];
                if (!HasAccessToRepository(rep.IDString))
                {
                    tmp.Remove(rep);
                }
            }

            repositories = tmp.ToArray();
        }

        public static bool RepositoryExists(string repositoryId, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            // Uses the given manager's list, not this class's cache; IDs compare as strings,
            // ignoring case.
            return manager.GetAllRepositories().Any(r => String.Equals(r.ID.ToString(), repositoryId, StringComparison.InvariantCultureIgnoreCase));
        }

        public static bool RepositoryNameExists(string name, string repositoryId, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            var repositories = manager.GetAllRepositories();
            if (string.IsNullOrEmpty(name))
            {
                return true;//by passing
            }

            // True when a repository with a different ID already has the same name, ignoring case;
            // the one named by repositoryId is left out, so it can keep its own name.
            return repositories.Any(r => !String.Equals(r.ID.ToString(), repositoryId, StringComparison.InvariantCultureIgnoreCase) && string.Compare(r.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        public static void ResetCache()
        {
            // Clears the timer and both lists; allRepositoriesCacheID stays, but it is only
            // consulted once allRepositories has been fetched again.
            repositoryCacheStopwatch.Stop();
            repositoryCacheStopwatch.Reset();
            allRepositories = null;
            repositories = null;
        }

        public static SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            if (SecurityDataSource == null) return SaveDataRowResult.Failure;

            try
            {
                return SecurityDataSource.SaveRepository(repository);
            }
            finally
            {
                // As with DeleteRepository, the finally clears the caches whether or not the save
                // succeeds.
                ResetCache();
            }
        }

        /// <summary>
        /// Moves connections into another repository. Plain entries move whole; a shortcut's
        /// connection moves whole only when all its shortcuts are selected, otherwise it is split.
        /// A folder moves whole only when nothing unselected remains in it, otherwise a copy goes
        /// to the destination. Source-side updates are saved before the switch, the moved entries
        /// after it.
        /// </summary>
        public static void Transfer(Connection[] source, Guid destinationRepositoryID)
        {
            if (ArrayUtils.IsNullOrEmpty(source))
            {
                return;
            }

            var orphans = new List<Connection>();
            var shortcutsById = new Dictionary<Guid, List<Connection>>();
            var toMove = new List<Connection>();
            var toRemove = new List<Connection>();
            var movingByFolder = new Dictionary<string, List<Guid>>();

            // Replaces the array with Clone results, so later edits apply to those objects.
            source = source.Select(s => s.Clone(true, true)).ToArray();

            // Sort the connections
            foreach (var connection in source)
            {
                // Folders wait in orphans until every moving ID is known; each folder's own ID is
                // still registered under its GroupMain.
                if (connection.ConnectionType == ConnectionType.Group)
                {
                    orphans.Add(connection);
                    RegisterGroupAndID(movingByFolder, connection);
                }
                else if (connection.IsShortcut)
                {
                    // Shortcut entries are grouped by ID, one list per underlying connection.
                    if (!shortcutsById.ContainsKey(connection.ID))
                    {
                        shortcutsById.Add(connection.ID, new List<Connection>());
                    }

                    shortcutsById[connection.ID].Add(connection);
                }
                else
                {
                    toMove.Add(connection);
                    RegisterGroupAndID(movingByFolder, connection);
                }
            }

            // Now we can process the shortcuts
            foreach (var shortcutID in shortcutsById.Keys)
            {
                var connections = shortcutsById[shortcutID];
                var first = connections.First();

                // Example: a connection in folders A;B;C with all three entries selected moves
                // whole; with only B selected, the destination gets group B and the source keeps
                // A;C.
                if (first.Groups.Length == connections.Count)
                {
                    // All the shortcuts are selected, so the whole connection is moved.
                    toMove.Add(first);
                    // Registered under every folder, so the folder checks below see it as leaving
                    // each of them.
                    RegisterGroupAndID(movingByFolder, first, true);
                    continue;
                }

                // One or more shortcuts are being moved. So create a new connection for the destination, and update the current one.
                var folders = first.Groups.ToList();
                var shortcutFolders = new List<string>();

                foreach (var connection in connections)
                {
                    folders.Remove(connection.GroupMain);
                    shortcutFolders.Add(connection.GroupMain);
                }

                var destination = first.Clone(false, true);
                // The source-side update is based on the connection found by ID in the connection
                // service, not on the selected shortcut entry.
                var update = ConnectionService.FindConnection(shortcutID);

                // Joins the folder names with ';' to build the multi-folder Group value.
                destination.Group = shortcutFolders.Aggregate((p, n) => p + ";" + n);
                update.Group = folders.Aggregate((p, n) => p + ";" + n);

                // A separate object holds only the moving folders, so the folder checks count the
                // connection under those folders alone.
                var templateDestination = first.Clone(true, true);
                templateDestination.Group = destination.Group;

                RegisterGroupAndID(movingByFolder, templateDestination, true);

                toMove.Add(destination);
                toRemove.Add(update);
            }

            // Process the orphans
            foreach (var group in orphans)
            {
                // Starts from everything currently in the folder; the loop below removes IDs that
                // are moving from it or from its subfolders.
                var containing = ConnectionService.FindConnectionsInGroup(group.GroupMain).ToList();

                // Move the inherited sub-connections (references from root)
                foreach (var folderKey in movingByFolder.Keys.Where(c => c == group.GroupMain || c.StartsWith(group.GroupMain + @"\")).ToArray())
                {
                    foreach (var id in movingByFolder[folderKey])
                    {
                        containing.Where(c => c.ID == id).ToArray().ForEach(i => containing.Remove(i));
                    }
                }

                // We have moved everything
                if (containing.Count == 0)
                {
                    toMove.Add(group);
                    continue;
                }

                toMove.Add(group.Clone(false, true));
            }

            // Saved before the switch, while the data source still targets the source repository.
            toRemove.ForEach(c => ConnectionService.SaveConnection(ConnectionService.DataSource, c, null, ConnectionDataSourceDestination.Auto, true) );

            // Switches to the destination before the moves are saved; each moved entry also gets
            // the destination RepositoryID set explicitly.
            ThreadManager.Invoke(() => ChangeRepository(destinationRepositoryID), false);

            // Sort the connections so they are insert in the correct order
            toMove.OrderBy(t => t.ConnectionType == ConnectionType.Group ? 0 : 1).ThenBy(c => c.Group).ForEach(c =>
            {
                c.RepositoryID = destinationRepositoryID.ToString();
                ConnectionService.SaveConnection(ConnectionService.DataSource, c, null, ConnectionDataSourceDestination.Auto, true);
            });

            // For the server data-source type, its server cache is cleared so the moved entries
            // are read back fresh.
            if (ConnectionService.DataSource.DataSourceType == DataSourceType.RemoteDesktopManagerServer)
            {
                (ConnectionService.DataSource as IRDMSConnectionDataSource).Client.ResetServerCache(ServerCacheElement.All);
            }

            ThreadManager.Invoke(() => ActionService.RefreshConnections(false, false, true, false), false);
        }

        /// <summary>
        /// Clears IsLocked first, then locks again and tears down the connections if needed.
        /// </summary>
        public static void CheckRootMasterPassword(BaseConnectionDataSource dataSource)
        {
            IsLocked = false;

            // Master password validation
            if (UIService.FrmMain.ExecutingFirstLoad && dataSource.UserCancelled || !ValidateMasterPassword(dataSource.RepositoryID.ToGuid()))
            {
                IsLocked = true;

                ConnectionService.IsReady = false;
                dataSource.UserCancelled = true;

                ConnectionService.DisposeAndClearConnections(true);
            }
        }

        /// <summary>
        /// True when master passwords are off, the repository is unknown, the last confirmed hash
        /// still matches, or the repository has no hash; otherwise prompts until the password
        /// verifies (true) or an empty entry cancels (false).
        /// </summary>
        public static bool ValidateMasterPassword(Guid id)
        {
            if (!DataSourceService.DataSource.MasterPasswordEnabled)
            {
                return true;
            }

            // An entry is created the first time a repository is checked, so RepositorySecurities
            // gains at most one per ID.
            var rs = RepositorySecurities.FirstOrDefault(r => r.ID == id);
            if (rs == null)
            {
                rs = new RepositorySecurity(id, true, new byte[0]);
                RepositorySecurities.Add(rs);
            }

            var rep = GetRepository(id);
            if (rep == null)
            {
                return true;
            }

            // A change to the repository's hash since the last confirmation locks it again; a null
            // hash is compared as an empty array.
            if (!(rs).LastConfirmedPasswordHash.SequenceEqual((rep).RepositorySettings.MasterPasswordHash ?? new byte[0]))
            {
                (rs).Locked = true;
            }

            if (!rs.Locked)
            {
                return true;
            }

            byte[] hash = rep.RepositorySettings.MasterPasswordHash;
            // With no password set, the entry is unlocked and keeps its last confirmed hash.
            if (hash == null || hash.Length == 0)
            {
                UnlockRepository(id, rs.LastConfirmedPasswordHash);
                return true;
            }

            string password;

            // Loops on wrong passwords; only an empty or null answer ends the loop without
            // unlocking.
            do
            {
                password = UIService.ShowVaultLogin((rep).Name, (rep).LargeImage);
                if (string.IsNullOrEmpty(password))
                {
                    return false;
                }
            } while (!Daldevel.Cryptography.Managed.VerifyPassword(Encoding.UTF8.GetBytes(password), hash));

            // Storing the current hash as confirmed lets later calls pass without a prompt until
            // that hash changes.
            UnlockRepository(id, hash);
            return true;
        }

        private static RepositoryEntity[] GetRepositoriesFromCache(bool includeDefault)
        {
            // Array.Clone is shallow: callers may reorder or replace items without touching the
            // cache, but the entities are shared. Every call here passes true, so the empty-GUID
            // entry stays in.
            var cloned = (RepositoryEntity[]) allRepositories.Clone();
            return includeDefault ? cloned : cloned.Where(r => r.ID != Guid.Empty).ToArray();
        }

        /// <summary>
        /// Records moving connection IDs per folder name so Transfer can tell what is leaving each
        /// folder. With moveAll the ID goes under every folder in Groups, otherwise only under
        /// GroupMain; duplicate IDs are not filtered out.
        /// </summary>
        private static void RegisterGroupAndID(Dictionary<string, List<Guid>> movingByFolder, Connection connection, bool moveAll = false)
        {
            if (!moveAll)
            {
                if (!movingByFolder.ContainsKey(connection.GroupMain))
                {
                    movingByFolder.Add(connection.GroupMain, new List<Guid>());
                }
                movingByFolder[(connection).GroupMain].Add(connection.ID);
            }
            else
            {
                foreach (var group in connection.Groups)
                {
                    if (!movingByFolder.ContainsKey(group))
                    {
                        movingByFolder.Add(group, new List<Guid>());
                    }
                    movingByFolder[group].Add((connection).ID);
                }
            }
        }
    }
}

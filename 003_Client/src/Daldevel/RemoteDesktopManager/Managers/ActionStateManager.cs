/*
 * Holds shared ActionState objects that decide, for a given connection, whether a UI action is
 * shown (IsVisible) and enabled (IsSensitive). Each public property builds its ActionState on
 * first read and stores it in a static field, so every caller gets the same instance afterwards.
 * The predicates are evaluated each time they are called, against global manager state, so their
 * answers follow changes in that state. Most sensitivity checks start with connection readiness,
 * an unexpired subscription and an unlocked repository, then add offline, policy or security
 * conditions.
 */
using Daldevel.RemoteDesktopManager.Business;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager;
using Client.Views.Controls;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Only static members, so an instance of this class carries no state of its own.
    /// </summary>
    public class ActionStateManager
    {
        private static ActionState databaseSettingsState;
        /// <summary>
        /// The null checks on DataSource and Security come before their members are read, and
        /// &amp;&amp; short-circuits, so a missing data source just yields false. Visibility also
        /// needs online mode, settings support and the ManageDataSources right, while sensitivity
        /// only needs readiness and an active subscription.
        /// </summary>
        public static ActionState DatabaseSettingsState => databaseSettingsState ??= new ActionState
        {
            IsVisible = (connection) => ConnectionManager.DataSource != null && ConnectionManager.DataSource.Security != null && ConnectionManager.DataSource.Security.IsSupported && !OfflineService.IsOffline && DataSourceManager.DataSource != null && DataSourceManager.DataSource.IsDataSourceSettingsSupported && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ManageDataSources),
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired
        };

        /// <summary>
        /// These backing fields stay null until their property is first read, after which the
        /// stored instance is returned.
        /// </summary>
        private static ActionState addEntryState;
        private static ActionState addSessionState;
        private static ActionState addFolderState;
        private static ActionState addCredentialState;
        private static ActionState addDataEntryState;

        /// <summary>
        /// connection?.IsChild != true is true both for a null connection and for one whose IsChild
        /// is false, so adding is allowed with nothing selected but blocked under a child entry.
        /// </summary>
        public static ActionState AddEntryState => addEntryState ??= new ActionState
        {
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && connection?.IsChild != true
        };

        /// <summary>
        /// Unlike entries and folders, sessions have no child check, so a child selection does not
        /// block them.
        /// </summary>
        public static ActionState AddSessionState => addSessionState ??= new ActionState
        {
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked
        };

        public static ActionState AddFolderState => addFolderState ??= new ActionState
        {
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && connection?.IsChild != true
        };

        /// <summary>
        /// Also requires being online or offline with write access.
        /// </summary>
        public static ActionState AddCredentialState => addCredentialState ??= new ActionState
        {
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline
        };

        /// <summary>
        /// With the private vault current and the OnlyAllowCredentialsInPrivateVault policy on, the
        /// last clause is false (false || false), which disables adding data entries.
        /// </summary>
        public static ActionState AddDataEntryState => addDataEntryState ??= new ActionState
        {
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && (!PrivateConnectionService.IsCurrent || !PolicyManager.Policy.OnlyAllowCredentialsInPrivateVault)
        };

        /// <summary>
        /// The getters below use ?? with an assignment expression, which has the same effect as ??=
        /// above.
        /// </summary>
        private static ActionState cloneConnectionState;
        private static ActionState deleteConnectionState;
        private static ActionState openSessionState;
        private static ActionState customOpenSessionState;
        private static ActionState openConnectionState;
        private static ActionState closeSessionState;
        private static ActionState openFullscreenState;
        private static ActionState openEmbeddedState;
        private static ActionState editConnetionState;
        private static ActionState renameConnectionState;
        private static ActionState importConnectionState;
        private static ActionState exportSelectionState;
        private static ActionState exportAllConnectionsState;

        /// <summary>
        /// connection != null is tested before SecurityManager.EnableDelete, so that call never
        /// receives null from here.
        /// </summary>
        public static ActionState DeleteConnectionState => deleteConnectionState ?? (deleteConnectionState = new ActionState
        {
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && connection != null &&
                        SecurityManager.EnableDelete(connection)
        });

        public static ActionState CloneConnectionState => cloneConnectionState ?? (cloneConnectionState = new ActionState
        {
            IsVisible = (connection) =>
            {
                // Built anew on every evaluation from the main form, so visibility follows the
                // form's current selection and the connection argument is not used.
                ConnectionControlStates con = new ConnectionControlStates(UIManager.FrmMain);

                // Visible only off the root, with a grouped connection selected, adding allowed,
                // no embedded data in attachments, no cross-department group and an available
                // type.
                return !con.IsRootSelected && (con.ConnectionWithGroup != null) && con.CanAdd && (!con.HasEmbeddedDataInAttachment && !con.HasCrossDepartmentGroup && (con.IsTypeAvailable));
            },
            IsSensitive = (connection) => IsReadyOrOffline && LicenseNotExpired && !RepositoryManager.IsLocked
        });
        /// <summary>
        /// Visible for an unopened session type when opening with parameters is allowed;
        /// sensitivity additionally needs the type and subtype to support opening. The null test
        /// guards the later connection.ConnectionType read.
        /// </summary>
        public static ActionState OpenSessionState => openSessionState ?? (openSessionState = new ActionState
        {
            IsVisible = (connection) => connection != null && ConnectionDefinitionManager.IsSessionType(connection, true) && !PolicyManager.Policy.DisableOpenWithParameters && !OpenedConnectionManager.IsOpened(connection),
            IsSensitive = (connection) => connection != null && ConnectionTypeService.SupportOpen(connection.ConnectionType, connection.ConnectionSubType)
        });
        /// <summary>
        /// Sets only IsVisible, with the same condition as OpenSessionState's visibility.
        /// </summary>
        public static ActionState CustomOpenSessionState => customOpenSessionState ?? (customOpenSessionState = new ActionState
        {
            IsVisible = (connection) => connection != null && ConnectionDefinitionManager.IsSessionType(connection, true) && !PolicyManager.Policy.DisableOpenWithParameters && !OpenedConnectionManager.IsOpened(connection),
        });

        /// <summary>
        /// Folds OpenSessionState's visibility and sensitivity conditions into a single sensitivity
        /// check.
        /// </summary>
        public static ActionState OpenConnectionState => openConnectionState ?? (openConnectionState = new ActionState
        {
            IsSensitive = (connection) => connection != null && ConnectionDefinitionManager.IsSessionType(connection, true) && !PolicyManager.Policy.DisableOpenWithParameters && !OpenedConnectionManager.IsOpened(connection) && ConnectionTypeService.SupportOpen(connection.ConnectionType, connection.ConnectionSubType)

        });
        /// <summary>
        /// The single connection is wrapped in an array for CanCloseConnection; it must also be
        /// open and not a data entry.
        /// </summary>
        public static ActionState CloseSessionState => closeSessionState ?? (closeSessionState = new ActionState
        {
            IsVisible = (connection) => connection != null && !ConnectionDefinitionManager.IsDataEntryType(connection, true) && ConnectionService.CanCloseConnection(new Connection[] { connection }) && OpenedConnectionManager.IsOpened(connection)
        });

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so when the state manager is unsupported the last part
        /// is true; otherwise it needs ConnectionStateInformations set and at least one of: not a
        /// group, check-out not unsupported, required check-out not fulfilled.
        /// </summary>
        public static ActionState OpenFullscreenState => openFullscreenState ?? (openFullscreenState = new ActionState
        {
            IsVisible = (connection) => connection != null && !connection.IsExternalRepository && ConnectionTypeManager.SupportFullScreen(connection.ConnectionType, connection.ConnectionSubType) && (!ConnectionStateManager.IsSupported || ConnectionStateManager.ConnectionStateInformations != null && (!ConnectionDefinitionManager.IsGroupType(connection, true) || !ConnectionStateManager.IsNotSupportedCheckOut(connection) || !ConnectionStateManager.IsRequiredCheckOutFulfilled(connection)))
        });

        /// <summary>
        /// Shown for any non-external connection, but enabled only when the repository is writable
        /// and the connection's descriptor is supported.
        /// </summary>
        public static ActionState EditConnetionState => editConnetionState ?? (editConnetionState = new ActionState
        {
            IsVisible = (connection) => connection != null && !connection.IsExternalRepository,
            IsSensitive = (connection) => ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && OfflineManager.IsOnlineOrWritableOffline && (connection != null) && SupportManager.IsSupported(ConnectionTypeService.GetDescriptor(connection))
        });
        /// <summary>
        /// Enabling also needs the type to support embedded display.
        /// </summary>
        public static ActionState OpenEmbeddedState => openEmbeddedState ?? (openEmbeddedState = new ActionState
        {
            IsVisible = (connection) => connection != null && !connection.IsExternalRepository,
            IsSensitive = (connection) => connection != null && ConnectionManager.IsReady && !RegistrationManager.SubscriptionExpired && !RepositoryManager.IsLocked && ConnectionTypeManager.SupportEmbedded(connection) && SupportManager.IsSupported(ConnectionTypeService.GetDescriptor(connection))
        });

        /// <summary>
        /// Renaming depends only on a connection being passed.
        /// </summary>
        public static ActionState RenameConnectionState => renameConnectionState ?? (renameConnectionState = new ActionState
        {
            IsSensitive = (connection) => connection != null
        });

        public static ActionState ImportConnectionState => importConnectionState ?? (importConnectionState = new ActionState
        {
            IsSensitive = (connection) =>
            {
                // Built per evaluation so the add-permission check uses the current selection and
                // root state.
                ConnectionControlStates controlState = new ConnectionControlStates(UIManager.FrmMain);
                // Blocked in favorites, recent and opened views and while offline; needs add
                // rights at the selected group, import rights or the private vault, and no policy
                // forbidding import there or restricting the private vault to credentials.
                return !RegistrationManager.SubscriptionExpired && ConnectionManager.IsReady && !FavoriteManager.IsCurrent && !MRUConnectionManager.IsCurrent && !OpenedConnectionManager.IsCurrent && !OfflineManager.IsOffline && SecurityManager.EnableAdd(controlState.ConnectionWithGroup, controlState.IsRootSelected) && (SecurityManager.CanImport || PrivateConnectionManager.IsCurrent) && (!PolicyManager.Policy.DisableImportInPrivateVault || !PrivateConnectionManager.IsCurrent) && (!PrivateConnectionService.IsCurrent || !PolicyManager.Policy.OnlyAllowCredentialsInPrivateVault);
            }
        });

        /// <summary>
        /// The parentheses make a non-null connection required in every case, even when
        /// OfflineService.AllowExport would otherwise enable export.
        /// </summary>
        public static ActionState ExportSelectionState => exportSelectionState ?? (exportSelectionState = new ActionState
        {
            IsSensitive = (connection) => connection != null && ((ConnectionManager.IsReady && !ArrayUtils.IsNullOrEmpty(UIManager.FrmMain.CurrentConnectionsWithGroups) && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent)) || OfflineService.AllowExport)
        });

        /// <summary>
        /// Same rule without the connection test, so the argument is ignored.
        /// </summary>
        public static ActionState ExportAllConnectionsState => exportAllConnectionsState ?? (exportAllConnectionsState = new ActionState
        {
            IsSensitive = (connection) => (ConnectionManager.IsReady && !ArrayUtils.IsNullOrEmpty(UIManager.FrmMain.CurrentConnectionsWithGroups) && (SecurityManager.CanExport || PrivateConnectionManager.IsCurrent)) || OfflineService.AllowExport
        });
        /// <summary>
        /// Used by CloneConnectionState; returns false as soon as RegistrationService is not ready,
        /// without asking ConnectionManager.
        /// </summary>
        private static bool IsReadyOrOffline
        {
            get
            {
                if (!RegistrationService.IsReady)
                {
                    return false;
                }
                return ConnectionManager.IsReadyOrOffline;
            }
        }

        /// <summary>
        /// Used by CloneConnectionState's sensitivity check.
        /// </summary>
        private static bool LicenseNotExpired => !RegistrationManager.SubscriptionExpired;
    }
}

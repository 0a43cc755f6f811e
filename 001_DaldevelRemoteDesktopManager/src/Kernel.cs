/*
 * Exposes each application service and factory as a static read-only property that asks
 * ServiceContainer for the instance registered under that exact interface type. Nothing is cached
 * here: every property read does a fresh dictionary lookup, so the next read sees a later Register
 * call for the same type. A read made before any registration for that type returns null, and the
 * failure only appears when the caller dereferences the result. Kernel registers nothing itself,
 * so registration has to happen before first use.
 */
using System.Diagnostics.CodeAnalysis;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Static facade with no fields or state of its own. The ServiceContainer dictionary is the
    /// single source of truth, so Kernel and a direct ServiceContainer.Resolve&lt;T&gt;() call
    /// return the same object for a given interface.
    /// </summary>
    public static class Kernel
    {
        /// <summary>
        /// Sits outside the IService Definitions region but resolves the same way. Like the others,
        /// it returns null until an instance is registered with typeof(Services.IRDPService) as the
        /// key.
        /// </summary>
        public static Services.IRDPService RDPService => ServiceContainer.Resolve<Services.IRDPService>();

        #region IService Definitions

        /// <summary>
        /// Every property in this region follows one pattern: the property type and the type
        /// argument to Resolve name the same interface, because the container key is that Type and
        /// the stored IService is cast to it. Example: after
        /// ServiceContainer.Register(typeof(Services.IActionService), impl), ActionService returns
        /// impl; if impl did not implement IActionService, the cast inside Resolve&lt;T&gt; would
        /// throw InvalidCastException on this read.
        /// </summary>
        public static Services.IActionService ActionService => ServiceContainer.Resolve<Services.IActionService>();
        public static Services.IAddOnService AddOnService => ServiceContainer.Resolve<Services.IAddOnService>();
        public static Services.IAdvancedSearchService AdvancedSearchService => ServiceContainer.Resolve<Services.IAdvancedSearchService>();
        public static Services.IApplicationService ApplicationService => ServiceContainer.Resolve<Services.IApplicationService>();
        public static Services.IAzureAuthService AzureAuthService => ServiceContainer.Resolve<Services.IAzureAuthService>();
        /// <summary>
        /// LocalLogService and LogService further down use separate keys, ILocalLogService and
        /// ILogService. Registering one does not make the other resolve, since Resolve matches the
        /// exact Type and does not look at base interfaces.
        /// </summary>
        public static Services.ILocalLogService LocalLogService => ServiceContainer.Resolve<Services.ILocalLogService>();
        public static Services.IAuthenticationService AuthenticationService => ServiceContainer.Resolve<Services.IAuthenticationService>();
        public static Services.IBackupService BackupService => ServiceContainer.Resolve<Services.IBackupService>();
        public static Services.IBitwardenService BitwardenService => ServiceContainer.Resolve<Services.IBitwardenService>();
        public static Services.ICertificateService CertificateService => ServiceContainer.Resolve<Services.ICertificateService>();
        public static Services.IClipboardService ClipboardService => ServiceContainer.Resolve<Services.IClipboardService>();
        public static Services.IConnectionDefinitionService ConnectionDefinitionService => ServiceContainer.Resolve<Services.IConnectionDefinitionService>();
        public static Services.IConnectionOverrideService ConnectionOverrideService => ServiceContainer.Resolve<Services.IConnectionOverrideService>();
        /// <summary>
        /// ConnectionService sits among several connection accessors (ConnectionDefinitionService,
        /// ConnectionOverrideService, ConnectionStringService, ConnectionTypeService). Each is a
        /// distinct key and must be registered on its own.
        /// </summary>
        public static Services.IConnectionService ConnectionService => ServiceContainer.Resolve<Services.IConnectionService>();
        public static Services.IConnectionStringService ConnectionStringService => ServiceContainer.Resolve<Services.IConnectionStringService>();
        public static Services.IConnectionTypeService ConnectionTypeService => ServiceContainer.Resolve<Services.IConnectionTypeService>();
        public static Services.IConsoleService ConsoleService => ServiceContainer.Resolve<Services.IConsoleService>();
        public static Services.IContactTypeService ContactTypeService => ServiceContainer.Resolve<Services.IContactTypeService>();
        /// <summary>
        /// SyncTypeService breaks the alphabetical order of the surrounding properties. The order
        /// has no effect, because each property is resolved independently when it is read.
        /// </summary>
        public static Services.ISyncTypeService SyncTypeService => ServiceContainer.Resolve<Services.ISyncTypeService>();
        public static Services.ICountryService CountryService => ServiceContainer.Resolve<Services.ICountryService>();
        public static Services.ICredentialService CredentialService => ServiceContainer.Resolve<Services.ICredentialService>();
        public static Services.ICredentialTypeService CredentialTypeService => ServiceContainer.Resolve<Services.ICredentialTypeService>();
        public static Services.IDataEntryConnectionTypeService DataEntryConnectionTypeService => ServiceContainer.Resolve<Services.IDataEntryConnectionTypeService>();
        public static Services.IDataSourceAuthenticationService DataSourceAuthenticationService => ServiceContainer.Resolve<Services.IDataSourceAuthenticationService>();
        public static Services.IDataSourceService DataSourceService => ServiceContainer.Resolve<Services.IDataSourceService>();
        public static Services.IDataSourceTypeService DataSourceTypeService => ServiceContainer.Resolve<Services.IDataSourceTypeService>();
        public static Services.IDaldevelHubService DaldevelHubService => ServiceContainer.Resolve<Services.IDaldevelHubService>();
        public static Services.IDiagnosticService DiagnosticService => ServiceContainer.Resolve<Services.IDiagnosticService>();
        public static Services.IDocumentTypeService DocumentTypeService => ServiceContainer.Resolve<Services.IDocumentTypeService>();
        public static Services.IDomainService DomainService => ServiceContainer.Resolve<Services.IDomainService>();
        public static Services.IDropBoxService DropBoxService => ServiceContainer.Resolve<Services.IDropBoxService>();
        public static Services.IEmbeddedViewService EmbeddedViewService => ServiceContainer.Resolve<Services.IEmbeddedViewService>();
        public static Services.IEncryptionService EncryptionService => ServiceContainer.Resolve<Services.IEncryptionService>();
        public static Services.IErrorService ErrorService => ServiceContainer.Resolve<Services.IErrorService>();
        public static Services.IFileService FileService => ServiceContainer.Resolve<Services.IFileService>();
        public static Services.IGroupConnectionService GroupConnectionService => ServiceContainer.Resolve<Services.IGroupConnectionService>();
        public static Services.IGroupConnectionTypeService GroupConnectionTypeService => ServiceContainer.Resolve<Services.IGroupConnectionTypeService>();
        public static Services.IGroupInfoService GroupInfoService => ServiceContainer.Resolve<Services.IGroupInfoService>();
        public static Services.IHtmlExportService HtmlExportService => ServiceContainer.Resolve<Services.IHtmlExportService>();
        /// <summary>
        /// ImageService here and ImageFactory near the end of the class are different keys, one
        /// under Services and one under Core.Graphics.
        /// </summary>
        public static Services.IImageService ImageService => ServiceContainer.Resolve<Services.IImageService>();
        public static Services.IImageUtilsService ImageUtilsService => ServiceContainer.Resolve<Services.IImageUtilsService>();
        public static Services.IImportExportService ImportExportService => ServiceContainer.Resolve<Services.IImportExportService>();
        public static Services.IInstallationPathService InstallationPathService => ServiceContainer.Resolve<Services.IInstallationPathService>();
        public static Services.IKeywordsService KeywordsService => ServiceContainer.Resolve<Services.IKeywordsService>();
        public static Services.ILastPassService LastPassService => ServiceContainer.Resolve<Services.ILastPassService>();
        public static Services.ILocalizationService LocalizationService => ServiceContainer.Resolve<Services.ILocalizationService>();
        public static Services.ILockService LockService => ServiceContainer.Resolve<Services.ILockService>();
        /// <summary>
        /// A caller holding an ILogService reference from an earlier read keeps using that
        /// reference after a new ILogService is registered. Only fresh reads of this property see
        /// the new instance.
        /// </summary>
        public static Services.ILogService LogService => ServiceContainer.Resolve<Services.ILogService>();
        public static Services.INameIDService NameIDService => ServiceContainer.Resolve<Services.INameIDService>();
        public static Services.INetworkService NetworkService => ServiceContainer.Resolve<Services.INetworkService>();
        public static Services.IOfflineService OfflineService => ServiceContainer.Resolve<Services.IOfflineService>();
        public static Services.IOnePasswordService OnePasswordService => ServiceContainer.Resolve<Services.IOnePasswordService>();
        public static Services.IOpenedConnectionService OpenedConnectionService => ServiceContainer.Resolve<Services.IOpenedConnectionService>();
        public static Services.IOptionService OptionService => ServiceContainer.Resolve<Services.IOptionService>();
        public static Services.IPasswordComplexityService PasswordComplexityService => ServiceContainer.Resolve<Services.IPasswordComplexityService>();
        public static Services.IPasswordStrengthService PasswordStrengthService => ServiceContainer.Resolve<Services.IPasswordStrengthService>();
        public static Services.IPasswordTemplateService PasswordTemplateService => ServiceContainer.Resolve<Services.IPasswordTemplateService>();
        public static Services.IPingService PingService => ServiceContainer.Resolve<Services.IPingService>();
        /// <summary>
        /// The property is named PlayList while its interface is IPlayListService. Callers write
        /// Kernel.PlayList, but the container key is still typeof(Services.IPlayListService).
        /// </summary>
        public static Services.IPlayListService PlayList => ServiceContainer.Resolve<Services.IPlayListService>();
        public static Services.IPMProService PMProService => ServiceContainer.Resolve<Services.IPMProService>();
        public static Services.IPortService PortService => ServiceContainer.Resolve<Services.IPortService>();
        public static Services.IPrivateConnectionService PrivateConnectionService => ServiceContainer.Resolve<Services.IPrivateConnectionService>();
        public static Services.IPrivateKeyService PrivateKeyService => ServiceContainer.Resolve<Services.IPrivateKeyService>();
        public static Services.IProfileService ProfileService => ServiceContainer.Resolve<Services.IProfileService>();
        public static Services.IQuickConnectService QuickConnectService => ServiceContainer.Resolve<Services.IQuickConnectService>();
        /// <summary>
        /// RDMOService and RDMSService resolve distinct keys, so each needs its own registration
        /// even if one object implements both interfaces. Registering an object only under
        /// typeof(Services.IRDMSService) leaves RDMOService null.
        /// </summary>
        public static Services.IRDMOService RDMOService => ServiceContainer.Resolve<Services.IRDMOService>();
        public static Services.IRDMSService RDMSService => ServiceContainer.Resolve<Services.IRDMSService>();
        public static Services.IRegistrationService RegistrationService => ServiceContainer.Resolve<Services.IRegistrationService>();
        public static Services.IRemoteCommandService RemoteCommandService => ServiceContainer.Resolve<Services.IRemoteCommandService>();
        public static Services.IReportService ReportService => ServiceContainer.Resolve<Services.IReportService>();
        public static Services.IRepositoryService RepositoryService => ServiceContainer.Resolve<Services.IRepositoryService>();
        public static Services.IRoleService RoleService => ServiceContainer.Resolve<Services.IRoleService>();
        public static Services.IRootConnectionService RootConnectionService => ServiceContainer.Resolve<Services.IRootConnectionService>();
        public static Services.IRtfHelperService RtfHelperService => ServiceContainer.Resolve<Services.IRtfHelperService>();
        public static Services.IScreenHelperService ScreenHelperService => ServiceContainer.Resolve<Services.IScreenHelperService>();
        public static Services.ISecurityGroupService SecurityGroupService => ServiceContainer.Resolve<Services.ISecurityGroupService>();
        /// <summary>
        /// The four Security accessors (group, provider, role and the plain SecurityService) each
        /// look up their own interface. None falls back to another when its key is missing.
        /// </summary>
        public static Services.ISecurityProviderService SecurityProviderService => ServiceContainer.Resolve<Services.ISecurityProviderService>();
        public static Services.ISecurityRoleService SecurityRoleService => ServiceContainer.Resolve<Services.ISecurityRoleService>();
        public static Services.ISecurityService SecurityService => ServiceContainer.Resolve<Services.ISecurityService>();
        public static Services.ISendKeyService SendKeyService => ServiceContainer.Resolve<Services.ISendKeyService>();
        public static Services.ISessionToolService SessionToolService => ServiceContainer.Resolve<Services.ISessionToolService>();
        public static Services.ISessionToolTypeService SessionToolTypeService => ServiceContainer.Resolve<Services.ISessionToolTypeService>();
        public static Services.IStickyPasswordService StickyPasswordService => ServiceContainer.Resolve<Services.IStickyPasswordService>();
        public static Services.ISupportService SupportService => ServiceContainer.Resolve<Services.ISupportService>();
        public static Services.ISystemService SystemService => ServiceContainer.Resolve<Services.ISystemService>();
        public static Services.ITeamPassService TeamPassService => ServiceContainer.Resolve<Services.ITeamPassService>();
        public static Services.ITemplateService TemplateService => ServiceContainer.Resolve<Services.ITemplateService>();
        public static Services.ITrackingService TrackingService => ServiceContainer.Resolve<Services.ITrackingService>();
        /// <summary>
        /// TrayiconService and TrayNotifierService resolve independently; a null from one says
        /// nothing about whether the other is registered.
        /// </summary>
        public static Services.ITrayiconService TrayiconService => ServiceContainer.Resolve<Services.ITrayiconService>();
        public static Services.ITrayNotifierService TrayNotifierService => ServiceContainer.Resolve<Services.ITrayNotifierService>();
        public static Services.ITwoFactorService TwoFactorService => ServiceContainer.Resolve<Services.ITwoFactorService>();
        /// <summary>
        /// Like every accessor, reading UIService costs a ContainsKey check plus an indexer lookup.
        /// Code that reads it in a tight loop can keep the result in a local, accepting that a
        /// later re-registration will not be picked up.
        /// </summary>
        public static Services.IUIService UIService => ServiceContainer.Resolve<Services.IUIService>();
        public static Services.IUpdateService UpdateService => ServiceContainer.Resolve<Services.IUpdateService>();
        public static Services.IUserNotificationService UserNotificationService => ServiceContainer.Resolve<Services.IUserNotificationService>();
        public static Services.IUserService UserService => ServiceContainer.Resolve<Services.IUserService>();
        public static Services.IVariableService VariableService => ServiceContainer.Resolve<Services.IVariableService>();
        public static Services.IVPNService VPNService => ServiceContainer.Resolve<Services.IVPNService>();
        public static Services.IWebBrowserService WebBrowserService => ServiceContainer.Resolve<Services.IWebBrowserService>();
        /// <summary>
        /// To add a service, add a property here with the same pattern. Then register an object
        /// that is both an IService, which Register requires, and an instance of the new interface,
        /// which the cast in Resolve&lt;T&gt; requires.
        /// </summary>
        public static Services.IZohoVaultService ZohoVaultService => ServiceContainer.Resolve<Services.IZohoVaultService>();

        #endregion

        /// <summary>
        /// The three factory accessors come from Core namespaces but use the same container. Their
        /// registered objects must therefore also be IService instances, since the dictionary holds
        /// only IService values.
        /// </summary>
        public static Core.Graphics.IImageFactory ImageFactory => ServiceContainer.Resolve<Core.Graphics.IImageFactory>();
        /// <summary>
        /// Returns null until a factory is registered under typeof(Core.IConnectorFactory); this
        /// lookup works exactly like the service lookups above.
        /// </summary>
        public static Core.IConnectorFactory ConnectorFactory => ServiceContainer.Resolve<Core.IConnectorFactory>();
        /// <summary>
        /// BitmapWrapperFactory and ImageFactory are separate keys even though both live in
        /// Core.Graphics, so each needs its own registration.
        /// </summary>
        public static Core.Graphics.IBitmapWrapperFactory BitmapWrapperFactory => ServiceContainer.Resolve<Core.Graphics.IBitmapWrapperFactory>();
    }
}

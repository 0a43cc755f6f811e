/*
 * Exposes application settings as typed properties next to the IOption object in Options, with
 * LoadOptions and SaveOptions to read and store them. Most properties are read-only. Only a few
 * have setters: the ping settings, the copy options, the selected status IDs for the connection
 * status report, multi-thread loading, host selection and two of the expiry notification day
 * counts.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOptionService : IService
    {
        bool AllowTabArrangement { get; }

        bool AllowTabUndocking { get; }

        bool CheckForUpdateIncludeBeta { get; }

        AutoUpdateType CheckForUpdateType { get; }

        /// <summary>
        /// The code page is exposed as a plain int, not as an encoding object.
        /// </summary>
        int CommandLineCodePage { get; }

        /// <summary>
        /// This property has a setter, so callers can write the selected status IDs back through
        /// the service.
        /// </summary>
        string[] ConnectionStatusReportSelectedStatusIDs { get; set; }

        ConnectionCopyParameters CopyOptionParameters { get; set; }

        bool CopyOptionResolveVariables { get; set; }

        FtpApplication DefaultFtpApplication { get; }

        WebBrowserApplication DefaultLogMeInApplication { get; }

        bool DefaultOpenEmbedded { get; }

        VNCType DefaultVNCApplication { get; }

        VNCSelectDisplayMode DefaultVNCSelectDisplayMode { get; }

        WebBrowserApplication DefaultWebBrowserApplication { get; }

        bool DisableAppleScript { get; }

        bool DisableExecuteTypingMacroBalloon { get; }

        bool DisableFooterMac { get; }

        /// <summary>
        /// One of the few boolean options that callers can change through the service.
        /// </summary>
        bool DisableMultiThreadLoading { get; set; }

        bool DisableRibbonMac { get; }

        RDPEngineMac EngineMac { get; }

        bool EnsurePasswordVaultManagerPresent { get; }

        FreeRDPCodecLevel FreeRDPCodecLevel { get; }

        FreeRDPGatewayTransport FreeRDPGatewayTransport { get; }

        string GoogleAuthenticatorAccountNameOverride { get; }

        string HttpBrowserLinkerApplicationKey { get; }

        int KeePassDelay { get; }

        int LogMeInProcessTime { get; }

        int MRUPasswordPatternMaxItem { get; }

        int NotificationExpiringDays { get; }

        /// <summary>
        /// The passport and software renewal day counts have setters, but NotificationExpiringDays
        /// and NotificationExpiringWarrantyDays do not.
        /// </summary>
        int NotificationExpiringPassportDays { get; set; }

        int NotificationExpiringSoftwareRenewalDays { get; set; }

        int NotificationExpiringWarrantyDays { get; }

        OfflineSecurity OfflineSecurity { get; }

        OptionExtension OptionExtension { get; }

        IOption Options { get; }

        /// <summary>
        /// PingConnectionMethod and PingTimeout both have setters; the interface does not state the
        /// unit of the timeout.
        /// </summary>
        PingConnectionMethod PingConnectionMethod { get; set; }

        int PingTimeout { get; set; }

        string RDPApplicationPathOverride { get; }

        string RemoteToolsCustomProxyServerHost { get; }

        int RemoteToolsCustomProxyServerPort { get; }

        RemoteCommandMode RemoteToolsMode { get; }

        ScreenConnectVersion ScreenConnectVersion { get; }

        HostValue SelectHostByOption { get; set; }

        int ServicesSearchTimeout { get; }

        bool ShowTabsOnUndockedWindows { get; }

        bool UseSecretServerLegacyInterface { get; }

        /// <summary>
        /// No debug level property is exposed, so callers test a DebugLevel through this method.
        /// </summary>
        bool IsDebugLevel(DebugLevel level);

        void LoadOptions();

        /// <summary>
        /// forceSave defaults to false, so a plain SaveOptions() call passes false.
        /// </summary>
        void SaveOptions(bool forceSave = false);
    }
}

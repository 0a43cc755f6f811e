/*
 * Holds one Options object, loaded lazily from an XML file in the per-user application data folder
 * and written back to the same file. The Options getter triggers the first load, so SaveOptions,
 * which reads through the getter, never writes null. Saving before any load first reads the file
 * or takes the defaults, then writes that object. The remaining properties are constants or plain
 * auto-properties, and none of them is saved with Options.
 */
using System;
using System.IO;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Loads and saves the options in the user's configuration folder. Only Options, LoadOptions,
    /// SaveOptions and IsDebugLevel carry settings; the other members answer their defaults.
    /// </summary>
    public class OptionService : IOptionService
    {
        private Options options;

        /// <summary>
        /// Static, so other services can place their files beside the options file without an
        /// instance. RegistrationService stores its serial there.
        /// </summary>
        public static string ConfigurationFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ApplicationManager.FolderName);

        public static string OptionsFileName => Path.Combine(ConfigurationFolder, "Options.xml");

        public IOption Options
        {
            get
            {
                // Only the first access loads. Calling LoadOptions again later replaces the object
                // and loses unsaved in-memory changes.
                if (this.options == null)
                {
                    this.LoadOptions();
                }
                return this.options;
            }
        }

        public void LoadOptions()
        {
            // With no file yet, as on a first run, a fresh Options with its defaults is used.
            this.options = File.Exists(OptionsFileName) ? SerializationManager.LoadObjectFromFile<Options>(OptionsFileName) : new Options();
        }

        public void SaveOptions(bool forceSave = false)
        {
            // The folder may not exist on a first run.
            Directory.CreateDirectory(ConfigurationFolder);
            // The cast holds because only LoadOptions assigns the field, and it always stores a
            // concrete Options.
            SerializationManager.SaveObjectToFile((Options)this.Options, OptionsFileName);
        }

        public bool IsDebugLevel(DebugLevel level) => level <= DebugLevel.I;

        public bool AllowTabArrangement => true;
        public bool AllowTabUndocking => false;
        public bool CheckForUpdateIncludeBeta => false;
        public AutoUpdateType CheckForUpdateType => AutoUpdateType.Stable;
        public int CommandLineCodePage => 0;
        /// <summary>
        /// The settable properties here keep their values only in memory for the life of this
        /// instance.
        /// </summary>
        public string[] ConnectionStatusReportSelectedStatusIDs { get; set; }
        public ConnectionCopyParameters CopyOptionParameters { get; set; }
        public bool CopyOptionResolveVariables { get; set; }
        public FtpApplication DefaultFtpApplication => FtpApplication.Default;
        public WebBrowserApplication DefaultLogMeInApplication => WebBrowserApplication.Default;
        public bool DefaultOpenEmbedded => true;
        public VNCType DefaultVNCApplication => VNCType.Embedded;
        public VNCSelectDisplayMode DefaultVNCSelectDisplayMode => VNCSelectDisplayMode.Default;
        public WebBrowserApplication DefaultWebBrowserApplication => WebBrowserApplication.Default;
        public bool DisableAppleScript => true;
        public bool DisableExecuteTypingMacroBalloon => false;
        public bool DisableFooterMac => true;
        public bool DisableMultiThreadLoading { get; set; }
        public bool DisableRibbonMac => true;
        public RDPEngineMac EngineMac => RDPEngineMac.Default;
        public bool EnsurePasswordVaultManagerPresent => false;
        public FreeRDPCodecLevel FreeRDPCodecLevel => FreeRDPCodecLevel.Default;
        public FreeRDPGatewayTransport FreeRDPGatewayTransport => FreeRDPGatewayTransport.Auto;
        public string GoogleAuthenticatorAccountNameOverride => null;
        public string HttpBrowserLinkerApplicationKey => null;
        public int KeePassDelay => 0;
        public int LogMeInProcessTime => 0;
        public int MRUPasswordPatternMaxItem => 10;
        public int NotificationExpiringDays => 7;
        public int NotificationExpiringPassportDays { get; set; }
        public int NotificationExpiringSoftwareRenewalDays { get; set; }
        public int NotificationExpiringWarrantyDays => 7;
        public OfflineSecurity OfflineSecurity => OfflineSecurity.High;
        public OptionExtension OptionExtension => null;
        public PingConnectionMethod PingConnectionMethod { get; set; }
        public int PingTimeout { get; set; }
        public string RDPApplicationPathOverride => null;
        public string RemoteToolsCustomProxyServerHost => null;
        public int RemoteToolsCustomProxyServerPort => 0;
        public RemoteCommandMode RemoteToolsMode => RemoteCommandMode.Default;
        public ScreenConnectVersion ScreenConnectVersion => ScreenConnectVersion.Default;
        public HostValue SelectHostByOption { get; set; }
        public int ServicesSearchTimeout => 0;
        public bool ShowTabsOnUndockedWindows => false;
        public bool UseSecretServerLegacyInterface => false;
    }
}

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Names and addresses of the application.
    /// </summary>
    public static class ApplicationManager
    {
        public const string ApplicationName = "Remote Desktop Manager";

        /// <summary>
        /// Folder name under the user's configuration and data folders.
        /// </summary>
        public const string FolderName = "RemoteDesktopManager";

        public static bool IsClosing { get; set; }

        public static ApplicationDescriptor Descriptor { get; } = new ApplicationDescriptor();
    }

    public class ApplicationDescriptor
    {
        public string DefaultExtension => ".rdm";

        public string WebSiteHome => UrlConsts.RDM_HOME;

        public string WebSiteHelp => "https://help.product.example";

        public string WebSiteForum => "https://forum.product.example";

        public string WebSiteDownload => UrlConsts.RDM_DOWNLOAD;
    }
}

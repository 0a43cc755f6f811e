using System;
using System.Diagnostics;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Opens web pages with the system's URL opener. The opener command can be replaced through
    /// the RDM_URL_OPENER environment variable.
    /// </summary>
    public static class TrackingManager
    {
        public const string CampaignHelp = "help";
        public const string CampaignCheckUpdate = "checkupdate";

        public static void OpenUrl(string url, string campaign = null)
        {
            string opener = Environment.GetEnvironmentVariable("RDM_URL_OPENER");
            try
            {
                Process.Start(new ProcessStartInfo(string.IsNullOrEmpty(opener) ? "xdg-open" : opener, url) { UseShellExecute = false });
            }
            catch (Exception ex)
            {
                // A missing opener is logged and told; the program goes on.
                LogManager.HandleException(ex);
            }
        }
    }
}

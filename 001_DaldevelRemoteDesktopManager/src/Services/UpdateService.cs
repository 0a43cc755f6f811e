/*
 * Runs the check on a thread-pool task. It downloads the manifest from the configured URL, parses
 * its Version attribute and compares it with the assembly version. The result text is passed to
 * the UI service through Invoke rather than shown from the worker. In silent mode nothing is shown
 * unless a newer version exists, and failures are only logged.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Reads the version manifest at the address of the options (an XML document whose root has
    /// a Version attribute, and optionally a Url) and compares it with this program's version.
    /// </summary>
    public class UpdateService : IUpdateService
    {
        public static Version CurrentVersion => typeof(UpdateService).Assembly.GetName().Version;

        public void CheckForUpdateAsync(bool isAutoUpdate, bool silent)
        {
            Task.Run(() =>
            {
                string message;
                try
                {
                    Version latest = this.GetLatestVersion();
                    message = IsNewer(latest, CurrentVersion)
                        ? $"Version {latest} is available (this is version {CurrentVersion})."
                        : $"You have the latest version ({CurrentVersion}).";
                    if (silent && !IsNewer(latest, CurrentVersion))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug("Update check failed: " + ex.Message);
                    if (silent)
                    {
                        return;
                    }
                    message = "Unable to check for updates: " + ex.Message;
                }
                Kernel.UIService.Invoke(() => Kernel.UIService.ShowUpdateResult(message));
            });
        }

        public void CheckForUpdate()
        {
            this.CheckForUpdateAsync(false, false);
        }

        public Version GetLatestVersion()
        {
            using (WebClient client = new WebClient())
            {
                XDocument manifest = XDocument.Parse(client.DownloadString(OptionManager.Options.UpdateUrl));
                // A missing attribute casts to null, which Version.Parse rejects by throwing.
                return Version.Parse((string)manifest.Root.Attribute("Version"));
            }
        }

        public static bool IsNewer(Version latest, Version current) => latest > current;
    }
}

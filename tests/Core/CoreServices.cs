using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Core
{
    /// <summary>
    /// Registers the services as the start does, over a fresh temporary folder.
    /// </summary>
    public static class CoreServices
    {
        public static string Register()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
            global::Client.Program.RegisterServices();
            // The start's update check would ask the default address, which is not on this
            // machine; the update test serves its own manifest.
            Daldevel.RemoteDesktopManager.Managers.OptionManager.Options.CheckForUpdateAtStartup = false;
            Daldevel.RemoteDesktopManager.Managers.OptionManager.SaveOptions(false);
            return folder;
        }
    }
}

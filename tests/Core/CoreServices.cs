using Daldevel.RemoteDesktopManager.Services.Local;
using System;
using System.IO;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Core
{
    /// <summary>
    /// Registers the core services as the start does, over a fresh temporary folder.
    /// </summary>
    public static class CoreServices
    {
        public static string Register()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rdm-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
            ServiceContainer.Register(typeof(IOptionService), new OptionService());
            ServiceContainer.Register(typeof(ILogService), new LogService());
            ServiceContainer.Register(typeof(IConnectionService), new ConnectionService());
            ServiceContainer.Register(typeof(IDataSourceService), new DataSourceService());
            ServiceContainer.Register(typeof(IPrivateConnectionService), new PrivateConnectionService());
            ServiceContainer.Register(typeof(IOpenedConnectionService), new OpenedConnectionService());
            ServiceContainer.Register(typeof(IOfflineService), new OfflineService());
            ServiceContainer.Register(typeof(IConnectionTypeService), new ConnectionTypeService());
            ServiceContainer.Register(typeof(ICredentialTypeService), new CredentialTypeService());
            ServiceContainer.Register(typeof(IImportExportService), new ImportExportService());
            return folder;
        }
    }
}

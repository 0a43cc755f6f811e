/*
 * Reads Kernel.DataSourceService afresh on each property access, so the values always follow
 * whatever service Kernel holds; nothing is cached here.
 */
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Static access to the data sources; the body is DataSourceService.
    /// </summary>
    public static class DataSourceManager
    {
        public static BaseConnectionDataSource DataSource => Kernel.DataSourceService.DataSource;

        public static BaseConnectionDataSource[] DataSources => Kernel.DataSourceService.DataSources;

        /// <summary>
        /// Reads and writes go straight to the service's flag.
        /// </summary>
        public static bool DisableDataSourceChanged
        {
            get => Kernel.DataSourceService.DisableDataSourceChanged;
            set => Kernel.DataSourceService.DisableDataSourceChanged = value;
        }
    }
}

using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The data sources of the options and the current one.
    /// </summary>
    public interface IDataSourceService : IService
    {
        BaseConnectionDataSource DataSource { get; }

        string DataSourceID { get; }

        BaseConnectionDataSource[] DataSources { get; }

        /// <summary>
        /// While set, a change of the selected data source in the list is not acted on.
        /// </summary>
        bool DisableDataSourceChanged { get; set; }
    }
}

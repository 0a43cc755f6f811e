using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The data sources kept in the options. A first start creates a default local source in
    /// the user's data folder.
    /// </summary>
    public class DataSourceService : IDataSourceService
    {
        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationManager.FolderName);

        public BaseConnectionDataSource DataSource => Kernel.ConnectionService.DataSource;

        public string DataSourceID => this.DataSource?.ID.ToString();

        public BaseConnectionDataSource[] DataSources => OptionManager.Options.DataSourceList.ToArray();

        public bool DisableDataSourceChanged { get; set; }

        /// <summary>
        /// Makes sure the list holds a source and picks the one used last, else the first.
        /// </summary>
        public BaseConnectionDataSource LoadDataSources()
        {
            if (OptionManager.Options.DataSourceList.Count == 0)
            {
                BaseXmlConnectionDataSource dataSource = new BaseXmlConnectionDataSource
                {
                    Name = "Local data source",
                    FileName = Path.Combine(DataFolder, Consts.NEW_XML_CONNECTION_FILE_NAME)
                };
                // Writes the file, empty, so the source exists on disk from the first start.
                dataSource.SaveConnection(null);
                OptionManager.Options.DataSourceList.Add(dataSource);
                OptionManager.SaveOptions(false);
            }
            BaseConnectionDataSource last = OptionManager.Options.ReOpenLastDatasource
                ? OptionManager.Options.DataSourceList.FirstOrDefault(d => d.IsDefault)
                : null;
            return last ?? OptionManager.Options.DataSourceList[0];
        }
    }
}

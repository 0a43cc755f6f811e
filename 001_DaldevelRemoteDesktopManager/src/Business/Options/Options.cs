using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// Marker of the options object that IOptionService hands out.
    /// </summary>
    public interface IOption
    {
    }

    /// <summary>
    /// The user's options, saved as XML in the user's configuration folder. The data-source list
    /// is kept here too.
    /// </summary>
    [Serializable]
    [XmlRoot("Options")]
    public class Options : IOption
    {
        public bool ConfirmExit { get; set; } = true;

        public bool CheckOpenedConnectionOnClose { get; set; } = true;

        public bool CheckCheckedOutConnectionOnClose { get; set; } = true;

        public bool CheckForUpdateAtStartup { get; set; } = true;

        public bool DisableAutoUpdate { get; set; }

        /// <summary>
        /// Address of the version manifest that the update check reads.
        /// </summary>
        public string UpdateUrl { get; set; } = "https://update.product.example/linux/version.xml";

        public bool RefreshBeforeEdit { get; set; }

        public bool ReOpenLastDatasource { get; set; } = true;

        public bool AutoCloseTabOnDisconnect { get; set; }

        public bool AutoFocusItemOnTabSelect { get; set; } = true;

        public bool AutoFocusTabOnItemSelect { get; set; } = true;

        public bool DisableSmartAutoExpandFilter { get; set; }

        public bool IncludeOnlyFavoriteOnlyInFilter { get; set; }

        public bool LoadSubConnectionInTreeView { get; set; } = true;

        public bool ShowTreeViewGroupLast { get; set; }

        public bool RDPLogOffWhenDisconnecting { get; set; }

        /// <summary>
        /// Milliseconds between two refreshes of the opened sessions list.
        /// </summary>
        public int OpenedConnectionAutoRefreshInterval { get; set; } = 5000;

        public Guid[] LastOpenedConnections { get; set; } = new Guid[0];

        /// <summary>
        /// The expanded rows of each tree, kept from one run to the next.
        /// </summary>
        public List<TreeState> TreeStates { get; set; } = new List<TreeState>();

        public RepositoryLocation RepositoryLocation { get; set; } = RepositoryLocation.NavigationPane;

        public TerminalOptions Terminal { get; set; } = new TerminalOptions();

        public PasswordGeneratorOptions PasswordGenerator { get; set; } = new PasswordGeneratorOptions();

        [XmlArrayItem(typeof(BaseXmlConnectionDataSource))]
        public List<BaseConnectionDataSource> DataSourceList { get; set; } = new List<BaseConnectionDataSource>();

        public void DataSourceListClear()
        {
            this.DataSourceList.Clear();
        }
    }

    [Serializable]
    public class TerminalOptions
    {
        public TerminalLogOverwriteMode LogOverwriteMode { get; set; } = TerminalLogOverwriteMode.Prompt;
    }

    [Serializable]
    public class TreeState
    {
        public string Key { get; set; }

        public string[] Expanded { get; set; }
    }
}

/*
 * Checks a first start of the client: the main window is shown, and the default local data source
 * is created, saved and ready.
 */
using System;
using System.IO;
using System.Linq;
using Client;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services.Local;
using Tests.Core;
using Xunit;

namespace Tests.Client
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesTheDefaultDataSourceAndShowsTheMainWindow()
        {
            using (ClientSession session = new ClientSession())
            {
                MainWindow window = session.Window;
                Assert.Same(window, UIManager.FrmMain);
                Assert.Equal(ViewMode.ConnectionTree, UIManager.ViewMode);
                Assert.Equal("Local data source", ConnectionManager.DataSource.Name);
                // Reads the saved options afresh: exactly one data source, an XML one, whose file
                // exists on disk.
                var saved = (BaseXmlConnectionDataSource)((Options)new OptionService().Options).DataSourceList.Single();
                Assert.Equal("Local data source", saved.Name);
                Assert.True(File.Exists(saved.FileName));
                Assert.True(ConnectionManager.IsReady);
                // After start, the tab container holds exactly one page.
                Assert.Equal(1, EmbeddedViewManager.TabContainer.NPages);
                Assert.True(Kernel.UIService.MainFormReady);
            }
        }
    }
}

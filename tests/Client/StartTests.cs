using System;
using System.IO;
using Client;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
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
            CoreServices.Register();
            MainWindow window = Program.Start();
            try
            {
                Assert.Same(window, UIManager.FrmMain);
                Assert.Equal(ViewMode.ConnectionTree, UIManager.ViewMode);
                Assert.Equal("Local data source", ConnectionManager.DataSource.Name);
                Assert.True(File.Exists(OptionService.OptionsFileName));
                Assert.True(ConnectionManager.IsReady);
                Assert.Equal(1, EmbeddedViewManager.TabContainer.NPages);
                Assert.True(Kernel.UIService.MainFormReady);
            }
            finally
            {
                // Hidden, not destroyed: some of its widgets have two GtkSharp wrappers, which
                // abort the process once it is destroyed and a later test runs the main loop.
                window.Hide();
            }
        }
    }
}

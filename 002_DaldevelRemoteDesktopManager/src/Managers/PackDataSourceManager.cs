/*
 * Static entry point that forwards the request to show the pack data source to the UI service.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PackDataSourceManager
    {
        static PackDataSourceManager()
        {
        }

        public static void ShowPackDataSource()
        {
            Kernel.UIService.ShowPackDataSource();
        }
    }
}

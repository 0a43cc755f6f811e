using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Opens entries as session tabs in the main window and closes or focuses them.
    /// </summary>
    public interface IEmbeddedViewService : IService
    {
        ConnectionResult OpenEmbedded(Connection connection, OpenConnectionMode mode);

        bool Close(Connection connection);

        bool Focus(Connection connection);
    }
}

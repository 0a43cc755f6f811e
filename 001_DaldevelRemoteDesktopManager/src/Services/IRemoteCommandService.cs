/*
 * Tells whether a given Connection supports remote commands.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRemoteCommandService : IService
    {
        bool SupportsRemoteCommands(Connection connection);
    }
}

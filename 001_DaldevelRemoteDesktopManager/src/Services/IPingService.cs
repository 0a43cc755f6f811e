/*
 * Gives the local IP as a string, resolves a host to an IP string, and tries to wake a Connection,
 * returning a bool.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPingService : IService
    {
        string LocalIP { get; }

        string ResolveHostIP(string host);

        bool WakeUp(Connection connection);
    }
}

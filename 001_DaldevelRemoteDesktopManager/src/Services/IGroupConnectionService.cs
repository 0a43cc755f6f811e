using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the folders of a list of entries.
    /// </summary>
    public interface IGroupConnectionService : IService
    {
        Connection[] GetConnectionGroupList(Connection[] connections, bool includeEmpty, bool includeParents);
    }
}

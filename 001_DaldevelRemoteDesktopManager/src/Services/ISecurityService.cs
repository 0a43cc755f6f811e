using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the rights of the logged user on entries.
    /// </summary>
    public interface ISecurityService : IService
    {
        bool EnableEdit(Connection connection);

        CanSaveResult CanEdit(Connection connection);

        CanSaveResult CanDelete(Connection connection);
    }
}

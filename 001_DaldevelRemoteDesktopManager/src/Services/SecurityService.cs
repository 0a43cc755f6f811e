using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The rights of the logged user, as SecurityManager rules them.
    /// </summary>
    public class SecurityService : ISecurityService
    {
        public bool EnableEdit(Connection connection) => SecurityManager.EnableEdit(connection);

        public CanSaveResult CanEdit(Connection connection) => SecurityManager.CanEdit(connection);

        public CanSaveResult CanDelete(Connection connection) => new CanSaveResult(SecurityManager.EnableDelete(connection));
    }
}

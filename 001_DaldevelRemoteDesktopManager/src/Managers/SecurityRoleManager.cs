using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Role rights; a local data source has no roles, so every right is held.
    /// </summary>
    public static class SecurityRoleManager
    {
        public static bool HasAccess(SecurityRoleDataSourceRight right) => true;

        public static bool CanViewPassword(Connection connection) => true;

        public static bool CanExecute(Connection connection) => true;
    }
}

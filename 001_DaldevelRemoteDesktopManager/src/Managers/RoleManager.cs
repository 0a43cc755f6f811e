using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Roles of a server data source; a local source has none.
    /// </summary>
    public static class RoleManager
    {
        public static Role GetRole(string roleID) => null;
    }

    public class Role
    {
        public RoleSecurity UserSecurity { get; } = new RoleSecurity();
    }

    public class RoleSecurity
    {
        public Repository[] GetRepositories() => new Repository[0];
    }

    /// <summary>
    /// Services of the server business layer; the vault one answers the fixed vault IDs.
    /// </summary>
    public static class BusinessManager
    {
        public static RepositoryServiceInfo RepositoryService { get; } = new RepositoryServiceInfo();
    }

    public class RepositoryServiceInfo
    {
        public System.Guid NoneRepositoryID => RepositoryManager.NoneRepositoryID;
    }
}

using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the registry of the kinds of credential entry.
    /// </summary>
    public interface ICredentialTypeService : IService
    {
        CredentialResolverConnectionTypeDescriptor Find(Connection connection);

        Connection GetInheritedCredentialConnection(Connection connection);
    }
}

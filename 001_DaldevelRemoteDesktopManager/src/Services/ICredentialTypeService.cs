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

        /// <summary>
        /// Resolves the credentials of a credential entry for the owner entry, through the resolver
        /// of the entry's kind; null when the kind is unknown or the resolver fails.
        /// </summary>
        CredentialResolver ResolveCredentials(Connection credentialConnection, Connection owner, CredentialRepositoryDestination destination, CredentialResolveMode mode);
    }
}

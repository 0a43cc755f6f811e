using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the credential service: credentials kept outside the data source.
    /// </summary>
    public interface ICredentialService : IService
    {
        bool Read(string entryName, out string userName, out string password);

        IResolvedAuthAnvilResult ResolveAuthAnvil(CredentialsConnection credentialsConnection);

        bool ResolvePamCredentials(Connection connection, out string userName, out string password);
    }
}

/*
 * Resolves a Connection's DataPrivateKey, and separately applies a private key to a Connection,
 * returning nothing.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPrivateKeyService : IService
    {
        void ApplyPrivateKey(Connection connection);

        DataPrivateKey ResolvePrivateKey(Connection connection);
    }
}

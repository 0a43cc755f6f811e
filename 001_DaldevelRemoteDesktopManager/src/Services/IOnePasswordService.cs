/*
 * Works with the OnePassword library types. Initialize takes a username, password, account key and
 * identifier, plus either a URL string or a OnePasswordWebEndpoint. Keychains and items come from
 * a database name (with or without a password) or from a CredentialsConnection.
 */
using Daldevel.RemoteDesktopManager.Business;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IOnePasswordService : IService
    {
        Vault[] Vaults { get; }

        Keychain GetKeyChain(string databaseName);

        Keychain GetKeyChain(string databaseName, string password);

        Keychain GetKeyChain(CredentialsConnection credentialsConnection);

        bool Initialize(string username, string password, string accountKey, string uuid, string url);

        bool Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint);

        KeychainItem SelectOnePasswordEntry(CredentialsConnection credentialConnection);
    }
}

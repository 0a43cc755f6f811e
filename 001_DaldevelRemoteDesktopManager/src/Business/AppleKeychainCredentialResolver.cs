/*
 * Reads a username and password from the keychain entry named by the connection's
 * CredentialManagerEntry and stores them on the resolver. The base class is given always_connect
 * mode.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AppleKeychainCredentialResolver : CredentialResolver
    {
        public AppleKeychainCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.always_connect)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // If the read fails, a warning is shown and false is returned, and UserName and
            // Password are left untouched.
            if (Kernel.CredentialService.Read(credentialConnection.CredentialManagerEntry, out string username, out string password))
            {
                this.UserName = username;
                this.Password = password;
            }
            else
            {
                Kernel.UIService.ShowWarningMessage(MsgResources.UnableToFindTheEntryInAppleKeychain, false);
                return false;
            }

            return true;
        }
    }
}

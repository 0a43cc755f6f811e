/*
 * Resolves credentials that come with a private key. Execute takes the override user name and
 * password from the credential connection. When the owner's connection type descriptor supports
 * private keys, it also hands the key built by ToPrivateKey to the owner's terminal, FTP, PuTTY,
 * SCP or WebDAV settings. Execute always returns true, and HasPromptForCredentials never reports a
 * prompt.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPrivateKeyResolver : CredentialResolver
    {
        public CredentialPrivateKeyResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The user name and password are set before the descriptor check, so they apply even
            // when no key can be attached.
            this.UserName = credentialConnection.PrivateKeyOverrideUsername;
            this.Password = credentialConnection.PrivateKeyOverridePassword;

            var descriptor = Kernel.ConnectionTypeService.Find(owner);
            if (descriptor != null && descriptor.SupportPrivateKey)
            {
                // SSH, Mosh and Telnet shells share the terminal settings, and FTP and SFTP share
                // the FTP settings. Any other connection type gets no key and no error.
                switch (owner.ConnectionType)
                {
                    case ConnectionType.SSHShell:
                    case ConnectionType.MoshShell:
                    case ConnectionType.TelnetShell:
                        owner.Terminal.SetPrivateKey(credentialConnection.ToPrivateKey());
                        break;
                    case ConnectionType.FTP:
                    case ConnectionType.SFTP:
                        owner.Ftp.SetPrivateKey(credentialConnection.ToPrivateKey());
                        break;
                    case ConnectionType.PuTTYClient:
                        owner.Putty.SetPrivateKey(credentialConnection.ToPrivateKey());
                        break;
                    case ConnectionType.SCP:
                        owner.Scp.SetPrivateKey(credentialConnection.ToPrivateKey());
                        break;
                    case ConnectionType.WebDAV:
                        owner.WebDav.SetPrivateKey(credentialConnection.ToPrivateKey());
                        break;
                }
            }

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            return false;
        }
    }
}

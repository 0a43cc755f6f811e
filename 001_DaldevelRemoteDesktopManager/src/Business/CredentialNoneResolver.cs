/*
 * Resolver for connections that need no credentials: Execute does nothing and reports success, and
 * HasPromptForCredentials never asks for a prompt, so no credential values are set here.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialNoneResolver : CredentialResolver
    {
        public CredentialNoneResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Authentify)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Don't have to do anything.
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            return false;
        }
    }
}

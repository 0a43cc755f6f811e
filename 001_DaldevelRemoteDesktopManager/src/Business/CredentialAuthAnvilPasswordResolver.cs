/*
 * Resolves credentials through Kernel.CredentialService.ResolveAuthAnvil and copies the domain,
 * username and password onto the resolver only when the service reports success.
 * InjectDynamicValue lets a per-connection dynamic value choose the password entry without a
 * prompt.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialAuthAnvilPasswordResolver : CredentialResolver
    {
        public CredentialAuthAnvilPasswordResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.always_connect)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The resolver's own credentialsConnection field is passed here, not the
            // credentialConnection parameter.
            var result = Kernel.CredentialService.ResolveAuthAnvil(this.credentialsConnection);

            if (result.Result)
            {
                this.Domain = result.Domain;
                this.UserName = result.UserName;
                this.Password = result.Password;
            }

            return result.Result;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credentialDynamicValue = CredentialResolver.GetCredentialDynamicValue(owner, destination);
            // Nothing changes when there is no owner, no target connection, or the dynamic value
            // is null or empty.
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }

            credentialConnection.AuthAnvilPasswordServerPasswordGuid = credentialDynamicValue;
            credentialConnection.PromptForCredential = false;
        }
    }
}

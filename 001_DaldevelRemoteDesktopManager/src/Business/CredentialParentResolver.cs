/*
 * Takes credentials from the owner's parent connection. The parent is copied, credentials are
 * prepared on the copy, and the resulting username, domain and password are read off it.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.Runtime.ConstrainedExecution;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialParentResolver : CredentialResolver
    {
        public CredentialParentResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // If there is no parent, the method returns false with no message.
            var parent = ConnectionService.FindConnectionParent(owner);

            if (parent == null)
                return false;

            var copy = parent.Copy();

            // A copy without its own credential ID first has overrides applied with
            // OverrideMode.Always. Preparation then uses whatever CredentialConnectionID the copy
            // has after that step.
            if (!string.IsNullOrEmpty(copy.CredentialConnectionID))
            {
                CredentialTypeService.PrepareCredentials(copy, copy.CredentialConnectionID, CredentialRepositoryDestination.None, null, CredentialResolveMode.Full);
            }
            else
            {
                ConnectionOverrideService.ApplyOverride(copy, OverrideMode.Always, true);

                CredentialTypeService.PrepareCredentials(copy, copy.CredentialConnectionID, CredentialRepositoryDestination.None, null, CredentialResolveMode.Full);
            }

            UserName = ConnectionService.ExtractUserName(copy, false);
            Domain = ConnectionService.ExtractDomain(copy, false);
            Password = ConnectionService.ExtractPassword(copy, false);

            return true;
        }
    }
}

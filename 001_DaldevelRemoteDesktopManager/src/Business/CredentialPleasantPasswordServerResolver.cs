/*
 * Resolves credentials from a password server through PleasantPasswordServerReader, which is
 * created for each call and disposed when Execute leaves its using block. Execute needs a
 * credential ID. When none is stored or prompting is forced, it asks the user through a selection
 * dialog, then reads the password and the credential record by that ID. InjectDynamicValue can
 * supply the ID ahead of time from the connection's dynamic value and turn prompting off.
 */
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPleasantPasswordServerResolver : CredentialResolver
    {
        public CredentialPleasantPasswordServerResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        /// <summary>
        /// Shows the entry picker and returns the chosen entry's ID, or null when the user cancels.
        /// </summary>
        public static string PromptForCredential(CredentialsConnection credential)
        {
            var entry = Kernel.UIService.ShowSelectPleasantPasswordServerEntry(credential);
            return entry.Canceled ? null : entry.ID;
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            using (var reader = new PleasantPasswordServerReader(credentialConnection))
            {
                // A null Uri on the reader is treated as an unreachable server; the error is shown
                // unless the mode is Silent.
                if (reader.Uri == null)
                {
                    ShowErrorMessage(MsgResources.UnableToConnectToPleasantPasswordServerPleaseVerifySettingsAndTryAgain);
                    return false;
                }

                // Outside Prompt mode, a missing or forced-prompt ID cannot be asked for, so the
                // resolve fails.
                if (credentialConnection.PromptForCredential || string.IsNullOrEmpty(credentialConnection.PleasantPasswordServerCredentialID))
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                    {
                        return false;
                    }

                    credentialConnection.PleasantPasswordServerCredentialID = PromptForCredential(credentialConnection);
                }

                // The password and the credential record are fetched separately, and either being
                // null fails the resolve. Domain is never set here.
                var password = reader.GetCredentialPassword(credentialConnection.PleasantPasswordServerCredentialID);
                if (password == null)
                {
                    return false;
                }

                var credential = reader.GetCredential(credentialConnection.PleasantPasswordServerCredentialID);
                if (credential == null)
                {
                    return false;
                }

                this.UserName = credential.Username;
                this.Password = password;
            }

            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }

            // The dynamic value is taken as the credential ID without any format check.
            credentialConnection.PleasantPasswordServerCredentialID = credentialDynamicValue;
            credentialConnection.PromptForCredential = false;
        }
    }
}

/*
 * Resolves credentials from a team password server, either through a selection dialog or through a
 * direct item lookup by account ID, and stores the login and password in the inherited fields.
 * InjectDynamicValue can preset that account ID from the connection's dynamic value and switch the
 * dialog off.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialTeamPassResolver : CredentialResolver
    {
        public CredentialTeamPassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // With the list on, only Prompt mode may show the dialog. The dialog uses the user's
            // personal API key when TeamPassUsePersonalCredential is set, and the connection's key
            // otherwise.
            if (credentialConnection.TeamPassAlwaysPromptWithList)
            {
                if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                string apiKey = credentialConnection.TeamPassUsePersonalCredential ? Kernel.DataSourceService.UserSettings.TeamPassApiKey : credentialConnection.TeamPassApiKey;
                var result = Kernel.UIService.ShowTeamPassCredentialsSelection(credentialConnection.TeamPassHost, apiKey, credentialConnection.TeamPassUsername, credentialConnection.TeamPassUsePersonalCredential);
                if (!result.Cancel)
                {
                    UserName = result.Login;
                    Password = result.Password;
                }
            }
            else
            {
                // The direct lookup uses the connection's API key and reads the user name and
                // password from the first row of the returned table, columns 0 and 1.
                string[,] values = Kernel.TeamPassService.GetItem(credentialConnection.TeamPassHost, credentialConnection.TeamPassApiKey, credentialConnection.TeamPassAccountID);
                UserName = values[0, 0];
                Password = values[0, 1];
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
            // The dynamic value becomes the account ID used by the direct lookup.
            credentialConnection.TeamPassAccountID = credentialDynamicValue;
            credentialConnection.TeamPassAlwaysPromptWithList = false;
        }
    }
}

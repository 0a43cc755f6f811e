/*
 * Resolves a connection's credentials through Kernel.PMProService. Execute first settles an auth
 * token. It then may let the user pick a resource and an account. Last, it fetches the account
 * name and password and stores them in the inherited UserName, Domain and Password.
 * InjectDynamicValue runs apart from Execute: when the connection carries a dynamic value of the
 * form "resourceId.accountId", it writes both IDs onto the credential connection and turns off the
 * entry prompt, so a later Execute skips the selection dialog. HasPromptForCredentials reports
 * whether that dialog would be shown.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPMProResolver : CredentialResolver
    {
        public CredentialPMProResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string token;

            // The host credential source decides where the token comes from. For ConnectionUser it
            // comes from the user's saved token list; for any other source, the stored
            // PMProAuthToken is passed to ResolveLocalToken.
            switch (credentialConnection.HostCredentialSource)
            {
                case CredentialHostResolvingSource.ConnectionUser:
                    {
                        PMProToken[] userTokenArray = Kernel.DataSourceService.UserSettings.PMProTokenArray;
                        // A single saved token is used without asking. Two or more need a choice
                        // in a dialog, which only Prompt mode may show. An empty list ends with
                        // false.
                        if (userTokenArray.Length == 1)
                        {
                            token = userTokenArray[0].Token;
                            break;
                        }
                        if (userTokenArray.Length > 1)
                        {
                            if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                            {
                                return false;
                            }
                            PMProToken result = Kernel.UIService.ShowSelectPMProAccount();
                            if (result == null)
                            {
                                return false;
                            }
                            token = result.Token;
                            break;
                        }
                        return false;
                    }
                default:
                    token = Kernel.PMProService.ResolveLocalToken(credentialConnection.PMProAuthToken);
                    break;
            }
            // A null token from ResolveLocalToken fails the whole resolve.
            if (token == null)
            {
                return false;
            }
            // The resolved token is written back before the lookups below, because GetAccountName
            // and GetPassword receive only credentialConnection.
            credentialConnection.PMProAuthToken = token;

            if (credentialConnection.PromptForCredential)
            {
                if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                {
                    return false;
                }

                // The chosen entry's resource and account names and IDs are copied onto the
                // connection and stay there after this call.
                Services.ISelectPMProEntry entry = Kernel.UIService.ShowSelectPMProEntry(credentialConnection);
                if (entry.Canceled)
                {
                    return false;
                }
                credentialConnection.PMProResourceName = entry.ResourceName;
                credentialConnection.PMProResourceID = entry.ResourceID;
                credentialConnection.PMProAccountName = entry.AccountName;
                credentialConnection.PMProAccountID = entry.AccountID;
            }

            string username = Kernel.PMProService.GetAccountName(credentialConnection);
            // An empty account name or an empty password from the service counts as failure. On
            // success, Domain is always set to empty.
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            string password = Kernel.PMProService.GetPassword(credentialConnection);
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            UserName = username;
            Domain = string.Empty;
            Password = password;

            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // Reads the credential connection given at construction, not the argument. A non-empty
            // dynamic value means the entry is already chosen, so no prompt is reported.
            return !string.IsNullOrEmpty(connection.CredentialDynamicValue) ? false : credentialsConnection.PromptForCredential;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }
            // Exactly one dot is required. For example, "12.34" gives resource ID "12" and account
            // ID "34", while "1.2.3" or "12" leave the connection unchanged.
            if (credentialDynamicValue.Split('.').Length != 2)
            {
                return;
            }
            credentialConnection.PMProResourceID = credentialDynamicValue.Split('.')[0];
            credentialConnection.PMProAccountID = credentialDynamicValue.Split('.')[1];
            credentialConnection.PromptForCredential = false;
        }
    }
}

/*
 * Creates CredentialTeamPassResolver and lets the user choose an account as a connection's dynamic
 * value through the selection dialog. Dynamic values are supported only for this type with
 * TeamPassAlwaysPromptWithList on.
 */
using Daldevel.RemoteDesktopManager.Business.Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TeamPassCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TeamPassCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_TeamPass, CredentialResolverConnectionType.TeamPass, SvgNames.Teampass)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // With the personal credential option, the API key comes from the current user's
            // settings instead of the entry. The host and username come from the entry in both
            // cases.
            string apiKey = credentials.Credentials.TeamPassUsePersonalCredential ? Kernel.DataSourceService.UserSettings.TeamPassApiKey : credentials.Credentials.TeamPassApiKey;

            var accountEntry = Kernel.UIService.ShowTeamPassCredentialsSelection(credentials.Credentials.TeamPassHost, apiKey, credentials.Credentials.TeamPassUsername, credentials.Credentials.TeamPassUsePersonalCredential);
            if (!accountEntry.Cancel)
            {
                // The account ID is stored as the value and the account name as the description; a
                // cancelled dialog gives a failed result.
                return new CredentialDynamicParameterBrowseResult(true, accountEntry.AccountID, accountEntry.AccountName);
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialTeamPassResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.TeamPass &&
                connection.Credentials.TeamPassAlwaysPromptWithList;
        }
    }
}

/*
 * Lets the user browse for an entry to use as a connection's dynamic credential value, and creates
 * CredentialPMProResolver to resolve it. Browsing first obtains an access token on a cloned
 * credentials object, then shows the entry picker with it. The chosen resource and account are
 * returned as the stored value.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PMProCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationName = "Password Manager Pro";

        public PMProCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_PMPro, CredentialResolverConnectionType.PMPro, SvgNames.PMPro)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // ResolveLocalAuthToken writes the token into this cloned object, not into
            // credentials.Credentials.
            CredentialsConnection c = credentials.Credentials.Clone();

            if (this.ResolveLocalAuthToken(c))
            {
                Services.ISelectPMProEntry entry = Kernel.UIService.ShowSelectPMProEntry(c);
                if (!entry.Canceled)
                {
                    // The value joins the resource and account IDs with a dot, and the description
                    // joins their names with a space; IDs 12 and 7 give "12.7".
                    return new CredentialDynamicParameterBrowseResult(true,
                        entry.ResourceID + "." + entry.AccountID,
                        entry.ResourceName + " " + entry.AccountName);
                }
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPMProResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Because && binds tighter than ||, this is true for this type when
            // PromptForCredential is set, or when both the resource ID and the account ID are
            // empty.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PMPro &&
                (connection.Credentials.PromptForCredential || string.IsNullOrEmpty(connection.Credentials.PMProResourceID) && string.IsNullOrEmpty(connection.Credentials.PMProAccountID));
        }

        private bool ResolveLocalAuthToken(CredentialsConnection connection)
        {
            string token;

            // For the Local source, a single saved token is used directly, several make the user
            // choose one, and none returns false without a message. Other sources resolve the
            // stored PMProAuthToken through PMProService.
            if(connection.HostCredentialSource == CredentialHostResolvingSource.Local)
            {
                PMProToken[] pmProTokens = Kernel.DataSourceService.UserSettings.PMProTokenArray;

                if (pmProTokens.Length == 1)
                {
                    token = pmProTokens[0].Token;
                }
                else if(pmProTokens.Length > 1)
                {
                    PMProToken selectedToken = Kernel.UIService.ShowSelectPMProAccount();
                    if(selectedToken == null)
                    {
                        return false;
                    }

                    token = selectedToken.Token;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                token = Kernel.PMProService.ResolveLocalToken(connection.PMProAuthToken);
            }

            // A null token from either path shows the missing-token error. On success the token is
            // written back to the connection for the picker to use.
            if (token == null)
            {
                Kernel.UIService.ShowErrorMessage(MsgResources.TheAccesTokenIsMissingForThisWorkstation, false);
                return false;
            }

            connection.PMProAuthToken = token;
            return true;
        }
    }
}

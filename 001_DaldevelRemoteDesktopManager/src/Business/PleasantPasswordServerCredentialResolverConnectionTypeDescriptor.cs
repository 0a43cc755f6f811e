/*
 * Lets the user pick a server credential as a connection's dynamic value, and creates
 * CredentialPleasantPasswordServerResolver. Browsing works on the credentials entry's own
 * CredentialsConnection. It prompts for a credential ID when needed, then reads that credential
 * through a PleasantPasswordServerReader that is disposed on exit.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PleasantPasswordServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PleasantPasswordServerCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_PleasantPasswordServer, CredentialResolverConnectionType.PleasantPasswordServer, SvgNames.PleasantPasswordServer)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            CredentialsConnection c = credentials.Credentials;
            using (PleasantPasswordServerReader reader = new PleasantPasswordServerReader(c))
            {
                // When prompting is forced or no ID is stored, the ID chosen in the prompt is
                // written onto c, which is the credentials entry's object. An empty choice ends
                // the browse without success.
                if (c.PromptForCredential || string.IsNullOrEmpty(c.PleasantPasswordServerCredentialID))
                {
                    c.PleasantPasswordServerCredentialID = CredentialPleasantPasswordServerResolver.PromptForCredential(c);
                    if (string.IsNullOrEmpty(c.PleasantPasswordServerCredentialID))
                    {
                        return new CredentialDynamicParameterBrowseResult(false);
                    }
                }

                var creds = reader.GetCredential(c.PleasantPasswordServerCredentialID);
                if (creds == null)
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }

                // The credential's Id becomes the stored value and its Name the description; a
                // null lookup returns a failed result instead.
                return new CredentialDynamicParameterBrowseResult(true, creds.Id.ToString(), creds.Name);
            }
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPleasantPasswordServerResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // True for this type when prompting is forced or no credential ID is set.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PleasantPasswordServer &&
                (connection.Credentials.PromptForCredential || string.IsNullOrEmpty(connection.Credentials.PleasantPasswordServerCredentialID));
        }
    }
}

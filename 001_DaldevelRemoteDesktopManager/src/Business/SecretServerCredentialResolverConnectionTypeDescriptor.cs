/*
 * Creates CredentialSecretServerResolver and lets the user pick a secret as a connection's dynamic
 * value. Browsing builds a new CredentialsConnection that holds only the web URL, the
 * organization, and the domain and username with variables expanded, then hands it to the secret
 * picker.
 */
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class SecretServerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationName = "SecretServer";

        public SecretServerCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_SecretServer, CredentialResolverConnectionType.SecretServer, SvgNames.SecretServer)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialSecretServerResolver(credentialsConnection);
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var secretServerConnection = new CredentialsConnection();
            secretServerConnection.SecretServerWebUrl = credentials.Credentials.SecretServerWebUrl;
            secretServerConnection.SecretServerOrganization = credentials.Credentials.SecretServerOrganization;

            // Only the domain and username go through ExpandVariables; the URL and organization
            // are copied as written.
            secretServerConnection.SecretServerDomain = Kernel.VariableService.ExpandVariables(credentials.Credentials.SecretServerDomain);
            secretServerConnection.SecretServerUsername = Kernel.VariableService.ExpandVariables(credentials.Credentials.SecretServerUsername);

            SecretServerEntry result = Kernel.UIService.ShowSelectSecretServerEntry(secretServerConnection, null);
            if (result != null)
            {
                // The SecretId as text becomes the stored value and SecretName the description; a
                // null pick returns a failed result.
                return new CredentialDynamicParameterBrowseResult(true, result.SecretId.ToString(), result.SecretName);
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Since && binds tighter than ||, this holds for this type when PromptForCredential is
            // set, or when both the secret ID and the filter are empty. A filter alone, with
            // prompting off, turns it off.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer &&
                (connection.Credentials.PromptForCredential || string.IsNullOrEmpty(connection.Credentials.SecretServerSecretId) && string.IsNullOrEmpty(connection.Credentials.SecretServerFilter));
        }
    }
}

/*
 * Creates CredentialTrueKeyResolver and lets the user choose an account as a connection's dynamic
 * value. Browsing serializes the credentials entry, replaces variables in that text, loads a
 * Connection from it, and passes its credentials to the account picker.
 */
using Daldevel.RemoteDesktopManager.Business.Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TrueKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public TrueKeyCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_TrueKey, CredentialResolverConnectionType.TrueKey, SvgNames.TrueKey)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Replacing variables in the serialized text covers every field at once. The parameter
            // is then reassigned to the loaded object, so the following lines see the resolved
            // values.
            var strCreds = SerializationManager.SaveObjectToString(credentials);
            credentials = SerializationManager.LoadObjectFromString<Connection>(Kernel.VariableService.ReplaceVariables(strCreds, credentials), true);

            var trueKeyEntry = Kernel.UIService.ShowSelectTrueKeyEntry(credentials.Credentials);

            if (trueKeyEntry.Canceled)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            // A dialog that is not cancelled but has no selected account also fails.
            if (trueKeyEntry.SelectedAccount == null)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            // The account Id as text becomes the stored value and its Name the description.
            return new CredentialDynamicParameterBrowseResult(true, trueKeyEntry.SelectedAccount.Id.ToString(), trueKeyEntry.SelectedAccount.Name);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialTrueKeyResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.TrueKey &&
                connection.Credentials.TrueKeyAlwaysPromptWithList;
        }
    }
}

/*
 * Lets the user pick a vault account as a connection's dynamic value, and creates
 * CredentialZohoVaultResolver. It derives from the web form filler base but overrides
 * CreateResolver, so the inherited Application is not passed on. Browsing resolves variables in
 * the credentials, picks the password, initializes the vault through ZohoVaultService, and then
 * shows the account picker with the same username, password and passphrase.
 */
using Daldevel.RemoteDesktopManager.Business.Core;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using PasswordManagerAccess.ZohoVault;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ZohoVaultCredentialResolverConnectionTypeDescriptor : WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        public ZohoVaultCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_ZohoPassword, CredentialResolverConnectionType.ZohoVault, SvgNames.ZohoVault)
        {
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // Variables are replaced across the serialized entry, and the parameter is reassigned
            // to the Connection loaded from that text.
            var strCreds = SerializationManager.SaveObjectToString(credentials);
            credentials = SerializationManager.LoadObjectFromString<Connection>(Kernel.VariableService.ReplaceVariables(strCreds, credentials), true);

            var password = credentials.Credentials.ZohoVaultPassword;

            // With always-prompt on, the stored password is replaced by the one typed into the
            // login prompt; cancelling fails the browse.
            if (credentials.Credentials.ZohoVaultAlwaysPromptForPassword)
            {
                IZohoLoginResult promptResult = Kernel.UIService.ShowZohoLogin();
                if (promptResult.Cancel)
                {
                    return new CredentialDynamicParameterBrowseResult(false);
                }

                password = promptResult.Password;
            }

            var initializeResult = Kernel.ZohoVaultService.InitializeVault(credentials.Credentials.ZohoVaultUsername, password, credentials.Credentials.ZohoVaultPassphrase);

            // A failed initialization stops the browse before the picker is shown.
            if (!initializeResult)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            ISelectedZohoVaultEntry selectedAccount = Kernel.UIService.ShowSelectZohoVaulEntry(credentials.Credentials.ZohoVaultUsername, password, credentials.Credentials.ZohoVaultPassphrase);
            if (selectedAccount.Canceled)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            var account = selectedAccount.Account;
            if (account != null)
            {
                // The account Id becomes the stored value and its Name the description; a
                // cancelled pick or a null account fails.
                return new CredentialDynamicParameterBrowseResult(true, account.Id, account.Name);
            }

            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialZohoVaultResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Supported only for this type with ZohoVaultAlwaysPromptWithList on.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.ZohoVault &&
                connection.Credentials.ZohoVaultAlwaysPromptWithList;
        }
    }
}

/*
 * Describes the deprecated PasswordBox credential type. Browsing lets the user pick a vault entry
 * and returns its id and name. CreateResolver hands File mode to the base class resolver and uses
 * CredentialPasswordBoxResolver for every other mode. Dynamic values are supported only for
 * PasswordBox credentials that have prompt-with-list enabled.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordBoxCredentialResolverConnectionTypeDescriptor: WebFormFillerCredentialResolverConnectionTypeDescriptor
    {
        /// <summary>
        /// The base constructor receives the display label, the type value and the icon name.
        /// </summary>
        public PasswordBoxCredentialResolverConnectionTypeDescriptor() : base(BusinessResources.CredentialResolverConnectionType_PasswordBox, CredentialResolverConnectionType.PasswordBox, SvgNames.PasswordBox)
        {
            IsDeprecated = true;
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials,
            string credentialDynamicValue, string credentialDynamicDescription)
        {
            // The service is initialized from the credentials entry's settings, not from the
            // target connection's.
            PasswordBoxService.Init(credentials.Credentials);

            if (!PasswordBoxService.IsInitialized)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }

            // A null account ends browsing unsuccessfully; otherwise the account's id and name are
            // returned.
            var account = PasswordBoxService.SelectPasswordBoxEntry(credentials.Credentials);
            if (account == null)
            {
                return new CredentialDynamicParameterBrowseResult(false);
            }
                
            return new CredentialDynamicParameterBrowseResult(true, account.Id, account.Name);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            // Only File mode falls back to the base resolver.
            if (credentialsConnection.PasswordBoxMode == PasswordBoxModeType.File)
            {
                return base.CreateResolver(credentialsConnection);
            }
            
            return new CredentialPasswordBoxResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Both conditions must hold, so PasswordBox credentials that do not prompt with a list
            // offer no dynamic value.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordBox
                   && connection.Credentials.PasswordBoxAlwaysPromptWithList;
        }
    }
}

/*
 * Describes a deprecated credential source: the constructor sets IsDeprecated, and browsing for a
 * dynamic value only shows a not-supported message and returns a failed result. Resolution is
 * handed to CredentialPasswordVaultManagerResolver, and Category reports Passwords.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PasswordVaultManagerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public static readonly string ApplicationFileName = "Password Vault Manager.app";

        public static readonly string ApplicationName = "Password Vault Manager";

        public override CredentialCategory Category
        {
            get
            {
                return CredentialCategory.Passwords;
            }
        }

        public PasswordVaultManagerCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_PasswordVaultManager, CredentialResolverConnectionType.PasswordVaultManager, SvgNames.Vault)
        {
            this.IsDeprecated = true;
        }

        public override CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credentials, string credentialDynamicValue, string credentialDynamicDescription)
        {
            // The message appears on every browse attempt and the result is never successful, so
            // no dynamic value can be picked here.
            Kernel.UIService.ShowMessage(MsgResources.ThePasswordVaultManagerCredentialEntryIsNotSupported);
            return new CredentialDynamicParameterBrowseResult(false);
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPasswordVaultManagerResolver(credentialsConnection);
        }

        public override bool SupportCredentialDynamicValue(Connection connection)
        {
            // Dynamic values are offered only for entries of this type that have the
            // always-prompt-with-list option on.
            return connection.Credentials.CredentialType == CredentialResolverConnectionType.PasswordVaultManager &&
                    connection.Credentials.PasswordVaultManagerAlwaysPromptWithList;
        }
    }
}

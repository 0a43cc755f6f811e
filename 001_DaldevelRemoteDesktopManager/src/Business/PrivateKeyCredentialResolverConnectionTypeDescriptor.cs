/*
 * Registers the private key credential type with its name, type and icon, sets IsExcludedFromFree
 * to false and IsGeneral to true, and creates CredentialPrivateKeyResolver. Browsing and dynamic
 * value support are left to the base class.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class PrivateKeyCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public PrivateKeyCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_PrivateKey, CredentialResolverConnectionType.PrivateKey, SvgNames.PrivateKey)
        {
            this.IsExcludedFromFree = false;
            this.IsGeneral = true;
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialPrivateKeyResolver(credentialsConnection);
        }
    }
}

/*
 * Registers the Windows vault credential type with its display name, type value and icon only.
 * Resolution, browsing and dynamic value support all come from the base descriptor.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class WindowsVaultCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public WindowsVaultCredentialResolverConnectionTypeDescriptor() :
            base(BusinessResources.CredentialResolverConnectionType_WindowsVault, CredentialResolverConnectionType.WindowsVault, SvgNames.WindowsCredentialManager)
        {
        }
    }
}

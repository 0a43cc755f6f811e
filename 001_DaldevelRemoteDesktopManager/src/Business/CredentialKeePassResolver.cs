/*
 * Stands in for the KeePass credential type, which is not supported. Execute shows a
 * feature-not-supported error naming KeePass and returns false, so this resolver never yields
 * credentials. The three private lookup helpers ignore their identifier argument, show the same
 * error and return an empty string.
 */
#region

using System.Windows.Forms;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;


#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialKeePassResolver : CredentialResolver
    {
        public CredentialKeePassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Authentify)
        {
        }

        /// <summary>
        /// No values are set before returning false, so every call shows the error again and yields
        /// nothing.
        /// </summary>
        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return false;
        }

        private static string GetKeePassDomain(string keepassUuid)
        {
            UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return string.Empty;
        }

        private static string GetKeePassPassword(string keepassUuid)
        {
            UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return string.Empty;
        }

        private static string GetKeePassUserName(string keepassUuid)
        {
            UIService.ShowErrorMessage(UIResources.lblFeatureNotSupported, BusinessResources.CredentialResolverConnectionType_KeePass);
            return string.Empty;
        }
    }
}

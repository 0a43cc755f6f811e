/*
 * Keeps a web form filler descriptor and a browser application for credential redirection, but
 * Execute only shows the not-supported-on-this-platform error with its detailed text and returns
 * false.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialWebFormFillerResolver : CredentialResolver
    {
        /// <summary>
        /// Uses the base defaults: Prompt mode, with every permission flag on.
        /// </summary>
        public CredentialWebFormFillerResolver(WebFormFillerCredentialResolverConnectionTypeDescriptor descriptor, WebBrowserApplication application, CredentialsConnection credentialsConnection) : base(credentialsConnection)
        {
            this.Descriptor = descriptor;
            this.Application = application;
        }

        public WebBrowserApplication Application { get; private set; }
        public WebFormFillerCredentialResolverConnectionTypeDescriptor Descriptor { get; private set; }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The error goes straight to the UI service, so Silent mode does not hide it.
            Kernel.UIService.ShowErrorMessage(MsgResources.CredentialRedirectionNotSupportedOnThisPlatform, MsgResources.CredentialRedirectionNotSupportedOnThisPlatform_detailedInfo, false);
            return false;
        }
    }
}

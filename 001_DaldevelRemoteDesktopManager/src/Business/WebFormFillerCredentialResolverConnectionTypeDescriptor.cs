/*
 * Abstract base for credential types that resolve through a web browser application:
 * CreateResolver passes this descriptor and its settable Application to
 * CredentialWebFormFillerResolver.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class WebFormFillerCredentialResolverConnectionTypeDescriptor : CredentialResolverConnectionTypeDescriptor
    {
        public WebBrowserApplication Application { get; set; }

        protected WebFormFillerCredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType connectionType, string svgName) :
            base(name, connectionType, svgName)
        {
        }

        public override CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialWebFormFillerResolver(this, this.Application, credentialsConnection);
        }
    }
}

using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The kinds of credential entry, and the credential entry a session takes its credentials
    /// from.
    /// </summary>
    public class CredentialTypeService : ICredentialTypeService
    {
        public static readonly CredentialResolverConnectionTypeDescriptor[] Descriptors =
        {
            new CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType.Default, "Username / Password"),
            new PrivateKeyCredentialResolverConnectionTypeDescriptor()
        };

        public CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType credentialType, string subType)
        {
            return Descriptors.FirstOrDefault(d => d.CredentialType == credentialType);
        }

        public CredentialResolverConnectionTypeDescriptor Find(Connection connection)
        {
            if (connection?.ConnectionType != ConnectionType.Credential)
            {
                return null;
            }
            return this.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
        }

        /// <summary>
        /// The credential entry that the session links through CredentialConnectionID, if any.
        /// </summary>
        public Connection GetInheritedCredentialConnection(Connection connection)
        {
            if (connection == null || !Guid.TryParse(connection.CredentialConnectionID, out Guid id))
            {
                return null;
            }
            Connection credential = Kernel.ConnectionService.FindConnection(id);
            return credential?.ConnectionType == ConnectionType.Credential ? credential : null;
        }

        public CredentialResolver ResolveCredentials(Connection credentialConnection, Connection owner, CredentialRepositoryDestination destination, CredentialResolveMode mode)
        {
            CredentialResolverConnectionTypeDescriptor descriptor = this.Find(credentialConnection);
            if (descriptor == null)
            {
                return null;
            }
            // Resolvers may write dynamic values into the credentials they are given: a copy keeps
            // the stored entry as it is.
            CredentialsConnection credentials = credentialConnection.Clone(true, false).Credentials;
            CredentialResolver resolver = descriptor.CreateResolver(credentials);
            resolver.CredentialResolveMode = mode;
            resolver.InjectDynamicValue(credentials, owner, destination);
            return resolver.Execute(credentials, owner, destination) ? resolver : null;
        }
    }
}

/*
 * Resolves credentials from the user's personal connection linked to the owner. The destination
 * decides which linked ID is used. The found connection is either read as a data entry or resolved
 * again through CredentialTypeService with the same owner and destination.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPersonalCredentialResolver : CredentialResolver
    {
        public CredentialPersonalCredentialResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            Connection privateConnection;

            // Gateway, VPN, secondary tool credentials and data entries each have their own linked
            // ID, and every other destination uses the owner's PersonalConnectionID. Owner is
            // dereferenced on every branch, so a null owner throws.
            if (destination == CredentialRepositoryDestination.Gateway)
                privateConnection = PrivateConnectionService.FindConnection(owner.RDP.GatewayPersonalConnectionID);
            else if (destination == CredentialRepositoryDestination.VPN)
                privateConnection = PrivateConnectionService.FindConnection(owner.VPN.PersonalConnectionID);
            else if (destination == CredentialRepositoryDestination.ToolsSecondaryCredential)
                privateConnection = PrivateConnectionService.FindConnection(owner.Tools.PersonalConnectionID);
            else if (destination == CredentialRepositoryDestination.DataEntry)
                privateConnection = PrivateConnectionService.FindConnection(owner.DataEntry.PersonalConnectionID);
            else
                privateConnection = PrivateConnectionService.FindConnection(owner.PersonalConnectionID);

            // A missing linked connection counts as success, with nothing set.
            if (privateConnection == null)
                return true;

            if (privateConnection.ConnectionType == ConnectionType.DataEntry)
            {
                return ResolveDataEntry(privateConnection);
            }

            var resolver = CredentialTypeService.ResolveCredentials(privateConnection, owner, destination, CredentialResolveMode.Full);

            // A null resolver gives false. Otherwise its username, domain and password are copied.
            if (resolver == null)
                return false;

            this.UserName = resolver.UserName;
            this.Domain = resolver.Domain;
            this.Password = resolver.Password;

            return true;
        }
    }
}

/*
 * Checks how credential entries resolve for the sessions that link to them, and how credential and
 * data-entry kinds are saved and read back. Each test makes a new XML data source current, in a
 * fresh folder from CoreServices.Register, and adds entries through ConnectionManager. Resolution
 * goes through Kernel.CredentialTypeService in two steps. First it finds the credential entry the
 * session links to, then it resolves that entry for the session.
 */
using System;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests.Core
{
    public class CredentialTests
    {
        private static BaseXmlConnectionDataSource UseNewDataSource()
        {
            string folder = CoreServices.Register();
            var source = new BaseXmlConnectionDataSource { Name = "Local", FileName = Path.Combine(folder, "local.xml") };
            // The new source becomes current before any entry is added, so later adds and reloads
            // use it.
            ConnectionManager.DataSource = source;
            return source;
        }

        private static Connection AddCredential(BaseXmlConnectionDataSource source, CredentialResolverConnectionType type, Action<CredentialsConnection> fill)
        {
            // The entry is named after its credential type, for example "PrivateKey". The caller's
            // fill sets the type-specific fields before the entry is saved.
            Connection credential = ConnectionManager.CreateNewConnection(string.Empty, type.ToString(), ConnectionType.Credential);
            credential.Credentials.CredentialType = type;
            fill(credential.Credentials);
            ConnectionManager.AddConnection(source, credential);
            return credential;
        }

        private static CredentialResolver ResolveFor(Connection session)
        {
            // Follows the session's CredentialConnectionID to the credential entry, then resolves
            // it in prompt mode for a local connection.
            Connection credential = Kernel.CredentialTypeService.GetInheritedCredentialConnection(session);
            return Kernel.CredentialTypeService.ResolveCredentials(credential, session, CredentialRepositoryDestination.LocalConnection, CredentialResolveMode.Prompt);
        }

        [Fact]
        public void SessionLinkedToCredentialEntryResolvesItsUserAndPassword()
        {
            BaseXmlConnectionDataSource source = UseNewDataSource();
            Connection credential = AddCredential(source, CredentialResolverConnectionType.Default, c => { c.UserName = "admin"; c.Domain = "corp"; c.Password = "s3cret"; });
            Connection session = ConnectionManager.CreateNewConnection(string.Empty, "web", ConnectionType.RDPConfigured);
            // The link is the credential's ID as a string.
            session.CredentialConnectionID = credential.ID.ToString();

            CredentialResolver resolver = ResolveFor(session);

            Assert.Equal(new[] { "admin", "corp", "s3cret" }, new[] { resolver.UserName, resolver.Domain, resolver.Password });
        }

        [Fact]
        public void PrivateKeyCredentialGivesItsKeyToAnSshSessionOnly()
        {
            BaseXmlConnectionDataSource source = UseNewDataSource();
            Connection credential = AddCredential(source, CredentialResolverConnectionType.PrivateKey, c => { c.PrivateKeyFileName = "/keys/id_rsa"; c.PrivateKeyOverrideUsername = "deploy"; });
            Connection ssh = ConnectionManager.CreateNewConnection(string.Empty, "ssh", ConnectionType.SSHShell);
            // Key data already on the SSH entry, which is expected to be cleared once the key file
            // is applied.
            ssh.Terminal.PrivateKeyData = "old key";
            Connection telnet = ConnectionManager.CreateNewConnection(string.Empty, "telnet", ConnectionType.Telnet);
            ssh.CredentialConnectionID = telnet.CredentialConnectionID = credential.ID.ToString();

            Assert.Equal("deploy", ResolveFor(ssh).UserName);
            // Telnet is resolved as well, but its terminal must not receive the key file.
            ResolveFor(telnet);

            // Resolution writes into the session's terminal settings: the SSH entry gets the key
            // file in place of its old key data.
            Assert.Equal("/keys/id_rsa", ssh.Terminal.PrivateKeyFileName);
            Assert.Null(ssh.Terminal.PrivateKeyData);
            Assert.Null(telnet.Terminal.PrivateKeyFileName);
        }

        [Fact]
        public void JoinedKindsAreSavedAndFoundAgainByTheirTypeFields()
        {
            BaseXmlConnectionDataSource source = UseNewDataSource();
            AddCredential(source, CredentialResolverConnectionType.PrivateKey, c => c.PrivateKeyFileName = "/keys/id_rsa");
            Connection license = ConnectionManager.CreateNewConnection(string.Empty, "license", ConnectionType.DataEntry);
            license.DataEntry.ConnectionType = DataEntryConnectionType.DriverLicense;
            license.DataEntry.WalletDriverLicense = "D123";
            ConnectionManager.AddConnection(source, license);
            foreach (DataEntryConnectionType kind in new[] { DataEntryConnectionType.Membership, DataEntryConnectionType.SocialSecurityNumber })
            {
                Connection entry = ConnectionManager.CreateNewConnection(string.Empty, kind.ToString(), ConnectionType.DataEntry);
                entry.DataEntry.ConnectionType = kind;
                ConnectionManager.AddConnection(source, entry);
            }

            // A new data source object on the same file makes the entries come back from disk.
            ConnectionManager.DataSource = new BaseXmlConnectionDataSource { Name = "Local", FileName = source.FileName };
            // The names are "license", "Membership", "PrivateKey" and "SocialSecurityNumber". The
            // default culture-aware string comparison sorts "license" first despite its lower
            // case, which gives the order of the expected array.
            Type[] descriptors = ConnectionManager.Connections.OrderBy(c => c.Name).Select(c => ConnectionTypeManager.GetDescriptor(c).GetType()).ToArray();

            Assert.Equal(new[] { typeof(DataEntryDriverLicenseConnectionTypeDescriptor), typeof(DataEntryMembershipConnectionTypeDescriptor), typeof(PrivateKeyCredentialResolverConnectionTypeDescriptor), typeof(DataEntrySocialSecurityNumberConnectionTypeDescriptor) }, descriptors);
            Assert.Equal("D123", ConnectionManager.Connections.Single(c => c.Name == "license").DataEntry.WalletDriverLicense);
        }
    }
}

/*
 * Exports two entries of a folder to files and imports them back into an empty data source, then
 * checks which names, folders and passwords survive. One export uses a master key and a true first
 * flag, the other an empty key and a false flag. The helpers share state through the static
 * ConnectionManager: each one reassigns its DataSource, so the target read after an import is
 * always the last one set. A separate test checks that a key differing only in letter case is
 * refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Xunit;

namespace Tests.Core
{
    public class ImportExportTests
    {
        /// <summary>
        /// Two entries of a folder, one with a sub-entry, in a data source; answers the two entries.
        /// </summary>
        private static Connection[] TwoEntriesInAFolder(string folder)
        {
            // The source is made the manager's current data source before the first add, so every
            // later call on ConnectionManager acts on this file.
            var source = new BaseXmlConnectionDataSource { Name = "Source", FileName = Path.Combine(folder, "source.xml") };
            ConnectionManager.DataSource = source;
            // The "Servers" group entry is added first, so that the two entries created under
            // "Servers" have their folder already in the source.
            ConnectionManager.AddConnection(source, ConnectionManager.CreateNewConnection("Servers", "Servers", ConnectionType.Group));
            Connection web = ConnectionManager.CreateNewConnection("Servers", "web", ConnectionType.SSHShell);
            web.HostPassword = "web-pass";
            web.AddChild(new Connection { Name = "console", ConnectionType = ConnectionType.Telnet, HostPassword = "console-pass" });
            ConnectionManager.AddConnection(source, web);
            Connection desktop = ConnectionManager.CreateNewConnection("Servers", "desktop", ConnectionType.RDPConfigured);
            desktop.RDP.GatewayPassword = "gateway-pass";
            ConnectionManager.AddConnection(source, desktop);
            // The group is filtered out, so only web and desktop are selected; any "Servers" entry
            // seen after import must come from the export itself.
            return ConnectionManager.Connections.Where(c => c.ConnectionType != ConnectionType.Group).ToArray();
        }

        /// <summary>
        /// Imports the file into an empty data source as SessionMenuManager.DoImport does.
        /// </summary>
        private static Connection[] ImportIntoEmptySource(string folder, string fileName, string masterKey)
        {
            // A null masterKey passes a null key through ?., which is how the plain file is read.
            Connection[] imported = Kernel.ImportExportService.ImportFromFile(fileName, masterKey?.ToSecureString());
            var target = new BaseXmlConnectionDataSource { Name = "Target", FileName = Path.Combine(folder, Path.GetFileName(fileName) + ".target.xml") };
            ConnectionManager.DataSource = target;
            // Each imported entry is cloned before it is saved at the target's root, and the
            // refresh then reloads Connections from the target.
            imported.ForEach(c => ConnectionManager.SaveConnection(target, c.Clone(false, true), null, ConnectionDataSourceDestination.RootConnections, false));
            ConnectionManager.RefreshConnections();
            return ConnectionManager.Connections;
        }

        [Fact]
        public void ExportedEntriesImportWithTheirFolderAndPasswordsOnlyWhenIncluded()
        {
            string folder = CoreServices.Register();
            Connection[] selection = TwoEntriesInAFolder(folder);
            string withKey = Path.Combine(folder, "with-key.rdm");
            string plain = Path.Combine(folder, "plain.xml");
            // Only the first call sets the first flag and passes a non-empty key; the file it
            // writes must report itself as encrypted.
            Kernel.ImportExportService.ExportToRDMFile(withKey, selection, true, true, true, "secret".ToSecureString());
            Kernel.ImportExportService.ExportToRDMFile(plain, selection, false, true, true, string.Empty.ToSecureString());

            Assert.True(Kernel.ImportExportService.IsEncrypted(withKey));
            Assert.DoesNotContain("web-pass", File.ReadAllText(withKey));
            Connection[] imported = ImportIntoEmptySource(folder, withKey, "secret");
            // Ordinal sorting puts "Servers" before the lowercase names, so the expected order is
            // fixed: Servers, desktop, web.
            Assert.Equal(new[] { "Servers", "desktop", "web" }, imported.Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.All(imported, c => Assert.Equal("Servers", c.Group));
            Assert.Equal("web-pass", imported.Single(c => c.Name == "web").HostPassword);
            Assert.Equal("console-pass", imported.Single(c => c.Name == "web").Children.Single().HostPassword);
            Assert.Equal("gateway-pass", imported.Single(c => c.Name == "desktop").RDP.GatewayPassword);

            Assert.False(Kernel.ImportExportService.IsEncrypted(plain));
            imported = ImportIntoEmptySource(folder, plain, null);
            Assert.Equal(new[] { "Servers", "desktop", "web" }, imported.Select(c => c.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal("console", imported.Single(c => c.Name == "web").Children.Single().Name);
            // Without the flag, the host password is dropped on the entry and on its child, and
            // the gateway password is dropped as well.
            Assert.Null(imported.Single(c => c.Name == "web").HostPassword);
            Assert.Null(imported.Single(c => c.Name == "web").Children.Single().HostPassword);
            Assert.Null(imported.Single(c => c.Name == "desktop").RDP.GatewayPassword);
        }

        [Fact]
        public void WrongMasterKeyIsRefused()
        {
            string folder = CoreServices.Register();
            string fileName = Path.Combine(folder, "export.rdm");
            Kernel.ImportExportService.ExportToRDMFile(fileName, TwoEntriesInAFolder(folder), true, true, true, "secret".ToSecureString());

            // "Secret" differs from the export key "secret" only in its first letter's case, yet
            // the import must throw a CryptographicException whose message is the wrong-key
            // resource text.
            var error = Assert.Throws<CryptographicException>(() => Kernel.ImportExportService.ImportFromFile(fileName, "Secret".ToSecureString()));
            Assert.Equal(MsgResources.TheMasterKeyIsWrong, error.Message);
        }
    }
}

/*
 * Finds the descriptor that belongs to an entry. Session kinds come from the fixed Sessions table,
 * while groups, credentials and data entries are sent to their own managers or services. An entry
 * is supported when some descriptor is found. Opening is allowed only when the matching Sessions
 * descriptor says so.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// The kinds of session the program opens, and the other kinds of entry it keeps.
    /// </summary>
    public class ConnectionTypeService : IConnectionTypeService
    {
        /// <summary>
        /// There are four session kinds. A ConnectionType that is neither listed here nor routed in
        /// GetDescriptor finds no descriptor.
        /// </summary>
        public static readonly IConnectionTypeDescriptor[] Sessions =
        {
            new ConnectionTypeDescriptor(ConnectionType.RDPConfigured, "RDP (Microsoft Remote Desktop)", true),
            new ConnectionTypeDescriptor(ConnectionType.SSHShell, "SSH Shell", true, true),
            new ConnectionTypeDescriptor(ConnectionType.Telnet, "Telnet", true),
            new ConnectionTypeDescriptor(ConnectionType.Mac, "Apple Remote Desktop", true)
        };

        public IConnectionTypeDescriptor Find(ConnectionType connectionType, string subType)
        {
            // Returns the first descriptor of the kind, or null when the kind is not in the table.
            return Sessions.FirstOrDefault(d => d.ConnectionType == connectionType);
        }

        public IConnectionTypeDescriptor Find(Connection connection) => this.GetDescriptor(connection);

        public IConnectionTypeDescriptor GetDescriptor(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }
            // Group, Credential and DataEntry are not in Sessions, so they are looked up by their
            // own details. These cases require GroupDetails or DataEntry to be set.
            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return Daldevel.RemoteDesktopManager.Managers.GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.GroupDetails.ConnectionSubType);
                case ConnectionType.Credential:
                    return Kernel.CredentialTypeService.Find(connection);
                case ConnectionType.DataEntry:
                    return Daldevel.RemoteDesktopManager.Managers.DataEntryConnectionTypeManager.Find(connection.DataEntry.CommonConnectionType(), connection.DataEntry.CommonConnectionSubType());
                default:
                    return this.Find(connection.ConnectionType, connection.ConnectionSubType);
            }
        }

        /// <summary>
        /// A null entry, or a kind with no descriptor, gives false.
        /// </summary>
        public bool IsSupported(Connection connection) => this.GetDescriptor(connection) != null;

        /// <summary>
        /// A null descriptor gives false, because comparing null with true yields false.
        /// </summary>
        public bool SupportOpen(ConnectionType connectionType, string subType) => this.Find(connectionType, subType)?.SupportOpen == true;
    }
}

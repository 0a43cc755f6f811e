using Daldevel.RemoteDesktopManager.Services.Local;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The kinds of folder.
    /// </summary>
    public static class GroupConnectionTypeManager
    {
        public static readonly GroupConnectionTypeDescriptor[] Descriptors =
        {
            new GroupFolderConnectionTypeDescriptor(),
            new GroupDomainConnectionTypeDescriptor(),
            new GroupDatabaseConnectionTypeDescriptor()
        };

        public static IConnectionTypeDescriptor Find(GroupType groupType, string subType) => Descriptors.FirstOrDefault(d => d.GroupType == groupType) ?? Descriptors[0];
    }

    /// <summary>
    /// The kinds of data entry.
    /// </summary>
    public static class DataEntryConnectionTypeManager
    {
        public static readonly DataEntryConnectionTypeDescriptor[] Descriptors =
        {
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Website, "Web site"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.UserPassword, "Username / Password"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.InternetServer, "Email account"),
            new DataEntryConnectionTypeDescriptor(DataEntryConnectionType.Wifi, "Wi-Fi"),
            new DataEntryDriverLicenseConnectionTypeDescriptor(),
            new DataEntryMembershipConnectionTypeDescriptor(),
            new DataEntrySocialSecurityNumberConnectionTypeDescriptor()
        };

        public static IConnectionTypeDescriptor Find(DataEntryConnectionType dataEntryType, string subType) => Descriptors.FirstOrDefault(d => d.DataEntryType == dataEntryType);
    }

    /// <summary>
    /// Contacts are not kept by this program: no kind is known.
    /// </summary>
    public static class ContactTypeManager
    {
        public static IConnectionTypeDescriptor Find(ContactType contactType, string subType) => null;
    }

    /// <summary>
    /// Synchronizers are not kept by this program: no kind is known.
    /// </summary>
    public static class SyncTypeManager
    {
        public static IConnectionTypeDescriptor Find(SyncType syncType, string subType) => null;
    }

    /// <summary>
    /// Session tools are not kept by this program: no kind is known.
    /// </summary>
    public static class SessionToolTypeManager
    {
        public static IConnectionTypeDescriptor Find(SessionToolType toolType, string subType) => null;
    }

    /// <summary>
    /// Which family a kind of entry belongs to.
    /// </summary>
    public static class ConnectionDefinitionManager
    {
        public static bool IsGroupType(Connection connection, bool includeSubType = false) => connection?.ConnectionType == ConnectionType.Group;

        public static bool IsCredentialType(Connection connection, bool includeSubType = false) => connection?.ConnectionType == ConnectionType.Credential;

        public static bool IsDataEntryType(Connection connection, bool includeSubType = false) => connection?.ConnectionType == ConnectionType.DataEntry;

        public static bool IsContactType(Connection connection, bool includeSubType = false) => connection?.ConnectionType == ConnectionType.Contact;

        public static bool IsSessionScriptToolType(Connection connection, bool includeSubType = false) => connection?.ConnectionType == ConnectionType.ExternalTool;

        public static bool IsSessionType(Connection connection, bool includeSubType = false) => connection != null && IsSessionType(connection.ConnectionType);

        public static bool IsSessionType(ConnectionType connectionType) => Services.Local.ConnectionTypeService.Sessions.Any(d => d.ConnectionType == connectionType);
    }

    /// <summary>
    /// Whether this platform can edit and open a kind of entry.
    /// </summary>
    public static class SupportManager
    {
        public static bool IsSupported(IConnectionTypeDescriptor descriptor) => descriptor != null;
    }
}

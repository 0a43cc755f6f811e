using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What the program knows of one kind of entry: its name, and what it can do.
    /// </summary>
    public interface IConnectionTypeDescriptor
    {
        string Name { get; }

        ConnectionType ConnectionType { get; }

        string ConnectionSubType { get; }

        bool SupportEmbedded { get; }

        bool SupportFullScreen { get; }

        bool SupportOpen { get; }

        bool SupportPrivateKey { get; }
    }

    public class ConnectionTypeDescriptor : IConnectionTypeDescriptor
    {
        public ConnectionTypeDescriptor(ConnectionType connectionType, string name, bool supportOpen = false, bool supportPrivateKey = false)
        {
            this.ConnectionType = connectionType;
            this.Name = name;
            this.SupportOpen = supportOpen;
            this.SupportEmbedded = supportOpen;
            this.SupportPrivateKey = supportPrivateKey;
        }

        public string Name { get; }

        public ConnectionType ConnectionType { get; }

        public virtual string ConnectionSubType => string.Empty;

        public bool SupportEmbedded { get; }

        public bool SupportFullScreen => false;

        public bool SupportOpen { get; }

        public bool SupportPrivateKey { get; }

        /// <summary>
        /// The name of the kind's icon.
        /// </summary>
        public string SvgName { get; protected set; }

        public override string ToString() => this.Name;
    }

    public abstract class GroupConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        protected GroupConnectionTypeDescriptor(GroupType groupType, string name) : base(ConnectionType.Group, name)
        {
            this.GroupType = groupType;
        }

        public GroupType GroupType { get; }
    }

    public class GroupFolderConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupFolderConnectionTypeDescriptor() : base(GroupType.Folder, "Folder")
        {
        }
    }

    public class GroupDomainConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDomainConnectionTypeDescriptor() : base(GroupType.Domain, "Domain")
        {
        }
    }

    public class GroupDatabaseConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public GroupDatabaseConnectionTypeDescriptor() : base(GroupType.Database, "Database")
        {
        }
    }

    /// <summary>
    /// A kind of credential entry.
    /// </summary>
    public class CredentialResolverConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public CredentialResolverConnectionTypeDescriptor(CredentialResolverConnectionType credentialType, string name) : base(ConnectionType.Credential, name)
        {
            this.CredentialType = credentialType;
        }

        public CredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType credentialType, string svgName) : this(credentialType, name)
        {
            this.SvgName = svgName;
        }

        public CredentialResolverConnectionType CredentialType { get; }

        public bool IsExcludedFromFree { get; protected set; }

        public bool IsGeneral { get; protected set; }

        public virtual bool SupportCopyCredentials => true;

        /// <summary>
        /// The resolver that gives the user name, domain and password of an entry of this kind;
        /// the plain kind reads those stored in the entry.
        /// </summary>
        public virtual CredentialResolver CreateResolver(CredentialsConnection credentialsConnection)
        {
            return new CredentialResolver(credentialsConnection);
        }
    }

    /// <summary>
    /// A kind of data entry.
    /// </summary>
    public class DataEntryConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataEntryConnectionTypeDescriptor(DataEntryConnectionType dataEntryType, string name) : base(Daldevel.RemoteDesktopManager.ConnectionType.DataEntry, name)
        {
            this.DataEntryType = dataEntryType;
        }

        public DataEntryConnectionTypeDescriptor(string name, DataEntryConnectionType dataEntryType, string svgName) : this(dataEntryType, name)
        {
            this.SvgName = svgName;
        }

        public DataEntryConnectionType DataEntryType { get; }

        /// <summary>
        /// The kind of data entry, as the descriptors of the kinds name it; through
        /// IConnectionTypeDescriptor the entry kind stays DataEntry.
        /// </summary>
        public new DataEntryConnectionType ConnectionType => this.DataEntryType;

        public string SubType => this.ConnectionSubType;

        public string HtmlStyleName => this.DataEntryType.ToString();

        public virtual DataEntryCategory Category => DataEntryCategory.General;

        public virtual string[] Keywords => new string[0];

        /// <summary>
        /// The copy commands the kind offers for its own fields.
        /// </summary>
        public List<ConnectionCustomAction> ClipboardCustomActionList { get; } = new List<ConnectionCustomAction>();

        public virtual string ExportToHtml(Connection connection, HtmlExportParameters parameters) => string.Empty;

        public virtual string ExportToXml(Connection connection) => string.Empty;

        /// <summary>
        /// The kind's own columns in a CSV export, in the order of GetCsvValues.
        /// </summary>
        public virtual string[] GetCsvColumns(Connection connection) => new string[0];

        public virtual string[] GetCsvValues(Connection connection) => new string[0];

        /// <summary>
        /// Copies a value of the entry to the clipboard; false when there is none to copy.
        /// </summary>
        public static bool CopyToClipboardCustomData(object sender, Connection connection, string value)
        {
            if (connection == null || string.IsNullOrEmpty(value))
            {
                return false;
            }
            Gtk.Clipboard.Get(Gdk.Selection.Clipboard).Text = value;
            return true;
        }
    }
}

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
    }

    public class ConnectionTypeDescriptor : IConnectionTypeDescriptor
    {
        public ConnectionTypeDescriptor(ConnectionType connectionType, string name, bool supportOpen = false)
        {
            this.ConnectionType = connectionType;
            this.Name = name;
            this.SupportOpen = supportOpen;
            this.SupportEmbedded = supportOpen;
        }

        public string Name { get; }

        public ConnectionType ConnectionType { get; }

        public virtual string ConnectionSubType => string.Empty;

        public bool SupportEmbedded { get; }

        public bool SupportFullScreen => false;

        public bool SupportOpen { get; }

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

        public CredentialResolverConnectionType CredentialType { get; }

        public virtual bool SupportCopyCredentials => true;
    }

    /// <summary>
    /// A kind of data entry.
    /// </summary>
    public class DataEntryConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public DataEntryConnectionTypeDescriptor(DataEntryConnectionType dataEntryType, string name) : base(ConnectionType.DataEntry, name)
        {
            this.DataEntryType = dataEntryType;
        }

        public DataEntryConnectionType DataEntryType { get; }
    }
}

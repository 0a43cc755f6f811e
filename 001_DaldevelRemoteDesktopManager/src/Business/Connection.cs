using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One entry of a data source: a session, a folder (Group), a credential or a data entry.
    /// Group holds the folder path with backslashes; for a folder entry it is its own full path.
    /// Sub-entries are held in Children and point back through Parent.
    /// </summary>
    [Serializable]
    public class Connection
    {
        private List<Connection> children = new List<Connection>();

        public Guid ID { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = string.Empty;

        public string Group { get; set; } = string.Empty;

        public ConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public string Host { get; set; }

        public int HostPort { get; set; }

        public string HostUserName { get; set; }

        public string HostPassword { get; set; }

        public string HostDomain { get; set; }

        public string CredentialConnectionID { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string PersonalConnectionID { get; set; }

        public string CommandLine { get; set; }

        public string Description { get; set; }

        public int SubMode { get; set; }

        public bool AllowClipboard { get; set; } = true;

        public bool AllowPasswordVariable { get; set; } = true;


        public Guid SecurityGroup { get; set; }

        public string RepositoryID { get; set; }

        public RDPConfiguration RDP { get; set; } = new RDPConfiguration();

        public VNCConfiguration VNC { get; set; } = new VNCConfiguration();

        public TerminalConfiguration Terminal { get; set; } = new TerminalConfiguration();

        public VPNConfiguration VPN { get; set; } = new VPNConfiguration();

        public PrivateKeyConfiguration Ftp { get; set; } = new PrivateKeyConfiguration();

        public PrivateKeyConfiguration Putty { get; set; } = new PrivateKeyConfiguration();

        public PrivateKeyConfiguration Scp { get; set; } = new PrivateKeyConfiguration();

        public PrivateKeyConfiguration WebDav { get; set; } = new PrivateKeyConfiguration();

        public GroupDetails GroupDetails { get; set; } = new GroupDetails();

        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();

        public DataEntryConnection DataEntry { get; set; } = new DataEntryConnection();

        public ToolsConnection Tools { get; set; } = new ToolsConnection();

        public SyncConnection Sync { get; set; } = new SyncConnection();

        public MetaInformation MetaInformation { get; set; } = new MetaInformation();

        [XmlArray("SubConnections")]
        [XmlArrayItem("Connection")]
        public Connection[] Children
        {
            get => this.children.ToArray();
            set
            {
                this.children = new List<Connection>();
                foreach (Connection child in value ?? new Connection[0])
                {
                    this.AddChild(child);
                }
            }
        }

        [XmlIgnore]
        public Connection Parent { get; set; }

        [XmlIgnore]
        public Guid DataSourceID { get; set; }

        [XmlIgnore]
        public bool IsPrivate { get; set; }

        [XmlIgnore]
        public bool IsChild => this.Parent != null;

        [XmlIgnore]
        public bool IsExternalRepository => false;

        [XmlIgnore]
        public bool IsShortcut => false;

        /// <summary>
        /// Folder paths this entry stands in; entries of this source stand in one only.
        /// </summary>
        [XmlIgnore]
        public string[] Groups => string.IsNullOrEmpty(this.Group) ? new string[0] : new[] { this.Group };

        [XmlIgnore]
        public string GroupMain => this.Groups.FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// The folder that holds this entry: for a folder entry its path less its own name.
        /// </summary>
        [XmlIgnore]
        public string ParentGroupName
        {
            get
            {
                if (this.ConnectionType != ConnectionType.Group)
                {
                    return this.GroupMain;
                }
                int index = this.GroupMain.LastIndexOf('\\');
                return index < 0 ? string.Empty : this.GroupMain.Substring(0, index);
            }
        }

        /// <summary>
        /// The name shown for a folder: a folder entry's own name, else the last part of the path.
        /// </summary>
        [XmlIgnore]
        public string GroupNameFormatted => this.ConnectionType == ConnectionType.Group ? this.NameExpanded : this.GroupMain.Split('\\').Last();

        [XmlIgnore]
        public string NameExpanded => VariableManager.ReplaceVariables(this.Name, this);

        [XmlIgnore]
        public IImage SmallImage => ImageManager.GetSmallImage(ImageManager.GetImageIndex(this, false));

        [XmlIgnore]
        public IImage LargeImage => ImageManager.GetLargeImage(ImageManager.GetImageIndex(this, false));

        /// <summary>
        /// Whether the entry opened under that remote application name; this client opens no
        /// remote applications, so only an empty name matches.
        /// </summary>
        public bool IsRemoteApp(string remoteAppName) => string.IsNullOrEmpty(remoteAppName);

        public void AddChild(Connection child)
        {
            child.Parent = this;
            child.DataSourceID = this.DataSourceID;
            this.children.Add(child);
        }

        public void RemoveChild(Connection child)
        {
            this.children.Remove(child);
            child.Parent = null;
        }

        /// <summary>
        /// Whether the entry stands in that folder or below it: an entry of "AB" is not in "A".
        /// </summary>
        public bool IsInFolder(string folder) => this.Group == folder || (this.Group ?? string.Empty).StartsWith(folder + "\\", StringComparison.Ordinal);

        /// <summary>
        /// Moves the entry when its folder is oldValue or lies below it; answers whether it moved.
        /// The folder entry of oldValue itself takes the last part of newValue as its name.
        /// </summary>
        public bool ReplaceGroup(string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(this.Group) || string.IsNullOrEmpty(oldValue))
            {
                return false;
            }
            if (this.Group == oldValue)
            {
                this.Group = newValue;
                if (this.ConnectionType == ConnectionType.Group)
                {
                    this.Name = newValue.Split('\\').Last();
                }
                return true;
            }
            if (this.Group.StartsWith(oldValue + "\\", StringComparison.Ordinal))
            {
                this.Group = newValue + this.Group.Substring(oldValue.Length);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A deep copy through serialization. keepIds keeps the identifiers of the entry and its
        /// sub-entries; withChildren copies the sub-entries too.
        /// </summary>
        public Connection Clone(bool keepIds, bool withChildren)
        {
            Connection clone = SerializationManager.LoadObjectFromString<Connection>(SerializationManager.SaveObjectToString(this));
            clone.Parent = this.Parent;
            clone.DataSourceID = this.DataSourceID;
            clone.IsPrivate = this.IsPrivate;
            if (!withChildren)
            {
                clone.Children = new Connection[0];
            }
            if (!keepIds)
            {
                clone.ID = Guid.NewGuid();
                foreach (Connection child in clone.Children)
                {
                    child.ID = Guid.NewGuid();
                }
            }
            foreach (Connection child in clone.Children)
            {
                child.DataSourceID = clone.DataSourceID;
                child.IsPrivate = clone.IsPrivate;
            }
            return clone;
        }

        public override string ToString() => this.Name;
    }

    [Serializable]
    public class RDPConfiguration
    {
        public string GatewayHostname { get; set; }

        public string GatewayUserName { get; set; }

        public string GatewayDomain { get; set; }

        public string GatewayPassword { get; set; }

        public string GatewayCredentialConnectionID { get; set; }

        public string GatewayPersonalConnectionID { get; set; }

        public DefaultBoolean RDPLogOffWhenDisconnecting { get; set; }
    }

    [Serializable]
    public class VNCConfiguration
    {
        public string Host { get; set; }

        public int Port { get; set; }

        public string Password { get; set; }

        public string MsUser { get; set; }

        public string MsDomain { get; set; }

        public string MsPassword { get; set; }

        public VNCEncoding PreferredEncoding { get; set; }

        public VNCAuthentificationType AuthentificationType { get; set; }

        public bool Scaled { get; set; } = true;

        public bool DisableClipboard { get; set; }

        public bool ViewOnly { get; set; }

        public bool EmulateThreeButton { get; set; }

        public bool SwapMouseButtons { get; set; }

        public bool TrackMouseMovement { get; set; } = true;

        public string ProxyHost { get; set; }

        public int CtrlKeySymbol { get; set; }

        public int AltKeySymbol { get; set; }

        public int ShiftKeySymbol { get; set; }

        public int WindowskeySymbol { get; set; }
    }

    [Serializable]
    public class TerminalConfiguration
    {
        public bool AlwaysAcceptFingerprint { get; set; }

        public bool CloseOnDisconnect { get; set; }

        public bool EnableLogging { get; set; }

        public string LogPath { get; set; }

        public TerminalLogMode LogMode { get; set; }

        public TerminalLogOverwriteMode LogOverwriteMode { get; set; }

        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string[] AfterConnectMacros { get; set; }

        public int AfterConnectMacroDelay { get; set; }

        public bool AfterConnectMacroEnterAfterCommand { get; set; }

        /// <summary>
        /// Takes the key file of a private key credential. PrivateKeyData is cleared: with data the
        /// session would take the file for its own temporary copy and delete it on close.
        /// </summary>
        public void SetPrivateKey(DataPrivateKey privateKey)
        {
            this.PrivateKeyData = null;
            this.PrivateKeyFileName = privateKey?.PrivateKeyFileName;
        }
    }

    /// <summary>
    /// The VPN part of an entry: what its credentials are resolved from.
    /// </summary>
    [Serializable]
    public class VPNConfiguration
    {
        public string CredentialDynamicValue { get; set; }

        public string PersonalConnectionID { get; set; }
    }

    /// <summary>
    /// The private key of the file transfer and PuTTY session kinds, which the private key
    /// credential sets; this client opens none of those kinds.
    /// </summary>
    [Serializable]
    public class PrivateKeyConfiguration
    {
        public string PrivateKeyFileName { get; set; }

        public void SetPrivateKey(DataPrivateKey privateKey)
        {
            this.PrivateKeyFileName = privateKey?.PrivateKeyFileName;
        }
    }

    /// <summary>
    /// A private key as a credential entry hands it to a session.
    /// </summary>
    public class DataPrivateKey
    {
        public string PrivateKeyFileName { get; set; }
    }

    [Serializable]
    public class GroupDetails
    {
        public GroupType GroupType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public bool AllowAddEntryInGroup { get; set; } = true;

        public string Domain { get; set; }

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public string ConnectionString { get; set; }
    }

    [Serializable]
    public class CredentialsConnection
    {
        public CredentialResolverConnectionType CredentialType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Asks for the user name, domain and password each time instead of using those stored.
        /// </summary>
        public bool PromptForPassword { get; set; }

        public bool PromptForCredential { get; set; }

        public string PrivateKeyFileName { get; set; }

        public string PrivateKeyOverrideUsername { get; set; }

        public string PrivateKeyOverridePassword { get; set; }

        public string APIID { get; set; }

        public string APIKey { get; set; }

        public string AuthAnvilPasswordServerPasswordGuid { get; set; }

        public string CredentialManagerEntry { get; set; }

        public DataPrivateKey ToPrivateKey() => new DataPrivateKey { PrivateKeyFileName = this.PrivateKeyFileName };
    }

    [Serializable]
    public class DataEntryConnection
    {
        public DataEntryConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public string Url { get; set; }

        public string WebUserName { get; set; }

        public string WebPassword { get; set; }

        public bool WebPasswordForAdministrator { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public bool PasswordForAdministrator { get; set; }

        public string Email { get; set; }

        public string EmailPOP3Password { get; set; }

        public string EmailIMAPPassword { get; set; }

        public string EmailSMTPPassword { get; set; }

        public string WifiWirelessNetworkPassword { get; set; }

        public string WifiBaseStationPassword { get; set; }

        public string CredentialConnectionID { get; set; }

        public string PersonalConnectionID { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string WalletDriverLicense { get; set; }

        public string WalletMembership { get; set; }

        public string WalletSocialSecurityNumber { get; set; }

        public DataEntryConnectionType CommonConnectionType() => this.ConnectionType;

        public string CommonConnectionSubType() => this.ConnectionSubType;

        public bool HasType(DataEntryConnectionType type) => this.ConnectionType == type;

        /// <summary>
        /// This data entry when it is of that kind and sub-kind; an entry holds one kind only.
        /// </summary>
        public DataEntryConnection Find(DataEntryConnectionType type, string subType)
        {
            return this.HasType(type) && (this.ConnectionSubType ?? string.Empty) == (subType ?? string.Empty) ? this : null;
        }
    }

    [Serializable]
    public class ToolsConnection
    {
        public SessionToolType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;

        public string PersonalConnectionID { get; set; }
    }

    [Serializable]
    public class SyncConnection
    {
        public SyncType SyncType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;
    }

    [Serializable]
    public class MetaInformation
    {
        public ContactType ContactType { get; set; }

        public string ConnectionSubType { get; set; } = string.Empty;
    }

    public enum GroupType
    {
        Folder,
        Domain,
        Database,
        Company,
        Site
    }

    public enum CredentialResolverConnectionType
    {
        Default,
        Prompt,
        PrivateKey,
        WindowsVault
    }

    public enum VNCEncoding
    {
        Default,
        Raw,
        Zrle,
        Tight,
        Hextile,
        ARD
    }

    public enum VNCAuthentificationType
    {
        Default,
        VncAuth,
        AppleRemoteDesktop,
        AppleRemoteDesktopObserve,
        AppleRemoteDesktopAsk,
        MSLogon,
        Ultra
    }

    public enum SessionToolType
    {
        None
    }

    public enum SyncType
    {
        None
    }

    public enum ContactType
    {
        None
    }
}

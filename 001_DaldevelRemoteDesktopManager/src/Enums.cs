using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Kind of an entry. Folders are Group; the session kinds are those the client opens.
    /// </summary>
    public enum ConnectionType
    {
        Group,
        Credential,
        DataEntry,
        Contact,
        Sync,
        Teams,
        VPN,
        ExternalCredential,
        ExternalDiscovery,
        ExternalTerminalEmulation,
        ExternalTool,
        JumpServerSshShellCredential,
        RDPConfigured,
        SSHShell,
        Telnet,
        Mac,
        MoshShell,
        FTP,
        SFTP,
        PuTTYClient,
        SCP,
        WebDAV,
        TelnetShell = Telnet
    }

    /// <summary>
    /// Which list the shell is showing; set when a navigation pane is shown.
    /// </summary>
    public enum ViewMode
    {
        Normal,
        ConnectionTree,
        PersonalConnectionTree,
        OpenedConnectionSessions
    }

    /// <summary>
    /// An entry's yes or no that can also follow the option.
    /// </summary>
    public enum DefaultBoolean
    {
        UseGlobalSetting,
        True,
        False
    }

    public enum OpenConnectionMode
    {
        Auto,
        Embedded,
        External,
        Fullscreen
    }

    public enum OfflineMode
    {
        None,
        ReadOnly,
        Local,
        Default
    }

    public enum DebugLevel
    {
        None,
        I,
        P,
        Medium,
        AllUsage
    }

    public enum ItemTypeEnum
    {
        Connection,
        Group,
        Credential,
        DataEntry,
        Contact,
        Sync,
        SessionTool
    }

    public enum ConnectionDataSourceDestination
    {
        Auto,
        RootConnections,
        PrivateConnections
    }

    public enum ConnectionStateType
    {
        None,
        Used
    }

    public enum ConnectionRootType
    {
        Normal,
        Private
    }

    [Flags]
    public enum RefreshConnectionsMode
    {
        Normal = 0,
        Async = 1
    }

    public enum DataSourceType
    {
        Xml,
        RemoteDesktopManagerServer
    }

    /// <summary>
    /// Kind of a data entry. DataEntry is the name the credential resolvers give the plain user
    /// name and password kind.
    /// </summary>
    public enum DataEntryConnectionType
    {
        Website,
        UserPassword,
        InternetServer,
        Wifi,
        DriverLicense,
        Membership,
        SocialSecurityNumber,
        DataEntry = UserPassword
    }

    public enum DataEntryCategory
    {
        General,
        Personal
    }

    /// <summary>
    /// How far a credential resolver may go. Full, Authentify and always_connect are the names
    /// other resolvers give Prompt: each allows a prompt.
    /// </summary>
    public enum CredentialResolveMode
    {
        Prompt,
        None,
        Silent,
        Full = Prompt,
        Authentify = Prompt,
        always_connect = Prompt
    }

    /// <summary>
    /// Which part of the entry the resolved credentials are for. DataEntry is the name some
    /// resolvers give LocalDataEntry.
    /// </summary>
    public enum CredentialRepositoryDestination
    {
        None,
        LocalConnection,
        LocalDataEntry,
        VPN,
        Embedded,
        Gateway,
        ToolsSecondaryCredential,
        DataEntry = LocalDataEntry
    }

    public enum ConnectionStringDataSourceType
    {
        SqlServer,
        MySql,
        PostgreSql,
        SQLite,
        Oracle
    }

    public enum ConnectionStringDataProviderType
    {
        Default,
        Odbc,
        OleDb
    }

    public enum TerminalLogMode
    {
        Text,
        Raw
    }

    public enum TerminalLogOverwriteMode
    {
        /// <summary>
        /// The entry follows the option.
        /// </summary>
        Default,
        Prompt,
        Overwrite,
        Append
    }

    public enum SecurityRoleDataSourceRight
    {
        ManageDataSources
    }

    public enum ApplicationEdition
    {
        Free,
        Enterprise
    }

    public enum RegistrationError
    {
        None,
        NotRegistered,
        InvalidSerial,
        Expired,
        ServerRefused
    }

    public enum OpenedConnectionSource
    {
        Local
    }

    public enum RepositoryLocation
    {
        NavigationPane,
        Ribbon
    }

    public enum VariableMode
    {
        All,
        Parent,
        Identity,
        Site,
        Company,
        Customer,
        Domain,
        Group,
        Software,
        Database,
        Computer,
        ComputerPing,
        ComputerAccessible
    }
}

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
        Mac
    }

    /// <summary>
    /// Which list the shell is showing; set when a navigation pane is shown.
    /// </summary>
    public enum ViewMode
    {
        Normal,
        ConnectionTree,
        PersonalConnectionTree,
        OpenedConnectionSessions,
        SessionCurrent,
        Private,
        PrivateData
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

    public enum DataEntryConnectionType
    {
        Website,
        UserPassword,
        InternetServer,
        Wifi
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

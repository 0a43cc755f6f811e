using System;
using System.IO;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The constants tha could be used without creating an object instance
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// Contains the name of the old connection file
        /// </summary>
        public const string OLD_CONNECTION_FILE_NAME = "Connections.xml";

        /// <summary>
        /// Contains the OLDBD connection string
        /// </summary>
        public const string ACCESS_CONNECTION_STRING = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};";

        /// <summary>
        /// Contains the name of the new connection file
        /// </summary>
        public const string NEW_ACCESS_CONNECTION_FILE_NAME = "Connections.mdb";

        /// <summary>
        /// Contains the name of the new connection file
        /// </summary>
        public const string NEW_XML_CONNECTION_FILE_NAME = "Connections.xml";

        /// <summary>
        /// Contain the name of the new SQLite connection file
        /// </summary>
        public const string NEW_SQLITE_CONNECTION_FILE_NAME = "Connections.db";
    
        /// <summary>
        /// Contains the default name of the exported data source file
        /// </summary>
        public const string DEFAULT_EXPORT_DATA_SOURCE_FILE_NAME = "Datasource";

        /// <summary>
        /// Contain the name of the file that contains the toolbars information
        /// </summary>
        public const string OVERRIDE_FILE_NAME = "Override.cfg";
        
        /// <summary>
        /// Connection string used by SQL Server
        /// </summary>
        public const string SQL_SERVER_CONNECTION_STRING = "Server={0};Database={1};User id={2};Connect Timeout={3};";


        /// <summary>
        /// Connection string used by SQL Server
        /// </summary>
        public const string SQL_SERVER_CONNECTION_STRING_TRUSTED = "Server={0};Database={1};Integrated Security=SSPI;Connect Timeout={2};User ID={3};";

        /// <summary>
        /// Contain the connection string to create a Sql Azure data source with Active Directory Integrated
        /// </summary>
        public const string SQL_AZURE_ACTIVE_DIRECTORY_INTEGRATED = "Server={0};Initial Catalog={1};Authentication=Active Directory Integrated;Connect Timeout={2};";

        /// <summary>
        /// Placeholders are {0} server, {1} catalog, {2} user ID, {3} password and {4} timeout. The
        /// timeout index differs from the Integrated template above, where it is {2}, so callers
        /// must pass arguments in this template's own order.
        /// </summary>
        public const string SQL_AZURE_ACTIVE_DIRECTORY_PASSWORD = "Server={0};Initial Catalog={1};User ID={2};Password={3};Authentication=Active Directory Password;Connect Timeout={4};";
        /// <summary>
        /// Connection string used by SQL Server
        /// </summary>
        public const string SQL_SERVER_NATIVE_CLIENT_CONNECTION_STRING = "Provider=SQLNCLI;Server={0};Database={1};Uid={2}; Pwd={3};Connect Timeout={4};";

        /// <summary>
        /// Connection string used by SQL Server, also used by MS SQL Client
        /// </summary>
        public const string SQL_SERVER_OLE_DB_CONNECTION_STRING = "Provider=SQLOLEDB;Server={0};Database={1};Uid={2}; Pwd={3};Connect Timeout={4};";

        /// <summary>
        /// Connection string used by SQL Server
        /// </summary>
        public const string SQL_SERVER_OLE_DB_CONNECTION_STRING_TRUSTED = "Provider=SQLOLEDB;Server={0};Database={1};Trusted_Connection=yes;Connect Timeout={2};User ID={3}; Password={4}";

        /// <summary>
        /// Contain the file name tha log the RDC Error
        /// </summary>
        public const string CONNECTIONS_LOG_FILE_NAME = "Connections.log";

        /// <summary>
        /// RDP constant defined
        /// </summary>
        public static readonly int[] RDP_SCREEN_WIDTH = new int[] { 0, 0, 640, 800, 1024, 1152, 1280, 1280, 1440, 1400, 1600, 1600, 1600, 1680, 1900, 1920, 2048, 2560, 3200, 3840, 0, 0, 0 };

        /// <summary>
        /// RDP constant defined
        /// </summary>
        public static readonly int[] RDP_SCREEN_HEIGHT = new int[] { 0, 0, 480, 600,  768,  864,  800, 1024,  900, 1050, 1024, 1200, 1280, 1050, 1200, 1200, 1536, 2048, 2400, 2400, 0, 0, 0 };

        /// <summary>
        /// Citrix constant
        /// </summary>
        public static readonly int[] CITRIX_SCREEN_WIDTH = new int[] { 0, 0, 640, 800, 1024, 1152, 1280, 1280, 1440, 1400, 1600, 1600, 1600, 1680, 1900, 1920, 2048, 2560, 3200, 3840, 0 };

        /// <summary>
        /// Citrix constant
        /// </summary>
        public static readonly int[] CITRIX_SCREEN_HEIGHT = new int[] { 0, 0, 480, 600, 768, 864, 800, 1024, 900, 1050, 1024, 1200, 1280, 1050, 1200, 1200, 1536, 2048, 2400, 2400, 0 };

        /// <summary>
        /// Default size of a small form
        /// </summary>
        public const int SMALL_FORM_DEFAULT_WIDTH = 292;

        /// <summary>
        /// Default size of a small form
        /// </summary>
        public const int SMALL_FORM_DEFAULT_HEIGHT = 266;

        /// <summary>
        /// Contains the forbidden password file name
        /// </summary>
        public const string FORBIDDEN_PASSWORDS_FILE_NAME = "ForbiddenPasswords.pwd";

        /// <summary>
        /// Html file use by the html exporter
        /// </summary>
        public const string HTML_EXPORT_CONNECTIONS_DESCRIPTOR_ID = "{66079BB7-D174-4E0A-895B-CC9025F52975}";

        /// <summary>
        /// Contains the IE filename
        /// </summary>
        public const string IE_FILE_NAME = "iexplore.exe";

        /// <summary>
        /// Contains the entry text to identify a Parameter #
        /// </summary>
        public const string PARAMETER_X = "Parameter #";

        /// <summary>
        /// String used to mark the credentials created by RDM
        /// </summary>
        public const string RDM_CREDENTIAL_COMMENT = "Added by Remote Desktop Manager";

        /// <summary>
        /// Contains the "NoneId" for the playlist id
        /// </summary>
        public const string NO_DEFAULT_PLAY_LIST_ID = "3177799C-4367-4EB7-8100-6C725091BD12";

        /// <summary>
        /// The default group name
        /// </summary>
        public const string DEFAULT_GROUP_NAME = "(Default)";

        /// <summary>
        /// The default number of iteration
        /// </summary>
        public const int DEFAULT_ITERATION_COUNT = 1000;
    }

    /// <summary>
    /// Web addresses opened or downloaded by the application. Const members are copied into every
    /// assembly that compiles against them, so changing one takes effect elsewhere only after those
    /// assemblies are rebuilt. The get-only properties are read at run time instead.
    /// </summary>
    public static class UrlConsts
    {
        /// <summary>
        /// Despite the FILENAME suffix, this holds a full web address rather than a local file
        /// name.
        /// </summary>
        public const string EXTERNAL_ADDON_FILENAME = "https://product.example/productInfo.htm";


        /// <summary>
        /// Standard browser address for an empty page.
        /// </summary>
        public const string BLANK = "about:blank";
        
        public const string KEEPASS_INSTALLATION_INFORMATION = "https://help.product.example/credentials_keepass.htm#description";

        /// <summary>
        /// Social and blog addresses. Each is a plain const with no placeholders.
        /// </summary>
        public const string RDM_LINKEDIN = "https://linkedin.vendor.example";
        public const string RDM_FACEBOOK = "https://facebook.vendor.example";
        public const string RDM_TWITTER = "https://twitter.vendor.example";
        public const string RDM_YOUTUBE = "https://youtube.vendor.example";
        public const string RDM_BLOG = "https://blog.vendor.example";
        public const string RDM_SPICEWORKS = "https://spice.vendor.example";

        /// <summary>
        /// Product pages for the desktop edition.
        /// </summary>
        public const string RDM_WHATS_NEW = "https://product.example/home/whatsnew";
        /// <summary>
        /// A property rather than a const, so its value is read when called. It returns the same
        /// store address as CLOUD_BUY and DPS_BUY.
        /// </summary>
        public static string RDM_BUY { get { return "https://store.vendor.example"; } }
        public const string RDM_DOWNLOAD = "https://product.example/Home/Download";
        public const string RDM_DOWNLOAD_FREE = "https://product.example/Home/DownloadFree";
        public const string RDM_HOME = "https://product.example";
        public const string RDM_TRIAL = "https://product.example/Home/Trial";
        public const string RDM_FREE_HELP_REGISTRATION = "https://help.product.example/registration_freeedition.htm";


        /// <summary>
        /// Same store address as RDM_BUY. Editing one of the three does not change the others.
        /// </summary>
        public static string CLOUD_BUY { get { return "https://store.vendor.example"; } }
        /// <summary>
        /// Online account services. CLOUD_FORGOT_PASSWORD and CLOUD_LOGIN hold the same address.
        /// </summary>
        public const string CLOUD_ACCOUNT = "https://account.vendor-id.example";
        public const string CLOUD_CREATE_ACCOUNT = "https://vendor.example/cloud/account/create";
        public const string CLOUD_FORGOT_PASSWORD = "https://login.vendor-id.example";
        public const string CLOUD_HOME = "https://cloud.vendor.example";
        public const string CLOUD_LOGIN = "https://login.vendor-id.example";
        /// <summary>
        /// Uses http while the other cloud addresses use https.
        /// </summary>
        public const string CLOUD_SERVICES_ONLINE_BACKUP = "http://helpcloud.vendor.example/onlinebackup_introduction.htm";

        /// <summary>
        /// Same store address as RDM_BUY and CLOUD_BUY.
        /// </summary>
        public static string DPS_BUY { get { return "https://store.vendor.example"; } }
        /// <summary>
        /// Server product pages.
        /// </summary>
        public const string DPS_HOME = "https://server.vendor.example";

        public const string DPS_TRIAL = "https://server.vendor.example/trial";

        /// <summary>
        /// Home page of the password hub service.
        /// </summary>
        public const string HUB_HOME = "https://password.vendor.example";

        /// <summary>
        /// Help pages shown from specific settings and session types.
        /// </summary>
        public const string TLS_OPTION_HELP = "https://help.product.example/commands_usermanagement_tlsoptions.htm";
        public const string TELNET_FEATURE = "https://help.product.example/index.html?session_telnet.htm";

        public const string LOGMEIN_INFORMATION = "https://help.product.example/sessions_logmein.htm";

        /// <summary>
        /// Help for configuring SQL Azure Active Directory connections, matching the
        /// SQL_AZURE_ACTIVE_DIRECTORY_* connection string templates.
        /// </summary>
        public const string AZURE_APP_SETTINGS_HELP = "https://help.product.example/datasources_advanced_sqlazure_configuresqlazureforadconnections.htm";


        /// <summary>
        /// Microsoft documentation on contained database users, not a product help page.
        /// </summary>
        public const string CONTAINED_DATABASE_USER_HELP = "https://docs.microsoft.com/en-us/sql/relational-databases/security/contained-database-users-making-your-database-portable";

        public const string HELP_AUTO_TYPING_MACRO = "https://help.product.example/settings_events_autotypingmacro.htm";

        /// <summary>
        /// Hosted on the server product's help site rather than the desktop help site.
        /// </summary>
        public const string DPS_WINDOWS_AUTH_FEATURES_DELEGATION_INSTRUCTIONS = "https://helpserver.vendor.example/configure_windowsauthentication.htm";


        /// <summary>
        /// A zip archive downloaded from the product site, despite the FILENAME suffix.
        /// </summary>
        public const string SESSION_TOOL_FILENAME = "https://product.example/data/SessionScriptToolInfos.zip";
        public const string SESSION_TOOL_DATA = "https://product.example/Download/SessionScriptTool";
        
        
        /// <summary>
        /// Both update addresses point to the same page. This one uses https and
        /// UPDATE_FEED_URL_FORMAT uses http.
        /// </summary>
        public const string UPDATE_REPOSITORY = "https://vendor.example/products.htm";
        /// <summary>
        /// Holds no {n} placeholders, so formatting it with arguments returns the address
        /// unchanged.
        /// </summary>
        public const string UPDATE_FEED_URL_FORMAT = "http://vendor.example/products.htm";
    }
}

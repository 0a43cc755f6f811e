/*
 * Keeps this data source's connection list as one XML file on a remote drive, with a local copy
 * whose name is built from the user and FileName. A read first downloads the remote file, only
 * when it changed since the stored modification time, and writes it locally; it then parses the
 * local copy. A save serializes the list, uploads it and then overwrites the local copy. A
 * background task polls the remote file every 60 seconds or more, and a FileSystemWatcher on the
 * local copy refreshes the main view whenever that file is rewritten. One cancellation token
 * source stops the polling on unselect, dispose, going offline or system suspend, and batch edits
 * go to an in-memory list that is saved once.
 */
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.DataSource;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Daldevel.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Microsoft.WindowsAzure.StorageClient;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Login must have set IsLogged before any remote access, because the file URL property returns
    /// null until then and a null URL sends the data source offline.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlSerializerAssembly("Services.XmlSerializers")]
    public class DaldevelOnlineDriveConnectionDataSource : BaseXmlConnectionDataSource, ICloudDataSource
    {
        public const string DefaultServer = "https://cloud.example";
        /// <summary>
        /// Created on first use by the Client property. FullFileName reads this field directly, so
        /// reading that path never creates a client.
        /// </summary>
        private IRDMOClient client = null;
        /// <summary>
        /// Snapshot taken by the outermost BeginBatch. Saves and deletes during the batch change
        /// this list, and EndBatch uploads it once when the last batch ends.
        /// </summary>
        private readonly List<Connection> batchConnections = new List<Connection>();
        /// <summary>
        /// Cached URL of the remote file. It is cleared on a null response, a 403, a storage
        /// authentication failure or a polling exception, so the next access asks the client for a
        /// new one.
        /// </summary>
        private string daldevelDriveFileUrl;
        /// <summary>
        /// Watches the local copy. Each write by a refresh or a save raises Changed, and that event
        /// is how the view learns of new data.
        /// </summary>
        private readonly FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
        /// <summary>
        /// Serializes writes to the local file between the background polling task and the saving
        /// thread.
        /// </summary>
        private readonly object fileWriteLock = new object();


        private string fileName = null;
        /// <summary>
        /// Cached result of FullFileName. The FileName and UserName setters reset it to null, which
        /// forces the path to be rebuilt.
        /// </summary>
        private string fullFileName = null;

        /// <summary>
        /// Holds the continuation returned by ContinueWith, not the polling task itself. A null
        /// value tells GetConnections and GetXmlConnections to start polling again.
        /// </summary>
        private Task driveWatchTask;
        private string server = null;
        /// <summary>
        /// Shared by the polling loop and its continuation. Every cancel point cancels this source,
        /// and each new watch replaces it.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private string userName = null;

        public override Core.Graphics.IImage DashboardImageLarge
        {
            get { return ImageResources.DashboardDODLarge; }
        }

        /// <summary>
        /// Returns an image resource to be displayed in a Select Data Source dialog.
        /// </summary>
        public override Core.Graphics.IImage ImageLarge
        {
            get { return ImageResources.DataSourceDODLarge; }
        }

        /// <summary>
        /// Returns a small image resource for the data source, for example it will be used in the title bar.
        /// </summary>
        public override Core.Graphics.IImage ImageSmall
        {
            get { return ImageResources.DataSourceDODSmall; }
        }

        public bool IsDefaultDaldevelOnlineCredentialsSupported
        {
            get { return true; }
        }

        /// <summary>
        /// The interval of 30 set here is raised to 60 by the polling loop, which never waits less
        /// than 60 one-second steps.
        /// </summary>
        public DaldevelOnlineDriveConnectionDataSource()
        {
            CompressContent = true;
            AutoRefreshInterval = 30;

            UseDefaultDaldevelOnlineCredentials = IsDefaultDaldevelOnlineCredentialsSupported;

            DevolutionOnlineDriveFileDateTime = DateTime.MinValue;
            server = null;
            // SystemEvents holds its handlers in static events, so this subscription keeps the
            // instance reachable until Dispose removes it.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        public override bool AllowCustomImageDefaultValue
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Created lazily and passed this instance, so the client can read this data source's
        /// settings.
        /// </summary>
        public IRDMOClient Client
        {
            get
            {
                if (client == null)
                {
                    client = new RDMOWebApiClient(this);
                }
                return client;
            }
        }

        /// <summary>
        /// Returns the data source type.
        /// </summary>
        public override DataSourceType DataSourceType
        {
            get { return DataSourceType.DaldevelOnlineDrive; }
        }

        public override DataSourceUsage DataSourceUsage
        {
            get { return DataSourceUsage.AllConnections; }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                fullFileName = null;
            }
        }

        /// <summary>
        /// Example: UserName "bob", FileName "connections.dod" and PrivateVaultMode on give
        /// "bob-private-connections.dod" inside the data source directory. When a bearer token
        /// exists, its "usr" claim replaces UserName, and First throws if the token has no such
        /// claim. When no user name is found, the method returns null without caching it, so a
        /// later call tries again.
        /// </summary>
        public string FullFileName
        {
            get
            {
                if (string.IsNullOrEmpty(fullFileName))
                {
                    var username = this.UserName;

                    if (!String.IsNullOrEmpty(this.client?.BearerToken))
                    {
                        string jwtInput = this.client.BearerToken;
                        var jwt = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().ReadJwtToken(jwtInput);

                        var userClaim = jwt.Claims.First(claim => claim.Type == "usr");
                        username = userClaim.Value;
                    }

                    if (string.IsNullOrEmpty(username))
                    {
                        return null;
                    }

                    fullFileName = FileUtils.TrimIllegalFileChars(username + "-" + (PrivateVaultMode ? "private-" : string.Empty) + FileName);
                    fullFileName = FileUtils.Combine(FileManager.GetDataSourceDirectory(this), fullFileName);
                }

                return fullFileName;
            }
        }

        public override bool IsAutoRefreshSupported
        {
            get { return false; }
        }

        public override bool IsCustomOffline
        {
            get { return true; }
        }

        public override bool IsCustomOfflineModeAvailable
        {
            get
            {
                return true;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public override bool IsLogged
        {
            get
            {
                return base.IsLogged;
            }

            set
            {
                base.IsLogged = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public RDMOLoginEntity LoginInfo { get; private set; }

        private List<Connection> BatchConnections
        {
            get { return batchConnections; }
        }

        private DateTime DevolutionOnlineDriveFileDateTime { get; set; }

        /// <summary>
        /// Returns null when there is no internet or no login. Otherwise it returns the cached URL
        /// or fetches a new one. A WebException is logged and also gives null, and callers treat
        /// null as a reason to go offline.
        /// </summary>
        private string DaldevelDriveFileUrl
        {
            get
            {
                if (!ApplicationService.IsInternetConnected)
                {
                    return null;
                }

                if (!IsLogged)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(daldevelDriveFileUrl))
                {
                    return daldevelDriveFileUrl;
                }

                try
                {
                    daldevelDriveFileUrl = Client.GetDriveConnectionsFileUrl(FileName);
                    return daldevelDriveFileUrl;
                }
                catch (WebException ex)
                {
                    LogManager.LogSilentError(ex);
                }

                return null;
            }
        }

        public bool PrivateVaultMode { get; set; }

        public bool RequiresCloudAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// An unset or empty server falls back to DefaultServer. ShouldSerializeServer then leaves
        /// the value out of the XML.
        /// </summary>
        public string Server
        {
            get { return string.IsNullOrEmpty(server) ? DefaultServer : server; }
            set { server = value; }
        }

        public override bool SupportBackup
        {
            get { return true; }
        }
        public override bool SupportDataSourceInfoHtml
        {
            get { return true; }
        }

        public override bool SupportMasterKey
        {
            get { return true; }
        }

        public override bool SupportOfflineMode
        {
            get { return true; }
        }

        public override string SvgName => SvgNames.DOD;

        public override string TypeName
        {
            get { return "Daldevel Online Drive"; }
        }

        [DefaultValue(true)]
        public bool UseDefaultDaldevelOnlineCredentials { get; set; }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                fullFileName = null;
            }
        }

        /// <summary>
        /// Copies this instance's settings onto the argument, which is the opposite direction of
        /// the property names. An argument of another data source type gets only the base
        /// assignment.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);

            var dodConnectionDataSource = dataSource as DaldevelOnlineDriveConnectionDataSource;
            if (dodConnectionDataSource == null)
            {
                return;
            }

            dodConnectionDataSource.UseDefaultDaldevelOnlineCredentials = UseDefaultDaldevelOnlineCredentials;
            dodConnectionDataSource.UserName = UserName;
            dodConnectionDataSource.FileName = FileName;
            dodConnectionDataSource.MasterKeyPassword = MasterKeyPassword;
            dodConnectionDataSource.AlwaysAskForPassword = AlwaysAskForPassword;
            dodConnectionDataSource.Server = Server; //Copy server in case of refresh as Daldevel Online can connect other instances (server config)
        }

        /// <summary>
        /// Stops the polling loop before the base class unselects this data source.
        /// </summary>
        public override void BeforeUnselect()
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
            base.BeforeUnselect();
        }

        /// <summary>
        /// Only the outermost BeginBatch takes a snapshot, so nested batches all share the same
        /// list. GetConnections runs here before the base call, so it still refreshes from the
        /// remote drive.
        /// </summary>
        public override void BeginBatch()
        {
            if (!IsInBatch)
            {
                var connections = GetConnections();
                BatchConnections.Clear();
                BatchConnections.AddRange(connections);
            }

            base.BeginBatch();
        }

        public override void ClearCredentials()
        {
            base.ClearCredentials();
            UserName = string.Empty;
        }

        /// <summary>
        /// Outside a batch, the list is loaded fresh, which also pulls the latest remote file
        /// first. Inside a batch, the snapshot is edited, and SaveData returns true without writing
        /// anything.
        /// </summary>
        public override bool DeleteConnection(Connection connection)
        {
            List<Connection> connections;

            if (IsInBatch)
            {
                connections = BatchConnections;
            }
            else
            {
                connections = new List<Connection>();
                var savedConnections = GetConnections();
                if (!ArrayUtils.IsNullOrEmpty(savedConnections))
                {
                    connections.AddRange(savedConnections);
                }
            }

            DoRemove(connections, connection);
            return SaveData(connections);
        }

        public override void Dispose()
        {
            if (tokenSource!=null)
            {
                tokenSource.Cancel();
            }
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            base.Dispose();
        }

        /// <summary>
        /// The base call runs first, so IsInBatch is false only after the outermost batch ends, and
        /// only then is the accumulated list saved.
        /// </summary>
        public override void EndBatch()
        {
            base.EndBatch();

            if (!IsInBatch)
            {
                SaveData(BatchConnections);
            }
           
        }

        /// <summary>
        /// Going offline cancels the polling. Going back online starts it again, which cancels any
        /// leftover token first.
        /// </summary>
        protected override void OfflineChanged()
        {
            if (IsOffline)
            {
                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                }
            }
            else
            {
                StartDaldevelDriveWatch();
            }
        }

        /// <summary>
        /// Must use the same key and salt as SecondPassEncrypt, or decryption of stored values
        /// fails. Null or empty input is returned unchanged.
        /// </summary>
        protected override string SecondPassDecrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var content = value;
            var key = UploadKey();
            Guid g = default(Guid);
            return EncryptionManager.DecryptWithSalt(content, key, g.ToString());
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Any other input is encrypted with the same
        /// key and salt that SecondPassDecrypt uses.
        /// </summary>
        protected override string SecondPassEncrypt(string value)
        {
            if (string.IsNullOrEmpty(value)) 
            {
                return value;
            }

            var content = value;
            var key = UploadKey();
            Guid g = default(Guid);
            return EncryptionManager.EncryptWithSalt(content, key, g.ToString());
        }

        /// <summary>
        /// Refreshes from the remote drive and then parses the local copy. A missing local file
        /// gives an empty array. The finally block starts local watching and remote polling even
        /// when loading throws.
        /// </summary>
        public override Connection[] GetConnections()
        {
            LogManager.LogDebug("DOD.loading", DebugLevel.Network);
            try
            {
                using (DebugStopwatchManager.Create("DOD.GetConnections"))
                {
                    RefreshFromDaldevelOnlineDrive();

                    if (!File.Exists(FullFileName))
                    {
                        return new Connection[0];
                    }

                    return LoadData();
                }
            }
            finally
            {
                StartLocalWatch(FullFileName);

                if (driveWatchTask == null)
                {
                    StartDaldevelDriveWatch();
                }
            }
        }

        public override string GetDataSourceFileName()
        {
            return FullFileName;
        }

        /// <summary>
        /// Fails at once with no internet unless an offline mode is set. The loop gives up to three
        /// login attempts, with i at 2, 1 and 0. A retryable error or an RDMS login error is
        /// swallowed until the last attempt, when it is rethrown. A user cancel is not caught, so
        /// it leaves at once.
        /// </summary>
        public override DataSourceSettings GetDataSourceSettings()
        {
            if (!ApplicationService.IsInternetConnected && OfflineMode == OfflineMode.None)
            {
                throw new NoInternetException();
            }

            for (int i = 2; i >= 0; i--)
            {
                try
                {
                    Login();

                    if (Client.UserCanceled)
                    {
                        throw new UserCancelConnectionException();
                    }

                    return base.GetDataSourceSettings();
                }
                catch (ActionFailedRetryException)
                {
                    if (i == 0)
                    {
                        throw;
                    }
                }
                catch (RDMSLoginException)
                {
                    if (i == 0)
                    {
                        throw;
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Works like GetConnections but returns the raw file text. The local watch starts only
        /// when the local file exists.
        /// </summary>
        public string GetXmlConnections()
        {
            LogManager.LogDebug("DOD.loading", DebugLevel.Network);
            try
            {
                using (DebugStopwatchManager.Create("DOD.GetConnections"))
                {
                    RefreshFromDaldevelOnlineDrive();

                    if (!File.Exists(FullFileName))
                    {
                        return string.Empty;
                    }

                    StartLocalWatch(FullFileName);
                    return ReadFileName();
                }
            }
            finally
            {
                if (driveWatchTask == null)
                {
                    StartDaldevelDriveWatch();
                }
            }
        }

        /// <summary>
        /// A private vault always reports a changed session. Every other mode defers to the base
        /// class.
        /// </summary>
        public override bool HasSessionChanged()
        {
            if (PrivateVaultMode)
            {
                return true;
            }

            return base.HasSessionChanged();
        }

        /// <summary>
        /// Reads only the local copy and never contacts the remote drive, so it works offline. A
        /// missing file gives an empty array.
        /// </summary>
        public override IEnumerable<Connection> LoadConnectionsFromCustomOfflineFile()
        {
            using (DebugStopwatchManager.Create("LoadConnectionsFromCustomOfflineFile"))
            {
                if (!File.Exists(FullFileName))
                {
                    return new Connection[0];
                }

                return LoadData();
            }
        }

        /// <summary>
        /// Returns at once when already logged in, so calls that repeat Login cost nothing.
        /// </summary>
        public override void Login()
        {
            if (IsLogged)
            {
                return;
            }

            bool loginSucceeded = true;
            LoginInfo = null;

            SetLoginInfo(AlwaysAskForPassword);

            // Only the two success results skip the second call below. Any other result logs in a
            // second time, and the second result replaces the first.
            if (LoginInfo.Result == RDMOLoginResult.SucceededUpdaterNeeded || LoginInfo.Result == RDMOLoginResult.SucceedInGracePeriod)
            {
                loginSucceeded = false;
            }

            if (loginSucceeded)
            {
                
                SetLoginInfo(AlwaysAskForPassword);
            }

            RDMOManager.ProcessMessages(LoginInfo);


            // Only the two success cases set IsLogged after persisting the client header. Every
            // other result throws. ActionFailedRetryException is retried by GetDataSourceSettings,
            // while UserCancelConnectionException ends the connection attempt there. The two
            // disabled cases throw without changing IsLogged.
            switch (LoginInfo.Result)
            {
                case RDMOLoginResult.SucceededUpdaterNeeded:
                case RDMOLoginResult.SucceedInGracePeriod:
                    
                    this.Client.PersistHeader(this.LoginInfo);
                    IsLogged = true;
                    
                    if (LoginInfo.Result == RDMOLoginResult.SucceedInGracePeriod)
                    {
                        UIService.ShowMessage(MsgResources.YourRemoteDesktopManagerOnlineSubscriptionIsExpiredYouAreInGracePeriod);
                    }
                    break;
                case RDMOLoginResult.FailedDisabledDataSource:
                    UIService.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceIsDisabled);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.FailedOwnerDisabled:
                    UIService.ShowRDMOExpiredSubscriptionMessage(MsgResources.YourRemoteDesktopManagerOnlineDataSourceSubscriptionIsExpiredOnlyTheOwnerCanConnect);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.FailedInvalidSubscription:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheCurrentDataSourceSubscriptionIsInvalid);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.FailedTooManyUser:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TooManyUsersConfiguredForTheCurrentRemoteDesktopManagerOnlineSubscription);
                    throw new UserCancelConnectionException();
                case RDMOLoginResult.FailedUserDisabled:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheUserIsDisabled);
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.FailedUserLockedOut:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheUserIsLocked);
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.FailedUserNotFound:
                    UIService.ShowErrorMessage(MsgResources.TheUserIsNotFound);
                    IsLogged = false;
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.FailedUserNotSelfRegistered:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.TheUserIsNotApproved);
                    throw new ActionFailedRetryException();
                case RDMOLoginResult.FailedInvalidDataSource:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.InvalidOrDeletedDataSource);
                    throw new UserCancelConnectionException();
                default:
                    IsLogged = false;
                    UIService.ShowErrorMessage(MsgResources.InvalidUserNameOrPasswordPleaseVerifyYourCredentials);
                    throw new ActionFailedRetryException();
            }
        }

        public override void Logoff(bool resetCredentials = true)
        {
            base.Logoff(resetCredentials);
            IsLogged = false;
        }

        /// <summary>
        /// Sets the stored modification time to one tick. The next refresh sends this value as its
        /// modified-since date.
        /// </summary>
        public void ResetFileDateTime()
        {
            DevolutionOnlineDriveFileDateTime = new DateTime(1L);
        }

        public override bool? RestoreConnections(Connection[] connections)
        {
            List<Connection> list = new List<Connection>(connections);

            return SaveData(list);
        }

        /// <summary>
        /// An IOException, such as a locked local file, asks the user whether to retry. On Yes, the
        /// save is tried once more after one second. On No, the original exception is rethrown, and
        /// a failure of the retry also propagates.
        /// </summary>
        public override bool? SaveConnection(Connection connection)
        {
            using (DebugStopwatchManager.Create("DOD.SaveConnection"))
            {
                try
                {
                    return DoSave(connection);
                }
                catch (IOException)
                {
                    if (UIService.ShowYesNoQuestionMessage(MsgResources.UnableToSaveLockedByAnotherProcess) == System.Windows.Forms.DialogResult.Yes)
                    {
                        UIService.Sleep(1000);
                        return DoSave(connection);
                    }

                    throw;
                }
            }
        }

        public override void SetDefaultSettings()
        {
            base.SetDefaultSettings();

            if (string.IsNullOrEmpty(Name))
            {
                Name = UIResources.lblDaldevelOnlineDrive;
            }

            if (string.IsNullOrEmpty(FileName))
            {
                FileName = "connections.dod";
            }
        }

        /// <summary>
        /// Used by XmlSerializer's ShouldSerialize pattern, so an unset or default server is not
        /// written to the settings.
        /// </summary>
        public bool ShouldSerializeServer()
        {
            return !string.IsNullOrEmpty(server) && Server != DefaultServer;
        }

        /// <summary>
        /// Must run on the UI thread, so callers reach it through ThreadManager.Invoke.
        /// </summary>
        private static void Refresh()
        {
            ((IConnectionSource)UIService.FrmMain).RefreshView(true);
        }

        private static string UploadKey()
        {
            return "{UPLOAD-KEY-PLACEHOLDER}";
        }

        /// <summary>
        /// Outside a batch, GetConnections first pulls the newest remote file, so the edit is
        /// applied on top of it. Remove-then-add replaces any copy of the connection that DoRemove
        /// finds in the list.
        /// </summary>
        private bool? DoSave(Connection connection)
        {
            LogManager.LogDebug("DOD.saving", DebugLevel.Network);
            List<Connection> connections;

            if (IsInBatch)
            {
                connections = BatchConnections;
            }
            else
            {
                connections = GetConnections().ToList();
            }

            DoRemove(connections, connection);
            DoAdd(connections, connection);

            return SaveData(connections);
        }

        /// <summary>
        /// Raising is turned off first, because one write can raise several Changed events and each
        /// one would refresh again. It is turned back on only after the refresh on the UI thread.
        /// If another data source is current, the watcher stays off until StartLocalWatch enables
        /// it again.
        /// </summary>
        private void FileSystemWatcherOnChanged(object sender, FileSystemEventArgs args)
        {
            LogManager.LogDebug("DOD.WatchLocal - changed", DebugLevel.Network);

            fileSystemWatcher.EnableRaisingEvents = false;

            if (ConnectionManager.DataSource != this)
            {
                return;
            }

            ThreadManager.Invoke(() =>
            {
                OfflineManager.GoOnline();
                Refresh();
                fileSystemWatcher.EnableRaisingEvents = true;
            });
        }

        /// <summary>
        /// A null response counts as good. An empty body counts as bad, and so does a body
        /// containing '&lt;' or '&gt;', so such content is never written over the local copy. An
        /// exception while reading the body is logged and counts as good.
        /// </summary>
        private bool IsBadResponse(ModifiedSinceResponse response)
        {
            using (DebugStopwatchManager.Create("DOD.IsBadResponse"))
            {

                if (response == null)
                {
                    return false;
                }

                try
                {
                    var body = response.Body;

                    if (string.IsNullOrEmpty(body))
                    {
                        LogBadResponse(response);
                        return true;
                    }

                    if (body.Contains("<") || body.Contains(">"))
                    {
                        LogBadResponse(response);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                }
            }

            return false;
        }

        private Connection[] LoadData()
        {
            var content = ReadFileName();
            return ReadXml(content);
        }

        /// <summary>
        /// Logs nothing unless network debugging is on. The body is logged only when the response
        /// has bytes.
        /// </summary>
        private void LogBadResponse(ModifiedSinceResponse response)
        {
            if (!OptionManager.Options.IsDebugLevel(DebugLevel.Network))
            {
                return;
            }

            LogManager.LogDebug("DOD.loading - Status Code: " + response.StatusCode.ToString(), DebugLevel.Network);

            if (ArrayUtils.IsNullOrEmpty(response.ByteArray))
            {
                return;
            }

            LogManager.LogDebug("DOD.loading - Response body: " + (response.Body ?? "NULL"), DebugLevel.Network);
        }

        private string ReadFileName()
        {
            return FileUtils.ReadAllText(FullFileName);
        }

        /// <summary>
        /// Without a URL the data source goes offline. A null response clears the cached URL so the
        /// next call fetches it again. A 304 leaves everything as it is. A 403 clears the URL and
        /// retries once with a new one, and retryOnForbidden=false stops further recursion.
        /// </summary>
        private void RefreshFromDaldevelOnlineDrive(bool retryOnForbidden = true)
        {
            if (string.IsNullOrEmpty(DaldevelDriveFileUrl))
            {
                OfflineManager.GoOffline(this, true);
                return;
            }

            var response = WebBrowserManager.ReadBytesFromWebIfModifiedSince(DaldevelDriveFileUrl, DevolutionOnlineDriveFileDateTime);
            if (response == null)
            {
                daldevelDriveFileUrl = null;
                return;
            }

            switch (response.StatusCode)
            {
                case HttpStatusCode.NotModified:
                    return;

                case HttpStatusCode.Forbidden:
                    daldevelDriveFileUrl = null;
                    if (retryOnForbidden)
                    {
                        RefreshFromDaldevelOnlineDrive(false);
                    }
                    return;

                case HttpStatusCode.OK:
                    if (ArrayUtils.IsNullOrEmpty(response.ByteArray))
                    {
                        return;
                    }

                    if (IsBadResponse(response))
                    {
                        return;
                    }

                    // The new modification time is also copied onto the registered data source
                    // with the same ID, and the options are saved, so the value survives a
                    // restart.
                    DevolutionOnlineDriveFileDateTime = response.LastModified;
                    LogManager.LogDebug(
                        $"DOD.WatchStorage({Task.CurrentId}) - file was updated : {response.LastModified}",
                        DebugLevel.Network);

                    var ds =
                        DataSourceManager.DataSources.FirstOrDefault(
                            dataSource => dataSource.ID == ID) as DaldevelOnlineDriveConnectionDataSource;
                    if (ds != null)
                    {
                        ds.DevolutionOnlineDriveFileDateTime = response.LastModified;

                        OptionManager.SaveOptions();
                    }

                    // Writing the local file raises the watcher's Changed event, which is how
                    // polled changes reach the view.
                    lock (fileWriteLock)
                    {
                        File.WriteAllBytes(FullFileName, response.ByteArray);
                    }

                    break;
                default:
                    LogBadResponse(response);
                    break;
            }
        }

        /// <summary>
        /// Inside a batch nothing is written and true is returned, and EndBatch calls this again
        /// afterwards. The upload runs before the local write. Its result is not checked: a failed
        /// upload has already switched to offline mode, and the local copy is still written.
        /// </summary>
        private bool SaveData(List<Connection> list)
        {
            if (IsInBatch)
            {
                return true;
            }

            string content = WriteXml(list.ToArray());

            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            UploadToDaldevelOnlineDrive(content);

            var directoryName = Path.GetDirectoryName(FullFileName);
            if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
            {
                UIService.ShowErrorMessage(MsgResources.UnableToSaveTheFileDirectoryDoesNotExistCrLfCrLf + directoryName);
                return false;
            }

            lock (fileWriteLock)
            {
                File.WriteAllText(FullFileName, content);
            }

            return true;
        }

        /// <summary>
        /// While going online, the method reschedules itself after 100 and returns. When offline,
        /// it does nothing. Otherwise it cancels any earlier token so that only one polling loop
        /// runs.
        /// </summary>
        private void StartDaldevelDriveWatch()
        {
            if (IsGoingOnline)
            {
                ThreadManager.Push(StartDaldevelDriveWatch, 100);
                return;
            }

            if (IsOffline)
            {
                return;
            }

            if (tokenSource != null)
            {
                LogManager.LogDebug("DOD.WatchStorage - canceling ", DebugLevel.Network);
                tokenSource.Cancel();
            }

            tokenSource = new CancellationTokenSource();
            // Example: an AutoRefreshInterval of 30 becomes 60 seconds, and 120 stays 120.
            var minValue = AutoRefreshInterval < 60 ? 60 : AutoRefreshInterval;
            var cancellationToken = tokenSource.Token;

            driveWatchTask = Task.Factory.StartNew(() =>
            {
                LogManager.LogDebug(($"DOD.WatchStorage({Task.CurrentId}) - started"), DebugLevel.Network);

                try
                {
                    while (true)
                    {
                        RefreshFromDaldevelOnlineDrive();

                        LogManager.LogDebug(($"DOD.WatchStorage({Task.CurrentId}) - refreshed"), DebugLevel.Network);

                        // The loop ends once a different data source is current. The continuation
                        // then clears driveWatchTask, so a later load can start polling again.
                        if (DataSourceManager.DataSource != null && DataSourceManager.DataSource.ID != ID)
                        {
                            return;
                        }

                        // Sleeps in one-second steps and checks the token at each step, so a
                        // cancel takes effect within about a second.
                        for (var i = 0; i < minValue; i++)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                LogManager.LogDebug(
                                    ($"DOD.WatchStorage({Task.CurrentId}) - canceled"),
                                    DebugLevel.Network);
                                driveWatchTask = null;
                                return;
                            }
                            Thread.Sleep(1000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(($"DOD.WatchStorage({Task.CurrentId}) - cleared sas"), DebugLevel.Network);
                    daldevelDriveFileUrl = null;
                    LogManager.LogSilentError(ex);
                }
            }, cancellationToken)
                .ContinueWith(
                task =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        driveWatchTask = null;
                        return;
                    }

                    if (DataSourceManager.DataSource != null && DataSourceManager.DataSource.ID != ID)
                    {
                        driveWatchTask = null;
                        return;
                    }


                    if (IsOffline)
                    {
                        LogManager.LogDebug(($"DOD.WatchStorage({Task.CurrentId}) - offline"), DebugLevel.Network);
                        return;
                    }

                    LogManager.LogDebug(($"DOD.WatchStorage({Task.CurrentId}) - re-starting"), DebugLevel.Network);
                    ThreadManager.Invoke(StartDaldevelDriveWatch, false);
                }, cancellationToken);
        }

        /// <summary>
        /// Does nothing while already watching. The handler is removed before it is added, so
        /// repeated calls never stack subscriptions.
        /// </summary>
        private void StartLocalWatch(String file)
        {
            if (fileSystemWatcher.EnableRaisingEvents)
            {
                return;
            }

            LogManager.LogDebug("DOD.Watch local - started", DebugLevel.Network);

            fileSystemWatcher.Filter = Path.GetFileName(file);	// only watch the required file.
            fileSystemWatcher.Path = Path.GetDirectoryName(file);
            fileSystemWatcher.NotifyFilter = NotifyFilters.LastWrite;
            fileSystemWatcher.Changed -= FileSystemWatcherOnChanged;
            fileSystemWatcher.Changed += FileSystemWatcherOnChanged;

            if (fileSystemWatcher.Path == null)
            {
                return;
            }


            // Watching turns on only when the directory exists. Otherwise it stays off, and the
            // next load tries again.
            fileSystemWatcher.EnableRaisingEvents = Directory.Exists(fileSystemWatcher.Path);
        }

        /// <summary>
        /// Only suspend is handled, and it cancels polling. Resume does not restart polling here.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode != PowerModes.Suspend)
            {
                return;
            }       
            
            if (tokenSource != null)
            {
                LogManager.LogDebug("DOD.WatchStorage - suspending", DebugLevel.Network);
                LogManager.LogDebug("DOD.WatchStorage - canceling", DebugLevel.Network);
                tokenSource.Cancel();
            }

        }

        /// <summary>
        /// Empty content, or an offline state, returns true without uploading anything.
        /// </summary>
        private bool UploadToDaldevelOnlineDrive(string content, bool retryOnAuthenticationFailure = true)
        {
            if (string.IsNullOrEmpty(content))
            {
                return true;
            }

            if (OfflineManager.IsOffline)
            {
                return true;
            }

            try
            {
                UploadText(content);
                return true;
            }
            catch (StorageClientException ex)
            {
                LogManager.LogSilentError(ex);

                // On a storage authentication failure, the cached URL is cleared and the upload is
                // retried once with a new URL. The flag set to false prevents a loop.
                if (ex.ErrorCode == StorageErrorCode.AuthenticationFailure && retryOnAuthenticationFailure)
                {
                    daldevelDriveFileUrl = null;
                    return UploadToDaldevelOnlineDrive(content, false);
                }
                // Any other failure switches the data source to offline mode and returns false.
                OfflineManager.GoOffline(this, true);
                return false;
            }
            catch (Exception ex)
            {
                OfflineManager.GoOffline(this, true);
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        /// <summary>
        /// A wait indicator is shown while the client logs in. The password is passed as null, so
        /// credentials come from the client and the prompt flag.
        /// </summary>
        private void SetLoginInfo(bool forcePromptLucid)
        {
            using (new WaitProgressHandler(MsgResources.ConnectingToRemoteDesktopManagerOnline, 500))
            {
                LoginInfo = Client.Login(UserName, null, forcePromptLucid, Name, "");
            }
        }

        /// <summary>
        /// Sends the content to the URL from DaldevelDriveFileUrl. A refresh elsewhere may have
        /// cleared that URL, in which case it is fetched again here.
        /// </summary>
        private void UploadText(string content)
        {
            WebBrowserManager.SaveFileStreamToWeb(DaldevelDriveFileUrl, content);
        }
    }
}

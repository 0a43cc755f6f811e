/*
 * Talks to a Password Safe server's public v3 REST API through HttpWebRequest, turning its JSON
 * replies into the application's account, request, session and credential objects. Every call
 * carries an Authorization header built from the caller's API credential, and every call shares
 * one static cookie container that Login replaces. The expected flow is Login, then
 * GetManagedAccounts (which refreshes three static caches and joins them into one row per
 * account), then CreateRequest, CreateSession or GetCredential, ReleaseRequest, and finally
 * LogOut. GetRequest and GetLatestRequest answer only from the request cache, so they reflect the
 * most recent refresh. Failures are logged, sometimes shown to the user, and turned into null or a
 * result whose Status stays Unknown rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Static, so the caches and the cookie container below are shared by every caller and every
    /// credential. Switching to another host still reuses cached systems and platforms until the
    /// next GetManagedAccounts refills them.
    /// </summary>
    public static class BeyondTrustPasswordSafeConsoleHelper
    {
        /// <summary>
        /// Path appended to the credential's host by BaseUrl. Every endpoint constant below is
        /// relative to it.
        /// </summary>
        private const string API_PATH = "eEye.RetinaCS.Server/api/public/v3";
        /// <summary>
        /// Prefix for every debug log line written here, so this client's trace can be picked out
        /// of the shared log.
        /// </summary>
        private const string DEBUG_HEADER = "BeyondTrust PasswordSafe: ";

        /// <summary>
        /// Placeholder {0} takes the request ID in GetCredential.
        /// </summary>
        private const string GET_CREDENTIAL_PASSWORD = "Credentials/{0}";
        /// <summary>
        /// Same path as POST_CREATE_REQUEST. Only the HTTP method (GET in RefreshRequests, POST in
        /// CreateRequest) tells the two calls apart.
        /// </summary>
        private const string GET_GET_REQUEST = "Requests";
        private const string GET_MANAGED_ACCOUNTS = "ManagedAccounts";
        private const string GET_MANAGED_SYSTEMS = "ManagedSystems";
        private const string GET_PLATFORMS = "Platforms";
        private const string POST_CREATE_REQUEST = "Requests";
        /// <summary>
        /// Placeholder {0} takes the request ID in CreateSession.
        /// </summary>
        private const string POST_CREATE_SESSION = "Requests/{0}/Sessions";
        /// <summary>
        /// Posted with an empty body by Login. Authentication rides entirely on the Authorization
        /// header and the cookies the reply sets.
        /// </summary>
        private const string POST_SIGN_APPIN = "Auth/SignAppin";
        private const string POST_SIGN_OUT = "Auth/SignOut";
        /// <summary>
        /// Placeholder {0} takes the request ID in ReleaseRequest, which sends it with PUT.
        /// </summary>
        private const string PUT_RELEASE_REQUEST = "Requests/Release/{0}";

        /// <summary>
        /// Built once at type load from the runtime's four-part version and the OS version string,
        /// then sent as the User-Agent of every request.
        /// </summary>
        public static readonly string UserAgent = string.Format("{0} {1} (.NET {2}; {3})", "Beyond trust password safe", "Assembly", Environment.Version.ToString(4), Environment.OSVersion.VersionString);

        /// <summary>
        /// Filled only by RefreshManagedSystems and read by GetManagedSystemPort to give each
        /// account its port.
        /// </summary>
        private static readonly List<BeyondTrustPasswordSafeConsoleManagedSystem> managedSystemsCache = new List<BeyondTrustPasswordSafeConsoleManagedSystem>();
        /// <summary>
        /// Filled only by RefreshPlatforms and read by GetPlatform to give each account its
        /// platform name and default session type.
        /// </summary>
        private static readonly List<BeyondTrustPasswordSafeConsolePlatform> platformsCache = new List<BeyondTrustPasswordSafeConsolePlatform>();
        /// <summary>
        /// Replaced as a whole by RefreshRequests. GetRequest and GetLatestRequest read from a
        /// ToArray copy of it.
        /// </summary>
        private static readonly List<BeyondTrustPasswordSafeConsoleRequest> requestsCache = new List<BeyondTrustPasswordSafeConsoleRequest>();
        /// <summary>
        /// Shared by every request so that cookies from the sign-in reply go out with later calls.
        /// Login swaps in a fresh container, which drops any cookies left from an earlier session.
        /// </summary>
        private static CookieContainer cookieContainer = new CookieContainer();

        /// <summary>
        /// Slim record of one managed system: its ID and port, both kept as the strings that JSON
        /// conversion produced.
        /// </summary>
        public class BeyondTrustPasswordSafeConsoleManagedSystem
        {
            public string Port { get; set; }
            public string SystemID { get; set; }
        }

        /// <summary>
        /// Slim record of one platform. Only entries that had both a PlatformID and a Name in the
        /// JSON reach the cache.
        /// </summary>
        public class BeyondTrustPasswordSafeConsolePlatform
        {
            public string DefaultSessionType { get; set; }
            public string ID { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Posts an access request and returns the raw response body as text, without parsing it.
        /// It returns null on a null credential, an unparsable host, a null response stream or any
        /// exception. A status other than 201 Created shows an error, but the body is still read
        /// and returned.
        /// </summary>
        public static string CreateRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string systemId, string accountId, string durationMinutes, string reason, string ticketType)
        {
            if (credential == null)
                return null;

            // Log text for the call. It lists host, username and domain, but not the password or
            // API key.
            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\tsystemId:{systemId}\r\n\taccountId:{accountId}\r\n\tdurationMinutes:{durationMinutes}\r\n\treason:{reason}\r\n\tticketType:{ticketType}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}CreateRequest entered with parameters \r\n\t{parameters}");

            // GetUri yields null for a host that does not form an absolute URI, which ends the
            // call before any network work.
            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return null;

            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, POST_CREATE_REQUEST));
            SetRequestDefaultHeader(request, credential);
            request.Method = "POST";

            // Body fields are sent as given. The strings are not checked or converted to numbers
            // here.
            var jRequest = new JObject();
            jRequest["SystemID"] = systemId;
            jRequest["AccountID"] = accountId;
            jRequest["DurationMinutes"] = durationMinutes;
            jRequest["Reason"] = reason;
            jRequest["AccessType"] = ticketType;
            // ContentLength must equal the UTF-8 byte count written to the request stream below,
            // not the character count.
            var buffer = System.Text.Encoding.UTF8.GetBytes(jRequest.ToString());
            request.ContentLength = buffer.Length;
            // The shared container carries the session cookies that Login obtained.
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                // The body has to be written and the stream closed before GetResponse is called.
                using (var outStream = request.GetRequestStream())
                    outStream.Write(buffer, 0, buffer.Length);

                LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Status code is {response.StatusCode}");
                    // GetResponse throws WebException for error status codes, so this branch only
                    // sees other non-error codes.
                    if (response.StatusCode != HttpStatusCode.Created)
                        UIService.ShowErrorMessage(string.Format(MsgResources.CreateRequestFailedX, response.StatusCode), false);

                    LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Getting response stream");
                    // Despite its name, this variable holds a Stream, not the text.
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Stream is null, returning");
                        return null;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Returning stream result");
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: WebException caught");
                LogService.LogSilentError(ex);
                // For an HTTP error, ex.Response holds the server's reply. For failures with no
                // reply, such as DNS errors or timeouts, it is null and only the silent log above
                // remains.
                using (var stream = ex.Response?.GetResponseStream())
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            var error = reader.ReadToEnd();
                            // Only an error body containing "409" gets a user message. Any other
                            // error body is read and then ignored, and the method falls through to
                            // return null.
                            if (error.Contains("409"))
                            {
                                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Error is 409, conflict");
                                UIService.ShowErrorMessage(MsgResources.ConflictAnotherUserMightAlreadyHaveBeenGrantedAccessToThisAccountPleaseContactYourAdministrator, false);
                            }
                        }
            }
            catch (Exception ex)
            {
                // Non-web failures, such as a malformed URI or stream errors, are logged silently
                // and also end in null.
                LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Exception caught");
                LogService.LogSilentError(ex);
            }

            LogService.LogDebug($"{DEBUG_HEADER}CreateRequest: Returning null");
            return null;
        }

        /// <summary>
        /// Opens a session for an approved request and reports the outcome through the returned
        /// object's Status. It returns null only on a null credential, a bad host or a null
        /// response stream. Otherwise the caller always gets an object: Granted on success,
        /// ApprovalRequired or Locked for those server replies, and Unknown for anything else.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleSession CreateSession(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId, string sessionType)
        {
            if (credential == null)
                return null;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\trequestId:{requestId}\r\n\tsessionType:{sessionType}";
            LogService.LogDebug($"{DEBUG_HEADER}CreateRequest entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return null;

            // Starts as Unknown so that every failure path below returns an object the caller can
            // test, rather than null.
            var result = new BeyondTrustPasswordSafeConsoleSession();
            result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Unknown;

            // Example: requestId "57" gives the path Requests/57/Sessions. The ID is inserted
            // without escaping.
            var url = string.Format(POST_CREATE_SESSION, requestId);
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, url));
            SetRequestDefaultHeader(request, credential);
            request.Method = "POST";

            var jRequest = new JObject();
            jRequest["SessionType"] = sessionType;
            var buffer = System.Text.Encoding.UTF8.GetBytes(jRequest.ToString());
            request.ContentLength = buffer.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                using (var outStream = request.GetRequestStream())
                    outStream.Write(buffer, 0, buffer.Length);

                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Status code is {response.StatusCode}");
                    // A non-Created success is shown to the user, but parsing still goes ahead and
                    // can still end as Granted.
                    if (response.StatusCode != HttpStatusCode.Created)
                        UIService.ShowErrorMessage(string.Format(MsgResources.CreateSessionFailedX, response.StatusCode), false);

                    LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Getting response stream");
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Stream is null, returning");
                        return null;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Building session object");
                        // The reply must be a JSON object with ID, Ticket, Host and a numeric
                        // Port. If one of them is missing, the lookup throws, the generic catch
                        // logs it, and the partly filled result returns with status Unknown.
                        var jSession = JObject.Parse(reader.ReadToEnd());
                        result.ID = jSession["ID"].Value<string>();
                        result.Ticket = jSession["Ticket"].Value<string>();
                        result.Host = jSession["Host"].Value<string>();
                        result.Port = jSession["Port"].Value<int>();

                        // TicketAtHost, Link and Command are optional. When absent they keep their
                        // defaults.
                        if (jSession["TicketAtHost"] != null)
                            result.TicketAtHost = jSession["TicketAtHost"].Value<string>();
                        if (jSession["Link"] != null)
                            result.Link = jSession["Link"].Value<string>();
                        if (jSession["Command"] != null)
                            result.Command = jSession["Command"].Value<string>();

                        // Granted is set only after every required field has been read, so it
                        // implies a complete session.
                        result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Granted;
                        LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Returning session");
                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: WebException caught");
                // Unlike CreateRequest, the WebException is not written to the silent error log.
                // Only the reply body decides the status.
                using (var stream = ex.Response?.GetResponseStream())
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            var responseString = reader.ReadToEnd();
                            // The whole body must be exactly "4034" to count as ApprovalRequired.
                            // The check below for "locked" matches anywhere in the body and
                            // ignores case.
                            if (responseString == "4034")
                            {
                                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Error is 4034, not approved");
                                result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.ApprovalRequired;
                            }
                            else if (responseString.ToLowerInvariant().Contains("locked"))
                            {
                                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Error, session has been locked");
                                result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Locked;
                            }
                            else
                            {
                                // Any other error body is written to the debug log verbatim, and
                                // Status stays Unknown.
                                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: " + responseString);
                            }
                        }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Exception caught");
                LogService.LogSilentError(ex);
            }

            LogService.LogDebug($"{DEBUG_HEADER}CreateSession: Returning session");
            // Reached after any caught exception, returning the object with whatever Status the
            // catch blocks set.
            return result;
        }

        /// <summary>
        /// Fetches the credential for a request and stores the reply body verbatim in Credential,
        /// without JSON parsing. It returns null on a null credential, a bad host, a non-200 status
        /// or a null stream. An error body of exactly "4034" gives ApprovalRequired. Every other
        /// failure returns the object with status Unknown.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleCredential GetCredential(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId)
        {
            if (credential == null)
                return null;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\trequestId:{requestId}";
            LogService.LogDebug($"{DEBUG_HEADER}GetCredential entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return null;

            // Same pattern as CreateSession: the caller tells outcomes apart by Status instead of
            // by null, except for the early exits.
            var result = new BeyondTrustPasswordSafeConsoleCredential();
            result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Unknown;

            var url = string.Format(GET_CREDENTIAL_PASSWORD, requestId);
            // GET without a body. ContentType is set below, but nothing is written to the request
            // stream.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, url));
            SetRequestDefaultHeader(request, credential);
            request.Method = "GET";
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Status code is {response.StatusCode}");
                    // Unlike CreateRequest, a non-200 success here returns null at once instead of
                    // reading the body.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.GetCredentialFailedX, response.StatusCode), false);
                        return null;
                    }

                    LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Getting response stream");
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Stream is null, returning");
                        return null;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Getting reader result, returning result");
                        // The body is taken as-is, so any JSON quoting or escaping the server
                        // applies stays in the stored value.
                        result.Credential = reader.ReadToEnd();
                        result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.Granted;
                        return result;
                    }
                }
            }
            catch (WebException ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}GetCredential: WebException caught");
                using (var stream = ex.Response?.GetResponseStream())
                    if (stream != null)
                        using (var reader = new StreamReader(stream))
                        {
                            var responseString = reader.ReadToEnd();
                            // Other error bodies are dropped without logging, and the result keeps
                            // status Unknown.
                            if (responseString == "4034")
                            {
                                LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Error is 4034, not approved");
                                result.Status = BeyondTrustPasswordSafeConsoleRequestStatus.ApprovalRequired;
                            }
                        }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Exception caught");
                LogService.LogSilentError(ex);
            }

            LogService.LogDebug($"{DEBUG_HEADER}GetCredential: Returning result");
            return result;
        }

        /// <summary>
        /// Answers purely from the request cache with no network call, so it reflects only the last
        /// RefreshRequests. It returns null when the cache is empty or no request matches both IDs.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleRequest GetLatestRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string systemId, string accountId)
        {
            // A snapshot via ToArray, so that enumeration below is not affected if a refresh
            // clears and refills the shared list.
            var items = requestsCache.ToArray();
            if (!items.Any())
                return null;

            // Both IDs must match exactly, and the comparison is case-sensitive.
            var filteredRequests = items.Where(r => r.SystemId == systemId && r.AccountId == accountId).ToArray();
            if (!filteredRequests.Any())
                return null;

            // The sort is descending, so this returns the matching request with the latest
            // RequestReleaseDate. Requests with no release date (null) sort after any dated ones.
            // The comparison uses exact string equality, which matches only because
            // RefreshRequests stores the IDs as integer strings.
            return filteredRequests.OrderByDescending(r => r.RequestReleaseDate).First();
        }

        /// <summary>
        /// Lists managed accounts and enriches each one with port, platform and latest-request data
        /// from the caches. It makes four HTTP calls in a row. It returns null on a null
        /// credential, a bad host, a non-200 status, a null stream or any exception, including one
        /// thrown while building a row. In that case no partial list is returned.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleAccount[] GetManagedAccounts(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return null;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return null;

            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, GET_MANAGED_ACCOUNTS));
            SetRequestDefaultHeader(request, credential);
            request.Method = "GET";
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Status code is {response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.GetManagedAccountsFailedX, response.StatusCode), false);
                        return null;
                    }

                    LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Getting response stream");
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Stream is null, returning");
                        return null;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Reading result");
                        // The reply must be a JSON array. An object or malformed text throws, and
                        // the catch below turns that into null.
                        var jsonResult = JArray.Parse(reader.ReadToEnd());
                        var result = new List<BeyondTrustPasswordSafeConsoleAccount>();

                        // The caches are refreshed after the account list has parsed and before
                        // the loop, so every lookup below sees data fetched in this same call. If
                        // a refresh fails, it logs, and the lookups run against whatever that
                        // cache then holds.
                        RefreshManagedSystems(credential);
                        RefreshPlatforms(credential);
                        RefreshRequests(credential);

                        LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Creating ManagedAccount objects");
                        // One output item per array element, including elements without IDs. Those
                        // keep only the descriptive fields read further down.
                        foreach (var jAccount in jsonResult)
                        {
                            var item = new BeyondTrustPasswordSafeConsoleAccount();
                            // Cache lookups need both IDs. An element missing either gets no
                            // platform, port or request data.
                            if (jAccount["SystemId"] != null && jAccount["AccountId"] != null)
                            {
                                item.SystemID = jAccount["SystemId"].Value<string>();
                                item.AccountID = jAccount["AccountId"].Value<string>();
                                // The platform is looked up by exact ID string in the cache that
                                // RefreshPlatforms has just filled. A missing or uncached platform
                                // leaves both platform fields null.
                                var platform = GetPlatform(jAccount["PlatformID"]?.Value<string>());
                                item.Platform = platform?.Name;
                                item.DefaultAccessType = platform?.DefaultSessionType;

                                // The result is -1 when the system is not cached or its port is
                                // empty.
                                item.Port = GetManagedSystemPort(item.SystemID);

                                // Only the newest matching request is copied onto the item. With
                                // no match, the three request fields keep their defaults.
                                var latestRequest = GetLatestRequest(credential, item.SystemID, item.AccountID);
                                if (latestRequest != null)
                                {
                                    item.RequestId = latestRequest.RequestId;
                                    item.RequestStatus = latestRequest.Status;
                                    item.RequestAccessType = latestRequest.AccessType;
                                }
                            }

                            // These fields are copied whenever present, whether or not the IDs
                            // were found.
                            if (jAccount["SystemName"] != null)
                                item.System = jAccount["SystemName"].Value<string>();
                            if (jAccount["DomainName"] != null)
                                item.Domain = jAccount["DomainName"].Value<string>();
                            if (jAccount["AccountName"] != null)
                                item.Account = jAccount["AccountName"].Value<string>();
                            if (jAccount["IsIsaAccount"] != null)
                                item.ISA = jAccount["IsIsaAccount"].Value<bool>();
                            // Read as an int. A value that cannot convert throws, and the catch
                            // turns the whole call into null.
                            if (jAccount["DefaultReleaseDuration"] != null)
                                item.DefaultReleaseDuration = jAccount["DefaultReleaseDuration"].Value<int>();

                            result.Add(item);
                        }

                        LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Returning ManagedAccount objects");
                        // Order follows the server's array.
                        return result.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Caught exception");
                LogService.LogSilentError(ex);
            }

            LogService.LogDebug($"{DEBUG_HEADER}GetManagedAccounts: Returning null");
            return null;
        }

        /// <summary>
        /// Cache-only lookup by request ID. It returns null when the cache is empty or no ID
        /// matches.
        /// </summary>
        public static BeyondTrustPasswordSafeConsoleRequest GetRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId)
        {
            // Works on a ToArray snapshot of the shared cache. The first match wins if IDs repeat.
            return requestsCache.ToArray().FirstOrDefault(r => r.RequestId.ToString() == requestId);
        }

        /// <summary>
        /// Signs in and leaves the session cookies in a new shared container for every later call.
        /// It does not report success: failures are only logged, or shown for a non-200 success
        /// status, so later calls may simply fail without a session.
        /// </summary>
        public static void Login(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}Login entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return;

            // Replaced before the request is built. Even a failed sign-in therefore discards the
            // previous session's cookies.
            cookieContainer = new CookieContainer();

            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, POST_SIGN_APPIN));
            SetRequestDefaultHeader(request, credential);
            request.Method = "POST";
            // An empty body, so ContentLength is 0. The header from SetRequestDefaultHeader
            // carries the credentials.
            var buffer = System.Text.Encoding.UTF8.GetBytes(string.Empty);
            request.ContentLength = buffer.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}Login: Getting request stream");
                using (var outStream = request.GetRequestStream())
                    outStream.Write(buffer, 0, buffer.Length);

                LogService.LogDebug($"{DEBUG_HEADER}Login: Getting response");
                // The response is disposed without reading its body. Only the cookies it sets and
                // its status matter here.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}Login: Status code is {response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                        UIService.ShowErrorMessage(string.Format(MsgResources.LoginFailedX, response.StatusCode), false);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}Login: Exception caught");
                LogService.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Signs out using the current cookie container. The container is not reset here. Only the
        /// next Login replaces it.
        /// </summary>
        public static void LogOut(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}LogOut entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return;

            // An empty body, as in Login.
            var buffer = System.Text.Encoding.UTF8.GetBytes(string.Empty);
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, POST_SIGN_OUT));
            SetRequestDefaultHeader(request, credential);
            request.Method = "POST";
            request.ContentLength = buffer.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}LogOut: Getting request stream");
                using (var outStream = request.GetRequestStream())
                    outStream.Write(buffer, 0, buffer.Length);

                LogService.LogDebug($"{DEBUG_HEADER}LogOut: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}LogOut: Status code is {response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                        UIService.ShowErrorMessage(string.Format(MsgResources.LogOutFailedX, response.StatusCode), false);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}LogOut: Exception caught");
                LogService.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Downloads every request and replaces the request cache with them. On a non-200 status, a
        /// null stream or any exception, the cache is left as it was, because it is cleared only
        /// after the whole list has been built.
        /// </summary>
        public static void RefreshRequests(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return;

            // GET on the Requests path. Same path as CreateRequest's POST.
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, GET_GET_REQUEST));
            SetRequestDefaultHeader(request, credential);
            request.Method = "GET";
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Status code is {response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.GetRequestsFailedX, response.StatusCode), false);
                        return;
                    }

                    LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Getting response stream");
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Response stream is null, returning");
                        return;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Getting reader result");
                        // The reply must be a JSON array. Parsing happens before the cache is
                        // touched.
                        var jResult = JArray.Parse(reader.ReadToEnd());
                        var result = new List<BeyondTrustPasswordSafeConsoleRequest>();

                        LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Creating request list");
                        foreach (var jRequest in jResult)
                        {
                            var item = new BeyondTrustPasswordSafeConsoleRequest();
                            // Numeric IDs are read as ints and then turned into strings. A
                            // non-integer value throws, which aborts the refresh and keeps the old
                            // cache.
                            if (jRequest["RequestID"] != null)
                                item.RequestId = jRequest["RequestID"].Value<int>().ToString();
                            if (jRequest["SystemID"] != null)
                                item.SystemId = jRequest["SystemID"].Value<int>().ToString();
                            if (jRequest["SystemName"] != null)
                                item.SystemName = jRequest["SystemName"].Value<string>();
                            if (jRequest["AccountID"] != null)
                                item.AccountId = jRequest["AccountID"].Value<int>().ToString();
                            if (jRequest["AccountName"] != null)
                                item.AccountName = jRequest["AccountName"].Value<string>();
                            if (jRequest["AccountNameFull"] != null)
                                item.AccountNameFull = jRequest["AccountNameFull"].Value<string>();
                            // The date fields become null when the JSON value is null, which is
                            // what lets the ordering in GetLatestRequest put them last.
                            if (jRequest["RequestReleaseDate"] != null)
                                item.RequestReleaseDate = jRequest["RequestReleaseDate"].Value<DateTime?>();
                            if (jRequest["ApprovedDate"] != null)
                                item.ApprovedDate = jRequest["ApprovedDate"].Value<DateTime?>();
                            if (jRequest["CanceledDate"] != null)
                                item.CanceledDate = jRequest["CanceledDate"].Value<DateTime?>();
                            if (jRequest["ExpiresDate"] != null)
                                item.ExpiresDate = jRequest["ExpiresDate"].Value<DateTime?>();
                            if (jRequest["Reason"] != null)
                                item.Reason = jRequest["Reason"].Value<string>();
                            if (jRequest["Status"] != null)
                                item.Status = jRequest["Status"].Value<string>();
                            if (jRequest["AccessType"] != null)
                                item.AccessType = jRequest["AccessType"].Value<string>();
                            result.Add(item);
                        }

                        LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Adding requests to cache");
                        // Clear and AddRange run one after the other on the shared list. The
                        // readers avoid iterating it directly by copying it with ToArray first.
                        requestsCache.Clear();
                        requestsCache.AddRange(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}RefreshRequests: Exception caught");
                LogService.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Releases a checked-out request, sending the reason in a JSON body. Only 204 No Content
        /// counts as success. Other success codes show an error, and failures are logged silently.
        /// Nothing is returned, and the request cache is not updated here.
        /// </summary>
        public static void ReleaseRequest(BeyondTrustPasswordSafeConsoleAPICredential credential, string requestId, string reason)
        {
            if (credential == null)
                return;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\trequestId:{requestId}\r\n\treason:{reason}";
            LogService.LogDebug($"{DEBUG_HEADER}ReleaseRequest entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return;

            // Example: requestId "57" gives Requests/Release/57.
            var url = string.Format(PUT_RELEASE_REQUEST, requestId);
            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, url));
            SetRequestDefaultHeader(request, credential);
            request.Method = "PUT";

            var jRequest = new JObject();
            // The reason is the only body field. The release target comes from the URL.
            jRequest["Reason"] = reason;
            var buffer = System.Text.Encoding.UTF8.GetBytes(jRequest.ToString());

            request.ContentLength = buffer.Length;
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}ReleaseRequest: Getting request stream");
                using (var outStream = request.GetRequestStream())
                    outStream.Write(buffer, 0, buffer.Length);

                LogService.LogDebug($"{DEBUG_HEADER}ReleaseRequest: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}ReleaseRequest: Status code is {response.StatusCode}");
                    // GetResponse has already thrown for error codes, so this catches only
                    // unexpected success codes such as 200.
                    if (response.StatusCode != HttpStatusCode.NoContent)
                        UIService.ShowErrorMessage(string.Format(MsgResources.ReleaseRequestFailedX, response.StatusCode), false);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}ReleaseRequest: Exception caught");
                LogService.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Joins the host to API_PATH after passing it through StringUtils.EnsureTraillingString
        /// with "/". Every endpoint URL starts from the result.
        /// </summary>
        private static string BaseUrl(string host)
        {
            return StringUtils.EnsureTraillingString(host, "/") + API_PATH;
        }

        /// <summary>
        /// Looks up the port of a cached managed system by ID, ignoring case, and the first match
        /// wins. It returns -1 when nothing matches or the match has an empty port. Example: a
        /// cached system "12" with Port "5000" gives 5000.
        /// </summary>
        private static int GetManagedSystemPort(string systemId)
        {
            foreach (var managedSystem in managedSystemsCache)
            {
                // Case-insensitive, unlike GetPlatform and GetLatestRequest, which compare
                // exactly.
                if (managedSystem.SystemID.ToLowerInvariant() != systemId.ToLowerInvariant())
                    continue;

                // int.Parse runs only on non-empty ports, so a missing port gives -1 instead of
                // reaching the parser.
                if (string.IsNullOrEmpty(managedSystem.Port))
                    return -1;
                else
                    return int.Parse(managedSystem.Port);
            }

            // Also the result when the cache is empty, such as after a failed
            // RefreshManagedSystems.
            return -1;
        }

        /// <summary>
        /// Finds a cached platform by exact, case-sensitive ID comparison. The first match wins. It
        /// returns null when nothing matches.
        /// </summary>
        private static BeyondTrustPasswordSafeConsolePlatform GetPlatform(string platformId)
        {
            foreach (var platform in platformsCache)
            {
                if (platform.ID != platformId)
                    continue;

                return platform;
            }

            return null;
        }

        /// <summary>
        /// Turns a string into an absolute Uri. It returns null and logs silently when the
        /// constructor throws, for example for a host without a scheme, which makes every caller
        /// stop early.
        /// </summary>
        private static Uri GetUri(string url)
        {
            try
            {
                // The Uri is later converted back to text and joined to an endpoint with "/", so
                // the path in the URL comes from this parsed form.
                return new Uri(url);
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads managed systems into the systems cache. A non-200 status, a null stream or a
        /// parse failure leaves the cache untouched. A failure partway through the loop leaves it
        /// partly filled, because it has already been cleared.
        /// </summary>
        private static void RefreshManagedSystems(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return;

            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, GET_MANAGED_SYSTEMS));
            SetRequestDefaultHeader(request, credential);
            request.Method = "GET";
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Status code is {response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.GetManagedSystemsPlatformFailedX, response.StatusCode), false);
                        return;
                    }

                    LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Getting response stream");
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Stream is null, returning");
                        return;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Getting reader result");
                        var jManagedSystem = JArray.Parse(reader.ReadToEnd());
                        // Cleared after the array parses but before any items are added.
                        managedSystemsCache.Clear();
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Adding managedsystems to cache");
                        foreach (var jSystem in jManagedSystem)
                        {
                            var item = new BeyondTrustPasswordSafeConsoleManagedSystem();
                            // PlatformID is required for an entry to be cached, although only the
                            // system ID and port are kept.
                            if (jSystem["ManagedSystemID"] != null && jSystem["PlatformID"] != null)
                            {
                                item.SystemID = jSystem["ManagedSystemID"].Value<string>();
                                // Value<string> turns a JSON number into its text, for example
                                // 5000 into "5000". That is why GetManagedSystemPort parses it
                                // back with int.Parse.
                                item.Port = jSystem["Port"].Value<string>();

                                managedSystemsCache.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}RefreshManagedSystems: Exception caught");
                LogService.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Downloads platforms into the platform cache. Its failure rules match
        /// RefreshManagedSystems: the cache is untouched if fetching or parsing fails, and partly
        /// filled if the loop throws after the clear.
        /// </summary>
        private static void RefreshPlatforms(BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return;

            var parameters = $"host:{credential.Host}\r\n\tusername:{credential.Username}\r\n\tdomain:{credential.Domain}\r\n\t";
            LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms entered with parameters \r\n\t{parameters}");

            var baseUrl = GetUri(BaseUrl(credential.Host));
            if (baseUrl == null)
                return;

            var request = (HttpWebRequest)WebRequest.Create(string.Format("{0}/{1}", baseUrl, GET_PLATFORMS));
            SetRequestDefaultHeader(request, credential);
            request.Method = "GET";
            request.CookieContainer = cookieContainer;
            request.UserAgent = UserAgent;
            request.ContentType = "application/json; charset=UTF-8";

            try
            {
                LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Getting response");
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Status code is {response.StatusCode}");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        UIService.ShowErrorMessage(string.Format(MsgResources.RefreshPlatformsFailedX, response.StatusCode), false);
                        return;
                    }

                    LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Getting response stream");
                    var responseString = response.GetResponseStream();
                    if (responseString == null)
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Stream is null, returning");
                        return;
                    }

                    using (var reader = new StreamReader(responseString))
                    {
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Getting reader result");
                        var jPlatforms = JArray.Parse(reader.ReadToEnd());
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Clearing platforms cache");
                        // Cleared only after the reply has parsed as an array.
                        platformsCache.Clear();
                        LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Filling platforms cache");
                        foreach (var jPlatform in jPlatforms)
                        {
                            // Entries lacking either field are skipped silently and never reach
                            // GetPlatform.
                            if (jPlatform["PlatformID"] != null && jPlatform["Name"] != null)
                            {
                                var item = new BeyondTrustPasswordSafeConsolePlatform();
                                item.ID = jPlatform["PlatformID"].Value<string>();
                                item.Name = jPlatform["Name"].Value<string>();
                                // DefaultSessionType is not checked before it is read. It feeds
                                // the account's DefaultAccessType in GetManagedAccounts.
                                item.DefaultSessionType = jPlatform["DefaultSessionType"].Value<string>();

                                platformsCache.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{DEBUG_HEADER}RefreshPlatforms: Exception caught");
                LogService.LogSilentError(ex);
            }
        }

        /// <summary>
        /// Adds the PS-Auth Authorization header that authenticates every call. A null credential
        /// leaves the request without the header.
        /// </summary>
        private static void SetRequestDefaultHeader(HttpWebRequest request, BeyondTrustPasswordSafeConsoleAPICredential credential)
        {
            if (credential == null)
                return;

            // runas is the plain username, or Domain\Username when a domain is set. Example:
            // domain "D" and user "U" give D\U.
            var runas = credential.Username;
            if (!string.IsNullOrEmpty(credential.Domain))
                runas = credential.Domain + "\\" + credential.Username;

            var password = string.Empty;
            // The password part is added only when a password is set, and includes its own leading
            // space and trailing semicolon.
            if (!string.IsNullOrEmpty(credential.Password))
                password = " pwd=[" + credential.Password + "];";

            // Example with API key "K", domain "D", user "U" and no password: PS-Auth key=K;
            // runas=D\U;. With password "P", " pwd=[P];" is appended after that.
            request.Headers.Add("Authorization", string.Format("PS-Auth key={0}; runas={1};{2}", credential.ApplicationAPIKey, runas, password));
        }
    }
}

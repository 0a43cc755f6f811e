/*
 * Decides whether a CyberArk vault password may be fetched, then fetches it through an AIMService
 * client. GetPassword is the single public entry point. It calls CheckPasswordPermissions, which
 * runs REST calls against the PasswordVault web services in a fixed order: logon, safe lookup,
 * account lookup, credentials probe and logoff. The token from logon is passed into every later
 * call. Each helper catches and logs its own exceptions and reports failure as null or false, so
 * failures reach the caller as a null password, usually after an error message has been shown to
 * the user.
 */
using Daldevel.RemoteDesktopManager.Business;
using static Daldevel.RemoteDesktopManager.Kernel;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CyberArkAimManager
    {
        #region Properties fields

        public static SecureString CurrentPasswordCache { get; set; }

        /// <summary>
        /// Relative paths are appended to parameters.WebServiceUrl with a slash between them;
        /// GET_CREDENTIALS has its {0} placeholder filled with the account id found by GetAccount.
        /// </summary>
        private const string GET_ACCOUNTS = "PasswordVault/WebServices/PIMServices.svc/Accounts";
        private const string GET_CREDENTIALS = "PasswordVault/WebServices/PIMServices.svc/Accounts/{0}/Credentials";
        private const string GET_SAFE = "PasswordVault/WebServices/PIMServices.svc/Safes";
        private const string POST_LOGIN = "PasswordVault/WebServices/auth/Cyberark/CyberArkAuthenticationService.svc/Logon";
        private const string POST_LOGOFF = "PasswordVault/WebServices/auth/cyberark/CyberArkAuthenticationService.svc/logoff";

        #endregion

        /// <summary>
        /// Returns null in four cases: the parameters are null, permission is refused, the user
        /// cancels the reason prompt, or the AIM call throws. Otherwise it returns the username and
        /// content from the AIM response.
        /// </summary>
        public static CyberArkAimPassword GetPassword(CyberArkAimParameter parameters)
        {
            if (parameters == null) { return null; }

            // This check already shows its own error messages, so a null or refused result just
            // ends the method without further UI.
            var accessResult = CheckPasswordPermissions(parameters);
            if (accessResult == null || !accessResult.HasPermission) { return null; }

            // The AIM call goes to parameters.AimUrl, which is a separate address from the
            // WebServiceUrl used by the REST checks.
            var aimService = new AIMService();
            aimService.Url = parameters.AimUrl;

            var aimRequest = new PasswordRequest();
            aimRequest.AppID = parameters.AppID;
            aimRequest.Safe = parameters.Safe;
            aimRequest.Folder = parameters.Folder;
            aimRequest.Object = parameters.Object;

            // The reason prompt appears only when the credentials probe reported that a reason is
            // required; cancelling it aborts the whole retrieval rather than sending a request
            // without a reason.
            if (accessResult.RequiresReason)
            {
                var result = UIService.PromptCyberArkAIMReasonOrUsername(true);
                if (result.Canceled) { return null; }

                aimRequest.Reason = result.Result;
            }

            try
            {
                var response = aimService.GetPassword(aimRequest);

                return new CyberArkAimPassword { Username = response.UserName, Password = response.Content };
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
            }

            return null;
        }

        #region Private Methods

        /// <summary>
        /// Always returns a non-null result whose flags start false; HasPermission becomes true
        /// only when every step succeeds in turn. Login must come first because each later call
        /// needs its token. The safe check comes before the account lookup, and the account id
        /// feeds the credentials probe.
        /// </summary>
        private static CyberArkAimCheckPasswordPermissionsResult CheckPasswordPermissions(CyberArkAimParameter parameters)
        {
            var result = new CyberArkAimCheckPasswordPermissionsResult();

            var loginResult = Login(parameters);
            if (loginResult == null || !loginResult.LoginSuccessful)
            {
                LogService.LogDebug($"CyberArkAIM: loginResult is null or login failed.", DebugLevel.Medium);
                UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToLoginPleaseCheckTheApplicationLogsForMoreInformation, false);

                return result;
            }

            var getSafeResult = GetSafe(loginResult.Token, parameters);
            if (getSafeResult == null)
            {
                LogService.LogDebug("CyberArkAIM: getSafeResult is null.", DebugLevel.Medium);
                UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToGetSafePleaseVerifyTheNameIsValid, false);

                return result;
            }

            // A safe reporting OLACEnabled is refused outright, even though the logon and safe
            // lookup succeeded.
            if (getSafeResult.OLACEnabled)
            {
                LogService.LogDebug("CyberArkAIM: OLACEnabled is true.", DebugLevel.Medium);
                UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToGetSafePleaseContactYourAdministrator, false);

                return result;
            }

            // GetAccount and GetCredentials both reuse the same token; none of the early returns
            // above or below reach Logoff.
            var getAccountResult = GetAccount(loginResult.Token, parameters);
            if (getAccountResult == null || !getAccountResult.GetAccountSuccessful)
            {
                LogService.LogDebug("CyberArkAIM: getAccountResult is null or get account failed.", DebugLevel.Medium);
                UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToGetAccount, false);

                return result;
            }

            var getCredentialsResult = GetCredentials(loginResult.Token, getAccountResult.AccountId, parameters);
            if (getCredentialsResult == null || !getCredentialsResult.GetCredentialsSuccessful)
            {
                LogService.LogDebug("CyberArkAIM: getCredentialsResult is null or get credentials failed.", DebugLevel.Medium);
                UIService.ShowErrorMessage(MsgResources.CyberArkAimUnableToGetCredentials, false);

                return result;
            }

            // Logoff runs only on the fully successful path; if it fails, permission is denied
            // even though the credentials probe passed, and no message is shown to the user.
            var hasLoggedOff = Logoff(loginResult.Token, parameters);
            if (!hasLoggedOff)
            {
                LogService.LogDebug("CyberArkAIM: hasLoggedOff is false.", DebugLevel.Medium);
                return result;
            }

            result.HasPermission = true;
            // Passes the credentials probe's reason flag through so GetPassword knows whether to
            // prompt.
            result.RequiresReason = getCredentialsResult.RequiresReason;

            return result;
        }

        /// <summary>
        /// Lists the accounts in parameters.Safe and picks the one matching both the object name
        /// and the safe. If several accounts match, each overwrites AccountId, so the last one in
        /// the array wins.
        /// </summary>
        private static CyberArkAimGetAccountResult GetAccount(string token, CyberArkAimParameter parameters)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create($@"{parameters.WebServiceUrl}/{GET_ACCOUNTS}?Safe={parameters.Safe}");
            webRequest.Method = "GET";
            webRequest.Headers.Add("Authorization", token);
            webRequest.ContentType = "application/json";

            try
            {
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    // For error status codes GetResponse usually throws a WebException instead of
                    // returning, so such failures mostly end in the catch below.
                    if (webResponse.StatusCode != HttpStatusCode.OK) { return null; }

                    var responseStream = webResponse.GetResponseStream();
                    if (responseStream == null) { return null; }

                    using (var reader = new StreamReader(responseStream))
                    {
                        var json = JObject.Parse(reader.ReadToEnd());

                        var getAccountResult = new CyberArkAimGetAccountResult();

                        // A response without an "accounts" array returns null, whereas an array
                        // with no matching entry returns a result flagged unsuccessful; the caller
                        // treats both as failure.
                        if (json["accounts"] == null) { return null; }

                        // Only an account whose Name property (the vault object name) equals
                        // parameters.Object and whose Safe property equals parameters.Safe sets
                        // AccountId. The result is still returned when nothing matches, but with
                        // GetAccountSuccessful false, which the caller treats as a failure.
                        foreach (var account in JArray.FromObject(json["accounts"]))
                        {
                            if (account["Properties"] != null)
                            {
                                var properties = JArray.FromObject(account["Properties"]);
                                // Example: Properties
                                // [{Key:"Name",Value:"srv01"},{Key:"Safe",Value:"Ops"}] with
                                // Object "srv01" and Safe "Ops" passes this filter and the loop
                                // below, so AccountId is set.
                                if (!properties.Any(p => p["Key"]?.Value<string>() == "Name" && p["Value"]?.Value<string>() == parameters.Object))
                                    continue;

                                foreach (var property in properties)
                                {
                                    if (property["Key"] != null && property["Key"].Value<string>() == "Safe" &&
                                        property["Value"] != null && !string.IsNullOrEmpty(property["Value"].Value<string>()) &&
                                        property["Value"].Value<string>() == parameters.Safe)
                                    {
                                        // An account that matches but has no AccountID leaves the
                                        // result unsuccessful unless a later account matches.
                                        if (account["AccountID"] != null)
                                        {
                                            getAccountResult.AccountId = account["AccountID"].Value<string>();
                                            getAccountResult.GetAccountSuccessful = true;
                                        }
                                    }
                                }
                            }
                        }

                        return getAccountResult;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
            }

            return null;
        }
        
        /// <summary>
        /// Works as a permission probe: on a 200 response the body is never read and only the
        /// success flag is set. The password itself is fetched later by GetPassword through AIM.
        /// </summary>
        private static CyberArkAimGetCredentialsResult GetCredentials(string token, string accountId, CyberArkAimParameter parameters)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create($@"{parameters.WebServiceUrl}/{string.Format(GET_CREDENTIALS, accountId)}");
            webRequest.Method = "GET";
            webRequest.Headers.Add("Authorization", token);
            webRequest.ContentType = "application/json";

            var result = new CyberArkAimGetCredentialsResult();

            try
            {
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode != HttpStatusCode.OK) { return null; }

                    result.GetCredentialsSuccessful = true;
                    return result;
                }
            }
            catch (WebException webEx)
            {
                // webEx.Response is null when no HTTP response arrived, for example on a
                // connection failure, so the null-conditional call keeps the handler from
                // throwing; a using block accepts a null resource.
                using (var responseStream = webEx.Response?.GetResponseStream())
                {
                    if (responseStream != null)
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            // A WebException whose error body contains this code is treated as
                            // "allowed, but a reason must be given", so it counts as success with
                            // RequiresReason set; any other error is logged and the method
                            // returns null.
                            if (reader.ReadToEnd().Contains("ITATS097E"))
                            {
                                result.RequiresReason = true;
                                result.GetCredentialsSuccessful = true;

                                return result;
                            }
                        }
                    }
                }

                // Reached when the error body is missing or lacks the reason code; the exception
                // is logged and the method falls through to return null.
                LogService.LogSilentError(webEx);
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
            }

            return null;
        }

        /// <summary>
        /// Reads the safe's details. If GetSafeResult or its OLACEnabled field is missing, the
        /// result keeps OLACEnabled false, and the caller treats that safe as allowed.
        /// </summary>
        private static CyberArkAimGetSafeResult GetSafe(string token, CyberArkAimParameter parameters)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create($@"{parameters.WebServiceUrl}/{GET_SAFE}/{parameters.Safe}");
            webRequest.Method = "GET";
            webRequest.Headers.Add("Authorization", token);
            webRequest.ContentType = "application/json";

            try
            {
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode != HttpStatusCode.OK) { return null; }

                    var responseStream = webResponse.GetResponseStream();
                    if (responseStream == null) { return null; }

                    using (var reader = new StreamReader(responseStream))
                    {
                        var json = JObject.Parse(reader.ReadToEnd());

                        var result = new CyberArkAimGetSafeResult();

                        if (json["GetSafeResult"] != null && json["GetSafeResult"]["OLACEnabled"] != null)
                        {
                            // Value<bool>() throws if the field cannot be converted to a boolean;
                            // the catch below then turns that into a null result.
                            result.OLACEnabled = json["GetSafeResult"]["OLACEnabled"].Value<bool>();
                        }

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts the username and password as a JSON body. The token is the string in
        /// CyberArkLogonResult. An empty body returns null, while a body without that key returns a
        /// result with LoginSuccessful false.
        /// </summary>
        private static CyberArkAimLoginResult Login(CyberArkAimParameter parameters)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create($@"{parameters.WebServiceUrl}/{POST_LOGIN}");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";

            var monObj = new JObject();
            monObj["username"] = parameters.Username;
            monObj["password"] = parameters.Password;

            // The body is encoded to UTF-8 before the try block, and the request stream is written
            // and closed before GetResponse is called, as HttpWebRequest requires for POST.
            var data = Encoding.UTF8.GetBytes(monObj.ToString());

            try
            {
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode != HttpStatusCode.OK) { return null; }

                    using (var responseStream = webResponse.GetResponseStream())
                    {
                        if (responseStream == null) { return null; }

                        using (var reader = new StreamReader(responseStream))
                        {
                            var stringResponse = reader.ReadToEnd();
                            if (string.IsNullOrEmpty(stringResponse)) { return null; }

                            var json = JObject.Parse(stringResponse);

                            var result = new CyberArkAimLoginResult();

                            if(json["CyberArkLogonResult"] != null)
                            {
                                result.Token = json["CyberArkLogonResult"].Value<string>();
                                result.LoginSuccessful = true;
                            }

                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
            }

            return null;
        }

        /// <summary>
        /// Ends the session for the token, sending the same credentials body as Login. Returns true
        /// only on a 200 response; any exception is logged and becomes false.
        /// </summary>
        private static bool Logoff(string token, CyberArkAimParameter parameters)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create($@"{parameters.WebServiceUrl}/{POST_LOGOFF}");
            webRequest.Method = "POST";
            webRequest.ContentType = "application/json";
            webRequest.Headers["Authorization"] = token;

            var monObj = new JObject();
            monObj["username"] = parameters.Username;
            monObj["password"] = parameters.Password;

            var data = Encoding.UTF8.GetBytes(monObj.ToString());

            try
            {
                using (var stream = webRequest.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (webResponse.StatusCode != HttpStatusCode.OK) { return false; }
                    
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogService.LogSilentError(ex);
            }

            return false;
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Both flags default to false, so the instance CheckPasswordPermissions creates at the
        /// start already means refused until the success path sets them.
        /// </summary>
        private class CyberArkAimCheckPasswordPermissionsResult
        {
            public bool HasPermission { get; set; }
            public bool RequiresReason { get; set; }
        }

        /// <summary>
        /// AccountId is meaningful only when GetAccountSuccessful is true.
        /// </summary>
        private class CyberArkAimGetAccountResult
        {
            public bool GetAccountSuccessful { get; set; }

            public string AccountId { get; set; }
        }

        /// <summary>
        /// RequiresReason is set only together with GetCredentialsSuccessful, from the error-body
        /// branch of GetCredentials.
        /// </summary>
        private class CyberArkAimGetCredentialsResult
        {
            public bool GetCredentialsSuccessful { get; set; }

            public bool RequiresReason { get; set; }
        }

        /// <summary>
        /// OLACEnabled stays false unless the safe response explicitly carries the field.
        /// </summary>
        private class CyberArkAimGetSafeResult
        {
            public bool OLACEnabled { get; set; }
        }

        /// <summary>
        /// Token is used verbatim as the Authorization header value by every later REST call.
        /// </summary>
        private class CyberArkAimLoginResult
        {
            public bool LoginSuccessful { get; set; }

            public string Token { get; set; }
        }        

        #endregion

    }
}

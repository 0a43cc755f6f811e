/*
 * Talks to a PMPro server's JSON REST API through RestSharp and manages the PMPro auth tokens kept
 * in the user settings. Each remote call builds a client from the connection's web URL and port,
 * takes a RestRequest from one of the request builders, and executes it. It then deserializes the
 * body with Json.NET and checks Operation.Result.Status before reading Operation.Details. Failures
 * never propagate to the caller: they are logged, a non-success status is also shown to the user,
 * and the caller gets null, an empty string or an empty array. Saved tokens are tied to a
 * workstation and a user name, and ResolveLocalToken maps a stored token onto one valid for this
 * machine, prompting for a new one when none exists.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers;
using Exception = System.Exception;
using Newtonsoft.Json;
using RestSharp;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class PMProManager
    {
        /// <summary>
        /// Recomputed on every read from the saved token list. It keeps, in settings order, the
        /// tokens whose Workstation equals this machine's name, comparing both after upper-casing.
        /// </summary>
        public static PMProToken[] PMProTokensForCurrentWorkstation
        {
            get
            {
                var available = new List<PMProToken>();
                foreach (var user in DataSourceManager.UserSettings.PMProTokenArray)
                {
                    if (user.Workstation.ToUpper() == System.Environment.MachineName.ToUpper())
                    {
                        available.Add(user);
                    }
                }

                return available.ToArray();
            }
        }

        /// <summary>
        /// Prompts for a token on this machine, prefilled with the user name saved for authToken
        /// (empty if none) and with the machine name. Returns null when the editor returns null.
        /// Otherwise the edited token is appended to the settings, the settings are saved, and its
        /// Token string is returned.
        /// </summary>
        public static string AskForNewAuthToken(string authToken)
        {
            var newToken = new PMProToken();
            newToken.UserName = PMProManager.GetSavedUsernameForToken(authToken);
            newToken.Workstation = System.Environment.MachineName;
            newToken.Token = string.Empty;

            newToken = Kernel.UIService.ShowPMProAccountEditor(null, newToken, false, true);
            if (newToken == null)
                return null;

            DataSourceManager.UserSettings.PMProTokenList.Add(newToken);
            DataSourceManager.SaveUserSettings();
            return newToken.Token;
        }

        /// <summary>
        /// Fetches one account's details for a resource. Returns null on a transport error, on a
        /// response without Operation, on any status other than "Success" (also shown to the user),
        /// and on any exception, such as a body that cannot be deserialized.
        /// </summary>
        public static PMProResourceAccountDetail GetAccountDetails(string host, int port, string resourceID, string accountID, string authToken)
        {
            try
            {
                // AddPortToHost combines the base URL and the port; the request builders supply
                // only the path and the query.
                RestClient client = new RestClient(BusinessHelper.AddPortToHost(host, port));

                IRestRequest request = GetResourceAccountDetailsRequest(resourceID, accountID, authToken);

                IRestResponse response = client.Execute(request);
                // A transport failure reported by RestSharp is logged and ends the call; nothing
                // is shown to the user in this case.
                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return null;
                }

                PMProResourceAccountDetailsResponse result = JsonConvert.DeserializeObject<PMProResourceAccountDetailsResponse>(response.Content);
                // A body that parses but has no Operation object returns null silently, with no
                // log entry or message.
                if (result.Operation == null)
                    return null;
                // The status comparison is exact and case-sensitive; any other value is logged and
                // the server's message is shown to the user.
                if (result.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(result.Operation.Result.Message);
                    Kernel.UIService.ShowErrorMessage(result.Operation.Result.Message);
                    return null;
                }

                return result.Operation.Details;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return null;
        }

        /// <summary>
        /// Finds the display name of connection.PMProAccountID by listing every account of the
        /// connection's resource and matching AccountID exactly. Returns an empty string when the
        /// ID is not listed and on every failure path.
        /// </summary>
        public static string GetAccountName(CredentialsConnection connection)
        {
            try
            {
                RestClient client = new RestClient(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort));

                IRestRequest request = GetResourceAccountListRequest(connection.PMProResourceID, connection.PMProAuthToken);

                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return string.Empty;
                }

                PMProResourceAccountListResponse result = JsonConvert.DeserializeObject<PMProResourceAccountListResponse>(response.Content);
                if (result.Operation == null)
                    return string.Empty;
                if (result.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(result.Operation.Result.Message);
                    Kernel.UIService.ShowErrorMessage(result.Operation.Result.Message);
                    return string.Empty;
                }

                if(result.Operation.Details == null)
                    return string.Empty;

                foreach (PMProAccount account in result.Operation.Details.Accounts)
                {
                    if(connection.PMProAccountID == account.AccountID)
                        return account.AccountName;
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return string.Empty;            
        }
        
        /// <summary>
        /// A null connection gives null, whereas the overload below returns an array on every path,
        /// empty on failure, so callers see two different "no result" values.
        /// </summary>
        public static KeyValuePair<string, string>[] GetAccounts(CredentialsConnection connection)
        {
            if (connection == null)
                return null;
            // The port is folded into the host here because the overload takes a ready base URL.
            return GetAccounts(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort), connection.PMProResourceID, connection.PMProAuthToken);
        }

        /// <summary>
        /// Lists the resource's accounts as pairs, with AccountID as key and AccountName as value,
        /// in the order the response gives them.
        /// </summary>
        public static KeyValuePair<string, string>[] GetAccounts(string host, string resourceID, string authToken)
        {
            // Declared outside the try so that every exit, including the catch, returns this list.
            // An exception part-way through the loop returns the accounts added so far.
            var accounts = new List<KeyValuePair<string, string>>();

            try
            {

                RestClient client = new RestClient(host);

                IRestRequest request = GetResourceAccountListRequest(resourceID, authToken);

                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return accounts.ToArray();
                }

                PMProResourceAccountListResponse result = JsonConvert.DeserializeObject<PMProResourceAccountListResponse>(response.Content);
                if (result.Operation == null)
                    return accounts.ToArray();

                if (result.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(result.Operation.Result.Message);
                    Kernel.UIService.ShowErrorMessage(result.Operation.Result.Message);
                    return accounts.ToArray();
                }

                if (result.Operation.Details == null)
                    return accounts.ToArray();

                foreach (var account in result.Operation.Details.Accounts)
                    accounts.Add(new KeyValuePair<string, string>(account.AccountID, account.AccountName));

            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return accounts.ToArray();
        }

        /// <summary>
        /// Builds the token list for a selection combo. The first saved token whose Token equals
        /// savedToken exactly comes first, then this workstation's tokens, then all saved tokens,
        /// and a later token is dropped when its UserName is already present. Example: saved [A/t1
        /// on another machine, B/t3 here, A/t2 here] with savedToken t1 gives [A/t1, B/t3]; A/t2 is
        /// skipped because A is already listed.
        /// </summary>
        public static PMProToken[] GetPMProTokenComboArray(string savedToken)
        {            
            var PMProTokens = new List<PMProToken>();
            foreach (var token in DataSourceManager.UserSettings.PMProTokenArray)
            {
                // Unlike the other token lookups in this class, this comparison is case-sensitive.
                if (token.Token == savedToken)
                {
                    PMProTokens.Add(token);
                    break;
                }
            }

            AddRangePMProUsers(PMProTokens, PMProTokensForCurrentWorkstation);
            AddRangePMProUsers(PMProTokens, DataSourceManager.UserSettings.PMProTokenArray);
            return PMProTokens.ToArray();
        }

        /// <summary>
        /// Reads the account's password from the server using the resource ID, account ID and auth
        /// token. Returns null on a transport error, a missing Operation, a non-success status
        /// (also shown to the user) or any exception.
        /// </summary>
        public static string GetPassword(CredentialsConnection connection)
        {
            try
            {
                RestClient client = new RestClient(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort));

                IRestRequest request = GetPasswordRequest(connection.PMProResourceID, connection.PMProAccountID, connection.PMProAuthToken);

                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return null;
                }

                PMProPasswordResponse result = JsonConvert.DeserializeObject<PMProPasswordResponse>(response.Content);
                if (result.Operation == null)
                    return null;
                if (result.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(result.Operation.Result.Message);
                    Kernel.UIService.ShowErrorMessage(result.Operation.Result.Message);
                    return null;
                }

                // If the response has no Details, reading Password throws NullReferenceException,
                // which the catch below logs before null is returned.
                return result.Operation.Details.Password;
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return null;
        }    

        /// <summary>
        /// RestSharp substitutes each UrlSegment parameter into the matching {name} placeholder of
        /// Resource, so the auth token travels in the query string of the URL.
        /// </summary>
        public static RestRequest GetPasswordRequest(string resourceID, string accountID, string authToken)
        {
            RestRequest request = new RestRequest
            {
                Resource = "/restapi/json/v1/resources/{resourceID}/accounts/{accountID}/password?AUTHTOKEN={authToken}"
            };
            request.AddParameter("resourceID", resourceID, ParameterType.UrlSegment);
            request.AddParameter("accountID", accountID, ParameterType.UrlSegment);
            request.AddParameter("authToken", authToken, ParameterType.UrlSegment);
            request.AddParameter("reason", Daldevel.RemoteDesktopManager.Kernel.ApplicationService.ApplicationName, ParameterType.UrlSegment);

            return request;
        }

        /// <summary>
        /// Uses the same placeholder scheme as GetPasswordRequest, for the account path without the
        /// password suffix.
        /// </summary>
        public static RestRequest GetResourceAccountDetailsRequest(string resourceID, string accountID, string authToken)
        {
            RestRequest request = new RestRequest
            {
                Resource = "/restapi/json/v1/resources/{resourceID}/accounts/{accountID}?AUTHTOKEN={authToken}"
            };
            request.AddParameter("resourceID", resourceID, ParameterType.UrlSegment);
            request.AddParameter("accountID", accountID, ParameterType.UrlSegment);
            request.AddParameter("authToken", authToken, ParameterType.UrlSegment);

            return request;
        }

        /// <summary>
        /// Builds the account list request for one resource; GetAccountName and the GetAccounts
        /// overload that takes a host use it.
        /// </summary>
        public static RestRequest GetResourceAccountListRequest(string resourceID, string authToken)
        {
            RestRequest request = new RestRequest
            {
                Resource = "/restapi/json/v1/resources/{resourceID}/accounts?AUTHTOKEN={authToken}"
            };
            request.AddParameter("resourceID", resourceID, ParameterType.UrlSegment);
            request.AddParameter("authToken", authToken, ParameterType.UrlSegment);

            return request;
        }

        /// <summary>
        /// Finds the label of connection.PMProResourceID by fetching the resource list and matching
        /// ResourceID exactly. The label is the name, or the name followed by the description in
        /// parentheses. An empty string is returned when nothing matches or any step fails.
        /// </summary>
        public static string GetResourceName(CredentialsConnection connection)
        {
            try
            {
                RestClient client = new RestClient(BusinessHelper.AddPortToHost(connection.PMProWebUrl, connection.PMProPort));

                IRestRequest request = PMProManager.GetResourcesRequest(connection.PMProAuthToken);

                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return string.Empty;
                }

                PMProResourcesResponse result = JsonConvert.DeserializeObject<PMProResourcesResponse>(response.Content);
                if (result.Operation == null)
                    return string.Empty;
                if (result.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(result.Operation.Result.Message);
                    Kernel.UIService.ShowErrorMessage(result.Operation.Result.Message);
                    return string.Empty;
                }

                if (result.Operation.Details == null)
                    return string.Empty;

                foreach (var resource in result.Operation.Details)
                {
                    if (connection.PMProResourceID == resource.ResourceID)
                        return string.IsNullOrEmpty(resource.ResourceDescription) ? resource.ResourceName : resource.ResourceName + " (" + resource.ResourceDescription + ")";
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists the resources as ResourceID keys, with the same name-and-description labels as
        /// GetResourceName; host must already include the port. Any failure returns the resources
        /// collected so far.
        /// </summary>
        public static KeyValuePair<string, string>[] GetResources(string host, string authToken)
        {
            var leaves = new List<KeyValuePair<string, string>>();

            try
            {
                RestClient client = new RestClient(host);

                IRestRequest request = GetResourcesRequest(authToken);

                IRestResponse response = client.Execute(request);
                if (response.ErrorException != null)
                {
                    LogManager.LogSilentError(response.ErrorException);
                    return leaves.ToArray();
                }

                PMProResourcesResponse result = JsonConvert.DeserializeObject<PMProResourcesResponse>(response.Content);
                if (result.Operation == null)
                    return leaves.ToArray();

                if (result.Operation.Result.Status != "Success")
                {
                    LogManager.LogSilentError(result.Operation.Result.Message);
                    Kernel.UIService.ShowErrorMessage(result.Operation.Result.Message);
                    return leaves.ToArray();
                }

                if (result.Operation.Details == null)
                    return leaves.ToArray();

                foreach (var resource in result.Operation.Details)
                {
                    string description = string.IsNullOrEmpty(resource.ResourceDescription) ? resource.ResourceName : resource.ResourceName + " (" + resource.ResourceDescription + ")";
                    leaves.Add(new KeyValuePair<string, string>(resource.ResourceID, description));
                }
            }
            catch (Exception ex)
            {
                LogManager.LogSilentError(ex);
            }

            return leaves.ToArray();
        }

        /// <summary>
        /// Only the auth token is substituted; no resource filter is part of the path.
        /// </summary>
        public static RestRequest GetResourcesRequest(string authToken)
        {
            RestRequest request = new RestRequest
            {
                Resource = "/restapi/json/v1/resources?AUTHTOKEN={authToken}"
            };
            request.AddParameter("authToken", authToken, ParameterType.UrlSegment);

            return request;
        }

        /// <summary>
        /// Returns the UserName of the first saved token equal to token when case is ignored,
        /// searching every workstation. Returns an empty string when none matches.
        /// </summary>
        public static string GetSavedUsernameForToken(string token)
        {
            foreach (PMProToken user in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (user.Token.ToUpper() == token.ToUpper())
                    return user.UserName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks the saved tokens of every workstation, using the same case-insensitive comparison
        /// as GetSavedUsernameForToken.
        /// </summary>
        public static bool IsAuthTokenAlreadyInSettings(string token)
        {
            foreach (PMProToken user in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (user.Token.ToUpper() == token.ToUpper())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a token stored in a connection to one usable on this workstation. A token already
        /// saved for this machine is returned unchanged. Otherwise the owning user name is looked
        /// up across all workstations and this machine's token for that user is returned. Example:
        /// stored t1 belongs to user A on another machine and A has t2 here, so t2 is returned.
        /// With no token for A here the user is asked for one. Null comes back for empty input or a
        /// cancelled prompt.
        /// </summary>
        public static string ResolveLocalToken(string storedToken)
        {
            if (string.IsNullOrEmpty(storedToken))
                return null;

            foreach (var user in PMProTokensForCurrentWorkstation)
            {
                if (user.Token.ToUpper() == storedToken.ToUpper())
                    return storedToken;
            }

            string userName = string.Empty;
            foreach (var user in DataSourceManager.UserSettings.PMProTokenArray)
            {
                if (user.Token.ToUpper() == storedToken.ToUpper())
                {
                    userName = user.UserName;
                    break;
                }
            }

            // A stored token found in no saved entry cannot be tied to a user, so an error is
            // shown and null is returned instead of prompting.
            if (string.IsNullOrEmpty(userName))
            {
                Kernel.UIService.ShowErrorMessage("This user no longuer exists in My Account settings");
                return null;

            }

            // User names are matched ignoring case; the first workstation token for that user
            // wins.
            foreach (var user in PMProTokensForCurrentWorkstation)
            {
                if (user.UserName.ToUpper() == userName.ToUpper())
                {
                    return user.Token;
                }
            }

            // AskForNewAuthToken looks the user name up again from storedToken to prefill the
            // editor, and saves the new token to the settings on success.
            return PMProManager.AskForNewAuthToken(storedToken);
        }

        /// <summary>
        /// Appends each token whose UserName, compared case-sensitively, is not yet in
        /// availableUsers. Tokens added during the loop are checked too, so duplicates within
        /// tokens are also dropped and the earliest entry for a user wins.
        /// </summary>
        private static void AddRangePMProUsers(ICollection<PMProToken> availableUsers, IEnumerable<PMProToken> tokens)
        {
            foreach (PMProToken token in tokens)
            {
                bool alreadyHere = false;
                foreach (PMProToken user in availableUsers)
                {
                    if (token.UserName == user.UserName)
                    {
                        alreadyHere = true;
                        break;
                    }
                }

                if (!alreadyHere)
                    availableUsers.Add(token); 
            }
        }
    }
}

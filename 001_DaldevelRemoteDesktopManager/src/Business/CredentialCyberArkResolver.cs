/*
 * Logs in to a vault web service, finds one account, and copies its username, domain and password
 * onto the resolver, logging off afterwards. The login credentials come either from the user's
 * account settings or from the entry. An account ID, whether stored or supplied through
 * InjectDynamicValue, selects the account directly; without one, a search by safe and keywords
 * must find exactly one match. UserCancelConnectionException is rethrown so the caller can stop
 * the connection, while any other failure is logged and reported as false. HasPromptForCredentials
 * tells callers whether resolving will show the account list.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialCyberArkResolver : CredentialResolver
    {
        public CredentialCyberArkResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.always_connect)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                // In never_use mode no lookup is attempted and the result is false.
                if (this.CredentialResolveMode == CredentialResolveMode.never_use)
                {
                    return false;
                }

                string connectionUsername;
                string connectionPassword;

                if (credentialConnection.CyberArkUseMyAccountSettings)
                {
                    // When account settings are chosen but hold no username, the settings dialog
                    // is shown only in always_connect mode. Other modes fail quietly, and a dialog
                    // that returns false also fails.
                    if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkUsername))
                    {
                        if (this.CredentialResolveMode != CredentialResolveMode.always_connect)
                        {
                            return false;
                        }

                        if (Kernel.UIService.ShowCyberArkMyAccountSettings() == false)
                        {
                            return false;
                        }
                    }

                    // Settings are read after the dialog, so values saved there are used at once.
                    connectionUsername = Kernel.DataSourceService.UserSettings.CyberArkUsername;
                    connectionPassword = Kernel.DataSourceService.UserSettings.CyberArkPassword;
                }
                else
                {
                    connectionUsername = credentialConnection.CyberArkUsername;
                    connectionPassword = credentialConnection.CyberArkPassword;
                }

                // An empty virtual directory name falls back to "PasswordVault". The same vdName
                // is used for every call, including logoff.
                string vdName = string.IsNullOrEmpty(credentialConnection.CyberArkVirtualDirectoryName) ? "PasswordVault" : credentialConnection.CyberArkVirtualDirectoryName;
                string logonToken = null;
                try
                {
                    logonToken = CyberArkManager.Login(credentialConnection.CyberArkUrl, vdName, credentialConnection.CyberArkApiVersion, credentialConnection.CyberArkAuthenticationMode, connectionUsername, connectionPassword);

                    // A null token means login failed; after the message, the cancel exception
                    // stops the connection instead of returning false.
                    if (logonToken == null)
                    {
                        Kernel.UIService.ShowMessage(MsgResources.CyberArkUnableToConnectToServer);
                        throw new UserCancelConnectionException();
                    }

                    var safe = credentialConnection.CyberArkSafeName;
                    var keywords = credentialConnection.CyberArkKeywords;
                    var accountId = credentialConnection.CyberArkAccountID;

                    // With the list option, the user picks an account from all safes visible to
                    // the token, and its ID replaces any stored account ID. If no safes are found
                    // or the pick is cancelled, the connection stops.
                    if (credentialConnection.CyberArkAlwaysPromptWithList)
                    {
                        var safes = CyberArkManager.GetSafes(credentialConnection.CyberArkUrl, vdName, logonToken);

                        if (safes == null || safes.Length < 1)
                        {
                            Kernel.UIService.ShowErrorMessage(Properties.MsgResources.CyberArkNoSafeCouldBeFound, false);
                            throw new UserCancelConnectionException();
                        }

                        var account = Kernel.UIService.ShowSelectCyberArkAccount(safes, credentialConnection.CyberArkUrl, vdName, logonToken);

                        if (account == null)
                        {
                            throw new UserCancelConnectionException();
                        }
                        accountId = account.ID;
                    }

                    // A non-empty account ID, stored or picked, goes straight to that account;
                    // otherwise the older search by safe and keywords runs.
                    if (!string.IsNullOrEmpty(accountId))
                    {
                        CyberArkAccountV10 cyberArkAccount = CyberArkManager.GetAccount(credentialConnection.CyberArkUrl, vdName, logonToken, accountId, credentialConnection.CyberArkDomainSearchMethod, credentialConnection.CyberArkDomainField, credentialConnection.CyberArkDomainCustomField);

                        this.UserName = cyberArkAccount.Username;
                        this.Domain = cyberArkAccount.Domain;
                        this.Password = CyberArkManager.GetAccountPassword(credentialConnection.CyberArkUrl, vdName, logonToken, accountId, string.Empty, string.Empty, 0, string.Empty);
                    }
                    else //Get account the old way
                    {
                        var account = CyberArkManager.GetAccountsV9(credentialConnection.CyberArkUrl, vdName, logonToken, safe, keywords, credentialConnection.CyberArkDomainSearchMethod, credentialConnection.CyberArkDomainField, credentialConnection.CyberArkDomainCustomField);

                        // The search must find exactly one account. Zero or several are reported
                        // and stop the connection; for example, an AccountCount of 2 shows the
                        // multiple-credentials message.
                        if (account == null || account.Accounts == null || account.AccountCount < 1)
                        {
                            Kernel.UIService.ShowMessage(MsgResources.CyberArkNoAccountsCouldBeFound);
                            throw new UserCancelConnectionException();
                        }

                        if (account.AccountCount > 1)
                        {
                            Kernel.UIService.ShowMessage(MsgResources.CyberArkUnableToConnectMultipleCyberArkCredentialsWereFoundPleaseContactYourAdministrator);
                            throw new UserCancelConnectionException();
                        }

                        this.UserName = account.Accounts[0].Username;
                        this.Domain = account.Accounts[0].Domain;
                        this.Password = CyberArkManager.GetAccountPasswordV9(credentialConnection.CyberArkUrl, vdName, logonToken, account.Accounts[0].AccountID);
                    }

                    // The resolver is marked as not allowing insecure connections whenever it
                    // returns credentials from this source.
                    this.CanUseInsecure = false; //Forcing no insecure connection

                    return true;
                }
                finally
                {
                    // Logoff runs on every exit after a successful login, including exceptions,
                    // and uses the same URL, vdName and API version as the login.
                    if (logonToken != null)
                    {
                        CyberArkManager.Logoff(credentialConnection.CyberArkUrl, vdName, credentialConnection.CyberArkApiVersion, logonToken);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation is rethrown so the caller can stop the connection; every other
                // error is logged silently and turned into false.
                if (Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
                {
                    throw;
                }

                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return false;
            }
        }

        /// <summary>
        /// A dynamic value on the connection means the account is already chosen, so no prompt is
        /// expected. Otherwise the answer follows CyberArkAlwaysPromptWithList on this resolver's
        /// own credentialsConnection.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return false;
            }
            return credentialsConnection.CyberArkAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credentialDynamicValue = CredentialResolver.GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }

            if (String.IsNullOrWhiteSpace(credentialDynamicValue))
            {
                return;
            }

            // A value with two non-empty parts separated by "||" is read as safe and keywords:
            // "Servers||web" gives safe "Servers" and keywords "web". Anything else is taken whole
            // as the account ID, such as "Servers||" (one part once empty entries are dropped) or
            // "a||b||c".
            string[] parts = credentialDynamicValue.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 2)
            {
                credentialConnection.CyberArkSafeName = parts[0];
                credentialConnection.CyberArkKeywords = parts[1];
                // Execute prefers a stored account ID, so it is cleared for the search to run.
                credentialConnection.CyberArkAccountID = string.Empty;
            }
            else
            {
                credentialConnection.CyberArkAccountID = credentialDynamicValue;
            }
            // Turning off the list prompt keeps Execute from letting a user pick override the
            // injected value.
            credentialConnection.CyberArkAlwaysPromptWithList = false;
        }
    }
}

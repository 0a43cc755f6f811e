/*
 * Resolves credentials from an account reached through Kernel.StickyPasswordService, which must be
 * initialized with the master user name and password before any account is read. Execute gets the
 * master password from the connection or from a login dialog. It then picks an account ID and a
 * credential user name, either from a selection list or from values stored on the connection, and
 * returns the first credential in that account whose user name matches. Any exception is caught,
 * reported unless the mode is Silent, logged, and turned into false. InjectDynamicValue can preset
 * the account ID and user name.
 */
using System;
using PasswordManagerAccess.StickyPassword;
using System.Linq;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialStickyPasswordResolver : CredentialResolver
    {
        public CredentialStickyPasswordResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Prompt)
        {
        }
        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                // The stored master password is used unless the connection asks for it every time.
                var password = credentialConnection.StickyPasswordPassword;

                if (credentialConnection.StickyPasswordAlwaysPromptForPassword)
                {
                    var loginResult = Kernel.UIService.ShowStickyPasswordLogin();
                    if (loginResult.Canceled)
                    {
                        return false;
                    }

                    password = loginResult.Password;
                }

                // A failed initialization ends the resolve before any account is read.
                if (!Kernel.StickyPasswordService.Initialize(credentialConnection.StickyPasswordUsername, password))
                {
                    return false;
                }

                long accountId;
                string username;

                // The list dialog receives every account from the initialized service and the
                // stored account name; only Prompt mode may show it.
                if (credentialConnection.StickyPasswordAlwaysPromptWithList)
                {
                    if (this.CredentialResolveMode != CredentialResolveMode.Prompt)
                    {
                        return false;
                    }

                    var result = Kernel.UIService.ShowSelectStickyPasswordEntry(credentialConnection.StickyPasswordUsername, password, Kernel.StickyPasswordService.GetAccounts(), credentialConnection.StickyPasswordAccountName);
                    if (result.Canceled)
                    {
                        return false;
                    }

                    accountId = result.AccountId;
                    username = result.CredentialUsername;
                }
                else
                {
                    accountId = credentialConnection.StickyPasswordAccountId;
                    username = credentialConnection.StickyPasswordCredentialUsername;
                }

                // A null account, for example from an unknown ID, fails the resolve.
                var account = Kernel.StickyPasswordService.GetAccount(accountId);
                
                if (account == null)
                {
                    return false;
                }

                // User names are compared exactly, case included. With no match the loop ends and
                // false is returned.
                foreach (var accountCredentials in account.Credentials)
                {
                    if (accountCredentials.Username != username)
                    {
                        continue;
                    }

                    UserName = accountCredentials.Username;
                    Password = accountCredentials.Password;
                    return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                Kernel.LogService.LogSilentErrorWithoutErrorHandling(ex);

            }

            return false;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value has already chosen the entry, so only the master password prompt
            // remains.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
            {
                return credentialsConnection.StickyPasswordAlwaysPromptForPassword;
            }

            // Either prompt flag means user input.
            return credentialsConnection.StickyPasswordAlwaysPromptForPassword || credentialsConnection.StickyPasswordAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            string credentialDynamicValue = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }

            // The value must have the form "accountId||username"; for example, "42||admin" sets
            // account 42 and user name "admin". Any other number of parts, such as no separator or
            // two separators, leaves the connection unchanged.
            var splitted = credentialDynamicValue.Split(new string[] { "||" }, StringSplitOptions.None);
            if (splitted.Count() != 2)
            {
                return;
            }

            long accountId;
            var credentialUsername = splitted[1];

            // A non-numeric account ID makes the value be ignored.
            if (!long.TryParse(splitted[0], out accountId))
            {
                return;
            }

            credentialConnection.StickyPasswordAccountId = accountId;
            credentialConnection.StickyPasswordCredentialUsername = credentialUsername;
            // Turning the list off makes Execute use these stored values, though a master password
            // prompt can still follow.
            credentialConnection.StickyPasswordAlwaysPromptWithList = false;
        }
    }
}

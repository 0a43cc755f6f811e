/*
 * Resolves credentials from a list of items stored on the credential entry. Execute filters the
 * list by the current user's roles, then picks an item by stored ID, by a preset from
 * GetPresetPasswordListItem, or by a dialog. It rejects expired items and copies user, domain,
 * password and description. Refusals other than a non-Full mode surface as
 * UserCancelConnectionException, while unexpected errors become a message, a log entry and false.
 */
using System;
using System.Linq;
using Core;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPasswordListResolver : CredentialResolver
    {
        /// <summary>
        /// Handlers of GetPresetPasswordListItem can supply the item when no item ID is stored,
        /// before the dialog would be shown.
        /// </summary>
        public delegate PasswordListItem OnGetPresetPasswordListItem(CredentialsConnection credentialConnection);

        public static event OnGetPresetPasswordListItem GetPresetPasswordListItem;

        public CredentialPasswordListResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                // Administrators see the whole list. Other users see items that have no roles or a
                // role they hold. A null PasswordList stays null, and an empty list stays empty.
                var passwordList = SecurityManager.IsAdministrator
                    ? credentialConnection.PasswordList
                    : credentialConnection.PasswordList?.Where(x => x.Roles == null || x.Roles.Length == 0 || SecurityRoleManager.UserHasRole(x.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName));

                if (passwordList == null)
                {
                    LogManager.LogDebug("No passwords found");
                    throw new UserCancelConnectionException();
                }

                // Outside Full mode nothing is resolved, and the method returns false instead of
                // throwing.
                if (this.CredentialResolveMode != CredentialResolveMode.Full)
                    return false;

                PasswordListItem passwordListItem;

                if (string.IsNullOrEmpty(credentialConnection.PasswordListItemId))
                {
                    // Attempt to get an item preset externally
                    passwordListItem = DoGetPresetPasswordListItem(credentialConnection);

                    if (passwordListItem == null)
                    {
                        var selectEntryResult = UIService.ShowSelectPasswordListEntry(passwordList);

                        if (selectEntryResult.Canceled)
                        {
                            throw new UserCancelConnectionException();
                        }

                        passwordListItem = selectEntryResult.Result;
                    }
                }
                else
                {
                    // A stored ID that matches no visible item, including one hidden by the role
                    // filter, yields null and a cancel below.
                    passwordListItem = passwordList.FirstOrDefault(x => x.Id == credentialConnection.PasswordListItemId);
                }

                if (passwordListItem == null)
                {
                    throw new UserCancelConnectionException();
                }

                if (passwordListItem.Expire)
                {
                    // Expiry is checked against local time. An item expiring exactly now is still
                    // accepted because the test is strictly greater.
                    if (DateTime.Now > passwordListItem.ExpirationDateTime)
                    {
                        UIService.ShowWarningMessage(MsgResources.ThisEntryIsExpired);

                        throw new UserCancelConnectionException();
                    }
                }

                this.UserName = passwordListItem.User;
                this.Domain = passwordListItem.Domain;
                this.Password = passwordListItem.Password;
                this.Description = passwordListItem.Description;

                if (string.IsNullOrEmpty(passwordListItem.Description))
                {
                    this.Description = passwordListItem.User;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Cancellation is rethrown so the caller can stop the connection. Only other
                // exceptions are shown and logged.
                if (ex is UserCancelConnectionException)
                {
                    throw;
                }
                else
                {
                    ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);
                    LogManager.LogSilentErrorWithoutErrorHandling(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Always true, even when a dynamic value supplies the item ID.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
                return;

            // Only the item ID is set. PromptForCredential is left alone because Execute does not
            // read it.
            credentialConnection.PasswordListItemId = dynamicValue;
        }

        protected static PasswordListItem DoGetPresetPasswordListItem(CredentialsConnection credentialconnection)
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot cause a null invocation. With several handlers, the
            // last one's return value is used.
            var getPresetPasswordListItem = GetPresetPasswordListItem;
            if (getPresetPasswordListItem != null)
            {
                return getPresetPasswordListItem(credentialconnection);
            }

            return null;
        }
    }
}

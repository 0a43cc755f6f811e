/*
 * Resolves a username and password from a Dashlane vault. Execute takes the account details either
 * from the user's own saved Dashlane settings or from the credential entry, opens the vault, and
 * gets an entry in one of two ways: the user picks it from a list, or it is looked up by the
 * stored account ID. The entry's username and password are then copied into the inherited UserName
 * and Password. InjectDynamicValue can pin an account ID and turn off both prompts, so a later
 * Execute takes the lookup path.
 */
#region

using System;
using System.Linq;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using PasswordManagerAccess.Dashlane;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialDashlaneResolver : CredentialResolver
    {
        /// <summary>
        /// Starts in Authentify mode, the only mode in which Execute may show the entry list.
        /// </summary>
        public CredentialDashlaneResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Authentify)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // In None mode no resolution may happen, so nothing is opened and false is returned.
            if (CredentialResolveMode == CredentialResolveMode.None) return false;

            string username, password, uki;
            if (credentialConnection.DashlaneUseMyAccountSettings)
            {
                // If any of the three saved settings is empty, the account settings dialog is
                // shown and cancelling it aborts. The values are read after the dialog, so
                // whatever was entered there is used.
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.DashlaneUsername) ||
                    string.IsNullOrEmpty(DataSourceService.UserSettings.DashlanePassword) ||
                    string.IsNullOrEmpty(DataSourceService.UserSettings.DashlaneUki))
                {
                    if (!UIService.ShowDashlaneMyAccountSettings())
                    {
                        return false;
                    }
                }

                username = DataSourceService.UserSettings.DashlaneUsername;
                password = DataSourceService.UserSettings.DashlanePassword;
                uki = DataSourceService.UserSettings.DashlaneUki;
            }
            else
            {
                // The uki is not checked on this path; only username and password are required
                // below.
                username = credentialConnection.DashlaneUsername;
                password = credentialConnection.DashlanePassword;
                uki = credentialConnection.DashlaneUKI;
            }

            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                UIService.ShowErrorMessage(MsgResources.TheUsernameAndPasswordAreRequired);
                return false;
            }

            // Any exception from opening the vault or looking up the entry is logged, its message
            // shown, and reported as false.
            try
            {
                Vault loaded = Vault.Open(username, password, uki, new DashlaneUI());

                Account cred;

                if (credentialConnection.DashlaneAlwaysPromptWithList)
                {
                    // A list prompt is refused outside Authentify mode, so resolution fails
                    // instead of showing a dialog.
                    if (CredentialResolveMode != CredentialResolveMode.Authentify) return false;
                    cred = UIService.SelectDashlaneEntry(loaded);
                }
                else
                {
                    // The lookup path needs a stored account ID; an empty one is reported and
                    // fails before any lookup.
                    if (string.IsNullOrEmpty(credentialConnection.DashlaneAccountID))
                    {
                        ShowErrorMessage(MsgResources.TheAccountIDIsInvalid);
                        return false;
                    }

                    cred = DashlaneHelper.GetAccount(loaded, credentialConnection.DashlaneAccountID);
                }

                // A null account from either path (selection or lookup) ends in false with no
                // values set.
                if (cred == null) return false;

                UserName = cred.Username;
                Password = cred.Password;
                return true;
            }
            catch (Exception ex)
            {
                Managers.LogManager.LogDebug(ex);
                ShowErrorMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A prompt is reported only when the connection has no dynamic value and the list prompt
        /// is on. The flag is read from the constructor's credentialsConnection, not from the
        /// argument.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue)) return false;
            return credentialsConnection.DashlaneAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var url = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(url)) return;

            // The dynamic value must contain no '|'. For example, "abc" splits into one part and
            // becomes the account ID, while "a|b" gives two parts and is ignored.
            var parsed = url.Split('|');
            if (parsed.Count() != 1) return;

            var accountId = parsed[0];
            credentialConnection.DashlaneAccountID = accountId;
            // Both prompts are switched off so Execute uses the injected ID directly.
            credentialConnection.PromptForCredential = false;
            credentialConnection.DashlaneAlwaysPromptWithList = false;
        }
    }
}

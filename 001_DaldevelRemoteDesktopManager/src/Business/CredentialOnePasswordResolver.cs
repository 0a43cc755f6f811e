/*
 * Resolves a username and password from 1Password in one of two ways, chosen by OnePasswordMode.
 * In web-interface mode, OpenWeb signs in through OnePasswordService and takes the account from a
 * picker or by matching OnePasswordAccountId. Otherwise Execute opens a local keychain from
 * OnePasswordDatabase, picks an item by a prompted or stored UUID, and decrypts its username and
 * password. InjectDynamicValue writes one value into both the UUID and the account ID fields, so
 * either path can use it, and it turns prompting off.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using OnePasswordManagement;
using PasswordManagerAccess.OnePassword;
using Daldevel.Utils;
using System.Linq;
using System.Security.Cryptography;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialOnePasswordResolver : CredentialResolver
    {
        public CredentialOnePasswordResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {

        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Web mode returns its own result and never reaches the local database checks below.
            if (credentialConnection.OnePasswordMode == OnePasswordModeType.OnePasswordWebInterface)
            {
                return OpenWeb(credentialConnection);
            }

            if (string.IsNullOrEmpty(credentialConnection.OnePasswordDatabase))
            {
                UIService.ShowErrorMessage(MsgResources.TheOnePasswordVaultDoesntExist);
                return false;
            }

            // Paths ending in opvault, compared case-insensitively, end resolution with false and
            // no message.
            if (credentialConnection.OnePasswordDatabase.ToLowerInvariant().EndsWith("opvault"))
            {
                return false;
            }

            Keychain keychain = null;

            if (!string.IsNullOrEmpty(credentialConnection.OnePasswordDatabase))
            {
                try
                {
                    keychain = OnePasswordService.GetKeyChain(credentialConnection);
                }
                catch (System.ArgumentException ex)
                {
                    // Only an ArgumentException about the folder gets a user message. Any other
                    // ArgumentException is swallowed and leaves keychain null, which the check
                    // below turns into a logged false.
                    if (ex.ParamName == "folder")
                    {
                        LogManager.LogDebug(ex);

                        ShowMessage(MsgResources.UnableToOpenOnePasswordDataFolder);

                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.LogDebug(ex);

                    return false;
                }
            }


            if (keychain == null)
            {
                LogManager.LogDebug("Unable to get KeyChain");

                return false;
            }

            string id = string.Empty;

            // The entry picker appears only when prompting is on and the resolver runs in Full
            // mode. A canceled pick leaves id empty, and it is still looked up below.
            if (credentialConnection.PromptForCredential && this.CredentialResolveMode == CredentialResolveMode.Full)
            {
                var selectEntryResult = UIService.ShowSelectOnePasswordEntry(credentialConnection.OnePasswordDatabase, keychain);

                if (!selectEntryResult.Canceled)
                {
                    id = selectEntryResult.UuId;
                }
            }
            else
            {
                id = credentialConnection.OnePasswordUuid;
            }


            OnePasswordManagement.KeychainItem keychainItem;
            // NullToEmpty keeps a null stored UUID from reaching TryGetItem. A missing item is
            // reported to the user as possibly deleted.
            if (!keychain.TryGetItem(StringUtils.NullToEmpty(id), out keychainItem))
            {
                LogManager.LogDebug("Unable to find credential in 1Password : " + credentialConnection.OnePasswordName);

                ShowMessage(MsgResources.UnableToLoadOnePasswordEntryHasItBeenDeleted);

                return false;
            }

            // These debug lines record only the item id and three flags, not the decrypted fields.
            LogManager.LogDebug("1Password: ID: " + keychainItem.Id);


            LogManager.LogDebug("1Password: EncryptedData is " + (string.IsNullOrEmpty(keychainItem.EncryptedData) ? "empty" : "not empty"));

            LogManager.LogDebug("1Password: " + (keychainItem.IsFolder ? "is folder" : "is not folder"));

            LogManager.LogDebug("1Password: " + (keychainItem.IsDeleted ? "is deleted" : "is not deleted"));


            try
            {
                // Decryption happens here. If FindPassword throws after FindUsername succeeded,
                // UserName stays set while the method returns false.
                this.UserName = keychainItem.FindUsername();
                this.Password = keychainItem.FindPassword();
            }
            catch (CryptographicException ex)
            {
                // A CryptographicException gets the message asking whether the password changed.
                // Any other exception shows its own Message text.
                LogManager.LogDebug(ex);
                ShowMessage(MsgResources.UnableToDecryptOnePasswordEntryHasThePasswordChanged);
                return false;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                ShowMessage(ex.Message);

                return false;
            }

            return true;
        }

        /// <summary>
        /// With a dynamic value supplied, the entry is already chosen, so no prompt is reported.
        /// Otherwise the answer comes from the constructor's credentialsConnection, not from the
        /// connection argument.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
                return false;

            return credentialsConnection.OnePasswordAlwaysPromptForPassword;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
                return;

            // The local path looks items up by OnePasswordUuid and the web path matches accounts
            // by OnePasswordAccountId, so both get the same value. PromptForCredential is cleared
            // so that neither path opens a picker.
            credentialConnection.OnePasswordUuid = dynamicValue;
            credentialConnection.OnePasswordAccountId = dynamicValue;

            credentialConnection.PromptForCredential = false;
        }


        /// <summary>
        /// Signs in to the 1Password web service and copies the chosen account into UserName,
        /// Password and, when present, Domain. Returns false on cancel, on sign-in failure, or when
        /// nothing matches.
        /// </summary>
        private bool OpenWeb(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
                return false;

            string emailAddress = string.Empty;
            string password = string.Empty;
            string secretKey = string.Empty;

            if (credentialConnection.OnePasswordUseMyAccountSettings)
            {
                // If any of the three account settings is blank, the settings dialog is shown.
                // Once it is accepted, the settings are read again below.
                if (string.IsNullOrEmpty(DataSourceService.UserSettings.OnePasswordUsername)
                    || string.IsNullOrEmpty(DataSourceService.UserSettings.OnePasswordPassword)
                    || string.IsNullOrEmpty(DataSourceService.UserSettings.OnePasswordSecretKey))
                {
                    if (!UIService.ShowOnePasswordMyAccountSettings())
                    {
                        return false;
                    }
                }

                emailAddress = DataSourceService.UserSettings.OnePasswordUsername;
                password = DataSourceService.UserSettings.OnePasswordPassword;
                secretKey = DataSourceService.UserSettings.OnePasswordSecretKey;
            }
            else
            {
                emailAddress = credentialConnection.OnePasswordUsername;
                secretKey = credentialConnection.OnePasswordSecretKey;

                // With always-prompt on, the stored database password is ignored, and an empty
                // answer aborts.
                if (credentialConnection.OnePasswordAlwaysPromptForPassword)
                {
                    password = UIService.ShowLoginPassword(UIResources.FrmOnePasswordPassword_WizardTitle, ImageResources.CredentialOnePasswordLarge);
                    if (string.IsNullOrEmpty(password))
                    {
                        return false;
                    }
                }
                else
                {
                    password = credentialConnection.OnePasswordDatabasePassword;
                }
            }

            // A non-blank OnePasswordUuid is reused as the client key info. Otherwise a fresh
            // random UUID is generated on each call.
            var clientkeyInfo = string.IsNullOrWhiteSpace(credentialConnection.OnePasswordUuid) ? Client.GenerateRandomUuid() : credentialConnection.OnePasswordUuid;

            var endpoint = credentialConnection.OnePasswordWebEndpoint;
            var customUrl = credentialConnection.OnePasswordWebUrl;

            bool initialized;

            // CustomDomain sends the user-entered URL, and every other host mode sends the
            // selected endpoint.
            if (credentialConnection.OnePasswordWebHostMode == OnePasswordWebHostMode.CustomDomain)
            {
                initialized = OnePasswordService.Initialize(emailAddress, password, secretKey, clientkeyInfo, customUrl);
            }
            else
            {
                initialized = OnePasswordService.Initialize(emailAddress, password, secretKey, clientkeyInfo, endpoint);
            }

            if (!initialized)
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, BusinessResources.CredentialResolverConnectionType_OnePassword));
                return false;
            }

            // With prompting on, the picker lists every vault returned by the sign-in, and its
            // account is used directly. This skips the account ID match and the domain field.
            if (credentialConnection.PromptForCredential)
            {
                ISelectOnePasswordWebEntryResult selectEntryResult = UIService.ShowSelectOnePasswordWebEntry(OnePasswordService.Vaults);

                if (selectEntryResult.Canceled)
                {
                    return false;
                }

                this.UserName = selectEntryResult.Account.Username;
                this.Password = selectEntryResult.Account.Password;

                return true;
            }

            if (OnePasswordService.Vaults.Any())
            {
                foreach (PasswordManagerAccess.OnePassword.Vault vault in OnePasswordService.Vaults)
                {
                    // Vaults are searched in order, and the first account whose Id equals
                    // OnePasswordAccountId wins.
                    PasswordManagerAccess.OnePassword.Account account = vault.Accounts.FirstOrDefault(x => x.Id == credentialConnection.OnePasswordAccountId);
                    if (account != null)
                    {
                        this.UserName = account.Username;
                        this.Password = account.Password;

                        // Domain is set only if the account has a field named by
                        // OnePasswordWebDomainField with a non-empty value. Otherwise Domain keeps
                        // its previous value.
                        PasswordManagerAccess.OnePassword.Account.Field domain = account.Fields.FirstOrDefault(f => f.Name == credentialConnection.OnePasswordWebDomainField);

                        if (domain != null && !string.IsNullOrEmpty(domain.Value))
                        {
                            this.Domain = domain.Value;
                        }

                        return true;
                    }
                }
            }

            // Having no vaults or no matching account ends with false and no message to the user.
            return false;

        }
    }
}

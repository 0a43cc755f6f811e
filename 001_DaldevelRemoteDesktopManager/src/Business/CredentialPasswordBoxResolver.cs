/*
 * Resolves a connection's user name and password from a PasswordBox vault. Execute initializes
 * PasswordBoxService from the credentials connection and loads the account list. It then takes an
 * entry id from a selection dialog or from the stored uuid, looks that entry up, and copies its
 * user name and password into the resolver. InjectDynamicValue can replace the stored uuid with a
 * dynamic value and turn off the prompt, so that Execute uses that uuid directly.
 */
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPasswordBoxResolver : CredentialResolver
    {
        /// <summary>
        /// The resolve mode is fixed to UpdateSettings, whichever credentials connection is passed
        /// in.
        /// </summary>
        public CredentialPasswordBoxResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.UpdateSettings)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                // Init must run first, because IsInitialized, AccountList and TryGetItem all
                // depend on the service state it sets.
                PasswordBoxService.Init(credentialConnection);

                var accounts = PasswordBoxService.IsInitialized ? PasswordBoxService.AccountList() : null;
                // A null list covers two cases: an uninitialized service, or AccountList itself
                // returning null.
                if (accounts == null)
                {
                    LogService.LogSilentError("Unable to get content of vault");
                    return false;
                }
                
                string uuid;
                // When prompting is on, the user's choice overrides the stored uuid, and
                // cancelling ends resolution without any log entry or message.
                if (credentialConnection.PasswordBoxAlwaysPromptWithList)
                {
                    var pwReturn = UIService.ShowSelectPasswordBoxEntry(accounts, credentialConnection.PasswordBoxAccountName);
                    if (pwReturn.Canceled)
                    {
                        return false;
                    }

                    uuid = pwReturn.UuId;
                }
                else
                {
                    // This stored uuid may be the dynamic value written by InjectDynamicValue.
                    uuid = credentialConnection.PasswordBoxUuid;
                }

                // A missing entry is both logged and shown to the user.
                if (!PasswordBoxService.TryGetItem(uuid, out var account))
                {
                    LogService.LogSilentError("Unable to find account information in PasswordBox : " + credentialConnection.PasswordBoxName);
                    UIService.ShowMessage(MsgResources.UnableToLoadPasswordBoxEntryHasItBeenDeleted);
                    return false;
                }

                // UserName and Password are set only on this success path.
                UserName = account.Username;
                Password = account.Password;

                return true;
            }
            catch (System.Exception e)
            {
                // Any exception becomes the same false result as the other failure paths, after a
                // generic message and a logged error.
                UIService.ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog, false);
                LogService.LogSilentError(e);
                return false;
            }
        }
        
        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var credentialDynamicValue = GetCredentialDynamicValue(owner, destination);

            // If any of these is missing, the uuid and the prompt setting stay as they were.
            if (owner == null || credentialConnection == null
                              || string.IsNullOrEmpty(credentialDynamicValue))
            {
                return;
            }
            
            // This changes the passed credentials connection in place.
            credentialConnection.PasswordBoxUuid = credentialDynamicValue;
            // to force login, otherwise the dynamic will not be used
            credentialConnection.PasswordBoxAlwaysPromptWithList = false;
        }
    }
}

/*
 * Resolves a username and password from LastPass through the shared LastPassService. Execute
 * initializes the service with the credential entry and reads the account list. It then takes an
 * item identifier from the user's pick in a list dialog or from the entry's stored identifier,
 * looks that item up and copies its username and password. InjectDynamicValue can store a dynamic
 * value as the identifier and turn off the list prompt, so Execute uses the lookup path.
 */
#region

using Core;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.UI.Kernel;
using Daldevel.RemoteDesktopManager.UI.WinForms;
using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;


#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialLastPassResolver : CredentialResolver
    {
        public CredentialLastPassResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Authentify)
        { 
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            Kernel.LastPassService.Init(credentialConnection);

            // An uninitialized service and a null list are treated alike: the failure is only
            // logged silently, the user sees no message, and false is returned.
            var accounts = Kernel.LastPassService.IsInitialized ? Kernel.LastPassService.AccountList() : null;
            if (accounts == null)
            {
                Kernel.LogService.LogSilentError("Unable to get content of vault");
                return false;
            }

            string uuid;
            if (credentialConnection.LastPassAlwaysPromptWithList)
            {
                // The dialog is given the stored account name; cancelling it aborts the
                // resolution.
                var result = UIService.ShowSelectLastPassEntry(accounts, credentialConnection.LastPassAccountName);

                if (result.Canceled)
                {
                    return false;
                }

                uuid = result.UuId;
            }
            else
            {
                uuid = credentialConnection.LastPassUuid;
            }

            // A failed lookup, from either source of identifier, is logged with the entry's name,
            // and the user is told the entry may have been deleted.
            if(!Kernel.LastPassService.TryGetItem(uuid, out var account))
            {
                Kernel.LogService.LogSilentError($"Unable to find account information in LastPass : {credentialConnection.LastPassName}");
                UIService.ShowMessage(MsgResources.UnableToLoadLastPassEntryHasItBeenDeleted);
                return false;
            }

            UserName = account.Username;
            Password = account.Password;

            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var url = GetCredentialDynamicValue(owner, destination);
            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(url)) return;

            // The whole dynamic value becomes the identifier as it is, with no splitting or
            // checking of its format.
            credentialConnection.LastPassUuid = url;
            credentialConnection.LastPassAlwaysPromptWithList = false;
        }
    }
}

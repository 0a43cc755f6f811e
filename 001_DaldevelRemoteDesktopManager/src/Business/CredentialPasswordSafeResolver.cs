/*
 * Reads a username and password from a Password Safe database file whose path may contain
 * variables. Execute either shows an entry picker, which needs Full mode, or opens the file with
 * PasswordSafeReader and looks up the stored UUID. InjectDynamicValue supplies that UUID and turns
 * the picker off.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using System.Security;
using System.IO;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPasswordSafeResolver : CredentialResolver
    {
        public CredentialPasswordSafeResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {

        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // In None mode nothing is read. The file check below still runs for every other mode.
            if (this.CredentialResolveMode == CredentialResolveMode.None)
                return false;

            String fileName = VariableManager.ExpandVariables(credentialConnection.PasswordSafeDatabase);

            if (!File.Exists(fileName))
            {
                ShowErrorMessage(MsgResources.UnableToFindPasswordSafeDatabase);
                return false;
            }
            
            // The picker path never opens a reader here. It returns false both outside Full mode
            // and when the pick is canceled.
            if (credentialConnection.PromptForCredential)
            {
                if (this.CredentialResolveMode != CredentialResolveMode.Full)
                    return false;

                var selectPasswordSafeEntryResult = UIService.SelectPasswordSafeEntry(credentialConnection);

                if (!selectPasswordSafeEntryResult.Canceled)
                {
                     
                    UserName = selectPasswordSafeEntryResult.Username;
                    Password = selectPasswordSafeEntryResult.Password;

                    return true;
                }

                return false;
            }

            using (var passwordSafeReader = new PasswordSafeReader(fileName))
            {
                // An unknown UUID gives an error message and false. The using block disposes the
                // reader on both outcomes.
                if (!passwordSafeReader.IsUiidExists(credentialConnection.PasswordSafeUuid))
                {
                    ShowErrorMessage(MsgResources.CredentialNotFound);
                    return false;
                }

                UserName = passwordSafeReader.GetUserName(credentialConnection.PasswordSafeUuid);
                Password = passwordSafeReader.GetPassword(credentialConnection.PasswordSafeUuid);
            }

            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
                return;

            // PromptForCredential is cleared so that Execute takes the reader path with this UUID.
            credentialConnection.PasswordSafeUuid = dynamicValue;
            credentialConnection.PromptForCredential = false;
        }
    }
}

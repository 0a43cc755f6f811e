/*
 * Handles the password vault manager credential type, which Execute does not resolve: it always
 * shows a not-supported message and returns false. The entry's selection data is still kept up to
 * date. HasPromptForCredentials reports the always-prompt-with-list flag, and InjectDynamicValue
 * stores a dynamic UUID and clears that flag.
 */
using Daldevel.RemoteDesktopManager;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Security;
using Core;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPasswordVaultManagerResolver : CredentialResolver
    {
        public CredentialPasswordVaultManagerResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            UIService.ShowMessage(MsgResources.ThePasswordVaultManagerCredentialEntryIsNotSupported);

            return false;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // A dynamic value means the entry is already chosen, so no prompt is reported.
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
                return false;

            return credentialsConnection.PasswordVaultManagerAlwaysPromptWithList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
                return;

            credentialConnection.PasswordVaultManagerUuid = dynamicValue;
            // Clearing the list flag makes HasPromptForCredentials return false for this entry,
            // even without a dynamic value.
            credentialConnection.PasswordVaultManagerAlwaysPromptWithList = false;
        }


        private static string GetDomain(string uuid)
        {
            return string.Empty;
        }

        private static string GetPassword(string uuid)
        {
            return string.Empty;
        }

        private static string GetUserName(string uuid, bool silent)
        {
            return string.Empty;
        }


        private bool CheckInternal(string uid)
        {
            Connection connection = ConnectionService.FindConnection(uid);

            if (connection == null) return false;

            UserName = ConnectionService.ExtractUserName(connection, true);
            Domain = ConnectionService.ExtractDomain(connection, true);
            Password = ConnectionService.ExtractPassword(connection, true);

            return true;
        }
    }
}

/*
 * Resolves a credential from a Passwordstate server through PasswordstateReader. Execute first
 * checks that a web URL is set and, in Host API mode, an API key. It then lets the user pick a
 * password list and a password when the reader asks for them, and writes the chosen IDs back onto
 * the entry. Finally it maps the fetched password's GenericField1, Username and SecurePassword to
 * Domain, UserName and Password.
 */
using Core;
using Daldevel.RemoteDesktopManager.AddOn.Passwordstate;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPasswordstateResolver : CredentialResolver
    {
        public CredentialPasswordstateResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {

        }

        /// <summary>
        /// Both prompt helpers pass false to the dialog and return the ID it yields, which Execute
        /// stores on the entry.
        /// </summary>
        public static int PromptForPassword(CredentialsConnection credential)
        {
            var result = Kernel.UIService.ShowSelectPasswordstatePasswordEntry(credential, false);

            return result;
        }

        public static int PromptForPasswordList(CredentialsConnection credential)
        {
            var result = Kernel.UIService.ShowSelectPasswordstatePasswordListEntry(credential, false);

            return result;
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            IPasswordstateReader passwordstateReader;
            using (passwordstateReader = new PasswordstateReader(credentialConnection))
            {
                // Only Host mode needs an API key. Other modes pass with an empty one.
                if (string.IsNullOrEmpty(credentialConnection.PasswordstateWebUrl) ||
                    (string.IsNullOrEmpty(credentialConnection.PasswordstateAPIKey) && ApiModeRequiresKey(credentialConnection.PasswordstateAPIMode))
                    )
                {
                    Kernel.UIService.ShowErrorMessage(MsgResources.UnableToConnectToPasswordstateServerPleaseVerifySettingsAndTryAgain);
                    return false;
                }

                if (passwordstateReader.PromptForPasswordList)
                {
                    credentialConnection.PasswordstatePasswordListID = PromptForPasswordList(credentialConnection);

                    // The reader is asked again after the new list ID is stored. If it still wants
                    // a list, the pick is treated as not made and resolution stops.
                    if (passwordstateReader.PromptForPasswordList)
                    {
                        return false;
                    }
                    else
                    {
                        // Picking a list invalidates any password ID left from an earlier list.
                        credentialConnection.PasswordstatePasswordID = -1; //Always prompt for password
                    }
                }
                
                if (passwordstateReader.PromptForPassword)
                {
                    credentialConnection.PasswordstatePasswordID = PromptForPassword(credentialConnection);
                    if (passwordstateReader.PromptForPassword)
                    {
                        return false;
                    }
                }

                var password = passwordstateReader.GetPassword();
                // A null password from the reader ends with false and no message.
                if (password == null)
                    return false;
                
                this.Domain = password.GenericField1;
                this.UserName = password.Username;
                this.Password = StringUtils.FromSecureString(password.SecurePassword);
            }

            return true;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
                return;

            // The value has the form listID|passwordID. For example, 5|42 sets list 5 and password
            // 42 and turns prompting off. If only the first part parses, the list ID is written,
            // but the password ID and the prompt flag stay as they were.
            var ids = dynamicValue.Split(new char[] { '|' });

            if (ids.Length != 2)
                return;

            int id;

            if (!int.TryParse(ids[0], out id))
                return;

            credentialConnection.PasswordstatePasswordListID = id;

            if (!int.TryParse(ids[1], out id))
                return;

            credentialConnection.PasswordstatePasswordID = id;
            credentialConnection.PromptForCredential = false;
        }

        private bool ApiModeRequiresKey(PasswordStateApiMode apiMode)
        {
            return apiMode == PasswordStateApiMode.Host;
        }
    }
}

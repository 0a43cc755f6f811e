/*
 * Resolves a PassPortal credential through a PassPortalReader built from the entry. The reader
 * caches the user request, optionally asks for the organization passphrase and for a password from
 * a list, and then gives the username and password. Any step that returns false ends resolution
 * with false, and the using block disposes the reader on every path.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Core;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialPassPortalResolver : CredentialResolver
    {
        public CredentialPassPortalResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            using (var passPortalReader = new PassPortalReader(credentialConnection))
            {
                if (!passPortalReader.CacheRequestUserResult())
                {
                    return false;
                }

                if (passPortalReader.PromptForOrganizationPassPhrase)
                {
                    if (!passPortalReader.SetOrganizationPassphrase())
                    {
                        return false;
                    }
                }

                if (passPortalReader.PromptForPasswordList)
                {
                    if (!passPortalReader.SetPassword())
                    {
                        return false;
                    }
                }

                UserName = passPortalReader.GetUserName();
                Password = passPortalReader.GetPassword();
            }

            return true;
        }

        /// <summary>
        /// A dynamic value means the password is already chosen, so no prompt is reported.
        /// Otherwise, any of the three prompt flags on the constructor's entry counts.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.CredentialDynamicValue))
                return false;

            return
                credentialsConnection.PromptForPassword
                || credentialsConnection.PassPortalPromptForOrganizationPassphrase
                || credentialsConnection.PassPortalPromptWithPasswordList;
        }

        public override void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            var dynamicValue = GetCredentialDynamicValue(owner, destination);

            if (owner == null || credentialConnection == null || string.IsNullOrEmpty(dynamicValue))
                return;

            // The value must hold exactly six pipe-separated parts: password ID, user name,
            // description, client ID, client name and credential name. For example, 12|admin|Web
            // server|7|ClientA|Main gives PassPortalPasswordID 12 and PassPortalPasswordClientID
            // 7.
            var items = dynamicValue.Split(new char[] { '|' });

            if (items.Count() != 6)
                return;

            int passwordId;
            var passwordUserName = items[1];
            var passwordDescription = items[2];
            int criteriaId;
            var passwordClientName = items[4];
            var passwordCredentialName = items[5];

            // Both numeric parts are parsed before anything is written, so a bad ID leaves the
            // entry unchanged.
            if (!int.TryParse(items[0], out passwordId))
                return;

            if (!int.TryParse(items[3], out criteriaId))
                return;

            credentialConnection.PassPortalPasswordID = passwordId;
            credentialConnection.PassPortalPasswordUserName = passwordUserName;
            credentialConnection.PassPortalPasswordDescription = passwordDescription;
            credentialConnection.PassPortalPasswordClientID = criteriaId;
            credentialConnection.PassPortalPasswordClientName = passwordClientName;
            credentialConnection.PassPortalPasswordCredentialName = passwordCredentialName;
            // Clearing the list prompt flag also removes it from the conditions that
            // HasPromptForCredentials checks.
            credentialConnection.PromptForCredential = false;
            credentialConnection.PassPortalPromptWithPasswordList = false;
        }
    }
}

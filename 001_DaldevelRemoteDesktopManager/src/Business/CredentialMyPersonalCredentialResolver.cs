/*
 * Resolves credentials from the user's personal credentials entry, which TemplateService creates.
 * Data-entry kinds are handled by ResolveDataEntry, and other kinds are resolved through
 * CredentialTypeService. When the entry keeps credentials in memory, the values come from
 * InMemoryPasswordManager, which is set up from the resolved username and domain if nothing is
 * stored yet. Otherwise the resolved values are copied directly.
 */
#region

using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

#endregion

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialMyPersonalCredentialResolver : CredentialResolver
    {
        public CredentialMyPersonalCredentialResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.Authentify)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            Connection clone = Kernel.TemplateService.CreateMyPersonalCredentials(true);

            // No personal entry counts as success with nothing set.
            if (clone == null)
                return true;

            if (clone.ConnectionType == ConnectionType.DataEntry)
            {
                return ResolveDataEntry(clone);
            }

            // Resolved before the in-memory check so its username and domain can seed a new
            // in-memory credential. The result may be null, hence the null-conditional reads
            // below.
            var toBaseCred = Kernel.CredentialTypeService.ResolveCredentials(clone, owner, destination, CredentialResolveMode);
            if (clone.Credentials.KeepMyPersonalCredentialInMemory)
            {
                // In None mode the in-memory path refuses to resolve rather than set anything up.
                if (this.CredentialResolveMode == CredentialResolveMode.None)
                {
                    return false;
                }

                // Stored under the fixed personal-credential ID; an existing value is used as it
                // is, and only a missing one triggers setup.
                var personalinmemory = InMemoryPasswordManager.GetInMemoryCredential(Constants.MyPersonalCredentialConnectionInternalID);

                if (personalinmemory == null)
                {
                    personalinmemory = InMemoryPasswordManager.SetupInMemoryCredential(toBaseCred?.UserName, toBaseCred?.Domain);
                    if (personalinmemory == null)
                    {
                        return false;
                    }
                }

                UserName = personalinmemory.InMemoryUsername;
                Domain = personalinmemory.InMemoryDomain;
                // The stored password is a secure string and is turned back into plain text for
                // Password.
                Password = personalinmemory.InMemoryPassword.FromSecureString();
                return true;
            }

            if (toBaseCred == null)
            {
                return false;
            }
            UserName = toBaseCred.UserName;
            Domain = toBaseCred.Domain;
            Password = toBaseCred.Password;
            return true;
        }

        /// <summary>
        /// No personal entry means a prompt is reported; otherwise the entry's host prompt setting
        /// decides.
        /// </summary>
        public override bool HasPromptForCredentials(Connection connection)
        {
            var clone = Kernel.TemplateService.CreateMyPersonalCredentials(true);

            if (clone == null) return true;

            return Kernel.ConnectionTypeService.GetHostHasPromptForCredentials(clone);
        }
    }
}

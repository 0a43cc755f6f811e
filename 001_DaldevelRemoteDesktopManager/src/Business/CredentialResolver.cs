/*
 * Base type for the credential resolvers. A resolver is built around a CredentialsConnection and a
 * resolve mode; its Execute fills UserName, Domain and Password, and ToCredentialInfo copies them
 * out. The default Execute takes the values stored on the credential connection and asks the user
 * only when PromptForPassword is set and the destination is not Embedded. Subclasses override
 * Execute, HasPromptForCredentials and InjectDynamicValue. They use the protected helpers to read
 * a destination's dynamic value, copy a data entry's credentials, and show messages that Silent
 * mode suppresses.
 */
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Newtonsoft.Json;
using RemoteDesktopManager.AddOn;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialResolver
    {
        /// <summary>
        /// The password is held as a SecureString; the Password property converts to and from text
        /// on each get and set.
        /// </summary>
        private SecureString password;

        /// <summary>
        /// All three permission flags start true, and the default mode is Prompt.
        /// </summary>
        public CredentialResolver(CredentialsConnection credentialsConnection, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Prompt)
        {
            this.credentialsConnection = credentialsConnection;
            this.CredentialResolveMode = credentialResolveMode;

            this.CanUseInsecure = true;
            this.CanViewPassword = true;
            this.CanUsePassword = true;
        }

        public bool CanUseInsecure { get; set; }

        public bool CanUsePassword { get; set; }

        public bool CanViewPassword { get; set; }

        /// <summary>
        /// Subclasses check this before showing a dialog: most of them ask only in Prompt mode, and
        /// the message helpers stay quiet in Silent mode.
        /// </summary>
        public CredentialResolveMode CredentialResolveMode { get; set; }

        /// <summary>
        /// The credential connection given at construction. The HasPromptForCredentials overrides
        /// read their prompt flags from it, while Execute and InjectDynamicValue work on the
        /// instance passed as an argument.
        /// </summary>
        public CredentialsConnection credentialsConnection { get; protected set; }

        public DataPrivateKey DataPrivateKey { get; set; }

        public string Description { get; protected set; }
        public string Domain { get; protected set; }

        public string Password
        {
            get => StringUtils.FromSecureString(this.password);
            protected set => this.password = StringUtils.ToSecureString(value);
        }

        public string UserName { get; protected set; }

        public virtual bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // The user name and domain are copied from the credential connection first, so the
            // login dialog opens with them filled in.
            UserName = credentialConnection.UserName;
            Domain = credentialConnection.Domain;

            bool ret = false;

            // An Embedded destination never prompts and takes the stored password. Any other
            // destination prompts when PromptForPassword is set, and cancelling returns false.
            if (credentialConnection.PromptForPassword && destination != CredentialRepositoryDestination.Embedded)
            {
                IUserLoginResult result = Kernel.UIService.ShowUserLogin(this.UserName, this.Domain, string.Empty);
                if (result.Cancel)
                {
                    return false;
                }
                this.UserName = result.UserName;
                this.Domain = result.Domain;
                this.Password = result.Password;
                ret = true;
            }
            else
            {
                this.Password = credentialConnection.Password;
                ret = true;
            }

            return ret;
        }

        public virtual bool HasPromptForCredentials(Connection connection)
        {
            return false;
        }

        /// <summary>
        /// Does nothing here; the overrides copy a dynamic value into provider-specific fields of
        /// the credential connection.
        /// </summary>
        public virtual void InjectDynamicValue(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
        }

        /// <summary>
        /// Password passes through the SecureString conversion on its way out.
        /// </summary>
        public CredentialInfo ToCredentialInfo()
        {
            return new CredentialInfo()
            {
                UserName = this.UserName,
                Password = Password,
                Domain = this.Domain,
                Description = this.Description,
            };
        }

        /// <summary>
        /// Picks the dynamic value that belongs to the destination: the connection's own, its VPN's
        /// or its data entry's. A null owner or any other destination yields an empty string, which
        /// the InjectDynamicValue overrides treat as nothing to inject.
        /// </summary>
        protected static string GetCredentialDynamicValue(Connection owner, CredentialRepositoryDestination destination)
        {
            if (owner == null)
            {
                return string.Empty;
            }

            switch (destination)
            {
                case CredentialRepositoryDestination.LocalConnection: return owner.CredentialDynamicValue;
                case CredentialRepositoryDestination.VPN: return owner.VPN.CredentialDynamicValue;
                case CredentialRepositoryDestination.LocalDataEntry: return owner.DataEntry.CredentialDynamicValue;
            }

            return string.Empty;
        }

        /// <summary>
        /// Copies the data entry's credentials only when the entry has the DataEntry type.
        /// Otherwise it returns false and leaves the current values.
        /// </summary>
        protected bool ResolveDataEntry(Connection defaultCredentials)
        {
            if (!defaultCredentials.DataEntry.HasType(DataEntryConnectionType.DataEntry))
            {
                return false;
            }

            this.UserName = defaultCredentials.DataEntry.UserName;
            this.Domain = defaultCredentials.DataEntry.Domain;
            this.Password = defaultCredentials.DataEntry.Password;

            return true;
        }

        /// <summary>
        /// Each of these three helpers returns without showing anything in Silent mode; every other
        /// mode, Default included, shows the message.
        /// </summary>
        protected void ShowErrorMessage(string message)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Silent)
            {
                return;
            }

            Kernel.UIService.ShowErrorMessage(message, false);
        }

        protected void ShowMessage(string message)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Silent)
            {
                return;
            }

            Kernel.UIService.ShowMessage(message);
        }

        protected void ShowWarningMessage(string message)
        {
            if (this.CredentialResolveMode == CredentialResolveMode.Silent)
            {
                return;
            }

            Kernel.UIService.ShowWarningMessage(message, false);
        }
    }
}

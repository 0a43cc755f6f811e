/*
 * Edits the Remote Desktop gateway sign-in of a connection on a clone, which the caller reads back
 * through Connection. LoadSettings fills the repository combo with a prompt entry followed by the
 * credentials and credential data entries listed by ConnectionManager. It then chooses a storage
 * mode from the stored values: a credential ID gives the repository mode, no password gives the
 * local computer mode, and a stored password gives the database mode. The private storePassword
 * field records that mode through three bool properties. Save copies the user name, domain and
 * password back into the clone.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Client.Helpers;
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager;
using Gtk;
using Client.Interfaces;

namespace Client.Windows
{
    public class GatewayCredentialsWindow : BaseModalDialog
    {
#pragma warning disable 0649, 0169
        [Builder.Object] private readonly Button btnClear;
        [Builder.Object] private readonly Button btnSave;
        [Builder.Object] private readonly ComboBox cbRepository;
        [Builder.Object] private readonly Entry txtUserName;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtDatabase;
        [Builder.Object] private readonly Entry txtLocalComputer;
        [Builder.Object] private readonly RadioButton rbRepository;
        [Builder.Object] private readonly RadioButton rbDatabase;
        [Builder.Object] private readonly RadioButton rbLocalComputer;

#pragma warning restore 0649

        public GatewayCredentialsWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.GatewayCredentialsWindow")) { }

        private GatewayCredentialsWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("GatewayCredentialsWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // The dialog edits this clone rather than the connection it was given.
            Connection = connection.Clone(true, true);

            // The gateway host name is the target under which SavePassword stores a password; when
            // it is empty, SavePassword does nothing.
            this.credentialTarget = this.Connection.RDP.GatewayHostname;
            this.canClearPassword = false;
            this.canSavePassword = false;

            // LoadSettings must run after Autoconnect, because it writes to the bound widgets.
            this.LoadSettings();
        }

        public Connection Connection { get; }
        /// <summary>
        /// Reads true when the mode is Credential. Assigning switches the mode to Credential if it
        /// is not already, whatever the value; a value of true also blanks the gateway password.
        /// </summary>
        private bool StorePasswordCredential
        {
            get { return this.storePassword == StorePassword.Credential; }
            set
            {
                if (this.storePassword != StorePassword.Credential)
                {
                    this.storePassword = StorePassword.Credential;
                    if (value)
                    {
                        this.Connection.RDP.GatewayPassword = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern for LocalMachine, but switching with true clears both the stored password
        /// and the credential ID.
        /// </summary>
        private bool StorePasswordLocalMachine
        {
            get { return this.storePassword == StorePassword.LocalMachine; }
            set
            {
                if (this.storePassword != StorePassword.LocalMachine)
                {
                    this.storePassword = StorePassword.LocalMachine;
                    if (value)
                    {
                        this.Connection.RDP.GatewayPassword = string.Empty;
                        this.Connection.RDP.GatewayCredentialConnectionID = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Switching to Database keeps the stored password, since that mode uses it.
        /// </summary>
        private bool StorePasswordDatabase
        {
            get { return this.storePassword == StorePassword.Database; }
            set
            {
                if ((this.storePassword != StorePassword.Database))
                {
                    this.storePassword = StorePassword.Database;
                }
            }
        }

        private void LoadSettings()
        {
            // The prompt entry has the empty Guid as its ID and a localized name between dashes;
            // it is first in the list, ahead of the real credentials.
            var prompt = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential);
            prompt.ID = Guid.Empty;
            prompt.Name = $"--- {LocalizationManager.Source.GetTranslationWithNull(nameof(Resources.lblPromptOnConnection), LocalizationManager.UICulture)} ---";
            this.availableCredentials.Add(prompt);
            foreach (var credential in ConnectionManager.CredentialsAndCredentialDataEntries)
            {
                this.availableCredentials.Add(credential);
            }

            // The default test compares ID text with the stored credential ID, ignoring case,
            // because Guid.ToString gives lowercase text and the stored string may use another
            // case.
            this.Populate(this.cbRepository, this.availableCredentials.ToArray(), value => string.Equals(value.ID.ToString(), this.Connection.RDP.GatewayCredentialConnectionID, StringComparison.OrdinalIgnoreCase), value => value == prompt);

            if (!string.IsNullOrEmpty(this.Connection.RDP.GatewayCredentialConnectionID))
            {
                var gatewayCredentials = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential);
                // new Guid throws FormatException if the stored ID is not a GUID string. This
                // instance carries only that ID and serves as the key for Contains, so the match
                // rests on how Connection defines equality.
                gatewayCredentials.ID = new Guid(this.Connection.RDP.GatewayCredentialConnectionID);
                if (this.availableCredentials.Contains(gatewayCredentials))
                {
                    this.rbRepository.Active = true;
                    this.StorePasswordCredential = true;
                }
                else
                {
                    // When the stored credential is not found, the user is told, and the dialog
                    // falls back to the local computer mode, which clears the ID through
                    // StorePasswordLocalMachine.
                    UIService.ShowValidationMessage(MsgResources.UnableToFindTheCredentialsSessionForTheGatewayThisSettingWillBeLost);
                    this.rbLocalComputer.Active = true;
                    this.StorePasswordLocalMachine = true;
                }
            }
            else if (string.IsNullOrEmpty(this.Connection.RDP.GatewayPassword))
            {
                this.rbLocalComputer.Active = true;
                this.StorePasswordLocalMachine = true;
            }
            else
            {
                this.rbDatabase.Active = true;
                this.StorePasswordDatabase = true;
            }

            this.txtDatabase.Sensitive = this.rbDatabase.Active = true;

            this.txtUserName.Text = this.Connection.RDP.GatewayUserName;
            this.txtDomain.Text = this.Connection.RDP.GatewayDomain;
            this.txtDatabase.Text = this.Connection.RDP.GatewayPassword;
        }

        /// <summary>
        /// Appends each value with its localized text to the combo's ListStore and activates the
        /// row for the prompt and for the default. The default is tested after the prompt, so a
        /// found default replaces the prompt, which is first in the list. If the model is not a
        /// ListStore, no rows are appended and TreeIter.Zero is used.
        /// </summary>
        private void Populate<T>(ComboBox comboBox, T[] list, Predicate<T> isDefault, Predicate<T> isPrompt)
        {
            ListStore store = comboBox.Model as ListStore;

            EnumHelper.EachLocalizedValuesFromList(list, (value, text) =>
                {
                    var iter = store?.AppendValues(text, value) ?? TreeIter.Zero;

                    if (isPrompt(value))
                    {
                        comboBox.SetActiveIter(iter);
                    }

                    if (isDefault(value))
                    {
                        comboBox.SetActiveIter(iter);
                    }
                });
        }

        public void Cancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void ClearPassword(object sender, EventArgs args)
        {
        }

        public void Save(object sender, EventArgs args)
        {
            this.Connection.RDP.GatewayDomain = this.txtDomain.Text;
            this.Connection.RDP.GatewayUserName = this.txtUserName.Text;
            // The typed password is kept only in database mode; in the other modes the stored
            // password is blanked.
            this.Connection.RDP.GatewayPassword = this.rbDatabase.Active ? this.txtDatabase.Text : string.Empty;

            this.Respond(ResponseType.Apply);
            this.Hide();
        }

        private void RadioGroupChanged(object sender, EventArgs args)
        {
            if (this.rbLocalComputer.Active || this.rbRepository.Active)
            {
                this.rbDatabase.Active = true;
            }

            this.btnClear.Sensitive = this.rbLocalComputer.Active;
            this.btnSave.Sensitive = this.rbLocalComputer.Active;
        }

        private void SavePassword(object sender, EventArgs args)
        {
            // Without a gateway host name there is no target to store the password under.
            if (string.IsNullOrEmpty(this.credentialTarget))
            {
                return;
            }

            // The data source settings can turn off local password storage; then nothing is
            // stored.
            if (ConnectionManager.DataSourceSettings.DisableLocalPassword)
            {
                return;
            }

            this.SetPassword(this.Connection.RDP.GatewayUserName, this.credentialTarget);
        }

        #region Variables

        /// <summary>
        /// Holds the prompt entry first and then the repository credentials, in the order they
        /// appear in the combo.
        /// </summary>
        private readonly List<Connection> availableCredentials = new List<Connection>();
        private readonly string credentialTarget;
        private bool canClearPassword;
        private bool canSavePassword;
        /// <summary>
        /// Current storage mode; it starts as Database, the enum's zero value, until LoadSettings
        /// sets another.
        /// </summary>
        private StorePassword storePassword;

        #endregion

        #region Enums

        private enum StorePassword
        {
            Database,
            LocalMachine,
            Credential
        }

        #endregion
        private void SetPassword(string userName, string targetName) {}
    }
}

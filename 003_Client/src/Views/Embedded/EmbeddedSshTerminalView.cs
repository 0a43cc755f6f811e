/*
 * Hosts an SshTerminal in an embedded session view and handles its lifecycle events. Setup
 * configures the terminal from the connection, prepares the optional session log file and
 * subscribes to the terminal's events. OnConnect runs the connect on the base class's async path,
 * and OnConnectCompleted checks its result. The Connected handler sends after-connect macros and
 * the command line, and the Disconnected handler chooses between reconnecting, closing the tab or
 * staying open. UnregisterCallbacks removes every subscription Setup made, and password and
 * host-key prompts are answered on the main thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Client.Views.Embedded
{
    public class EmbeddedSshTerminalView : BaseEmbeddedView
    {
        private readonly SshTerminal terminal = new SshTerminal();
        /// <summary>
        /// Result of terminal.Connect, read by OnConnectCompleted.
        /// </summary>
        private bool connected;
        /// <summary>
        /// True from OnConnect until the Connected or Disconnected handler runs; Disconnect uses it
        /// to unhook handlers when the connect never finished.
        /// </summary>
        private bool connecting;
        /// <summary>
        /// Once set, a later Disconnected event never closes the tab automatically.
        /// </summary>
        private bool disconnecting;
        private string logFile;
        /// <summary>
        /// Cleared when the user cancels the overwrite prompt; SshTerminalLog writes only while it
        /// is set.
        /// </summary>
        private bool loggingEnabled;
        private bool logPrintOutput;
        /// <summary>
        /// Makes the Disconnected handler connect again instead of unhooking handlers or closing;
        /// that handler clears it at its end.
        /// </summary>
        private bool reconnecting;

        public EmbeddedSshTerminalView(EmbeddedConnectionResult result) : base(result)
        {
        }

        protected override bool UseAsyncConnect
        {
            get { return true; }
        }

        private bool AlwaysAcceptFingerprint { get; set; }

        public override void Disconnect()
        {
            base.Disconnect();
            this.disconnecting = true;
            this.terminal.Disconnect();

            // If the connect never completed, the handlers are removed here as well.
            if (this.connecting)
            {
                this.UnregisterCallbacks();
            }
        }

        public override void Reconnect()
        {
            // The flag must be set before the terminal drops, so that the resulting Disconnected
            // event calls Connect instead of closing the tab.
            this.reconnecting = true;
            base.Reconnect();

            this.terminal.Disconnect();
        }

        public override bool Setup(Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode mode)
        {
            base.Setup(connection, mode);

            //Set TerminalControl Properties
            EmbeddedSshTerminalConnector.SetTerminal(this.terminal, this.ConnectionResult.Connection);
            // Read once here; the host-key handler uses this copy.
            this.AlwaysAcceptFingerprint = connection.Terminal.AlwaysAcceptFingerprint;

            //Init log
            SessionLogsManager.DeleteLogFile(connection);
            // The previous session log is removed first, and then the log file for this session is
            // prepared.
            if (connection.Terminal.EnableLogging)
            {
                this.loggingEnabled = true;
                this.logPrintOutput = false;
                this.logFile = connection.Terminal.LogPath;
                bool shouldOverwrite = true;

                // Only text logs have an overwrite choice; for other modes shouldOverwrite stays
                // true, and an existing file is deleted.
                if (connection.Terminal.LogMode == Daldevel.RemoteDesktopManager.TerminalLogMode.Text)
                {
                    this.logPrintOutput = true;
                    this.terminal.TerminalControl.PrintOutput = true;

                    Daldevel.RemoteDesktopManager.TerminalLogOverwriteMode overwriteMode = connection.Terminal.LogOverwriteMode;
                    // Default defers to the global terminal option. For example, a connection set
                    // to Default with the global option set to Append keeps the old file and
                    // appends to it.
                    if (overwriteMode == Daldevel.RemoteDesktopManager.TerminalLogOverwriteMode.Default)
                    {
                        overwriteMode = OptionManager.Options.Terminal.LogOverwriteMode;
                    }

                    if (overwriteMode == Daldevel.RemoteDesktopManager.TerminalLogOverwriteMode.Prompt)
                    {
                        DialogResult answer = UIService.ShowYesNoCancelMessage(null,
                                              MsgResources.TheLogFileAlreadyExistsWhatDoYouWantToDo,
                                              MsgResources.OverwriteTheExistingFile,
                                              MsgResources.AppendToTheExistingFile, MsgResources.Cancel, null);
                        // Yes overwrites, No appends, and Cancel disables logging; Cancel also
                        // leaves shouldOverwrite false, so the existing file is kept.
                        shouldOverwrite = answer == DialogResult.Yes;
                        // Cancel turns the log off for this session.
                        this.loggingEnabled = answer != DialogResult.Cancel;
                    }
                    else if (overwriteMode == Daldevel.RemoteDesktopManager.TerminalLogOverwriteMode.Append)
                    {
                        shouldOverwrite = false;
                    }
                }

                //UserAnswered to overwrite, doesn't exist or hasnt been "convert to text" delete
                if (shouldOverwrite && File.Exists(connection.Terminal.LogPath))
                {
                    File.Delete(connection.Terminal.LogPath);
                }
            }

            //Connect and Authenticate event
            this.terminal.Connected += this.SshTerminalConnected;
            // Each handler added here has a matching removal in UnregisterCallbacks; they stay
            // hooked across a reconnect.
            this.terminal.Disconnected += this.SshTerminalDisconnected;
            
            this.terminal.SshServerAuthentication += this.SshTerminalServerMismatch;
            this.terminal.Log += this.SshTerminalLog;
            this.terminal.NeedPassword += this.SshTerminalNeedPassword;

            //Add Syntax coloring
            NativeSshManager.SetSyntaxColoring(this.terminal.TerminalControl);

            return true;
        }

        protected override void OnConnect()
        {
            this.connecting = true;
            // connecting is set before the call, so a Disconnect during the attempt knows to
            // unhook the handlers itself.
            this.connected = terminal.Connect();
        }

        protected override bool OnConnectCompleted()
        {
            if (!this.connected)
            {
                return false;
            }

            this.RefreshSize();
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();
            this.Add(this.terminal);
            this.ShowAll();
        }

        /// <summary>
        /// Appends one timestamped entry to the log file, creating its folder and the file when
        /// missing. A null or empty path, or one without a folder part such as a bare file name,
        /// writes nothing. No newline is added, so entries run together as the terminal sends them.
        /// Any I/O error is logged rather than thrown, so logging never interrupts the session.
        /// </summary>
        private void SendLogToPath(string logPath, string message, LogType type)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }

            String directory = System.IO.Path.GetDirectoryName(logPath);
            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            try
            {

                //Make sure folder exist
                if (!System.IO.Directory.Exists(directory))
                {
                    System.IO.Directory.CreateDirectory(directory);
                    // Rechecks after creating the folder, so a path that still does not exist ends
                    // quietly.
                    if (!System.IO.Directory.Exists(directory))
                    {
                        return;
                    }
                }

                //Make sure file exist
                if (!System.IO.File.Exists(logPath))
                {
                    // Create returns an open stream, which is closed at once so that AppendText
                    // can open the file.
                    System.IO.File.Create(logPath).Close();
                    if (!System.IO.File.Exists(logPath))
                    {
                        return;
                    }
                }

                //Write inside
                using (var writer = System.IO.File.AppendText(logPath))
                {
                    // The timestamp is local time in the current culture's short date and long
                    // time formats.
                    var textToWrite = "[" + System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToLongTimeString() + "] " + message;
                    writer.Write(textToWrite);
                    writer.Close();
                }
            }
            catch (Exception exception)
            {
                LogManager.LogError(exception);
            }
        }

        private void SshTerminalConnected(object sender, EventArgs args)
        {
            if (this.Connection == null)
            {
                return;
            }

            //Clean file created if needed
            if (!string.IsNullOrEmpty(this.Connection.Terminal.PrivateKeyData) && System.IO.File.Exists(this.Connection.Terminal.PrivateKeyFileName))
            {
                // When the key came as inline data, the file at PrivateKeyFileName is deleted once
                // the session is up.
                System.IO.File.Delete(this.Connection.Terminal.PrivateKeyFileName);
            }

            // Telnet with SubMode 0 sends its commands through the PuTTY descriptor and skips the
            // macros below.
            if (this.Connection.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.Telnet && this.Connection.SubMode == 0)
            {
                PuttyConnectionTypeDescriptor.SendCommands(this.Connection);
            }
            else if (this.Connection.Terminal != null && !this.Connection.Terminal.AfterConnectMacros.IsNullOrEmpty())
            {
                foreach (string macro in this.Connection.Terminal.AfterConnectMacros)
                {
                    string macroToSend = macro;
                    if (this.Connection.Terminal.AfterConnectMacroEnterAfterCommand)
                    {
                        macroToSend += "{ENTER}";
                    }

                    // Each macro is sent, and then the same delay is waited before the next one,
                    // so the macros arrive in order.
                    SendKeyService.Send(macroToSend, 200, this.Connection.Terminal.AfterConnectMacroDelay, this.Connection, this.Connection.AllowPasswordVariable);
                    UIService.Sleep(this.Connection.Terminal.AfterConnectMacroDelay);
                }
            }

            // The command line is sent last in every case, followed by Enter.
            if (!string.IsNullOrEmpty(this.Connection.CommandLine))
            {
                SendKeyService.Send(this.Connection.CommandLine + "{ENTER}", 200, 200, this.Connection, this.Connection.AllowPasswordVariable);
            }

            // Cleared here so a later Disconnect leaves the unhooking to the Disconnected handler.
            connecting = false;
        }

        private void SshTerminalDisconnected(object sender, EventArgs args)
        {
            // All work is marshalled to the UI thread, where the dialogs and the closing happen.
            UIService.Invoke(() =>
            {
                if (!this.reconnecting)
                {
                    this.UnregisterCallbacks();
                }

                this.connecting = false;
                // Success and the internal-error code end without a dialog; any other reason shows
                // its name and numeric value.
                if (this.terminal.DisconnectionReason != CompletionCode.Success && this.terminal.DisconnectionReason != CompletionCode.KLIB_ERR_INTERNAL_ERROR)
                {
                    UIService.ShowErrorMessage(UIResources.lblDisconnected,
                        $"Error: {this.terminal.DisconnectionReason}\nCode: {(int)this.terminal.DisconnectionReason}");
                }

                if (this.reconnecting)
                {
                    this.Connect();
                }
                else if (this.Connection.Terminal.CloseOnDisconnect || OptionManager.Options.AutoCloseTabOnDisconnect)
                {
                    // A disconnect the user asked for keeps the tab open even when closing on
                    // disconnect is enabled.
                    if (!this.disconnecting)
                    {
                        this.LateClose();
                    }
                }

                // Reset after use, so each Reconnect call turns only one disconnect into a new
                // connect.
                this.reconnecting = false;
            });
        }

        private void SshTerminalLog(object sender, LogType type, string message)
        {
            // Writes only once the view has a connection with terminal settings, and only while
            // logging remains on after Setup.
            if (this.Connection?.Terminal == null)
            {
                return;
            }

            if (this.loggingEnabled)
            {
                this.SendLogToPath(logFile, message, type);
            }
        }

        private SecretString SshTerminalNeedPassword(object sender)
        {
            // The prompt runs on the main thread; an empty answer returns null instead of a
            // password.
            return ThreadManager.InvokeAndReturn(() =>
                {
                    string password = UIService.ShowLoginPassword();

                    if (!string.IsNullOrEmpty(password))
                    {
                        return password.ToSecretString();
                    }
                    return null;
                }, false);
        }

        private SshServerAuthenticationResponse SshTerminalServerMismatch(object sender, SshServerAuthenticationCode code, string fingerprint)
        {
            // The per-connection setting skips the prompt and continues for any authentication
            // code.
            if (this.AlwaysAcceptFingerprint)
            {
                return SshServerAuthenticationResponse.IgnoreAndContinue;
            }

            // An unknown or changed host key goes on only when the user trusts its fingerprint.
            return ThreadManager.InvokeAndReturn(() => UIManager.ShowConfirmationMessage(string.Format(MsgResources.TheHostKeyOfXIsUnknownOrHasChangedY, this.Connection.Host, fingerprint)), false)
                ? SshServerAuthenticationResponse.IgnoreAndContinue
                : SshServerAuthenticationResponse.Abort;
        }

        private void UnregisterCallbacks()
        {
            // Must mirror the subscriptions in Setup; a handler left out here would keep reacting
            // after the view is done.
            this.terminal.Connected -= this.SshTerminalConnected;
            this.terminal.Disconnected -= this.SshTerminalDisconnected;
            
            this.terminal.SshServerAuthentication -= this.SshTerminalServerMismatch;
            this.terminal.Log -= this.SshTerminalLog;
            this.terminal.NeedPassword -= this.SshTerminalNeedPassword;
        }
    }
}

/*
 * Embeds an RDPControl in a session view and adds two kinds of automatic reconnection to the base
 * connect flow. Resizing the view restarts a 500 ms timer whose tick performs a smart reconnect so
 * the remote desktop can follow the new size; CanSmartReconnect gates this. Certain disconnect
 * error codes instead start an auto-reconnect timer that retries while the control has attempts
 * left, alongside a 60 s timer that resets the attempt count. Reconnect guards against re-entry
 * and only closes the client, with its optional log-off, when neither kind of automatic reconnect
 * is in progress.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using Client.Enums;
using Client.Interfaces;
using Client.Models;
using Client.Views.Controls.Sessions;
using Daldevel.NativeSessions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using Timer = System.Timers.Timer;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Views.Embedded
{
    public class EmbeddedRDPView : BaseEmbeddedView
    {
        private RDPControl control;
        /// <summary>
        /// Drives repeated auto-reconnect attempts after a recoverable disconnect; it is restarted
        /// after each failed try.
        /// </summary>
        private readonly Timer autoReconnectTimer;
        /// <summary>
        /// Resets the control's reconnect attempt count every minute once an auto reconnect has
        /// started.
        /// </summary>
        private readonly Timer reconnectAttemptCountResetTimer;
        private readonly Timer smartReconnectTimer;
        /// <summary>
        /// Nonzero until OnConnect stores the control's result; zero means success both here and in
        /// AutoReconnectTimerElapsed.
        /// </summary>
        private int status = -1;

        public EmbeddedRDPView(EmbeddedConnectionResult result) : base(result)
        {
            // Acts as a debounce: Resize restarts it, so a burst of resizes yields one reconnect
            // 500 ms after the last one.
            this.smartReconnectTimer = new Timer(500) { Enabled = false };

            // The timers tick on pool threads; the reconnects run on the main thread.
            this.smartReconnectTimer.Elapsed += (sender, args) => ThreadManager.Invoke(() => this.OnResizeTimer(sender, args));

            this.autoReconnectTimer = new Timer(500) { Enabled = false };

            this.autoReconnectTimer.Elapsed += (sender, args) => ThreadManager.Invoke(() => this.AutoReconnectTimerElapsed(sender, args));

            this.reconnectAttemptCountResetTimer = new Timer(60000) { Enabled = false };
            // Unlike the other two timers, this handler is not passed through
            // ThreadManager.Invoke; it runs on the timer's thread.
            this.reconnectAttemptCountResetTimer.Elapsed += ReconnectAttemptCountResetTimerElapsed;
        }

        public override bool CanLiveDisplay
        {
            get { return true; }
        }

        public ErrorCodeReceived ErrorCodeReceived { get; set; }

        public override bool IsConnected => this.control?.IsConnected == true;

        protected override bool UseAsyncConnect
        {
            get { return true; }
        }

        /// <summary>
        /// Gate for Resize: false while connecting or detached, so size changes then do not arm the
        /// smart-reconnect timer.
        /// </summary>
        private bool CanSmartReconnect { get; set; }

        /// <summary>
        /// Set for the length of a Reconnect call so a second call arriving meanwhile returns at
        /// once.
        /// </summary>
        private bool Reconnecting { get; set; }

        public override void Attach()
        {
            this.control.SessionView.SwitchDisplayStyle(this.DisplayStyle);
            this.control.ResetSessionViewSize();
            this.control.SizeAllocate(new Gdk.Rectangle(0, 0, this.Allocation.Width, this.Allocation.Height));
            this.Add(control);
            this.IsDetached = false;
            this.RefreshSize();

            // Re-enables smart reconnect after a detach. If the control reports that the new
            // allocation needs a reconnect, it runs now rather than waiting for a resize. The
            // event argument becomes null through the as conversion, and OnResizeTimer does not
            // use it.
            this.CanSmartReconnect = true;
            if (this.control.SmartReconnectActivated && this.control.CheckForSmartReconnect(this.Allocation))
            {
                this.OnResizeTimer(this, new EventArgs() as ElapsedEventArgs);
            }
        }

        public override bool Connect()
        {
            return true;
        }

        public override Widget Detach()
        {
            // Disabled first so that resizes caused by the control leaving this view never trigger
            // a reconnect.
            this.CanSmartReconnect = false;
            this.control.SessionView.SetSize(-1, -1);
            this.control.SessionView.SwitchDisplayStyle(DisplayStyle.Scale);
            Remove(this.control);
            this.IsDetachRequested = false;
            this.IsDetached = true;
           
            return this.control;
        }

        public override void Disconnect()
        {
            base.Disconnect();
            // The timers stop before the client closes, so a pending tick cannot start a reconnect
            // on a session being torn down.
            this.autoReconnectTimer.Stop();
            this.reconnectAttemptCountResetTimer.Stop();
            this.CloseClient();
            this.control?.Disconnect();
        }

        public override ThumbnailInfo GetThumbnail(int width, int height)
        {
            if (this.IsDetached || this.IsDetachRequested)
            {
                return new ThumbnailInfo(this, true);
            }

            var result = this.control.GetThumbnail(width, height);
            return new ThumbnailInfo(this, result);
        }

        public override void LogOffMacro()
        {
            this.control.LogOffMacro();
        }

        public override void Reconnect()
        {
            if (this.Reconnecting)
            {
                return;
            }

            try
            {
                // During a smart or auto reconnect the client is left open, so CloseClient's
                // optional log-off only happens on a plain reconnect.
                if (!this.control.SmartReconnecting && !this.control.AttemptingToReconnect)
                {
                    this.CloseClient();
                }

                this.Reconnecting = true;
                base.Reconnect();
            }
            catch (Exception ex)
            {
                // Any failure ends the view: the error is logged, the user is told, and the view
                // closes, while the finally block still clears Reconnecting.
                LogService.LogError(ex);
                UIManager.ShowErrorMessage(MsgResources.UnableToReconnect);
                this.Close();
            }
            finally
            {
                this.Reconnecting = false;
            }
        }

        public override bool Setup(Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode mode)
        {
            this.control = new RDPControl();
            this.control.ErrorCodeReceived += DealWithError;

            var result = this.control.Setup(connection, mode);
            this.DisplayStyle = this.control.DisplayStyle;

            return result;
        }

        protected virtual void CloseClient()
        {
            // Native and COM exceptions during the log-off are swallowed, so the disconnect or
            // reconnect that called this goes on.
            try
            {
                // Log-off applies only to a connected session.
                if (!this.IsConnected)
                {
                    return;
                }
                // The connection's own setting wins, and the global option counts only when the
                // connection says UseGlobalSetting. For example, True logs off whatever the global
                // option is, while False never does.
                if ((OptionManager.Options.RDPLogOffWhenDisconnecting && Connection.RDP.RDPLogOffWhenDisconnecting == Daldevel.RemoteDesktopManager.DefaultBoolean.UseGlobalSetting)
                    || Connection.RDP.RDPLogOffWhenDisconnecting == Daldevel.RemoteDesktopManager.DefaultBoolean.True)
                {
                    LogOffManager.LogOffConnection(Connection, true, this);
                }
            }
            catch (AccessViolationException)
            {
            }
            catch (InvalidComObjectException)
            {
            }
            catch (COMException)
            {
            }
        }

        protected override void OnConnect()
        {
            this.status = this.control.Connect();
            // Smart reconnect stays off from the start of a connect until OnConnectCompleted turns
            // it back on.
            this.CanSmartReconnect = false;
        }

        protected override bool OnConnectCompleted()
        {
            if (this.status != 0)
            {
                return false;
            }

            // Smart reconnect is on during PerformAfterConnect. It is off while RefreshSize runs,
            // so a Resize raised then does not arm the timer, and on again once the connect has
            // succeeded.
            this.CanSmartReconnect = true;

            this.control.PerformAfterConnect();
            this.CanSmartReconnect = false;

            this.RefreshSize();

            this.CanSmartReconnect = true;
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();
            this.Add(this.control);
            this.ShowAll();
        }

        protected override void Resize(Rectangle newSize)
        {
            base.Resize(newSize);

            if (this.control.SmartReconnectActivated && this.CanSmartReconnect)
            {
                // Disabling and then enabling restarts the countdown from 500 ms rather than
                // letting an earlier tick fire.
                this.smartReconnectTimer.Enabled = false;
                this.smartReconnectTimer.Enabled = true;
            }
        }

        private void AutoReconnectTimerElapsed(object sender, ElapsedEventArgs e)
        {
            this.autoReconnectTimer.Stop();
            // With no attempts left, the timer stays stopped and nothing further is tried.
            if (this.control.AutoReconnectionAttemps > 0)
            {
                this.Reconnect();
                // status holds the result of the latest OnConnect. A nonzero value schedules
                // another try 500 ms later; zero ends the cycle by resetting the attempt count and
                // clearing the attempting flag.
                if (this.status != 0)
                {
                    this.autoReconnectTimer.Start();
                }
                else
                {
                    this.control.ResetReconnectAttemps();
                    this.control.AttemptingToReconnect = false;
                }
            }
        }

        private void DealWithError(int code)
        {
            // Errors that arrive when the session is not connected are ignored.
            if (!this.IsConnected)
            {
                return;
            }

            var autoReconnect = false;
            // The native text for the code is fetched up front, and most branches show or log it.
            var message = Marshal.PtrToStringAuto(NativeRDP.GetErrorInfoString(code));

            switch (code)
            {
                // These two codes start an auto reconnect when the control allows it, arming both
                // timers and skipping the close below; otherwise the native message is shown.
                case 0x00020006:
                case 0x1badb002:
                    if (this.control.AutoReconnectEnabled)
                    {
                        autoReconnect = true;
                        this.control.AttemptingToReconnect = true;
                        this.autoReconnectTimer.Start();
                        this.reconnectAttemptCountResetTimer.Start();
                    }
                    else
                    {
                        UIService.ShowSilentErrorMessage(message);
                    }

                    break;
                // These codes show the generic disconnected message instead of the native text.
                case 0x00000001:
                case 0x00000002:
                case 0x0000000b:
                case 0x0000000c:
                    UIService.ShowSilentErrorMessage(MsgResources.Disconnected);

                    break;
                case 0x00000005:
                    LogService.LogSilentError(message);
                    this.ShowEmbeddedError(message);
                    break;
                default:
                    LogService.LogSilentError(message);
                    this.ShowEmbeddedError(message);
                    break;
            }

            if (autoReconnect)
            {
                return;
            }

            // Any case that did not start an auto reconnect may close the tab after its message,
            // when the global option asks for it.
            if (OptionManager.Options.AutoCloseTabOnDisconnect)
            {
                this.LateClose();
            }
        }

        /// <summary>
        /// Stops the timer so each tick runs once. SmartReconnecting is set around Reconnect so
        /// that it skips CloseClient, and a tick arriving while one is in progress does nothing.
        /// </summary>
        private void OnResizeTimer(object sender, ElapsedEventArgs args)
        {
            this.smartReconnectTimer.Enabled = false;

            if (!this.control.SmartReconnecting)
            {
                this.control.SmartReconnecting = true;

                this.Reconnect();

                this.control.SmartReconnecting = false;
            }
        }

        private void ReconnectAttemptCountResetTimerElapsed(object sender, ElapsedEventArgs args)
        {
            // Only resets the count; the timer keeps running until Disconnect stops it.
            this.control.ResetReconnectAttemps();
        }
    }
}

using System;
using System.Threading;
using Client.Enums;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;

namespace Client.Views.Embedded
{
    /// <summary>
    /// A session in a tab of the main window; the view is the tab page. Its life: Setup, then
    /// Open (the tab, the opened list, the mark in the tree); the first show starts the connect,
    /// OnConnect (on a worker thread when UseAsyncConnect) and then OnConnectCompleted on the main
    /// thread, whose false answer shows an error in the tab unless the view has shown one; Close
    /// disconnects and takes it all back.
    /// </summary>
    public abstract class BaseEmbeddedView : Overlay, IFormConnectionContainer, IEmbeddedView
    {
        private readonly InfoBar errorBar = new InfoBar { MessageType = MessageType.Error, NoShowAll = true, Valign = Align.Start };
        private readonly Label lblError = new Label { Wrap = true, Xalign = 0 };
        private bool connected;
        private bool connecting;
        private bool connectStarted;
        private bool closed;
        private bool errorShown;
        private Exception connectError;
        private Gdk.Rectangle lastSize;
        private Pixbuf lastContent;

        protected BaseEmbeddedView(EmbeddedConnectionResult result)
        {
            this.ConnectionResult = result;
            ((Container)this.errorBar.ContentArea).Add(this.lblError);
            this.lblError.Show();
            this.AddOverlay(this.errorBar);
        }

        public EmbeddedConnectionResult ConnectionResult { get; }

        public Connection Connection => this.ConnectionResult.Connection;

        public IEmbeddedView EmbeddedView => this;

        /// <summary>
        /// Whether the session widget can be shown live in a thumbnail (Detach/Attach).
        /// </summary>
        public virtual bool CanLiveDisplay => false;

        /// <summary>
        /// By default: the last connect completed and the view was not disconnected since.
        /// </summary>
        public virtual bool IsConnected => this.connected;

        public DisplayStyle DisplayStyle { get; set; }

        public bool IsDetached { get; set; }

        public bool IsDetachRequested { get; set; }

        protected virtual bool UseAsyncConnect => false;

        public virtual bool Setup(Connection connection, OpenConnectionMode mode) => true;

        /// <summary>
        /// Adds the tab, registers the session in the opened list and marks the entry as open.
        /// </summary>
        public void Open()
        {
            EmbeddedViewManager.AddSessionTab(this, this.Connection);
            Kernel.OpenedConnectionService.Add(new OpenedConnection(this.Connection, this.Close), this.Connection);
            UIManager.FrmMain?.UpdateConnectedConnection(this.Connection.ID, this.Connection.GroupMain, null);
            ThumbnailManager.Opened(this);
        }

        /// <summary>
        /// Connects again; the first connect starts when the view is first shown.
        /// </summary>
        public virtual bool Connect()
        {
            this.StartConnect();
            return true;
        }

        public virtual void Disconnect()
        {
            this.connected = false;
        }

        /// <summary>
        /// Connects again unless the session is still up.
        /// </summary>
        public virtual void Reconnect()
        {
            if (!this.IsConnected)
            {
                this.StartConnect();
            }
        }

        public virtual void Attach()
        {
        }

        public virtual Widget Detach() => null;

        public virtual void LogOffMacro()
        {
        }

        /// <summary>
        /// The tab's content at thumbnail size, as last seen while the tab showed it.
        /// </summary>
        public virtual ThumbnailInfo GetThumbnail(int width, int height)
        {
            this.CaptureContent();
            Pixbuf content = this.lastContent;
            if (content == null)
            {
                return new ThumbnailInfo(this, (Pixbuf)null);
            }
            double scale = Math.Min((double)width / content.Width, (double)height / content.Height);
            return new ThumbnailInfo(this, content.ScaleSimple(Math.Max(1, (int)(content.Width * scale)), Math.Max(1, (int)(content.Height * scale)), InterpType.Bilinear));
        }

        /// <summary>
        /// Ends the session and takes back the tab, the opened-list entry and the mark in the tree.
        /// </summary>
        public void Close()
        {
            if (this.closed)
            {
                return;
            }
            this.closed = true;
            try
            {
                if (this.connecting)
                {
                    this.CancelConnect();
                }
                this.Disconnect();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }
            Kernel.OpenedConnectionService.Remove(this.Connection.ID);
            EmbeddedViewManager.RemoveSessionTab(this);
            ThumbnailManager.Closed(this);
            UIManager.FrmMain?.UpdateDisconnectedConnection(this.Connection.ID, this.Connection.GroupMain, null);
            EmbeddedViewManager.RefreshDashboard();
            this.Destroy();
        }

        /// <summary>
        /// Closes once the current event is handled, for handlers of the session's own events.
        /// </summary>
        public void LateClose()
        {
            GLib.Idle.Add(() =>
            {
                this.Close();
                return false;
            });
        }

        /// <summary>
        /// Shows the message over the session, at the top of the tab.
        /// </summary>
        public void ShowEmbeddedError(string message)
        {
            ThreadManager.Invoke(() =>
            {
                if (this.closed)
                {
                    return;
                }
                this.errorShown = true;
                this.lblError.Text = message ?? string.Empty;
                this.errorBar.Show();
            });
        }

        protected void RefreshSize()
        {
            this.QueueResize();
            this.Resize(this.Allocation);
        }

        protected virtual void CancelConnect()
        {
        }

        protected virtual void OnConnect()
        {
        }

        protected virtual bool OnConnectCompleted() => true;

        protected virtual void Resize(Gdk.Rectangle newSize)
        {
            this.lastSize = newSize;
        }

        protected override void OnShown()
        {
            base.OnShown();
            if (this.connectStarted)
            {
                return;
            }
            this.connectStarted = true;
            // The subclass adds its session widget after this; connect once it is in place.
            GLib.Idle.Add(() =>
            {
                this.StartConnect();
                return false;
            });
            // The content can be drawn only while the tab shows it: keep the last look for the
            // thumbnails.
            GLib.Timeout.Add(3000, () =>
            {
                this.CaptureContent();
                return !this.closed;
            });
        }

        protected override void OnSizeAllocated(Gdk.Rectangle allocation)
        {
            base.OnSizeAllocated(allocation);
            if (allocation.Width != this.lastSize.Width || allocation.Height != this.lastSize.Height)
            {
                this.Resize(allocation);
            }
        }

        private void CaptureContent()
        {
            Widget child = this.Child;
            if (this.closed || child == null || !child.IsMapped || child.AllocatedWidth <= 1 || child.AllocatedHeight <= 1)
            {
                return;
            }
            using (Cairo.ImageSurface surface = new Cairo.ImageSurface(Cairo.Format.Rgb24, child.AllocatedWidth, child.AllocatedHeight))
            {
                using (Cairo.Context context = new Cairo.Context(surface))
                {
                    child.Draw(context);
                }
                this.lastContent?.Dispose();
                this.lastContent = new Pixbuf(surface, 0, 0, surface.Width, surface.Height);
            }
        }

        private void StartConnect()
        {
            if (this.connecting || this.closed)
            {
                return;
            }
            this.connecting = true;
            this.errorShown = false;
            this.errorBar.Hide();
            if (!this.UseAsyncConnect)
            {
                this.RunConnect();
                this.CompleteConnect();
                return;
            }
            new Thread(() =>
            {
                this.RunConnect();
                ThreadManager.Invoke(this.CompleteConnect);
            }) { IsBackground = true, Name = "Connect " + this.Connection.Name }.Start();
        }

        private void RunConnect()
        {
            this.connectError = null;
            try
            {
                this.OnConnect();
            }
            catch (Exception ex)
            {
                this.connectError = ex;
            }
        }

        private void CompleteConnect()
        {
            this.connecting = false;
            if (this.closed)
            {
                return;
            }
            bool success = false;
            try
            {
                if (this.connectError != null)
                {
                    throw this.connectError;
                }
                success = this.OnConnectCompleted();
            }
            catch (Exception ex)
            {
                LogManager.LogError(ex);
            }
            this.connected = success;
            if (!success && !this.errorShown)
            {
                this.ShowEmbeddedError(string.Format(MsgResources.UnableToConnectToX, this.Connection.Name));
            }
        }
    }
}

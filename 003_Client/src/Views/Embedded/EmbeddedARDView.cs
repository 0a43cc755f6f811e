/*
 * Wraps an ARDControl as an embedded session view that connects asynchronously through the base
 * class. Setup creates the control. OnConnect runs the control's connect and stores its status,
 * and OnConnectCompleted finishes only when that status is zero. The control can be lent out as a
 * live thumbnail with Detach and taken back with Attach, which restores the display style saved at
 * Setup.
 */
using Client.Enums;
using Client.Interfaces;
using Client.Views.Controls.Sessions;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Embedded
{
    public class EmbeddedARDView : BaseEmbeddedView
    {
        private ARDControl control;
        /// <summary>
        /// Starts at a nonzero value, so OnConnectCompleted reports failure unless OnConnect has
        /// stored a zero result.
        /// </summary>
        private int status = int.MaxValue;

        public EmbeddedARDView(EmbeddedConnectionResult result) : base(result)
        {
        }

        public override bool CanLiveDisplay
        {
            get { return true; }
        }

        public override bool IsConnected => this.control?.IsConnected == true;

        protected override bool UseAsyncConnect
        {
            get { return true; }
        }

        /// <summary>
        /// Reapplies the stored display style and sizes the control to this view's current
        /// allocation before re-adding it, undoing what Detach changed.
        /// </summary>
        public override void Attach()
        {
            this.control.SessionView.SwitchDisplayStyle(this.DisplayStyle);
            this.control.ResetSessionViewSize();
            this.control.SizeAllocate(new Gdk.Rectangle(0, 0, this.Allocation.Width, this.Allocation.Height));
            this.Add(control);
            this.IsDetached = false;
            this.RefreshSize();
        }

        public override bool Connect()
        {
            //Nothing as soon as the control is attached
            return true;
        }

        public override Widget Detach()
        {
            // Size -1 by -1 clears the fixed size, and Scale lets the session fit whatever widget
            // receives the returned control.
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
            this.control.Disconnect();
        }

        /// <summary>
        /// While the control is out, or about to be taken out, a live marker is returned instead of
        /// a captured image.
        /// </summary>
        public override ThumbnailInfo GetThumbnail(int width, int height)
        {
            if (this.IsDetached || this.IsDetachRequested)
            {
                return new ThumbnailInfo(this, true);
            }

            var image = this.control.GetThumbnail(width, height);
            return new ThumbnailInfo(this, image);
        }

        public override bool Setup(Connection connection, Daldevel.RemoteDesktopManager.OpenConnectionMode mode)
        {
            // Every other member dereferences control, so Setup must run before Attach, Connect,
            // Detach or the thumbnail and connect callbacks.
            this.control = new ARDControl();
            var result = this.control.Setup(connection);
            this.DisplayStyle = this.control.DisplayStyle;
            return result;
        }

        protected override void CancelConnect()
        {
            this.control.Cancel();
        }

        protected override void OnConnect()
        {
            this.status = this.control.Connect();
        }

        /// <summary>
        /// Zero is the only status treated as success; any other value, including the initial
        /// int.MaxValue, fails the connect.
        /// </summary>
        protected override bool OnConnectCompleted()
        {
            if (this.status != 0)
            {
                return false;
            }

            this.control.PerformAfterConnect();
            this.RefreshSize();
            return true;
        }

        protected override void OnShown()
        {
            base.OnShown();
            this.Add(this.control);
            this.ShowAll();
        }
    }
}

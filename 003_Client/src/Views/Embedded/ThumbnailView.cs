using System;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using Gdk;
using Gtk;

namespace Client.Views.Embedded
{
    /// <summary>
    /// One session in the thumbnail overview: its image (or its live widget) over its name; a
    /// click brings the session's tab in front.
    /// </summary>
    public class ThumbnailView : FlowBoxChild
    {
        private readonly Box box = new Box(Orientation.Vertical, 4);
        private readonly EventBox imageBox = new EventBox();
        private readonly Image image = new Image();
        private Widget detachedControl;

        public ThumbnailView(ThumbnailInfo info)
        {
            this.Controller = info.Controller;
            this.imageBox.Add(this.image);
            this.imageBox.Vexpand = true;
            this.imageBox.ButtonPressEvent += this.OnImageClicked;
            this.box.PackStart(this.imageBox, true, true, 0);
            this.box.PackStart(new Label(this.Controller.Connection?.Name ?? string.Empty), false, false, 0);
            this.Add(this.box);
            this.ShowAll();
        }

        public IEmbeddedView Controller { get; }

        public bool HasDetachedControl => this.detachedControl != null;

        public void UpdateImage(Pixbuf pixbuf)
        {
            this.image.Pixbuf = pixbuf;
        }

        /// <summary>
        /// Shows the session's own widget in place of the image.
        /// </summary>
        public void Attach(Widget control)
        {
            if (this.detachedControl == control)
            {
                return;
            }
            this.imageBox.Remove(this.imageBox.Child);
            this.imageBox.Add(control);
            this.detachedControl = control;
            control.Show();
        }

        /// <summary>
        /// Hands the session widget back to its tab and shows the image again.
        /// </summary>
        public void CancelLivePreview()
        {
            if (this.detachedControl == null)
            {
                return;
            }
            this.imageBox.Remove(this.detachedControl);
            this.detachedControl = null;
            this.imageBox.Add(this.image);
            this.Controller.Attach();
        }

        private void OnImageClicked(object sender, ButtonPressEventArgs args)
        {
            ConnectionManager.FocusConnection(this.Controller.Connection);
        }
    }
}

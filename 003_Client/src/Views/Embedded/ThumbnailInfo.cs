using Client.Interfaces;
using Gdk;

namespace Client.Views.Embedded
{
    /// <summary>
    /// A session's thumbnail: an image, or live when the session widget itself is shown in the
    /// thumbnail (detached from its tab, or asked to be).
    /// </summary>
    public class ThumbnailInfo
    {
        public ThumbnailInfo(IEmbeddedView controller, bool isLive)
        {
            this.Controller = controller;
            this.IsLive = isLive;
        }

        public ThumbnailInfo(IEmbeddedView controller, Pixbuf image)
        {
            this.Controller = controller;
            this.Image = image;
        }

        public IEmbeddedView Controller { get; }

        public bool IsLive { get; }

        public Pixbuf Image { get; }
    }
}

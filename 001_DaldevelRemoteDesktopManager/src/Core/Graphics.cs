/*
 * Wraps a GTK Pixbuf behind IImage so program code can pass images around and turn them back into
 * a Pixbuf wherever GTK needs one.
 */
using Gdk;

namespace Core.Graphics
{
    /// <summary>
    /// An image of the program, drawn by GTK.
    /// </summary>
    public interface IImage
    {
        Pixbuf Pixbuf { get; }
    }

    public class Image : IImage
    {
        public Image(Pixbuf pixbuf)
        {
            this.Pixbuf = pixbuf;
        }

        public Pixbuf Pixbuf { get; }

        /// <summary>
        /// Lets an Image be used where a Pixbuf is expected; a null Image converts to null.
        /// </summary>
        public static implicit operator Pixbuf(Image image) => image?.Pixbuf;
    }

    public interface IImageFactory : Daldevel.RemoteDesktopManager.Services.IService
    {
    }

    public interface IBitmapWrapperFactory : Daldevel.RemoteDesktopManager.Services.IService
    {
    }
}

namespace Daldevel.RemoteDesktopManager
{
    public static class ImageExtensions
    {
        public static Pixbuf ToPixbuf(this Core.Graphics.IImage image) => image?.Pixbuf;
    }
}

using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The image of an entry, by index of its kind.
    /// </summary>
    public static class ImageManager
    {
        public static int GetImageIndex(Connection connection, bool large) => connection == null ? 0 : (int)connection.ConnectionType;

        public static IImage GetSmallImage(int index) => ImageResources.GetBlank(ImageResources.SMALL);

        public static IImage GetLargeImage(int index) => ImageResources.GetBlank(ImageResources.LARGE);
    }
}

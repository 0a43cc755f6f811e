/*
 * Builds each image of the program on first use as a fully transparent square Pixbuf and keeps it
 * in a dictionary keyed by name. Later reads of the same property therefore return the same Image
 * instance. Each property passes its own name, through nameof, and one of the two sizes to Get.
 * GetBlank uses the same cache under a key built from the size.
 */
using System.Collections.Generic;
using Core.Graphics;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The program's images. The artwork is missing, so each one is a blank (transparent)
    /// placeholder of its size: 16 pixels for Small, 32 for Large.
    /// </summary>
    public static class ImageResources
    {
        public const int SMALL = 16;
        public const int LARGE = 32;

        /// <summary>
        /// Keyed by property name, or by "Blank" plus the size. Entries are never removed, so the
        /// cache holds one image per key for the life of the program.
        /// </summary>
        private static readonly Dictionary<string, Image> Images = new Dictionary<string, Image>();

        public static Image ApplicationRDMLarge => Get(nameof(ApplicationRDMLarge), LARGE);
        public static Image DataSourceXmlSmall => Get(nameof(DataSourceXmlSmall), SMALL);
        public static Image RibbonAddLarge => Get(nameof(RibbonAddLarge), LARGE);
        public static Image RibbonConnectLarge => Get(nameof(RibbonConnectLarge), LARGE);
        public static Image RibbonCredentialsLarge => Get(nameof(RibbonCredentialsLarge), LARGE);
        public static Image RibbonDataEntryLarge => Get(nameof(RibbonDataEntryLarge), LARGE);
        public static Image RibbonDataSourceSettingsLarge => Get(nameof(RibbonDataSourceSettingsLarge), LARGE);
        public static Image RibbonDisconnectLarge => Get(nameof(RibbonDisconnectLarge), LARGE);
        public static Image RibbonEditLarge => Get(nameof(RibbonEditLarge), LARGE);
        public static Image RibbonGroupLarge => Get(nameof(RibbonGroupLarge), LARGE);
        public static Image RibbonInformationSmall => Get(nameof(RibbonInformationSmall), SMALL);
        public static Image RibbonLockSmall => Get(nameof(RibbonLockSmall), SMALL);
        public static Image RibbonPasswordGeneratorSmall => Get(nameof(RibbonPasswordGeneratorSmall), SMALL);
        public static Image RibbonRepositorySmall => Get(nameof(RibbonRepositorySmall), SMALL);
        public static Image RibbonSessionLarge => Get(nameof(RibbonSessionLarge), LARGE);
        public static Image RibbonViewSmall => Get(nameof(RibbonViewSmall), SMALL);
        public static Image StatusConnectedSmall => Get(nameof(StatusConnectedSmall), SMALL);
        public static Image StatusEmbeddedSmall => Get(nameof(StatusEmbeddedSmall), SMALL);

        /// <summary>
        /// Each size gets its own entry, "Blank16" and "Blank32" for the two sizes in use, kept
        /// apart from the named images.
        /// </summary>
        public static Image GetBlank(int size) => Get("Blank" + size, size);

        private static Image Get(string name, int size)
        {
            if (!Images.TryGetValue(name, out Image image))
            {
                // RGB with an alpha channel, 8 bits per sample, size by size pixels.
                Pixbuf pixbuf = new Pixbuf(Colorspace.Rgb, true, 8, size, size);
                // Zero sets the red, green, blue and alpha of every pixel to 0, so the image is
                // transparent.
                pixbuf.Fill(0);
                image = new Image(pixbuf);
                Images[name] = image;
            }
            return image;
        }
    }
}

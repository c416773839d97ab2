using System.Collections.Generic;
using System.Drawing;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// The shell's images by id. The artwork is not part of this build: each id has a blank
    /// placeholder of its size.
    /// </summary>
    public static class FrameworkImages
    {
        public enum ImageIds16
        {
            SignIn,
            SignOut,
            LocalDataAccess,
            RoleIcon,
            VaultIconWarningRegular,
            VaultIconDisabledFilestore,
            VaultIconRegular,
            TextIcon,
            FindPrevious,
            FindNext,
            genericFile_16x16
        }

        public enum ImageIds32
        {
            FilestoreConsoleSiteReport,
            WarningOverlay,
            SiteNode,
            Admin
        }

        private static readonly Dictionary<string, Image> s_images = new Dictionary<string, Image>();

        public static Image GetImage(ImageIds16 id)
        {
            return Placeholder("16." + id, 16);
        }

        public static Image GetImage(ImageIds32 id)
        {
            return Placeholder("32." + id, 32);
        }

        public static ImageInfo GetImageInfo(ImageIds16 id)
        {
            return new ImageInfo("16." + id, GetImage(id));
        }

        private static Image Placeholder(string key, int size)
        {
            lock (s_images)
            {
                Image image;
                if (!s_images.TryGetValue(key, out image))
                    s_images[key] = image = new Bitmap(size, size);
                return image;
            }
        }
    }
}

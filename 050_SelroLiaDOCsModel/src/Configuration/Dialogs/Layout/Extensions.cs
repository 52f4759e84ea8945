/*
 * Extension methods that turn an Image into bytes or a Base64 string and back, so images can be
 * stored as text; each returns null for a null image or an empty string.
 */
using System.Drawing;
using System.IO;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public static class Extensions
    {
        /// <summary>
        /// The image's bytes as ImageOperations encodes them; null for a null image.
        /// </summary>
        public static byte[] ConvertImageToByteArray(this Image image)
        {
            return image != null ? ImageOperations.ConvertImageToByteArray(image) : null;
        }

        public static string ConvertToString64(this Image image)
        {
            if (image != null)
            {
                byte[] imgByteArray = ImageOperations.ConvertImageToByteArray(image);

                if (imgByteArray != null)
                    return System.Convert.ToBase64String(imgByteArray);
            }
            return null;
        }

        public static Image ConvertFromString64(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // Invalid Base64 text makes Convert.FromBase64String throw a FormatException.
            byte[] imgByteArray = System.Convert.FromBase64String(value);

            // The MemoryStream is left open: GDI+ needs the source stream for as long as the Image
            // read from it is in use.
            if (imgByteArray != null)
                return Image.FromStream(new MemoryStream(imgByteArray));

            return null;
        }
    }
}

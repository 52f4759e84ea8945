/*
 * Converts legacy icon bytes through a native library and writes the result to disk.
 * ConvertLegacyIcon picks the 64-bit or 32-bit entry point by pointer size. Each wrapper calls the
 * native function twice: first to learn the output size, then to fill a buffer of that size.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SelroLia.DOCs.Converter
{
    static class IconConverter
    {
        [DllImport("SelroLia.DOCs.IconConverter.dll", EntryPoint = "ConvertIcon", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConvertIcon32([In]byte[] array, int size, [In, Out]byte[] buffer, int bufferSize);

        [DllImport("SelroLia.DOCs.IconConverter64.dll", EntryPoint = "ConvertIcon", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ConvertIcon64([In]byte[] array, int size, [In, Out]byte[] buffer, int bufferSize);

        /// <summary>
        /// A first call with a null buffer and zero size returns the needed length; zero means
        /// nothing can be converted, so null is returned. The second call must report exactly that
        /// length, or an exception is raised.
        /// </summary>
        private static byte[] ConvertLegacyIcon32(byte[] oldIcon)
        {
            int convertedSize = ConvertIcon32(oldIcon, oldIcon.Length, null, 0);

            if (convertedSize == 0)
            {
                return null;
            }

            byte[] convertedIcon = new byte[convertedSize];
            if (IconConverter.ConvertIcon32(oldIcon, oldIcon.Length, convertedIcon, convertedSize) == convertedSize)
            {
                return convertedIcon;
            }
            else
            {
                throw new Exception("Ошибка преобразования иконки");
            }
        }

        private static byte[] ConvertLegacyIcon64(byte[] oldIcon)
        {
            int convertedSize = ConvertIcon64(oldIcon, oldIcon.Length, null, 0);

            if (convertedSize == 0)
            {
                return null;
            }

            byte[] convertedIcon = new byte[convertedSize];
            if (IconConverter.ConvertIcon64(oldIcon, oldIcon.Length, convertedIcon, convertedSize) == convertedSize)
            {
                return convertedIcon;
            }
            else
            {
                throw new Exception("Ошибка преобразования иконки");
            }
        }

        public static byte[] ConvertLegacyIcon(byte[] oldIcon)
        {
            // IntPtr.Size is 8 in a 64-bit process; the other DLL is never loaded, because a
            // P/Invoke target loads only on its first call.
            if (IntPtr.Size == 8)
            {
                return ConvertLegacyIcon64(oldIcon);
            }
            else
            {
                return ConvertLegacyIcon32(oldIcon);
            }
        }

        /// <summary>
        /// Null or empty data writes nothing. Otherwise missing folders are created and an existing
        /// file is overwritten, and EndWrite blocks until the asynchronous write finishes.
        /// </summary>
        public static void SaveToFile(string fileName, byte[] icon)
        {
            if (icon == null || icon.Length == 0)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);

            IAsyncResult result = fileStream.BeginWrite(icon, 0, icon.Length, null, null);
            fileStream.EndWrite(result);
            fileStream.Close();
        }
    }
}

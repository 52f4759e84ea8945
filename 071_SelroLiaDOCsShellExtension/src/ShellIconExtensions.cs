using System;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using SelroLia.DOCs.ShellExtension.ExternalMethodsHelper;
using SPSGFI = System.Security.Permissions.SecurityPermissionFlag;

namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Предоставляет методы-расширения для <see cref="SHFILEINFO"/> 
    /// </summary>
    public static class ShellIconExtensions
	{
		/// <summary>
		/// Обозначает метод, который отвечает за полное удаление ресурсов, связанных с иконкой
		/// </summary>
		/// <param name="hIcon">Указатель на иконку</param>
		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
		/// <summary>
		/// Полчение иконки файла указанного расширения по стандарту малой иконки
		/// </summary>
		/// <param name="fileExtension">Расширение файла</param>
		/// <returns>Возвращает привязанную иконку. В случае неуспеха возвращает null</returns>
		/// <remarks>
		/// Не забывайте, что необходимо передавать шаблон файла/расширения. По стандарту это соблюдается в этом методе
		/// Например, "*.docx", а не просто "docx" (либо же "docx"), иначе получите не нужный результат
		/// </remarks>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SPSGFI.UnmanagedCode)]
		public static Icon ExtractSmallIconByExtension(string fileExtension)
		{
			var shFileInfo = new SHFILEINFO();
			const SHGFI flags = SHGFI.Icon | SHGFI.SmallIcon | SHGFI.UserFileAttributes;
			var cbFileInfo = (uint)Marshal.SizeOf(shFileInfo);

			// The pattern such as "*.DOCX" is sent instead of a real file, relying on
			// UserFileAttributes so nothing is read from disk.
			var pszPath = ValidateFileExtension(fileExtension);
			
			const FileAttribute dwFileAttributes = FileAttribute.Normal;
			if (ShellFileExtension.SHGetFileInfo(pszPath, dwFileAttributes, ref shFileInfo, cbFileInfo, flags) == IntPtr.Zero)
			{
				return null;
			}

			// The icon is cloned and the shell handle destroyed right away, so the caller owns an
			// independent copy and no handle leaks.
			var sourceIcon = Icon.FromHandle(shFileInfo.hIcon);
			var icon = sourceIcon.Clone() as Icon;

			DestroyIcon(shFileInfo.hIcon);
			sourceIcon.Dispose();

			return icon;
		}

		/// <summary>
		/// Полчение иконки файла указанного расширения по стандарту большой иконки
		/// </summary>
		/// <param name="fileExtension">Расширение файла</param>
		/// <returns>Возвращает привязанную иконку. В случае неуспеха возвращает null</returns>
		/// <remarks>
		/// Не забывайте, что необходимо передавать шаблон файла/расширения. По стандарту это соблюдается в этом методе
		/// Например, "*.docx", а не просто "docx" (либо же "docx"), иначе получите не нужный результат
		/// </remarks>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SPSGFI.UnmanagedCode)]
		public static Icon ExtractLargeIconByExtension(string fileExtension)
		{
			var shFileInfo = new SHFILEINFO();
			const SHGFI flags = SHGFI.Icon | SHGFI.UserFileAttributes;
			var cbFileInfo = (uint) Marshal.SizeOf(shFileInfo);

			var pszPath = ValidateFileExtension(fileExtension);

			const FileAttribute dwFileAttributes = FileAttribute.Normal;

			if (ShellFileExtension.SHGetFileInfo(pszPath, dwFileAttributes, ref shFileInfo, cbFileInfo, flags) == IntPtr.Zero)
			{
				return null;
			}

			var sourceIcon = Icon.FromHandle(shFileInfo.hIcon);
			var icon = sourceIcon.Clone() as Icon;

			DestroyIcon(shFileInfo.hIcon);
			sourceIcon.Dispose();

			return icon;
		}

		/// <summary>
		/// Получает иконку для всех подпапок в контексте проводника
		/// </summary>
		/// <returns>Возвращает иконку. В случае неуспеха возвращает null</returns>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SPSGFI.UnmanagedCode)]
		public static Icon ExtractSmallIconForDirectory()
		{
			var shFileInfo = new SHFILEINFO();
			const SHGFI flags = SHGFI.Icon | SHGFI.SmallIcon | SHGFI.UserFileAttributes;
			var cbFileInfo = (uint) Marshal.SizeOf(shFileInfo);
			// Any name with the Directory attribute and UserFileAttributes asks for the generic
			// folder icon rather than a specific folder's; a null path makes the call fail.
			const string pszPath = "folder";
			const FileAttribute dwFileAttributes = FileAttribute.Directory;

			if (ShellFileExtension.SHGetFileInfo(pszPath, dwFileAttributes, ref shFileInfo, cbFileInfo, flags) == IntPtr.Zero)
			{
				return null;
			}

			var sourceIcon = Icon.FromHandle(shFileInfo.hIcon);
			var icon = sourceIcon.Clone() as Icon;

			DestroyIcon(shFileInfo.hIcon);
			sourceIcon.Dispose();

			return icon;
		}

		/// <summary>
		/// Получает иконку для всех подпапок в контексте проводника
		/// </summary>
		/// <returns>Возвращает иконку. В случае неуспеха возвращает null</returns>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SPSGFI.UnmanagedCode)]
		public static Icon ExtractLargeIconForDirectory()
		{
			var shFileInfo = new SHFILEINFO();
			const SHGFI flags = SHGFI.Icon | SHGFI.UserFileAttributes;
			var cbFileInfo = (uint) Marshal.SizeOf(shFileInfo);
			const string pszPath = "folder";
			const FileAttribute dwFileAttributes = FileAttribute.Directory;

			if (ShellFileExtension.SHGetFileInfo(pszPath, dwFileAttributes, ref shFileInfo, cbFileInfo, flags) == IntPtr.Zero)
			{
				return null;
			}

			var sourceIcon = Icon.FromHandle(shFileInfo.hIcon);
			var icon = sourceIcon.Clone() as Icon;

			DestroyIcon(shFileInfo.hIcon);
			sourceIcon.Dispose();

			return icon;
		}

        /// <summary>
        /// Полчение иконки файла по стандарту малой иконки.
        /// </summary>
        /// <param name="path">Полный путь к файлу, вместе с именем и расширением.</param>
        /// <returns>Возвращает привязанную иконку. В случае неуспеха возвращает null.</returns>
        public static Icon ExtractSmallIconByFile(string path)
        {
            return GetIcon(path);
        }

        /// <summary>
        /// Полчение иконки файла по стандарту малой иконки.
        /// </summary>
        /// <param name="path">Полный путь к файлу, вместе с именем и расширением.</param>
        /// <param name="makeTransparent">Сделать белый фон иконок прозрачным.</param>
        /// <returns>Возвращает привязанную иконку. В случае неуспеха возвращает null.</returns>
        public static Icon ExtractSmallIconByFile(string path, bool makeTransparent)
        {
            return GetIcon(path, makeTransparent);
        }

        /// <summary>
        /// Builds an ICO in memory holding the small and large shell icons as PNG entries; a null
        /// from either extractor throws here.
        /// </summary>
        public static Icon CombiningMultipleFormatsIconByExtension(string fileExtension)
        {
            var images = new Image[]
            {
                    ExtractSmallIconByExtension(fileExtension).ToBitmap(),
                    ExtractLargeIconByExtension(fileExtension).ToBitmap()
            };

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                var imageBytes = new byte[images.Length][];

                // Записать заголовок
                writer.Write((Int16)0);                // Зарезервировано
                writer.Write((Int16)1);                // Картинка
                // The ICO header is six bytes: reserved zero, type 1 for icon, then the entry
                // count.
                writer.Write((Int16)images.Length);  // Количество

                //      Определить позицию смещения первой картинки.
                //          Это PNG = 16*<кол-во иконок> + 6 (' IconDir') байт
                const int imageEntrySize = 16;
                const int iconHeaderSize = 6;
                // Image data starts after the header and one 16-byte entry per image; with two
                // images the first PNG begins at 6 + 32 = 38.
                var offset = iconHeaderSize + imageEntrySize * images.Length;

                for (int i = 0; i < images.Length; i++)
                {
                    var image = images[i];
                    // ICO entries store size in one byte, so anything over 256 cannot be written
                    // and no icon is returned.
                    if (image.Width > 256 || image.Height > 256)
                    {
                        return null;
                    }
                    // A width of 256 casts to 0, which the ICO format reads as 256.
                    byte width = (byte)image.Width;  // 256 записывается как 0
                    byte height = (byte)image.Height;  // 256 записывается как 0
                    byte colors = (byte)image.Palette.Entries.Length;             // 0 если она не определена

                    using (var pngStream = new MemoryStream())
                    {
                        image.Save(pngStream, System.Drawing.Imaging.ImageFormat.Png);
                        var imageData = pngStream.ToArray();
                        // глубина цвета и тип цвета из заголовка IHDR
                        var bitDepth = imageData[24];
                        var colorType = imageData[25];
                        int pngColours;
                        switch (colorType)
                        {
                            case 2: // RGB
                                // Bits per pixel are channels times bit depth, e.g. 8-bit RGBA
                                // gives 32.
                                pngColours = 3 * bitDepth;
                                break;
                            case 6: // RGBA
                                pngColours = 4 * bitDepth;
                                break;
                            default:
                                pngColours = bitDepth;
                                break;
                        }

                        imageBytes[i] = imageData;

                        writer.Write(width);
                        writer.Write(height);
                        writer.Write(colors);
                        writer.Write((byte)0);// Резервированная секция-заполнитель, являющается в формате icon всегда '\0'
                        writer.Write((Int16)0);// В картинке обычно 1
                        writer.Write((Int16)(pngColours));  // Количество бит на пиксель, определяемое в PNG

                        var bytesDataLength = imageData.Length;
                        writer.Write(bytesDataLength);
                        writer.Write(offset);

                        // Each next entry's offset moves past the previous PNG, so the entries
                        // must be written in the same order as the data below.
                        offset += bytesDataLength;
                    }
                }

                // Image data is written only after all directory entries, matching the offsets
                // computed above.
                for (int i = 0; i < images.Length; i++)
                {
                    writer.Write(imageBytes[i]);
                }

                writer.Flush();

                // Icon reads from the current position, so the stream is rewound before
                // construction.
                stream.Position = 0;
                return new Icon(stream);
            }
        }

        /// <summary>
        /// Инкапсулирует метод получения иконки
        /// </summary>
        /// <param name="path">Полный путь к файлу, вместе с именем и расширением.</param>
        /// <param name="makeTransparent">Сделать белый фон иконок прозрачным. По умолчанию - false</param>
        /// <returns>Возвращает привязанную в внешней<see cref="Icon"/>. В случае неуспеха возвращает null.</returns>
        private static Icon GetIcon(string path, bool makeTransparent = false)
        {
            var info = new SHFILEINFO();
            var flags = SHGFI.Icon | SHGFI.SmallIcon;

            try
            {
                // Passing attributes 0 without UserFileAttributes makes the shell inspect the
                // actual file at the path.
                if (ShellFileExtension.SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), flags) == System.IntPtr.Zero)
                {
                    return null;
                }
            }
            catch (AccessViolationException)
            {
                // иконка будет установлена из мимисистемного обеспечения документа
                return null;
            }


            var icon = GetIconFromPtr(info.hIcon);
            
            if (!makeTransparent)
            {
                return icon;
            }

            var bitmap = icon.ToBitmap();

            using (bitmap)
            {
                // MakeTransparent with no argument uses the bitmap's lower-left pixel as the
                // transparent colour.
                bitmap.MakeTransparent();

                // The first icon is disposed because only the transparent version is returned.
                icon.Dispose();

                // GetHicon creates a new handle, which GetIconFromPtr clones and then destroys.
                return GetIconFromPtr(bitmap.GetHicon());
            }
        }
        /// <summary>
        /// На основе внешнего указателя от внешней библиотеки инкапсулирует и вытягивает из него контекст иконки, 
        /// который в последствии, возвращает столбцом выше
        /// </summary>
        /// <param name="intPtr">Указатель</param>
        /// <returns>Возвращает иконку из точки начала её объекта</returns>
        private static Icon GetIconFromPtr(IntPtr intPtr)
        {
            using (var sourceIcon = Icon.FromHandle(intPtr))
            {
                var icon = sourceIcon.Clone() as Icon;
                // The handle is destroyed after cloning, so callers must not pass a handle they
                // still need.
                DestroyIcon(intPtr);
                return icon;
            }
        }

		/// <summary>
		/// По достоверному расширению файла возвращает путь, используемый для методов последуюищих манипуляций
		/// </summary>
		/// <param name="fileExtension">Расширение файла, который подвергается обработке</param>
		/// <returns>Полный путь типа "*.{0}", задающий относительность файла для манипуляций, которые должно сделать приложение</returns>
		private static string ValidateFileExtension(string fileExtension)
		{
			if (fileExtension == null)
			{
				throw new ArgumentNullException(nameof(fileExtension));
			}

			// Any input containing "*." is kept as is apart from upper-casing; otherwise "docx"
			// becomes "*.DOCX".
			return fileExtension.IndexOf("*.") >= 0 ? fileExtension.ToUpper() : $"*.{fileExtension.ToUpper()}";
		}
	}
}

using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using SelroLia.DOCs.ShellExtension.ExternalMethodsHelper;

namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Предоставляет методы-расширения для <see cref="SHFILEINFO"/> 
    /// </summary>
    public static class ShellFileExtension
    {
        /// <summary>
        /// Обозначает метод из внешней библиотеки
        /// </summary>
        /// <param name="pszPath">Путь к файлу, где необходимо найти данные</param>
        /// <param name="dwFileAttributes">Атрибуты файла</param>
        /// <param name="psfi">Ссылка на структуру. В нее должен вернуться результат</param>
        /// <param name="cbSizeFileInfo">Размер самой структуры</param>
        /// <param name="uFlags">Опциональные флаги, определяющие какие флаги вернутся к вызывавшему методу в действии</param>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [HandleProcessCorruptedStateExceptions]
        internal static extern IntPtr SHGetFileInfo(string pszPath, FileAttribute dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, SHGFI uFlags);

        /// <summary>
        /// Получает описание(тип) файла от shell32.dll
        /// </summary>
        /// <param name="fileName">Путь к файлу относительно его имени с расширением</param>
        /// <param name="throwOnError">Признак того, следует ли возвращать исключительные случаи при работе метода ретродрайвера внешней библиотеки</param>
        /// <returns>
        /// Возвращает <see cref="string"/> - из библиотеки SHELL32.dll, а в случае ошибки - из существующего расширения переданного файла
        /// </returns>
        /// <remarks>
        /// Текущий способ не считывает необновляющиеся ассоциации файлов (например, 
        /// случай перепривязки для расширений CAD-приложениями из <c>.stp -&gt;FreeCAD version01.stp</c>)
        /// </remarks>
        public static string GetFileTypeName(string fileName, bool throwOnError = true)
        {
            try
            {
                var fileInfo = new SHFILEINFO();
                // UserFileAttributes makes the shell answer from the extension, so the file need
                // not exist.
                const SHGFI flags = SHGFI.TypeName | SHGFI.UserFileAttributes;
                var cbFileInfo = (uint)Marshal.SizeOf(fileInfo);
                // The return value is ignored, so an unknown type yields whatever szTypeName
                // holds, possibly an empty string.
                SHGetFileInfo(fileName, 0, ref fileInfo, cbFileInfo, flags);

                return fileInfo.szTypeName;
            }
            catch (Exception)
            {
                if (throwOnError)
                {
                    throw;
                }
                else
                {
                    // Fallback is the upper-cased extension without the dot, e.g. "report.pdf"
                    // gives "PDF", or an empty string when there is no extension.
                    return Path.GetExtension(fileName).TrimStart('.').ToUpper();
                }
            }
        }
    }
}

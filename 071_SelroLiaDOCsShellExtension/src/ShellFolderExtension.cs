using System;
using System.Diagnostics;

namespace SelroLia.DOCs.ShellExtension
{
    /// <summary>
    /// Предоставляет методы-расширения для класса доступа и просмотра файловой структуры
    /// </summary>
    public static class ShellFolderExtension
    {
        /// <summary>
        /// Открывает проводник по указанному пути
        /// </summary>
        /// <param name="folderName">Путь к открываемой папке</param>
        /// <exception cref="ArgumentException">Папка должна быть задана</exception>
        public static void OpenFolder(this string folderName)
        {
            // Whitespace-only paths are rejected along with null and empty.
            if (folderName == null || string.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentException("The path of the opened folder must be specified", nameof(folderName));
            }

            var psi = new ProcessStartInfo()
            {
                FileName = folderName,
                UseShellExecute = true,
                Verb = "open",
            };
            // Shell execution hands the path to Explorer; the returned process may be null and is
            // disposed at once without waiting.
            using (var p = Process.Start(psi))
            { }
        }
    }
}

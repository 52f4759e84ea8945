using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem
{
    /// <summary>
    /// Определяет информацию о директории в файловой системе для полнотекстового поиска.
    /// </summary>
    public interface IDirectoryInfo
    {
        /// <summary>
        /// Получает имя директории.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Перечисляет файлы в текущей директории.
        /// </summary>
        /// <returns>Список информации о файлах в директории.</returns>
        IEnumerable<IFileInfo> EnumerateFiles();
        /// <summary>
        /// Перечисляет вложенные директории в текущей директории.
        /// </summary>
        /// <returns>Список информации о вложенных директориях.</returns>
        IEnumerable<IDirectoryInfo> EnumerateDirectories();
    }
}

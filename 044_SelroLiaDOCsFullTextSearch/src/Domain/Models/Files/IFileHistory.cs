using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
    /// <summary>
    /// Определяет интерфейс истории файла.
    /// </summary>
    public interface IFileHistory
    {
        /// <summary>
        /// Получает идентификатор файла.
        /// </summary>
        FileId FileId { get; }

        /// <summary>
        /// Находит последнюю версию файла.
        /// </summary>
        /// <returns>Последняя версия файла.</returns>
        FileVersion FindLatestVersion();

        /// <summary>
        /// Перечисляет все версии файла.
        /// </summary>
        /// <returns>Список версий файла.</returns>
        IEnumerable<FileVersion> EnumerateVersions();
    }
}

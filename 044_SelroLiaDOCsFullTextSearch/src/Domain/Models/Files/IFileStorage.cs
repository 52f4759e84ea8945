using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
    /// <summary>
    /// Определяет интерфейс хранилища файлов.
    /// </summary>
    public interface IFileStorage
    {
        /// <summary>
        /// Перечисляет все файлы в хранилище.
        /// </summary>
        /// <returns>Список историй файлов.</returns>
        IEnumerable<IFileHistory> EnumerateFiles();
    }
}

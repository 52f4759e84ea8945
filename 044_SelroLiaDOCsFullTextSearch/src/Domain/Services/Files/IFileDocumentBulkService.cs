using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    /// <summary>
    /// Определяет интерфейс сервиса для массового удаления документов файлов.
    /// </summary>
    public interface IFileDocumentBulkService
    {
        /// <summary>
        /// Удаляет несколько документов файлов.
        /// </summary>
        /// <param name="files">Коллекция версий файлов для удаления.</param>
        void Delete(IEnumerable<FileVersion> files);
    }
}

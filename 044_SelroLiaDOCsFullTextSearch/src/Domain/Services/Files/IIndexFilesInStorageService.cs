using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    /// <summary>
    /// Определяет интерфейс сервиса для индексации файлов в хранилище.
    /// </summary>
    public interface IIndexFilesInStorageService
    {
        /// <summary>
        /// Индексирует файлы в указанном хранилище.
        /// </summary>
        /// <param name="storage">Хранилище файлов для индексации.</param>
        void Index(IFileStorage storage);
        /// <summary>
        /// Индексирует указанную версию файла.
        /// </summary>
        /// <param name="fileVersion">Версия файла для индексации.</param>
        void Index(FileVersion fileVersion);
    }
}

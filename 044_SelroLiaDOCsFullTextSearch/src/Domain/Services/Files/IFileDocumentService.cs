using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    /// <summary>
    /// Определяет интерфейс сервиса для работы с документами файлов.
    /// </summary>
    public interface IFileDocumentService
    {
        /// <summary>
        /// Индексирует версию файла.
        /// </summary>
        /// <param name="fileVersion">Версия файла для индексации.</param>
        void Index(FileVersion fileVersion);
        /// <summary>
        /// Индексирует текст для указанного файла и версии.
        /// </summary>
        /// <param name="text">Текст для индексации.</param>
        /// <param name="fileId">Идентификатор файла.</param>
        /// <param name="fileVersion">Версия файла.</param>
        void Index(string text, FileId fileId, int fileVersion);
        /// <summary>
        /// Проверяет существование версии файла в индексе.
        /// </summary>
        /// <param name="fileVersion">Версия файла для проверки.</param>
        /// <returns><c>true</c>, если версия файла существует в индексе; иначе - <c>false</c>.</returns>
        bool Exists(FileVersion fileVersion);
    }
}

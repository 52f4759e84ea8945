using System.IO;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    /// <summary>
    /// Определяет интерфейс для извлечения текста из различных форматов файлов.
    /// </summary>
    public interface IFileFormatTextExtractor
    {
        /// <summary>
        /// Проверяет, можно ли извлечь текст из указанного потока.
        /// </summary>
        /// <param name="stream">Поток данных для проверки.</param>
        /// <returns><c>true</c>, если текст можно извлечь; иначе - <c>false</c>.</returns>
        bool CanExtract(Stream stream);
        /// <summary>
        /// Извлекает текст из указанного потока.
        /// </summary>
        /// <param name="stream">Поток данных для извлечения текста.</param>
        /// <returns>Извлеченный текст.</returns>
        string Extract(Stream stream);
    }
}

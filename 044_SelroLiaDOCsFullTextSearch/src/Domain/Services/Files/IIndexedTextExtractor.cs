namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    /// <summary>
    /// Определяет интерфейс для извлечения индексированного текста из файлов.
    /// </summary>
    public interface IIndexedTextExtractor
    {
        /// <summary>
        /// Пытается извлечь текст из указанного файла.
        /// </summary>
        /// <param name="filePath">Путь к файлу.</param>
        /// <param name="text">Извлеченный текст.</param>
        /// <returns><c>true</c>, если текст был успешно извлечен; иначе - <c>false</c>.</returns>
        bool TryExtract(string filePath, out string text);
    }
}

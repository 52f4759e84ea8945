namespace SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem
{
    /// <summary>
    /// Определяет информацию о файле в файловой системе для полнотекстового поиска.
    /// </summary>
    public interface IFileInfo
    {
        /// <summary>
        /// Получает полный путь к файлу.
        /// </summary>
        string FullName { get; }
        /// <summary>
        /// Получает имя файла.
        /// </summary>
        string Name { get; }
    }
}

using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem
{
    /// <summary>
    /// Определяет интерфейс файловой системы для полнотекстового поиска.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Получает размер файла для указанной версии файла.
        /// </summary>
        /// <param name="fileVersion">Версия файла.</param>
        /// <returns>Размер файла в байтах.</returns>
        ByteCount GetFileLength(FileVersion fileVersion);
    }
}

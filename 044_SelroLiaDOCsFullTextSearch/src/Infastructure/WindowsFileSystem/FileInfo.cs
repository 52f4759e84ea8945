/*
 * Adapts System.IO.FileInfo to IFileInfo and exposes only the full path and the file name, each
 * read from the wrapped instance.
 */
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.WindowsFileSystem
{
    public class FileInfo : IFileInfo
    {
        private readonly System.IO.FileInfo _fileInfo;

        public FileInfo(System.IO.FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public string FullName => _fileInfo.FullName;

        public string Name => _fileInfo.Name;
    }
}

/*
 * Adapts System.IO.DirectoryInfo to IDirectoryInfo and wraps each subdirectory and file in the
 * matching adapter. The path constructor does not check that the directory exists, and because of
 * Select the wrappers are created only as the results are iterated.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.WindowsFileSystem
{
    public class DirectoryInfo : IDirectoryInfo
    {
        private readonly System.IO.DirectoryInfo _directoryInfo;

        public DirectoryInfo(System.IO.DirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        public DirectoryInfo(string path)
        {
            _directoryInfo = new System.IO.DirectoryInfo(path);
        }

        public string Name => _directoryInfo.Name;

        public IEnumerable<IDirectoryInfo> EnumerateDirectories()
        {
            return _directoryInfo.EnumerateDirectories().Select(t => new DirectoryInfo(t));
        }

        public IEnumerable<IFileInfo> EnumerateFiles()
        {
            return _directoryInfo.EnumerateFiles().Select(t => new FileInfo(t));
        }
    }
}

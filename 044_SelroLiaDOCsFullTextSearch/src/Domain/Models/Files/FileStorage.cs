/*
 * Lists the files kept in one root directory. Each subdirectory whose name passes IsMatchFileId
 * becomes a FileHistory of that file's versions.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
    public class FileStorage : IFileStorage
    {
        private readonly IDirectoryInfo _directoryInfo;

        public FileStorage(IDirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        public IEnumerable<IFileHistory> EnumerateFiles()
        {
            var directories = _directoryInfo.EnumerateDirectories();

            // Filtering before construction means FileHistory parses only names that matched. The
            // result is lazy, so the directory is read when it is enumerated.
            return directories.Where(t => t.Name.IsMatchFileId()).Select(t => new FileHistory(t));
        }
    }
}

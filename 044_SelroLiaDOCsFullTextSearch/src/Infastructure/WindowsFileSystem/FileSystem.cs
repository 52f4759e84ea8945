/*
 * Reads a file version's size from disk by its FilePath into a ByteCount;
 * System.IO.FileInfo.Length throws FileNotFoundException when the file is missing.
 */
using System.IO;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.WindowsFileSystem
{
    public class FileSystem : IFileSystem
    {
        public ByteCount GetFileLength(FileVersion fileVersion)
        {
            var fileInfo = new System.IO.FileInfo(fileVersion.FilePath);

            return new ByteCount(fileInfo.Length);
        }
    }
}

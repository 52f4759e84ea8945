/*
 * Two immutable holders describe a file in a storage: one identifies it by a string key plus a
 * local download path, the other by numeric id and version. Both return FileName from ToString, so
 * the file name shows wherever an instance is turned into text.
 */
namespace SelroLia.DOCs.FileServerClient
{
    public class FileByKeyLoadParameters
    {
        /// <summary>
        /// Values are stored as given, with no checks, so null or empty strings are kept.
        /// </summary>
        public FileByKeyLoadParameters(string storage, string fileKey, string fileName, string downloadPath)
        {
            Storage = storage;
            FileKey = fileKey;
            FileName = fileName;
            DownloadPath = downloadPath;
        }

        public string Storage { get; }
        public string FileKey { get; }
        public string FileName { get; }
        public string DownloadPath { get; }

        public override string ToString()
        {
            return FileName;
        }
    }

    public class FileLoadParameters
    {
        public FileLoadParameters(string storage, int fileId, string fileName, int version)
        {
            Storage = storage;
            FileId = fileId;
            FileName = fileName;
            Version = version;
        }

        public string Storage { get; }
        public int FileId { get; }
        public string FileName { get; }
        public int Version { get; }

        public override string ToString()
        {
            return FileName;
        }
    }
}

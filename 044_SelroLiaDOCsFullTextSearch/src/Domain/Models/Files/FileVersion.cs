/*
 * Immutable record of one stored version: the file it belongs to, its version number and the full
 * path of the version file.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
    public class FileVersion
    {
        public FileVersion(FileId id, int version, string path)
        {
            Id = id;
            Version = version;
            FilePath = path;
        }

        /// <summary>
        /// Convenience overload that wraps a raw integer id in a FileId.
        /// </summary>
        public FileVersion(int id, int version, string path)
            : this(new FileId(id), version, path)
        { }

        public FileId Id { get;  }

        public int Version { get; }

        public string FilePath { get; }

    }
}

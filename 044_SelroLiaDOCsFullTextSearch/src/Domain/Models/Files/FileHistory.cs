/*
 * Represents one file's directory of numbered version files. The directory name, parsed by
 * AsVersion, gives the FileId, and each file whose name passes IsMatchFileVersion counts as one
 * version. EnumerateVersions maps every such file to a FileVersion, and FindLatestVersion scans
 * them for the highest number.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
    public class FileHistory : IFileHistory
    {
        private IDirectoryInfo _directory;

        public FileHistory(IDirectoryInfo directory)
        {
            _directory = directory;
            FileId = new FileId(_directory.Name.AsVersion());
        }

        public FileId FileId
        {
            get;
            private set;
        }

        public IEnumerable<FileVersion> EnumerateVersions()
        {
            // The sequence is lazy, so the directory is read again each time it is enumerated.
            return EnumerateFilesAsVersions().Select(t => new FileVersion(FileId, t.Name.AsVersion(), t.FullName));
        }

        public FileVersion FindLatestVersion()
        {
            IFileInfo latestFile = null;
            var latestFileVersion = 0;

            foreach (var file in EnumerateFilesAsVersions())
            {
                var fileVersion = file.Name.AsVersion();
                // Taking the first file unconditionally lets a version of 0 or below win when it
                // is the only one; the counter's initial 0 is never a candidate itself.
                if (latestFile == null)
                {
                    latestFile = file;
                    latestFileVersion = fileVersion;
                }
                else if (fileVersion > latestFileVersion)
                {
                    latestFile = file;
                    latestFileVersion = fileVersion;
                }
            }

            // Example: versions 1, 3 and 2 yield 3. With equal numbers the first file seen wins,
            // because the comparison is strict. No matching files gives null.
            return latestFile != null ? new FileVersion(FileId, latestFileVersion, latestFile.FullName) : null;
        }

        private IEnumerable<IFileInfo> EnumerateFilesAsVersions()
        {
            return _directory.EnumerateFiles().Where(t => t.Name.IsMatchFileVersion());
        }
    }
}

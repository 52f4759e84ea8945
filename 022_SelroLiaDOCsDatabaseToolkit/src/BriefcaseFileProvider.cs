/*
 * Serves import files from a plain directory tree. The root passed to the constructor is joined
 * with each request's relative path, after PathHelper puts that path in the platform's form; the
 * file key and version are ignored.
 */
using System.IO;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public class BriefcaseFileProvider : SelroLia.DOCs.DatabaseObjects.Import.DirectFileProvider
    {
        public BriefcaseFileProvider(string path)
        {
            FilePath = path;
        }

        protected override string GetFileName(GuidKey fileKey, int version, string relativePath)
        {
            return Path.Combine(FilePath, PathHelper.GetPlatformDependentPath(relativePath));
        }

        /// <summary>
        /// Only the disk is checked, so every version of one key maps to the same file.
        /// </summary>
        public override bool FileExists(GuidKey fileKey, int version, string relativePath)
        {
            return File.Exists(GetFileName(fileKey, version, relativePath));
        }

        public override string PathName => FilePath;

        protected string FilePath { get; private set; }
    }
}

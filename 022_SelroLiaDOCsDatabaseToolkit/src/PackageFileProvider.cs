/*
 * Reads import files from an open System.IO.Packaging package, where each relative path maps to a
 * part under the 'Files' folder. Writing is not supported, and the package's Title property serves
 * as the provider's path name.
 */
using System;
using System.IO;
using System.IO.Packaging;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public class PackageFileProvider : FileProvider
    {
        public PackageFileProvider(Package package)
        {
            _package = package;
        }

        public override Stream CreateDestinationFile(GuidKey fileKey, int version, string relativePath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only the length can be read from a package part, so modifyTime is always null. A missing
        /// part or unreadable stream is logged and rethrown as InvalidOperationException with the
        /// path appended.
        /// </summary>
        public override void TryGetFilePrameters(GuidKey sourceFileKey, int sourceVersion, string relativePath, out long? length,
            out DateTime? modifyTime)
        {
            try
            {
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(Path.Combine("Files", relativePath), UriKind.Relative));
                using (var s = _package.GetPart(partUri).GetStream())
                {
                    length = s.Length;
                    modifyTime = null;
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
                throw new InvalidOperationException(SelroLia.DOCs.ServerResources.Strings.Texts.FileNotFoundError + ": " + relativePath, e);
            }
        }

        public override Stream OpenSourceFile(GuidKey fileKey, int version, string relativePath)
        {
            try
            {
                Uri partUri = PackUriHelper.CreatePartUri(new Uri(Path.Combine("Files", relativePath), UriKind.Relative));
                // The returned stream belongs to the caller, who must dispose it.
                return _package.GetPart(partUri).GetStream();
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Error(e);
                throw new InvalidOperationException(SelroLia.DOCs.ServerResources.Strings.Texts.FileNotFoundError + ": " + relativePath, e);
            }
        }

        public override bool FileExists(GuidKey fileKey, int version, string relativePath)
        {
            // Always reports true, so a missing part shows up only when it is opened or measured.
            return true;
        }

        public override string PathName => _package.PackageProperties.Title;

        private Package _package;
    }
}

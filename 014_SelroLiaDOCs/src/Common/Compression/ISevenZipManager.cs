/*
 * Lists the entry names inside a 7z archive stream and opens one named entry as a decompressed
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelroLia.DOCs.Common.Compression
{
    public interface ISevenZipManager
    {
        bool AllowSevenZipArchive { get; }

        ICollection<String> GetSevenZipArchiveFileNames(Stream fileStream);
        Stream DecompressFromSevenZipArchive(Stream fileStream, String fileName);
    }
}

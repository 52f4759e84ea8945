/*
 * Pulls indexable text out of archive-based files. A stream qualifies when it begins with
 * FormatSignature and its archive listing contains an entry named SearchFilterText. Extraction
 * decompresses only that entry and decodes it with ToUnicodeString, and all archive work goes
 * through the injected ISevenZipManager.
 */
using System;
using System.IO;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Formats
{
    public class Grb14FileFormatTextExtractor : IFileFormatTextExtractor
    {
        private const string SearchFilterTextFilename = "SearchFilterText";
        private static readonly byte[] FormatSignature = {0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C};

        private readonly ISevenZipManager _sevenZipManager;

        public Grb14FileFormatTextExtractor(ISevenZipManager sevenZipManager)
        {
            _sevenZipManager = sevenZipManager ?? throw new ArgumentNullException(nameof(sevenZipManager));
        }

        public bool CanExtract(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // The signature check runs first, so the archive listing is requested only for streams
            // that start with the expected bytes.
            return IsSevenZipFormat(stream) && _sevenZipManager.GetSevenZipArchiveFileNames(stream)
                .Contains(SearchFilterTextFilename);
        }

        private static bool IsSevenZipFormat(Stream stream)
        {
            return stream.StartsWith(FormatSignature);
        }

        public string Extract(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // The decompressed entry stream is owned here and disposed by ConvertToString; the
            // input stream is left to the caller.
            var searchFilterStream = _sevenZipManager.DecompressFromSevenZipArchive(stream, SearchFilterTextFilename);

            return ConvertToString(searchFilterStream);
        }

        private static string ConvertToString(Stream stream)
        {
            using (stream)
            {
                // A MemoryStream is decoded directly; any other stream is first copied into a
                // temporary MemoryStream, which is disposed afterwards.
                if (stream is MemoryStream memoryStream)
                    return memoryStream.ToUnicodeString();

                using (var memoryStreamFromStream = stream.ToMemoryStream())
                    return memoryStreamFromStream.ToUnicodeString();
            }
        }
    }
}

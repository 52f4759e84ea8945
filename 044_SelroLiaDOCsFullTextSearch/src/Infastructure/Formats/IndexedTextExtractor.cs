/*
 * Tries each registered format extractor in turn on a file and returns the text from the first one
 * whose CanExtract accepts it. The list holds only the archive extractor, and only when its
 * factory succeeds during construction. With no extractor, TryExtract returns false without
 * opening the file. One FileStream is shared across extractors and disposed at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Formats
{
    public class IndexedTextExtractor : IIndexedTextExtractor
    {
        private readonly ILogger _logger;
        private readonly List<IFileFormatTextExtractor> _fileFormatTextExtractors = new List<IFileFormatTextExtractor>();

        public IndexedTextExtractor(ILogger logger)
        {
            if (Grb14FileFormatTextExtractorFactory.TryCreate(out var grb14FileFormatTextExtractor))
                _fileFormatTextExtractors.Add(grb14FileFormatTextExtractor);

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool TryExtract(string filePath, out string text)
        {
            text = null;

            FileStream fileStream = null;
            try
            {
                foreach (var fileFormatTextExtractor in _fileFormatTextExtractors)
                {
                    // The file is opened lazily on the first extractor and reopened when an
                    // earlier extractor left the stream unreadable, for instance by disposing it.
                    if (fileStream == null || !fileStream.CanRead)
                    {
                        fileStream?.Dispose();

                        fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    }

                    try
                    {
                        if (fileFormatTextExtractor.CanExtract(fileStream))
                        {
                            text = fileFormatTextExtractor.Extract(fileStream);
                            return true;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failing extractor is logged as a warning and the next one is tried; an
                        // error while opening the file is not caught here and reaches the caller.
                        _logger.Warn(exception, string.Format(Texts.FailedToExtractTextFromFileForIndexing, filePath));
                    }
                }
            }
            finally
            {
                fileStream?.Dispose();
            }

            return false;
        }
    }
}

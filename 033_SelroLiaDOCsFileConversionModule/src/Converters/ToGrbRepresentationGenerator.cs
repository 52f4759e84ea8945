/*
 * Opens the source document through the provider, optionally regenerates it, exports it with
 * ExportToGRB into the save folder and returns the single written path; the opened document is
 * closed on every exit once it has been opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Writes a new grb representation of a grb document (grb asked for grb), regenerated first
    /// when the Regenerate setting is on. The source file is left unchanged.
    /// </summary>
    internal class ToGrbRepresentationGenerator : ConverterBase
    {
        public static readonly string Format = "$ToGrbRepresentationGenerator";

        private readonly ICadDocumentProvider _cadDocumentProvider;

        public ToGrbRepresentationGenerator(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader)
        {
            _cadDocumentProvider = cadDocumentProvider;
        }

        public override ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            // A null document throws here, before the try, so there is nothing to close on that
            // path.
            var document = _cadDocumentProvider.GetDocument(convertibleFile, false, true)
                ?? throw new InvalidOperationException("Error opening file " + convertibleFile);

            try
            {
                fileName = CreateName(convertibleFile, fileName);
                // With saveFolder "C:\out", a generated name "part" and format "grb", the path is
                // "C:\out\part.grb".
                var savePath = Path.Combine(saveFolder, fileName + "." + format);
                if (Regenerate)
                {
                    document.Regenerate(GetRegenerateOptions());
                }
                var exportTo = new ExportToGRB(document);
                // A false result becomes an exception, so a path is returned only after a
                // successful export.
                if (!exportTo.Export(savePath))
                {
                    throw new InvalidOperationException("Ошибка при экспорте файла");
                }
                return new[] { savePath };
            }
            finally
            {
                // Runs after a regeneration or export failure too.
                _cadDocumentProvider.DocumentClose(document);
            }
        }
    }
}

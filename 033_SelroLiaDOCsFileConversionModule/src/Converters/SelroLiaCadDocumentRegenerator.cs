/*
 * Regenerates a CAD document in place and saves it, acting as a converter that writes no new file.
 * Convert opens the document and wraps the work in a change block. It runs a full regeneration
 * when the Regenerate setting is on, with drawing-view updates controlled by a second setting,
 * then saves only if it regenerated and closes the document.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    internal class SelroLiaCadDocumentRegenerator: IConverter
    {
        public static readonly string Format = "$SelroLiaCadDocumentRegenerator";
        public string Prefix => string.Empty;
        private readonly CombinedParametersReader _parametersReader;
        private const string _regenerate = "Regenerate";
        private const string _updateDrawingViews = "UpdateDrawingViews";

        private readonly ICadDocumentProvider _cadDocumentProvider;
        public SelroLiaCadDocumentRegenerator(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider)
        {
            _parametersReader = parametersReader;
            _cadDocumentProvider = cadDocumentProvider;
        }
        /// <summary>
        /// The format, save folder and file name are not used; the source path is returned because
        /// that file is the one that gets updated.
        /// </summary>
        public ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            var document = _cadDocumentProvider.GetDocument(convertibleFile, false, false)
                ?? throw new InvalidOperationException("Error opening file " + convertibleFile);
            document.BeginChanges("Исправление");
            var regenerate = _parametersReader.GetBoolSetting(_regenerate);
            var updateDrawingViews = _parametersReader.GetBoolSetting(_updateDrawingViews);
            if (regenerate)
            {
                var regenerateOptions = new RegenerateOptions
                {
                    Full = true,
                    UpdateAllLinks = true,
                    Projections = true,
                    UpdateBillOfMaterials = true,
                    UpdateDrawingViews = updateDrawingViews,
                    UpdateProductStructures = true,
                };
                document.Regenerate(regenerateOptions);
            }
            // The change block is ended before the document is closed; a regenerated document is saved.
            document.EndChanges();
            // With Regenerate off, the document is only opened, given an empty change block and
            // closed, and nothing is saved.
            if (regenerate)
                document.Save();
            _cadDocumentProvider.DocumentClose(document);
            return new [] { convertibleFile };
        }
    }
}

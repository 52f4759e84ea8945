/*
 * Exports a CAD document to a 3D PDF file, with material, texture, layer, attribute and edge
 * options read from settings; the document is opened through the provider, optionally regenerated,
 * exported, and closed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    internal class To3dPdfConverter: ConverterBase
    {
        /// <summary>
        /// The format name carries a suffix that is cut off when the file extension is built.
        /// </summary>
        public static readonly string Format = "pdf(3d)";

        private const string _textureView = "TextureView";
        private const string _createLayers = "CreateLayers";
        private const string _exportingAttributes = "ExportingAttributes";
        private const string _exportingMaterials = "ExportingMaterials";
        private const string _exportingModelEdges = "ExportingModelEdges";

        private readonly ICadDocumentProvider _cadDocumentProvider;

        public To3dPdfConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) :base(parametersReader)
        {
            _cadDocumentProvider = cadDocumentProvider;
        }

        public override ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            var document = _cadDocumentProvider.GetDocument(convertibleFile, false, true)
                ?? throw new InvalidOperationException("Error opening file " + convertibleFile);
            
            try
            {
                // The exporter and its options are set up before the optional regeneration;
                // TextureView is read as a number, and any nonzero value turns textures on.
                var exportTo = new ExportToPDF3D(document)
                {
                    Material = _parametersReader.GetBoolSetting(_exportingMaterials),
                    Texture = _parametersReader.GetInt32Setting(_textureView) != 0,
                    Layers = _parametersReader.GetBoolSetting(_createLayers),
                    Attributes = _parametersReader.GetBoolSetting(_exportingAttributes),
                    Edges = _parametersReader.GetBoolSetting(_exportingModelEdges)
                };
                fileName = CreateName(convertibleFile, fileName);
                // Only the first three characters of format form the extension, so "pdf(3d)"
                // yields Part.pdf; a format shorter than three characters makes Substring throw,
                // and the finally block still closes the document.
                var savePath = Path.Combine(saveFolder, fileName + "." + format.Substring(0, 3));
                if (Regenerate)
                {
                    RegenerateOptions regenerateOptions = GetRegenerateOptions();
                    document.Regenerate(regenerateOptions);
                }
                if (!exportTo.Export(savePath))
                {
                    throw new InvalidOperationException("Ошибка при экспорте файла");
                }
                return new [] { savePath };
            }
            finally
            {
                _cadDocumentProvider.DocumentClose(document);
            }
        }
    }
}

/*
 * Exports the 3D bodies of a CAD document to a single file. Convert opens the document, builds the
 * output path, rejects a document with no bodies, optionally regenerates, and then exports through
 * the exporter from GetExportTo. GetExportTo takes the format-specific exporter from the derived
 * class and applies the common 3D options from settings. Derived classes therefore only create the
 * exporter, and they may extend its setup by overriding GetExportTo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    internal abstract class To3dDocumentConverterBase: ConverterBase
    {
        private const string _export3DPictures = "Export3DPictures";
        private const string _exportContours = "ExportContours";
        private const string _exportCurves = "ExportCurves";
        private const string _exportSheetBodies = "ExportSheetBodies";
        private const string _exportSolidBodies = "ExportSolidBodies";
        private const string _exportWelds = "ExportWelds";
        private const string _exportWireBodies = "ExportWireBodies";
        private const string _simplifyGeometry = "SimplifyGeometry";
        private const string _color = "Color";
        private const string _mode = "ExportType";
        /// <summary>
        /// Unlike the private setting names above, this one is visible to derived classes.
        /// </summary>
        protected readonly string _export3DNodes = "Export3DNodes";

        private readonly ICadDocumentProvider _cadDocumentProvider;

        protected To3dDocumentConverterBase(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader)
        {
            _cadDocumentProvider = cadDocumentProvider;
        }

        /// <summary>
        /// Returns a single path; with saveFolder C:\out, name Part and format step, the file is
        /// C:\out\Part.step.
        /// </summary>
        public override ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            var document = _cadDocumentProvider.GetDocument(convertibleFile, false, true)
                ?? throw new InvalidOperationException("Error opening file " + convertibleFile);
            
            try
            {
                fileName = CreateName(convertibleFile, fileName) + "." + format;
                var savePath = Path.Combine(saveFolder, fileName);
                // The body count is checked on the document as opened, before any regeneration,
                // and this exception still passes through the finally block, which closes the
                // document.
                if (document.Bodies.Count == 0)
                {
                    throw new InvalidOperationException("Ошибка при экспорте - нет тел");
                }
                if (Regenerate)
                {
                    RegenerateOptions regenerateOptions = GetRegenerateOptions();
                    document.Regenerate(regenerateOptions);
                }
                var exportTo = GetExportTo(document);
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

        protected abstract ExportTo3dCommon GetSpecificExportTo(Document document);

        /// <summary>
        /// The settings are applied after the derived exporter is created, so they overwrite any
        /// values the derived class set on these same properties.
        /// </summary>
        protected virtual ExportTo3dCommon GetExportTo(Document document)
        {
            ExportTo3dCommon exportTo = GetSpecificExportTo(document);
            exportTo.Export3DPictures = _parametersReader.GetBoolSetting(_export3DPictures);
            exportTo.ExportContours = _parametersReader.GetBoolSetting(_exportContours);
            exportTo.ExportCurves = _parametersReader.GetBoolSetting(_exportCurves);
            exportTo.ExportSheetBodies = _parametersReader.GetBoolSetting(_exportSheetBodies);
            exportTo.ExportSolidBodies = _parametersReader.GetBoolSetting(_exportSolidBodies);
            exportTo.ExportWelds = _parametersReader.GetBoolSetting(_exportWelds);
            exportTo.ExportWireBodies = _parametersReader.GetBoolSetting(_exportWireBodies);
            exportTo.SimplifyGeometry = _parametersReader.GetBoolSetting(_simplifyGeometry);
            // Both integer settings are cast straight to their enums, so the stored numbers must
            // match the enum members' values.
            exportTo.ColorSource = (ExportTo3dColorSource)_parametersReader.GetInt32Setting(_color);
            exportTo.Mode = (ExportTo3dMode)_parametersReader.GetInt32Setting(_mode);
            return exportTo;
        }
    }
}

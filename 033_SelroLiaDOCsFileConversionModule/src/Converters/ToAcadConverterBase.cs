/*
 * Shared base for the AutoCAD exports. Each subclass supplies only its exporter type through
 * CreateExportTo. The base reads the one-file setting, stops the exporter from opening its output,
 * and hands it the selected pages.
 */
using System.Collections.Generic;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Base for AutoCAD exports (dxf, dwg, dxb). The SaveAllInOneFile setting puts all selected
    /// pages into one file; otherwise each page gets its own file.
    /// </summary>
    internal abstract class ToAcadConverterBase : ConverterBaseWithSupportPageType
    {
        /// <summary>
        /// This is the key of the bool setting in the combined parameters that controls whether
        /// pages share one output file.
        /// </summary>
        private const string _saveAllInOneFile = "SaveAllInOneFile";

        protected ToAcadConverterBase(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        protected abstract ExportToACAD CreateExportTo(Document document);

        protected override bool GetSaveAllInOnePageParameter(CombinedParametersReader configurationManager)
            => configurationManager.GetBoolSetting(_saveAllInOneFile);

        /// <summary>
        /// Turns off OpenExportFile, so the finished file is only written and not opened after
        /// export.
        /// </summary>
        protected override ExportTo GetExportTo(Document document, CombinedParametersReader configurationManager)
        {
            var exportTo = CreateExportTo(document);
            exportTo.OpenExportFile = false;
            return exportTo;
        }

        /// <summary>
        /// The cast works only because the exporter passed in is the ExportToACAD that GetExportTo
        /// built.
        /// </summary>
        protected override void SetExportPages(ExportTo exportTo, List<Page> pages)
        {
            ((ExportToACAD)exportTo).ExportPages = pages;
        }
    }
}

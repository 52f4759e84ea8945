using System.Collections.Generic;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the selected pages to PDF. The SaveAllInOneFile setting puts all selected pages
    /// into one document; otherwise each page gets its own file.
    /// </summary>
    internal class ToPdfConverter : ConverterBaseWithSupportPageType
    {
        public static readonly string Format = "pdf";

        private const string _saveAllInOneFile = "SaveAllInOneFile";

        public ToPdfConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        protected override bool GetSaveAllInOnePageParameter(CombinedParametersReader configurationManager)
            => configurationManager.GetBoolSetting(_saveAllInOneFile);

        protected override ExportTo GetExportTo(Document document, CombinedParametersReader configurationManager)
            => new ExportToPDF(document) { OpenExportFile = false };

        protected override void SetExportPages(ExportTo exportTo, List<Page> pages)
        {
            ((ExportToPDF)exportTo).ExportPages = pages;
        }
    }
}

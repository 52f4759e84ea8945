/*
 * Exports selected pages to DXB. Page selection, the one-file setting and saving are handled by
 * ToAcadConverterBase.
 */
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the selected pages to AutoCAD DXB.
    /// </summary>
    internal class ToDxbConverter : ToAcadConverterBase
    {
        /// <summary>
        /// This is the format key and extension.
        /// </summary>
        public static readonly string Format = "dxb";

        public ToDxbConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        /// <summary>
        /// Each call makes a new DXB exporter for the given document.
        /// </summary>
        protected override ExportToACAD CreateExportTo(Document document) => new ExportToDXB(document);
    }
}

/*
 * Exports selected pages to DXF. Page selection, the one-file setting and saving are handled by
 * ToAcadConverterBase.
 */
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the selected pages to AutoCAD DXF.
    /// </summary>
    internal class ToDxfConverter : ToAcadConverterBase
    {
        /// <summary>
        /// This is the format key and extension.
        /// </summary>
        public static readonly string Format = "dxf";

        public ToDxfConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        /// <summary>
        /// Each call makes a new DXF exporter for the given document.
        /// </summary>
        protected override ExportToACAD CreateExportTo(Document document) => new ExportToDXF(document);
    }
}

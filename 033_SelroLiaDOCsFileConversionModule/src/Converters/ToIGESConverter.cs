/*
 * Exports a 3D model document to IGES; the class only hands the base class a new IGES exporter
 * through GetSpecificExportTo, setting none of its options.
 */
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the 3D model to IGES.
    /// </summary>
    internal class ToIGESConverter : To3dDocumentConverterBase
    {
        public static readonly string Format = "igs";

        public ToIGESConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        /// <summary>
        /// Unlike the JT, PRC and STEP converters, no Export3DNodes setting is read here.
        /// </summary>
        protected override ExportTo3dCommon GetSpecificExportTo(Document document)
            => new ExportToIGES(document);
    }
}

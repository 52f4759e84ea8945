/*
 * Exports a 3D model document to PRC; the class only hands the base class a PRC exporter through
 * GetSpecificExportTo, with Export3DNodes taken from the conversion parameters.
 */
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the 3D model to PRC, with the assembly structure when Export3DNodes is set.
    /// </summary>
    internal class ToPrcConverter : To3dDocumentConverterBase
    {
        public static readonly string Format = "prc";

        public ToPrcConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        /// <summary>
        /// A new exporter is made on each call, and the Export3DNodes setting is read from the
        /// parameters reader each time.
        /// </summary>
        protected override ExportTo3dCommon GetSpecificExportTo(Document document)
            => new ExportToPRC(document)
            {
                Export3DNodes = _parametersReader.GetBoolSetting(_export3DNodes)
            };
    }
}

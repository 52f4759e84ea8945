using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the 3D model to STEP, with the assembly structure when Export3DNodes is set. Registered under "stp" and "step".
    /// </summary>
    internal class ToStepConverter : To3dDocumentConverterBase
    {
        public ToStepConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        protected override ExportTo3dCommon GetSpecificExportTo(Document document)
            => new ExportToStep(document)
            {
                Export3DNodes = _parametersReader.GetBoolSetting(_export3DNodes)
            };
    }
}

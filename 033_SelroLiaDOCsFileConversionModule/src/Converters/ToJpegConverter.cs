using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the selected pages to JPEG images, one file per page. Registered under "jpeg" and "jpg".
    /// </summary>
    internal class ToJpegConverter : ToImageConverterBase
    {
        public ToJpegConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }
    }
}

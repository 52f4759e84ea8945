using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the selected pages to BMP images, one file per page.
    /// </summary>
    internal class ToBmpConverter : ToImageConverterBase
    {
        public static readonly string Format = "bmp";

        public ToBmpConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }
    }
}

using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the selected pages to PNG images, one file per page.
    /// </summary>
    internal class ToPngConverter : ToImageConverterBase
    {
        public static readonly string Format = "png";

        public ToPngConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }
    }
}

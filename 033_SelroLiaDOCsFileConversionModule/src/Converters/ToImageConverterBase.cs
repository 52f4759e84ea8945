using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Base for raster exports. A raster file holds one page, so pages always go to separate
    /// files; the image type follows the file extension.
    /// </summary>
    internal abstract class ToImageConverterBase : ConverterBaseWithSupportPageType
    {
        private const string _resolution = "Resolution";
        private const string _width = "Width";
        private const string _height = "Height";

        protected ToImageConverterBase(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        protected override bool GetSaveAllInOnePageParameter(CombinedParametersReader configurationManager) => false;

        protected override ExportTo GetExportTo(Document document, CombinedParametersReader configurationManager)
        {
            var exportTo = new ExportToBitmap(document) { OpenExportFile = false };
            // Zero or less (or an absent setting) keeps the exporter's default resolution and
            // the page size.
            var resolution = configurationManager.GetDoubleSetting(_resolution);
            if (resolution > 0)
            {
                exportTo.Resolution = (float)resolution;
            }
            var width = configurationManager.GetInt32Setting(_width);
            if (width > 0)
            {
                exportTo.Width = width;
            }
            var height = configurationManager.GetInt32Setting(_height);
            if (height > 0)
            {
                exportTo.Height = height;
            }
            return exportTo;
        }

        protected override void SetExportPages(ExportTo exportTo, List<Page> pages)
        {
            ((ExportToBitmap)exportTo).Page = pages.FirstOrDefault();
        }
    }
}

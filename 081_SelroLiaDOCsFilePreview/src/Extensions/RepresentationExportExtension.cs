using SelroLia.DOCs.Model.FilePreview.CADService;
using SelroLia.Model;

namespace SelroLia.DOCsFilePreview.Extensions
{
    /// <summary>
    /// The export of a document's representation (a copy in the format the export path names)
    /// that the CAD service hands back instead of the exported file's path.
    /// </summary>
    internal static class RepresentationExportExtension
    {
        /// <summary>
        /// The path of the representation written, or null when the CAD wrote none.
        /// </summary>
        public static string GenerateRepresentation(Document document, ExportContext exportContext)
        {
            return DocumentExportExtension.ExportToOther(document, exportContext.Path) ? exportContext.Path : null;
        }
    }
}

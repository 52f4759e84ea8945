/*
 * Entry point for ODT reports. It copies the template to the report path and wraps the context's
 * objects as source objects. It then lets OdtGeneratorInternal fill that copy in place.
 */
using System.Linq;
using System.Windows.Forms;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.Reporting;

namespace SelroLia.Reporting.Odt
{
    public class OdtGenerator : IReportGenerator
    {
        public void Generate(IReportGenerationContext context)
        {
            var baseContext = context as ReportGenerationContext;

            context.CopyTemplateFile();
            OdtGeneratorInternal generator = new OdtGeneratorInternal();
            var sourceObjects = baseContext.Objects.Select(o => new SourceObject(o.ReferenceObject, o.Link)).Cast<ISourceObject>().ToList();
            // For reference content, the objects are loaded first and replace the context's list,
            // each with a null link.
            if (baseContext.ContentType == ReportContentType.Reference)
            {
                baseContext.Reference.Objects.Load();
                sourceObjects = baseContext.Reference.Objects.Select(o => new SourceObject(o, null)).Cast<ISourceObject>().ToList();
            }

            generator.Generate(new ReportContext(context.ReportFilePath, sourceObjects));
        }

        public string DefaultReportFileExtension
        {
            get { return ".odt"; }
        }

        /// <summary>
        /// Template properties are not editable here; data is left untouched.
        /// </summary>
        public bool EditTemplateProperties(ref byte[] data, IReportGenerationContext context, IWin32Window owner)
        {
            return false;
        }
    }
}

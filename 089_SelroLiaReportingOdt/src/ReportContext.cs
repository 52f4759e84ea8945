/*
 * Holds the report file path and the source objects passed from OdtGenerator to
 * OdtGeneratorInternal; the path is the copied report file that is edited in place.
 */
using System.Collections.Generic;

namespace SelroLia.Reporting.Odt
{
    internal class ReportContext : IReportContext
    {
        public ReportContext(string path, ICollection<ISourceObject> objects)
        {
            Objects = objects;
            TemplatePath = path;
        }

        public ICollection<ISourceObject> Objects { get; }
        public string TemplatePath { get; }
    }
}

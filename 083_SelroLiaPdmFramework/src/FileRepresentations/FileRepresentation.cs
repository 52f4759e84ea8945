/*
 * Describes a file representation by Id, LOD, name, format and export options; the strings and the
 * option collection start non-null, and each option pairs a parameter name with an untyped value.
 */
using System.Collections.Generic;

namespace SelroLia.PdmFramework.FileRepresentations
{
    public class FileRepresentation
    {
        public int Id { get; set; }
        public int LOD { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Format { get; set; } = string.Empty;
        public ICollection<RepresentationExportOption> ExportOptions { get; set; } = new List<RepresentationExportOption>();
    }

    public class RepresentationExportOption
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }
}

/*
 * Holds the settings for one conversion request. Every string defaults to empty and the options to
 * an empty list, so unset properties serialize as empty values rather than null.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.FileConversionShared.WorkerModels
{
    public class ConversionParameters
    {
        public string ConvertibleFile { get; set; } = string.Empty;

        public string ConversionFormat { get; set; } = string.Empty;

        public string SaveFolder { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public ICollection<ConversionOptions> ConversionOptions { get; set; } = new List<ConversionOptions>();

        public string PrototypeFile { get; set; } = string.Empty;
    }
}

using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.DOCsFilePreview.Measures
{
    /// <summary>
    /// What the user measured in the CAD control, in the client's terms: the measured values and
    /// the search strings of the measured objects.
    /// </summary>
    public class CadMeasureInfo
    {
        public CadMeasureInfo(IList<CadMeasure> values, IList<string> objects)
        {
            Values = values;
            Objects = objects;
        }

        public IList<CadMeasure> Values { get; }

        public IList<string> Objects { get; }
    }
}

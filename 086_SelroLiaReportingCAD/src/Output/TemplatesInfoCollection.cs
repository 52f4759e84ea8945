using System.Collections.Generic;
using SelroLia.Model.Model2D;

namespace SelroLia.Reporting.CAD.Output
{
    /// <summary> Совокупность шаблонов. Ключ - индекс шаблона. </summary>
    public class TemplatesInfoCollection : SortedDictionary<int, TemplateInfo>
    {
        /// <summary>
        /// Sorted by template index, so enumeration visits templates in ascending index order.
        /// </summary>
        public TemplatesInfoCollection()
        { }
    }
}

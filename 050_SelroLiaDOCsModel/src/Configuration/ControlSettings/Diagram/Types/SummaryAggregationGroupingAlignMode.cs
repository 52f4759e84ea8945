using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Способ выравнивания.
    /// </summary>
    public enum SummaryAggregationGroupingAlignMode
    {
        /// <summary>
        /// Обычное: Значения размещаются последовательно от начала до конца.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "NormalText", "ResourceDescription", false)]
        Regular,
        
        /// <summary>
        /// Неделя: Значения размещаются по неделям.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Week", "ResourceDescription", false)]
        Week,
        
        /// <summary>
        /// Месяц: Значения размещаются по месяцам.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Month", "ResourceDescription", false)]
        Month,
        
        /// <summary>
        /// Квартал: Значения размещаются по кварталам.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Quarter", "ResourceDescription", false)]
        Quarter,
       
        /// <summary>
        /// Год: Значения размещаются по годам.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Year", "ResourceDescription", false)]
        Year
    }
}

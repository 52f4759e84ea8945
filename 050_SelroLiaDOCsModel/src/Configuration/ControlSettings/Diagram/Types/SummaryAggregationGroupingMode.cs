using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Выполняет выбор способа аппроксимации.
    /// </summary>
    public enum SummaryAggregationGroupingMode
    {
        /// <summary>
        /// Обычное.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "NormalText", "ResourceDescription", false)]
        Standart,
        
        /// <summary>
        /// Скользящий интервал.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "WindowText", "ResourceDescription", false)]
        Window,
        
        /// <summary>
        /// Формула.
        /// Аппроксимация заменяется выполнением операции аппроксимации согласно формуле, задаваемой в поле Формула.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Formula", "ResourceDescription", false)]
        Formula
    }
}

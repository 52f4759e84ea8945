using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Агрегирующая функция.
    /// </summary>
    public enum SummaryAggregationFunctionType
    {
        /// <summary>
        /// Кол-во: количество элементов в категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "CountText", "ResourceDescription", false)]
        Count,
        
        /// <summary>
        /// Сумма: суммирует все значения в категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "SumText", "ResourceDescription", false)]
        Sum,
        
        /// <summary>
        /// Максимум: выводит максимальное значение аргумента.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "MaximumText", "ResourceDescription", false)]
        Max,
        
        /// <summary>
        /// Минимум: выводит минимальное значение аргумента.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "MinimumText", "ResourceDescription", false)]
        Min,
        
        /// <summary>
        /// Среднее: выводит среднее арифметическое всех значений в категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "AverageText", "ResourceDescription", false)]
        Avg,
        
        /// <summary>
        /// Медиана: выводит медиану всех значений в категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "MedianText", "ResourceDescription", false)]
        Median,
        
        /// <summary>
        /// Дисперсия: выводит дисперсию всех значений в категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DispersionText", "ResourceDescription", false)]
        Dispersion,

        /// <summary>
        /// Дельта: выводит значение, увеличенное или уменьшенное на произвольный коэффициент.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DeltaText", "ResourceDescription", false)]
        Delta,
        
        /// <summary>
        /// Первый: выводит первое значение категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "FirstText", "ResourceDescription", false)]
        First,

        /// <summary>
        /// Последний: выводит последнее значение категории.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "LastText", "ResourceDescription", false)]
        Last,

        /// <summary>
        /// Граница группы: выводит значение аргумента группы.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "GroupBoundText", "ResourceDescription", false)]
        GroupBounds,
        
        /// <summary>
        /// Формула.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Formula", "ResourceDescription", false)]
        Formula
    }
}

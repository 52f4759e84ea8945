using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Суммируемые параметры графика.
    /// </summary>
    [Flags]
    public enum SeriesParameter
    {
        /// <summary>
        /// Аргумент.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "ArgumentText", "ResourceDescription", false)]
        Argument = 0x01,

        /// <summary>
        /// Значение.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "ValueText", "ResourceDescription", false)]
        Value = 0x02,

        /// <summary>
        /// Значение 2.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "AdditionalValueText", "ResourceDescription", false)]
        Value2 = 0x04,

        /// <summary>
        /// Ранг.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "WeightText", "ResourceDescription", false)]
        Weight = 0x08,

        /// <summary>
        /// Конечное значение.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "CloseValueText", "ResourceDescription", false)]
        CloseValue = 0x10,

        /// <summary>
        /// Максимальное значение.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "HighValueText", "ResourceDescription", false)]
        HighValue = 0x20,

        /// <summary>
        /// Минимальное значение.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "LowValueText", "ResourceDescription", false)]
        LowValue = 0x40,

        /// <summary>
        /// Начальное значение.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "OpenValueText", "ResourceDescription", false)]
        OpenValue = 0x80,

        /// <summary>
        /// Группа.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "Group", "ResourceDescription", false)]
        Group = 0x100
    }
}

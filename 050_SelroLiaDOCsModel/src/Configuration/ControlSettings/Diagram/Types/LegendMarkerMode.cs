using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Тип легенды диаграммы.
    /// </summary>
    public enum LegendMarkerMode
    {
        /// <summary>
        /// Маркер.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DiagramLegendMarker", "ResourceDescription", false)]
        Marker,
        
        /// <summary>
        /// Флаг.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DiagramLegendCheckbox", "ResourceDescription", false)]
        CheckBox,
        
        /// <summary>
        /// Флаг и маркер.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DiagramLegendCheckBoxAndMarker", "ResourceDescription", false)]
        CheckBoxAndMarker,
        
        /// <summary>
        /// Маркер и флаг.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DiagramLegendMarkerAndCheckBox", "ResourceDescription", false)]
        MarkerAndCheckBox,
        
        /// <summary>
        /// Ничего.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "DiagramLegendNone", "ResourceDescription", false)]
        None
    }
}

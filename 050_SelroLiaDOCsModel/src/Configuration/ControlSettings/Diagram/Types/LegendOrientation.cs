using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Ориентация легенды.
    /// </summary>
    public enum LegendOrientation
    {
        /// <summary>
        /// Горизонтальное.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "HorizontalOrientationText", "ResourceDescription", false)]
        Horizontal,
        
        /// <summary>
        /// Вертикальное.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "VerticalOrientationText", "ResourceDescription", false)]
        Vertical
    }
}

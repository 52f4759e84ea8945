using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Тип интегрирования точек.
    /// </summary>
    public enum PointIntegrationType
    {
        /// <summary>
        /// От левого края к правому.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "LeftToRight", "ResourceDescription", false)]
        LeftToRight,

        /// <summary>
        /// От правого края к левому.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "RightToLeft", "ResourceDescription", false)]
        RightToLeft
    }
}

/*
 * Lists five vertical positions, from outside the top through the center to outside the bottom.
 * Each member carries a Texts resource key for its description, as TitleDock does.
 */
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum VerticalPositionType
    {
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnTopOutsideText", "ResourceDescription")] TopOutside,
        /// <summary>
        /// Top and Bottom use the keys OnTop2Text and OnBottom2Text. These are separate from the
        /// keys TitleDock uses for its own Top and Bottom.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnTop2Text", "ResourceDescription")] Top,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnCenterText", "ResourceDescription")] Center,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnBottom2Text", "ResourceDescription")] Bottom,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnBottomOutsideText", "ResourceDescription")] BottomOutside
    }
}

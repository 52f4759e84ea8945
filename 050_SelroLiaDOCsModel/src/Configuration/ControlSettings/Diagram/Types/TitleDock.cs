/*
 * Lists the four sides a diagram title docks to. Each member's attribute names a key in the Texts
 * resources that supplies its displayed description.
 */
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum TitleDock
    {
        /// <summary>
        /// The member name and the key are separate strings, so renaming a member keeps its
        /// displayed text.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnLeft", "ResourceDescription")]
        Left,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnTop", "ResourceDescription")]
        Top,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnRigth", "ResourceDescription")]
        Right,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Resources.Strings.Texts), "OnBottom", "ResourceDescription")]
        Bottom
    }
}

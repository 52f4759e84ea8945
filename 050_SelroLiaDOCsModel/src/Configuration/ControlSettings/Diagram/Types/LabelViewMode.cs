/*
 * Lists label content choices, each paired through ResourceKeyDescription with a Texts key;
 * Argument and Value use the same keys as the SeriesParameter members.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum LabelViewMode
    {
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "ArgumentText", "ResourceDescription", false)]
        Argument,

        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "ValueText", "ResourceDescription", false)]
        Value,

        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "ArgumentAndValueText", "ResourceDescription", false)]
        ArgumentAndValue,

        /// <summary>
        /// The key ElementNameText is not built from the member name, so renaming the member leaves
        /// its text unchanged.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "ElementNameText", "ResourceDescription", false)]
        SeriesName,

        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), "FormatText", "ResourceDescription", false)]
        FormatString
    }
}

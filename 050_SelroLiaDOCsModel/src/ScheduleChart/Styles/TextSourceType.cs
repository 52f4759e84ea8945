/*
 * Where a schedule chart style takes its text from: a reference path, a formula or a universal
 * path. The values step by ten (0, 10, 20), and each member carries a Texts resource key so its
 * display text is read from the localized strings.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Serializers;
using SelroLia.DOCs.Common.Serializers.Xml;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ScheduleChart.Styles
{
    public enum TextSourceType
    {
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.ParameterText), "ResourceDescription", false)]
        ReferencePath = 0,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.Formula), "ResourceDescription", false)]
        Formula = 10,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.UniversalPath), "ResourceDescription", false)]
        UniversalPath = 20
    }
}

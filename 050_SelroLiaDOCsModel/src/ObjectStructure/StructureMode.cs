/*
 * Sources an object structure can be built from: the current dialog object, a reference, a
 * formula, reference objects or a user folder.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public enum StructureMode
    {
        /// <summary>
        /// Each member's attribute names a Texts resource through nameof, so its display text is
        /// read from the localized strings, and renaming that resource breaks the build rather than
        /// the lookup.
        /// </summary>
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.CurrentObjectText), "ResourceDescription", false)]
        DialogObject, 
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.Reference), "ResourceDescription", false)] 
        Reference, 
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.Formula), "ResourceDescription", false)]
        Formula,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.ReferenceObject), "ResourceDescription", false)]
        ReferenceObjects,
        [AdvancedEnumsExtensions.ResourceKeyDescription(typeof(Texts), nameof(Texts.UserFolder), "ResourceDescription", false)]
        UserFolder
    }
}

/*
 * Actions an option can apply: hide or show, allow or disable editing, or set a value.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public enum OptionActionType
    {
        Hide,
        Show,
        AllowEdit,
        DisableEdit,
        SetValue
    }
}

/*
 * Stages of a modification notice, listed in order: checked out, ready to apply, applying,
 * applied.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public enum ModificationNoticeState
    {
        CheckedOut, ReadyToApply, Applying, Applied
    }
}

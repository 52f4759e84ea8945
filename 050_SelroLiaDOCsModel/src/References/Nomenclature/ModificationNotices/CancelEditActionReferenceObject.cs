/*
 * Edit action that differs from EditActionReferenceObject only in its text, which is formatted
 * from the changing object with the cancel text.
 */
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class CancelEditActionReferenceObject : EditActionReferenceObject
    {
        internal CancelEditActionReferenceObject( ActionsReference reference ) : base(reference)
        {
        }

        protected override string ToStringBase()
        {
            return string.Format(Texts.CancelActionText, ChangingObj);
        }

    }
}

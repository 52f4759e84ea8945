/*
 * Keeps the base ExecuteAction, so applying it only moves the state to Applied, and its text names
 * the changing object.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class EditActionReferenceObject : ActionReferenceObject
    {
        internal EditActionReferenceObject(ActionsReference reference) : base(reference)
        {
        }
        protected override string ToStringBase()
        {
            return string.Format(Texts.EditActionToStringText, ChangingObj);
        }
    }
}

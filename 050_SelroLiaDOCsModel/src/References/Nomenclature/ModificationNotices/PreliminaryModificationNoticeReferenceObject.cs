/*
 * Notice whose CanExecuteActions is always false; otherwise it behaves as
 * ModificationNoticeWithActionsReferenceObject.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class PreliminaryModificationNoticeReferenceObject : ModificationNoticeWithActionsReferenceObject
    {
        internal PreliminaryModificationNoticeReferenceObject( ModificationNoticesReference reference ) : base( reference )
        {
        }

        protected override bool CanExecuteActions
        {
            get
            {
                return false;
            }
        }
    }
}

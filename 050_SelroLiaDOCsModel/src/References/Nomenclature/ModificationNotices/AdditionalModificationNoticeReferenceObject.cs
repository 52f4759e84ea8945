/*
 * Declares the addendum to a change notice as a ModificationNoticeWithActionsReferenceObject that
 * adds no members of its own.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    /// <summary>
    /// Дополнение к извещению об изменении.
    /// </summary>
    public class AdditionalModificationNoticeReferenceObject : ModificationNoticeWithActionsReferenceObject
    {
        /// <summary>
        /// Internal, so only this assembly creates addenda, always bound to a
        /// ModificationNoticesReference.
        /// </summary>
        internal AdditionalModificationNoticeReferenceObject( ModificationNoticesReference reference ) : base( reference )
        {
        }
    }
}

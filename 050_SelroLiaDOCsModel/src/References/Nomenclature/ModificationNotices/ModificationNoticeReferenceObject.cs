/*
 * Declares the change notice itself as a ModificationNoticeWithActionsReferenceObject with no
 * members of its own.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    /// <summary>
    /// Извещение об изменении.
    /// </summary>
    public class ModificationNoticeReferenceObject : ModificationNoticeWithActionsReferenceObject
    {
        /// <summary>
        /// Internal: instances come only from this assembly, for a ModificationNoticesReference.
        /// </summary>
        internal ModificationNoticeReferenceObject( ModificationNoticesReference reference ) : base( reference )
        {
        }
    }
}

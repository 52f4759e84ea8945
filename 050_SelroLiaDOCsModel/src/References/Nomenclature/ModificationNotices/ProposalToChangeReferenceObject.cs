/*
 * Proposal-to-change notice that adds nothing to ModificationNoticeBaseReferenceObject beyond its
 * constructor.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public class ProposalToChangeReferenceObject : ModificationNoticeBaseReferenceObject
    {
        internal ProposalToChangeReferenceObject( ModificationNoticesReference reference ) : base( reference )
        {
        }
    }
}

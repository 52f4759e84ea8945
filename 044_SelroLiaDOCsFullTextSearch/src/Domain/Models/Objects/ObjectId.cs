/*
 * Identifies a document object by its integer id, held through EntityId<int>.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ObjectId : EntityId<int>
    {
        public ObjectId(int id)
	    	: base (id) { }
    }
}

/*
 * Identifies a stored file by an integer, using EntityId<int> to hold the value.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Files
{
    public class FileId : EntityId<int>
    {
        public FileId(int id)
            : base (id) { }
    }
}

/*
 * Folder object of the search-query reference; it adds nothing to its base, which checks its
 * children's access rights.
 */
namespace SelroLia.DOCs.Model.References.Search
{
    public class SearchQueryFolderObject: SearchQueryReferenceObject
    {
        public SearchQueryFolderObject(SearchQueryReference reference) : base(reference)
        {
        }
    }
}

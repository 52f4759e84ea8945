/*
 * Class object of the search-query reference. Its four flags call IsInherit with the base-class
 * GUIDs from SearchQueryClasses, which SearchQueryReference uses to choose the object type for
 * each class.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Search
{
    public class SearchQueryType : ClassObject
    {
        internal SearchQueryType(SearchQueryTypes owner) : base(owner)
        {
        }

        public new SearchQueryTypes Classes => (SearchQueryTypes)base.Classes;

        public bool IsQuery => IsInherit(SearchQueryClasses.Query);
        public bool IsFilter => IsInherit(SearchQueryClasses.Filter);
        public bool IsFolder => IsInherit(SearchQueryClasses.Folder);
        public bool IsFiltersGroup => IsInherit(SearchQueryClasses.FiltersGroup);
    }
}

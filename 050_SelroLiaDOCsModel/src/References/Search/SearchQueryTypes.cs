/*
 * Class tree of the search-query reference: it creates a SearchQueryType for each class and
 * exposes the four base classes found by the GUIDs in SearchQueryClasses.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Search
{
    public class SearchQueryTypes : SpecialClassTree<SearchQueryType>
    {
        public SearchQueryTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// Возвращает контейнер типов объектов для ссылки на типа поиск.
        /// </summary>
        public static SearchQueryTypes Instance
        {
            get
            {
                // Resolved through the global ServerGateway connection on every access, with no
                // caching. It returns null when the search-query reference is absent, and the cast
                // assumes that the reference's class tree is a SearchQueryTypes.
                var reference = ServerGateway.Connection.ReferenceCatalog.Find(SpecialReference.SearchQueries);
                
                if (reference != null)
                    return (SearchQueryTypes)reference.Classes;

                return null;
            }
        }

        protected override SearchQueryType CreateClassObject(Guid classGuid)
        {
            // classGuid is not used, so every class gets the same wrapper type and is told apart
            // only by its IsQuery, IsFilter, IsFolder and IsFiltersGroup flags.
            return new SearchQueryType(this);
        }

        public SearchQueryType Folder => Find(SearchQueryClasses.Folder);
        public SearchQueryType Query => Find(SearchQueryClasses.Query);
        public SearchQueryType Filter => Find(SearchQueryClasses.Filter);
        public SearchQueryType FiltersGroup => Find(SearchQueryClasses.FiltersGroup);
    }
}

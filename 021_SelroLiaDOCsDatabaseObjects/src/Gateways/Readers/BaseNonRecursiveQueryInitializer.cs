/*
 * Runs a query-building template: Apply calls DeclareVariables, BuildBlockQueries, then
 * BuildCloseBlockQueries on one builder, in that fixed order. Each hook does nothing by default,
 * so subclasses override only the steps they need.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
    internal abstract class BaseNonRecursiveQueryInitializer {
        public virtual void Apply(NonRecursiveCompositeQueryBuilder query) {
            DeclareVariables(query);
            BuildBlockQueries(query);
            BuildCloseBlockQueries(query);
        }
        public virtual void DeclareVariables(NonRecursiveCompositeQueryBuilder query) {}
        public virtual void BuildBlockQueries(NonRecursiveCompositeQueryBuilder query) {}
        public virtual void BuildCloseBlockQueries(NonRecursiveCompositeQueryBuilder query) {}
    }
}

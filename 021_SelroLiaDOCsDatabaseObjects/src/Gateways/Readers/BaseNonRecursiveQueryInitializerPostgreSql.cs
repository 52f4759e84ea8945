/*
 * Shared PostgreSQL initializer that fills only the variable-declaration step, delegating to
 * BaseNonRecursiveQueryExtensions.PostgreSql; the block and close-block steps keep the empty
 * defaults.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
    internal class BaseNonRecursiveQueryInitializerPostgreSql : BaseNonRecursiveQueryInitializer {
        public static BaseNonRecursiveQueryInitializerPostgreSql Instance { get; } = new BaseNonRecursiveQueryInitializerPostgreSql();

        public override void DeclareVariables(NonRecursiveCompositeQueryBuilder query) {
            BaseNonRecursiveQueryExtensions.PostgreSql.DeclareVariablesBase(query);
        }
    }
}

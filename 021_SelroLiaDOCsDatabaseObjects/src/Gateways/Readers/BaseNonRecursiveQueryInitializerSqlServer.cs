/*
 * Shared SQL Server initializer that fills only the close-block step, delegating to
 * BaseNonRecursiveQueryExtensions.SqlServer; variable declaration and block steps keep the empty
 * defaults.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
    internal class BaseNonRecursiveQueryInitializerSqlServer : BaseNonRecursiveQueryInitializer {
        public static BaseNonRecursiveQueryInitializerSqlServer Instance { get; } = new BaseNonRecursiveQueryInitializerSqlServer();

        public override void BuildCloseBlockQueries(NonRecursiveCompositeQueryBuilder query) {
            BaseNonRecursiveQueryExtensions.SqlServer.BuildCloseBlockQueriesBase(query);
        }
    }
}

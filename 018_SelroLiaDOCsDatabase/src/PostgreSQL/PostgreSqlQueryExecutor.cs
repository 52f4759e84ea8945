/*
 * An executor that adds nothing to the base DatabaseQueryExecutor.
 */
namespace SelroLia.DOCs.Database.PostgreSQL;

internal sealed class PostgreSqlQueryExecutor : DatabaseQueryExecutor
{
    public PostgreSqlQueryExecutor(DatabaseGateway databaseGateway) : base(databaseGateway)
    {
    }
}

/*
 * Oracle executor that adds nothing to the shared DatabaseQueryExecutor behaviour.
 */
namespace SelroLia.DOCs.Database.Oracle
{
	internal sealed class OracleQueryExecutor : DatabaseQueryExecutor
	{
		public OracleQueryExecutor(DatabaseGateway databaseGateway)
			: base(databaseGateway)
		{
		}
	}
}

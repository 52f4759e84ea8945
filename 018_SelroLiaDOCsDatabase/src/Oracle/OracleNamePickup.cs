/*
 * Reports a table name as taken when OracleTableNamesCache finds that table in the database; the
 * gateway must be an OracleDatabaseGateway.
 */
namespace SelroLia.DOCs.Database.Oracle
{
	internal sealed class OracleNamePickup : DatabaseNamePickup
	{
		public OracleNamePickup(DatabaseGateway databaseGateway)
			: base(databaseGateway)
		{
		}

		public override bool IsTableNameUsedForSystemTable(string tableName)
		{
			return OracleTableNamesCache.TableExistsInDB((OracleDatabaseGateway)DatabaseGateway, tableName);
		}
	}
}

/*
 * A base for view drops that fixes only the description: "DROP VIEW " plus the name.
 */
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class DropViewQuery : TableDDLQuery
	{
		protected DropViewQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		public sealed override string Description => "DROP VIEW " + TableName;
	}
}

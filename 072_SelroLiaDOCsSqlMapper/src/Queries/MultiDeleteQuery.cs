/*
 * Base for multi-row DELETE queries; fixes the description as "DELETE FROM" plus the table name.
 */
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class MultiDeleteQuery : DataMultiValueFieldsDMLQuery
	{
		public sealed override string Description => "DELETE FROM " + TableName;

		protected MultiDeleteQuery(Database database, string tableName)
			: base(database, tableName)
		{ }
	}
}

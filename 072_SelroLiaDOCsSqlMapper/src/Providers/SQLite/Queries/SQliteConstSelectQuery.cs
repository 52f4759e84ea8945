/*
 * Builds a SELECT over a literal set of rows for SQLite. Each block renames the columns of an
 * inner VALUES list to the query's field names and gives the whole set the supplied table name as
 * its alias.
 */
using System.Data.SQLite;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteConstSelectQuery : ConstSelectQuery
	{
		public SQLiteConstSelectQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		protected override void BuildBlock(StringBuilder builder, SqlContext context, int startIndex, int packetSize, string tableName)
		{
			// SQLite names VALUES columns column1, column2 and so on. This counter follows that
			// order, so the first field maps to column1.
			int i = 1;

			builder.Append("SELECT ");
			QueryConstructor.BuildFields(builder, _fields, f =>
			Naming.BuildRawNameWithAlias(builder, this.TableName, this.Database.Naming.GetName("column" + (i++).ToString()), f.Name));
			builder.Append(" FROM (\r\n");
			// The rows written are chosen by startIndex and packetSize.
			QueryParts.BuildValues(builder, Database, _fields, startIndex, packetSize);
			builder.Append("\r\n) AS ").Append(tableName);
		}
	}
}

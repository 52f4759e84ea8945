/*
 * Writes an SQLite UPDATE statement: the table name with schema from the database's naming rules,
 * a SET list built from the query's fields, then the shared WHERE block.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
	internal sealed class SQLiteUpdateQuery : UpdateQuery
	{

		public SQLiteUpdateQuery(Database database, String tableName) 
			: base(database, tableName)
		{
		}


		#region Построение запроса

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
            AppendQueryName(builder);
            builder.Append("UPDATE ")
				.Append(Database.Naming.GetNameWithSchema(TableName))
				.Append("\r\n    SET ");

			// The lambda writes one assignment per field, such as Age = 5. The value text comes
			// from the field's escaped form, built with the same context.
			QueryConstructor.BuildFields(builder, _fields, f => 
				builder.Append(f.Name)
					.Append(" = ")
					.Append(f.GetEscapedString(Database, context)));

			BuildWhereBlock(builder, context);
		}
		#endregion
	}
}

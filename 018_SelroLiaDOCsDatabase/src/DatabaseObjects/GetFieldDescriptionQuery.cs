/*
 * Looks up one column's name and data type in the server catalog and maps the type text to a
 * ParameterTypeId. Separate SQL text is built for Oracle, PostgreSQL and SQL Server, and
 * GetDescription runs the query and reads its result.
 */
using System.Data.Common;
using System.Globalization;
using System.Text;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.DatabaseObjects
{
	public class GetFieldDescriptionQuery : Query
	{
		readonly string _fieldName;
		readonly string _tableName;

		public GetFieldDescriptionQuery(string tableName, string fieldName, DatabaseGateway database) : base(database)
		{
			_tableName = tableName;
			_fieldName = fieldName;
		}
		public override bool ReturnRecordset
		{
			get
			{
				return true;
			}
		}

		public static FieldDescription GetDescription(string tableName, string fieldName, DatabaseGateway database)
		{
			GetFieldDescriptionQuery query = new GetFieldDescriptionQuery(tableName, fieldName, database);
			using(DbDataReader reader = query.ExecuteReader())
			{
				// Only the first row is used. When no row comes back the method returns null, so
				// callers must handle a missing column.
				if(reader.Read())
				{
					string name = reader.GetString(0);
					string srcType = reader.GetString(1);
					// Column 1 holds the catalog's type name, which the gateway's server-specific
					// mapping turns into a ParameterTypeId.
					ParameterTypeId type = database.DatabaseServer.GetParameterTypeId(srcType);
					return new FieldDescription(name, type);
				}
				return null;
			}
		}
		public override void GetOracleText(StringBuilder builder)
		{
			// Oracle keeps unquoted names in upper case, so owner, table and column are
			// upper-cased with the current culture and their quotes are doubled. A null name
			// throws here because ToUpper is called directly.
			builder.AppendFormat(
@"
                SELECT cols.COLUMN_NAME as COLUMNNAME, cols.DATA_TYPE as DATATYPE
                FROM ALL_TAB_COLUMNS cols
                WHERE cols.OWNER = '{0}'
                      AND cols.TABLE_NAME = '{1}'
                      AND cols.COLUMN_NAME = '{2}'",
				Database.UserName.ToUpper(CultureInfo.CurrentCulture).Replace("'", "''"), _tableName.ToUpper(CultureInfo.CurrentCulture).Replace("'", "''"), _fieldName.ToUpper(CultureInfo.CurrentCulture).Replace("'", "''"));
		}
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// The PostgreSQL lookup is fixed to the dbo schema. A null name formats as an empty
			// string.
			builder.AppendFormat(
@"
                SELECT cols.column_name as columnName, cols.data_type as DataType
                FROM information_schema.columns cols
                WHERE cols.table_schema = 'dbo'
                      AND cols.table_name = '{0}'
                      AND cols.column_name = '{1}';",
				_tableName?.Replace("'", "''"),
				_fieldName?.Replace("'", "''")
				);
		}

		public override void GetSqlText(StringBuilder builder)
		{
			// There is no schema filter, so a table name that exists in several schemas can return
			// several rows; only the first is read.
			builder.AppendFormat(
		  @"
                SELECT cols.COLUMN_NAME AS columnName ,cols.DATA_TYPE AS DataType
                FROM INFORMATION_SCHEMA.COLUMNS cols
                WHERE TABLE_NAME = '{0}'
                      AND COLUMN_NAME = '{1}'",
				_tableName?.Replace("'", "''"),
				_fieldName?.Replace("'", "''"));
		}
	}
}

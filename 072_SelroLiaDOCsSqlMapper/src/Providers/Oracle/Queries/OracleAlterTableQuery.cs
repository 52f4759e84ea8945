/*
 * Builds Oracle ALTER TABLE text: CreateModifyingField supplies OracleModifyingField objects to
 * the base query, and BuildSql passes the table name and the Oracle ADD and MODIFY prefixes to the
 * shared base builder.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
	internal sealed class OracleAlterTableQuery : AlterTableQuery
	{
		#region Конструкторы и деструкторы

		public OracleAlterTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		#endregion

		#region Методы
		
		protected override ModifyingField CreateModifyingField(string name,
			DataTypes type, bool nullable, int size, int precision, object defaultValue,
			string defaultConstraint)
		{
			// The query itself, not the database, is passed as the field's owner.
			return new OracleModifyingField(this, name, type, nullable, size, precision, defaultValue,
				defaultConstraint);
		}
		
		#endregion

		#region Переопределённые методы

		internal override void BuildSql(StringBuilder builder, SqlContext context)
		{
			// Each prefix starts with CRLF and four spaces, so each clause begins on a new
			// indented line.
			BuildSqlWithoutLastComma(
				TableName,
				builder,
				"\r\n    ADD ",
				"\r\n    MODIFY ",
				null
				);
		}

		#endregion
	}
}

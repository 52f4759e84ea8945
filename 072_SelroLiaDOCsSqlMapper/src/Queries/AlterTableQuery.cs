/*
 * Holds one pending column change for a table and writes it out as an ALTER TABLE statement. Each
 * Core method sets its own slot and clears the other two, so the last call wins. Subclasses build
 * the field object through CreateModifyingField and may replace the clause keywords when they
 * render SQL.
 */
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	public abstract class AlterTableQuery : TableDDLQuery
	{
		protected abstract ModifyingField CreateModifyingField(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint);

		protected AlterTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		public ModifyingField AddField { get; private set; }
		public ModifyingField AlterField { get; private set; }
		public string DropField { get; private set; }
		public sealed override string Description => "ALTER TABLE " + TableName;

		internal void AddFieldCore(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
		{
			AddField = CreateModifyingField(name, type, nullable, size, precision, defaultValue, defaultConstraint);
			AlterField = null;
			DropField = null;
		}

		internal void AlterFieldCore(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
		{
			AddField = null;
			AlterField = CreateModifyingField(name, type, nullable, size, precision, defaultValue, defaultConstraint);
			DropField = null;
		}

		internal void DropFieldCore(string name)
		{
			AddField = null;
			AlterField = null;
			DropField = name;
		}

		/// <summary>
		/// A null keyword falls back to the default, which has a line break and indent. For
		/// example, DropFieldCore("Age") on T writes "ALTER TABLE T\r\n    DROP COLUMN Age". With
		/// no change set, only "ALTER TABLE T" is written.
		/// </summary>
		protected void BuildSqlWithoutLastComma(string tableName, StringBuilder builder, string addColumn = null, string alterColumn = null, string dropColumn = null)
		{
			builder.Append("ALTER TABLE ").Append(tableName);

			if (AddField != null)
			{
				builder.Append(addColumn ?? "\r\n    ADD COLUMN ");

				AddField.BuildSql(builder);
			}
			else if (AlterField != null)
			{
				builder.Append(alterColumn ?? "\r\n    ALTER COLUMN ");

				AlterField.BuildSql(builder);
			}
			else if (DropField != null)
			{
				builder.Append(dropColumn ?? "\r\n    DROP COLUMN ").Append(DropField);
			}
		}
	}
}

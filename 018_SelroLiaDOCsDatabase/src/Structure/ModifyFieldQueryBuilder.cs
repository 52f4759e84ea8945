/*
 * Builds and runs the statement that adds a column to a table or changes an existing one, with
 * separate SQL for SQL Server, PostgreSQL and Oracle. Properties are set through one of two
 * constructors or initializers, then a GetSqlText or GetPostgreSqlText call appends a single ALTER
 * TABLE statement to a shared StringBuilder. Oracle changes to an existing column cannot be
 * written as one statement, so ExecuteOracle reads the column's current type and nullability and
 * then either issues a MODIFY or rebuilds the column through a temporary copy.
 */
using System.Data;
using System.Data.Common;
using System.Text;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.Database.Structure
{
	public class ModifyFieldQueryBuilder : StructureQuery
	{
		string _defaultValue;

		/// <summary>
		/// Starts in add mode; the other constructor leaves Add false, so it changes an existing
		/// column unless Add is set afterwards.
		/// </summary>
		public ModifyFieldQueryBuilder(string tableName, string fieldName, ParameterTypeId type, DatabaseGateway database)
			: base(database)
		{
			this.TableName = tableName;
			this.FieldName = fieldName;
			this.Type = type;
			this.Add = true;
		}

		public ModifyFieldQueryBuilder(TableInfo table, FieldInfo field, DatabaseGateway database)
			: base(database)
		{
			this.TableName = this.Table(table.Name);
			this.FieldName = this.Field(field.Name);
			this.Type = field.Type;
			this.Size = field.Length;
			this.Nullable = field.Nullable;
			this.DefaultConstraint = field.DefaultConstraint;
			// Type and Size are assigned before this line because the DefaultValue setter converts
			// the value using them.
			this.DefaultValue = field.DefaultValue;
			this.Identity = field.Identity;

			if (!string.IsNullOrEmpty(DefaultValue))
				this.DefaultValue = CreateTableQueryBuilder.ConvertDefaultValue(this.Database, this.Type, this.Size, this.DefaultValue).ToString();
		}

		public string TableName { get; set; }

		public string FieldName { get; set; }

		public ParameterTypeId Type { get; set; }

		public int Size { get; set; }

		public bool Nullable { get; set; }

		public string DefaultConstraint { get; set; }

		public string DefaultValue
		{
			get
			{
				return _defaultValue;
			}

			set
			{
				// Assigning the same value again skips the conversion; a null or empty value is
				// stored as it is, without conversion.
				if (_defaultValue == value)
					return;

				if (!string.IsNullOrEmpty(value))
					this._defaultValue = CreateTableQueryBuilder.ConvertDefaultValue(this.Database, this.Type, this.Size, value).ToString();
				else
					this._defaultValue = value;
			}
		}

		public bool Add { get; set; }

		public bool CheckExists { get; set; }

		public bool Identity { get; set; }

		public override void GetSqlText(StringBuilder builder)
		{
			// The SQL Server existence guard is added only when both Add and CheckExists are set;
			// the PostgreSQL add path below always checks.
			if (this.Add && this.CheckExists)
				builder.AppendFormat("IF NOT EXISTS (SELECT 1 FROM INFORMATION_SCHEMA.COLUMNS WHERE (TABLE_NAME = '{0}') AND (COLUMN_NAME = N'{1}')) {2}", this.Database.GetTableNameOnly(this.TableName), this.Database.GetFieldNameOnly(this.FieldName), System.Environment.NewLine);

			builder.Append("ALTER TABLE ");
			builder.Append(this.TableName);

			if (this.Add)
				builder.Append(" ADD ");
			else
				builder.Append(" ALTER COLUMN ");

			var sqlText = SqlFieldDefinition.GetSqlFieldText(this.FieldName, this.Type, this.Size, this.Nullable, this.Add, this.DefaultValue, this.DefaultConstraint, this.Identity);

			builder.Append(sqlText);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			if (this.Add)
			{
				builder.AppendFormat("DO $$ BEGIN IF(NOT EXISTS(SELECT column_name FROM information_schema.columns WHERE table_name = '{0}' and column_name = '{1}')) THEN  ALTER TABLE {2} ADD COLUMN ", this.Database.GetTableNameOnly(this.TableName), this.Database.GetTableNameOnly(this.FieldName), this.TableName);

				var sqlText = SqlFieldDefinition.GetPostgreSqlFieldText(this.FieldName, this.Type, this.Size, this.Nullable, this.Add, this.DefaultValue, this.DefaultConstraint, this.Identity);

				builder.Append(sqlText);
				builder.Append("; END IF; END; $$");
			}
			else
			{
				builder.Append("ALTER TABLE ");
				builder.Append(this.TableName);
				builder.Append(" ALTER COLUMN ");

				var sqlText = SqlFieldDefinition.GetPostgreSqlFieldText(this.FieldName, this.Type, this.Size, this.Nullable, this.Add, this.DefaultValue, this.DefaultConstraint, this.Identity);

				builder.Append(sqlText);
				builder.Append(";");
			}
		}

		/// <summary>
		/// Returns -1 without touching the table when the Oracle column already has the requested
		/// type and nullability.
		/// </summary>
		public override object ExecuteOracle(ExecuteType type)
		{
			var dbType = this.Database.GetDbType(this.Type, this.Size);

			if (this.Add)
			{
				var builder = new StringBuilder();
				this.GetOracleTextAddColumnQuery(builder);
				return this.Database.Execute(type, builder.ToString(), (DbParameter[])null, CommandType.Text, -1);
			}
			else
			{
				var tableName = this.Database.GetTableNameOnly(this.TableName);
				// The catalog stores names without double quotes, so quoting added by Field is
				// removed before the lookup.
				var fieldName = this.FieldName.Trim('\"');
				var sqlText = string.Format(@"
                SELECT
                    (CASE NULLABLE WHEN 'Y' THEN 1 ELSE 0 END) AS NULLABLE,
                    DATA_TYPE,
                    CHAR_LENGTH
                FROM
                    ALL_TAB_COLUMNS
                WHERE
                    TABLE_NAME = '{0}' AND   COLUMN_NAME = '{1}'", tableName, fieldName);

				bool nullable;
				string yype;

				using (var reader = this.Database.ExecuteReader(sqlText, -1))
				{
					if (reader.Read())
					{
						nullable = reader.GetInt32(0) == 1;
						yype = reader.GetString(1);

						// A character column's length is appended so the text matches GetDbType
						// output, for example VARCHAR2 with length 50 becomes VARCHAR2(50); with a
						// length of zero the bare type name is compared.
						var len = reader.GetInt32(2);

						if (len > 0)
							yype = yype + "(" + len + ")";
					}
					else
						throw new System.InvalidOperationException(string.Format("Column {0} not found in table {1}", this.FieldName, this.TableName));
				}

				// The comparison ignores case; when only nullability differs, a single MODIFY
				// statement is enough.
				if (string.Compare(dbType, yype, true) == 0)
				{
					if (nullable == this.Nullable)
						return -1;
					else
					{
						var builder = new StringBuilder();
						builder.Append("ALTER TABLE ");
						builder.Append(this.TableName);
						builder.Append(" MODIFY (");
						builder.Append(this.FieldName);
						builder.Append(" ");
						builder.Append(this.Nullable ? " NULL" : " NOT NULL");
						builder.Append(")");

						return this.Database.Execute(type, builder.ToString(), (DbParameter[])null, CommandType.Text, -1);
					}
				}
				else
				{
					// A type change is done by adding a temporary column with the new type,
					// copying the values, dropping the original and renaming the copy to the
					// original name.
					var tmpName = this.Field("s_Tmp" + CommonSqlExtensions.GetNextUniqueId());
					var originalDropped = false;

					try
					{
						var query = new ModifyFieldQueryBuilder(this.TableName, tmpName, this.Type, this.Database) { Size = this.Size, DefaultValue = this.DefaultValue, Nullable = this.Nullable };
						query.ExecuteNonQuery(false);

						var val = (object)this.FieldName;

						// Values going into a CLOB or NCLOB column are wrapped in TO_CLOB or
						// TO_NCLOB.
						if ((dbType == "CLOB") || (dbType == "NCLOB"))
							val = string.Format("TO_{0}({1})", dbType, this.FieldName);

						var update = UpdateQueryBuilder.Create(this.TableName, this.Database);
						update.SetFieldValue(tmpName, val);

						// When a nullable column becomes NOT NULL, only rows with a non-null
						// original value are copied; the other rows keep whatever the ADD gave the
						// temporary column.
						if (!this.Nullable && nullable)
							update.Where.AddTerm(this.FieldName, "IS NOT", "NULL");

						update.ExecuteNonQuery(false);

						this.Database.ExecuteNonQuery(string.Format("ALTER TABLE {0} DROP COLUMN {1}", this.TableName, this.FieldName), -1);
						// From here on the temporary column holds the only copy of the data, so
						// the catch block must no longer drop it.
						originalDropped = true;

						return this.Database.ExecuteNonQuery(string.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {2}", this.TableName, tmpName, this.FieldName), -1);
					}
					catch
					{
						// On a failure before the original column is dropped the temporary column is
						// dropped, ignoring errors from the drop; the original exception is rethrown.
						if (!originalDropped)
						try
						{
							(new DeleteFieldQueryBuilder(this.TableName, tmpName, this.Database)).ExecuteNonQuery(false);
						}
						catch (System.Exception)
						{ }

						throw;
					}
				}
			}
		}

		public override void GetOracleText(StringBuilder builder)
		{
			// Changing an existing Oracle column needs several statements and reads at run time,
			// so only a marker line is written instead of SQL.
			if (this.Add)
				GetOracleTextAddColumnQuery(builder);
			else
				builder.AppendLine("*** ModifyFieldQueryBuilder performs several requests ***");
		}

		private void GetOracleTextAddColumnQuery(StringBuilder builder)
		{
			var dbType = this.Database.GetDbType(this.Type, this.Size);

			builder.Append("ALTER TABLE ");
			builder.Append(this.TableName);
			builder.Append(" ADD (");
			builder.Append(this.FieldName);
			builder.Append(" ");
			builder.Append(dbType);

			// A DEFAULT clause is written only for NOT NULL columns that have a default value.
			if (!this.Nullable && !string.IsNullOrEmpty(this.DefaultValue))
				builder.AppendFormat(" DEFAULT ({0})", this.DefaultValue);

			builder.Append(this.Nullable ? " NULL" : " NOT NULL");
			builder.Append(")");
		}
	}
}

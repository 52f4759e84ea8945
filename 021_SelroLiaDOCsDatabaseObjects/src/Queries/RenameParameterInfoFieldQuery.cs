/*
 * Query that renames a parameter's column in its group table from ExistingFieldName to the
 * parameter's FieldName. It also stores the new name in the parameters system table. SQL Server
 * builds one conditional script, and PostgreSQL fills a script read from an embedded resource.
 * Oracle checks both columns first, then runs the rename and the update as separate statements.
 * The SQL Server and Oracle paths do nothing when the target column already exists.
 */
namespace SelroLia.DOCs.DatabaseObjects.Queries
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using ParameterInfo = SelroLia.DOCs.Data.ParameterInfo;

    /// <summary />
    public class RenameParameterInfoFieldQuery : Query
    {
        /// <summary />
        public RenameParameterInfoFieldQuery(ParameterGroup group, ParameterInfo parameter, string existingFieldName, DatabaseGateway database)
            : base(database)
        {
            Group = group;
            Parameter = parameter;
            ExistingFieldName = existingFieldName;
        }

        /// <summary />
        public ParameterGroup Group { get; set; }

        /// <summary />
        public ParameterInfo Parameter { get; set; }

        /// <summary />
        public string ExistingFieldName { get; set; }

        /// <summary />
        public override void GetSqlText(StringBuilder builder)
        {
            string tableName = EscapeLiteral(Group.TableName);
            string fieldName = EscapeLiteral(Parameter.FieldName);
            string existingFieldName = EscapeLiteral(ExistingFieldName);

            // The whole block is skipped when the new column already exists, so running it a
            // second time changes nothing.
            builder.AppendFormat("IF NOT EXISTS (SELECT name FROM syscolumns WHERE id = OBJECT_ID(N'[dbo].[{0}]') AND name = N'{1}')", tableName, fieldName);
            builder.AppendLine();
            builder.AppendLine("BEGIN");
            {
                // This IF governs only the sp_rename line. The UPDATE below runs whenever the
                // outer condition holds, even if the old column is missing.
                builder.AppendFormat("IF EXISTS (SELECT name FROM syscolumns WHERE id = OBJECT_ID(N'[dbo].[{0}]') AND name = N'{1}')", tableName, existingFieldName);
                builder.AppendLine();
                builder.AppendFormat("  EXEC sp_rename '[dbo].[{0}].[{1}]', '{2}', 'COLUMN'", tableName, existingFieldName, fieldName);
                builder.AppendLine();
                // Example: with Parameter.Key.Id 42 and FieldName F_NEW, this sets the column
                // named by Fields.Parameters.FieldName to F_NEW in the parameters row whose
                // primary key is 42.
                builder.AppendFormat("UPDATE [dbo].[{0}] SET [{1}] = '{2}' WHERE [{3}] = {4}", SystemTables.Parameters, Fields.Parameters.FieldName, fieldName, Fields.Parameters.PK, Parameter.Key.Id);
                builder.AppendLine();
            }
            builder.Append("END");
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary />
		public override void GetPostgreSqlText(StringBuilder builder)
        {
            Assembly resourceAssembly = typeof(RenameParameterGroupTableQuery).Assembly;
            // The script comes from a manifest resource in the assembly of
            // RenameParameterGroupTableQuery. If the resource is absent the stream is null and the
            // StreamReader constructor throws.
            using (Stream stream = resourceAssembly.GetManifestResourceStream(resourceAssembly.GetName().Name + ".Queries.DatabaseObjects.PostgreSql.RenameParameterInfoField.sql"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // Placeholders {0} to {3} receive the table name, the new field name, the
                    // existing field name and the parameter id, in that order.
                    builder.AppendFormat(reader.ReadToEnd(), this.Group.TableName, this.Parameter.FieldName, this.ExistingFieldName, this.Parameter.Key.Id);
                }
            }
        }

        /// <summary />
        public override object ExecuteOracle(ExecuteType type)
        {
            // Returns 0 without any change when the target column already exists or the source
            // column does not, so a repeated run is a no-op.
            if (CheckOracleFieldExists(Group.TableName, Parameter.FieldName) || !CheckOracleFieldExists(Group.TableName, this.ExistingFieldName))
                return 0;

            string query = string.Format("ALTER TABLE {0} RENAME COLUMN {1} TO {2}", Table(Group.TableName), Field(this.ExistingFieldName), Field(this.Parameter.FieldName));
            // The system table is updated only after this call returns. If the rename throws, the
            // parameters row keeps its old field name.
            object result = Database.Execute(type, query, null, System.Data.CommandType.Text, -1);

            // Переименовываем поле в системной таблице параметров.
            UpdateQueryBuilder updater = UpdateQueryBuilder.Create(SystemTables.Parameters, this.Database);
            updater.SetFieldValue<Fields.Parameters>(Fields.Parameters.FieldName, updater.Escape(this.Parameter.FieldName));
            updater.Where.AddTerm<Fields.Parameters>(Fields.Parameters.PK, "=", this.Parameter.Key.Id);
            updater.ExecuteNonQuery(false);

            // The value returned is the ALTER TABLE result, not the update's.
            return result;
        }

        /// <summary />
        public override void GetOracleText(StringBuilder builder)
        {
            throw new NotSupportedException();
        }
    }
}

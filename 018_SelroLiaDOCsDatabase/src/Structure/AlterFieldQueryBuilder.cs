/*
 * Adds a column to a table or changes an existing one, producing separate text for SQL Server,
 * PostgreSQL and Oracle. The constructors resolve the table and field names through the base
 * query's helpers. The FieldInfo constructor then copies the size, nullability, default and
 * identity settings. For SQL Server and PostgreSQL the whole change is rendered as statement text.
 * On Oracle, an add runs a single statement guarded by a column-existence cache, while an alter
 * reads the current column from ALL_TAB_COLUMNS and runs separate statements for nullability, type
 * and default. Each path records the column in the shared column-exists cache and registers a
 * rollback action with the database that undoes that entry.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>
    /// Служит для создания запросов ALTER TABLE.
    /// </summary>
    public class AlterFieldQueryBuilder : StructureQuery
    {
        /// <summary>
        /// Captured once from the values manager at construction and used wherever a nullability
        /// clause is written ("NOT " plus this string) and as the compared value in the Oracle copy
        /// filter.
        /// </summary>
        private readonly string _nullValueString;
        /// <summary>
        /// Backing field for DefaultValue; it holds the value after conversion by the values
        /// manager, not the raw input.
        /// </summary>
        private string _defaultValue;

        #region Конструкторы
        /// <summary>
        /// Служит для создания запросов ALTER TABLE.
        /// </summary>
        /// <param name="table">Перечисление с именем таблицы, с которой связанно поле.</param>
        /// <param name="field">Перечисление с именем поля, которое нужно добавить или изменить.</param>
        /// <param name="type">Тип параметра поля таблицы отчета.</param>
        /// <param name="database">Соединение с базой данных.</param>
        public AlterFieldQueryBuilder(Enum table, Enum field, ParameterTypeId type, DatabaseGateway database)
            : this(table.EnumToString(), field.EnumToString(), type, database)
        {
        }

        /// <summary>
        /// Служит для создания запросов ALTER TABLE.
        /// </summary>
        /// <param name="tableName">Имя таблицы, с которой связанно поле.</param>
        /// <param name="field">Перечисление с именем поля, которое нужно добавить или изменить.</param>
        /// <param name="type">Тип параметра поля таблицы отчета.</param>
        /// <param name="database">Соединение с базой данных.</param>
        public AlterFieldQueryBuilder(string tableName, Enum field, ParameterTypeId type, DatabaseGateway database)
            : this(tableName, field.EnumToString(), type, database, null)
        {
        }

        /// <summary>
        /// Служит для создания запросов ALTER TABLE.
        /// </summary>
        /// <param name="tableName">Имя таблицы, с которой связанно поле.</param>
        /// <param name="fieldInfo">Метаданные изменяемого или создаваемого поля.</param>
        /// <param name="database">Соединение с базой данных.</param>
        public AlterFieldQueryBuilder(string tableName, FieldInfo fieldInfo, DatabaseGateway database)
            : this(tableName, fieldInfo.Name, fieldInfo.Type, database, null)
        {
            // These run after the chained constructor has assigned Type from fieldInfo.Type, which
            // matters because the DefaultValue setter converts its input according to the current
            // Type.
            Size = fieldInfo.Length;
            Nullable = fieldInfo.Nullable;
            DefaultConstraint = fieldInfo.DefaultConstraint;
            DefaultValue = fieldInfo.DefaultValue;
            Identity = fieldInfo.Identity;
        }

        /// <summary>
        /// Служит для создания запросов ALTER TABLE.
        /// </summary>
        /// <param name="tableName">Имя таблицы, с которой связанно поле.</param>
        /// <param name="fieldName">Имя поля, которое нужно добавить или изменить.</param>
        /// <param name="type">Тип параметра поля.</param>
        /// <param name="database">Соединение с базой данных.</param>
        /// <param name="expression">Выражение функции которую нужно добавить в поле.</param>
        public AlterFieldQueryBuilder(string tableName, string fieldName, ParameterTypeId type, DatabaseGateway database, string expression = null)
            : base(database)
        {
            // The chained constructors all end here, so every instance starts with Add set to true
            // and no Size, Nullable or DefaultValue until the caller sets them.
            _nullValueString = database.ValuesManager.NullValueString;

            // The "only" variants are used for catalog lookups by name (the PostgreSQL
            // information_schema check), while TableName and FieldName go into the statement text
            // itself.
            TableName = Table(tableName);
            TableNameOnly = CommonSqlExtensions.GetTableNameOnly(Database.Schema, Database.DatabaseServer, TableName);
            FieldName = Field(fieldName);
            FieldNameOnly = CommonSqlExtensions.GetTableNameOnly(Database.Schema, Database.DatabaseServer, FieldName);
            Expression = expression;

            // Add defaults to true, so the builder creates a column unless the caller sets Add to
            // false before building or executing.
            Type = type;
            Add = true;
        }
        #endregion

        #region Параметры таблицы

        /// <summary>
        /// Имя таблицы, с которой связанно поле.
        /// </summary>
        public string TableName { get; }

        /// <summary>
        /// Имя поля, которое нужно добавить или изменить.
        /// </summary>
        public string FieldName { get; }

        internal string TableNameOnly { get; }

        internal string FieldNameOnly { get; }

        /// <summary>
        /// Тип параметра поля таблицы отчета.
        /// </summary>
        public ParameterTypeId Type { get; set; }

        /// <summary>
        /// Размер поля.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Пустое ли значение поля или нет.
        /// </summary>
        public bool Nullable { get; set; }

        /// <summary>
        /// Значение поля по умолчанию.
        /// </summary>
        public string DefaultConstraint { get; }

        /// <summary>
        /// Выражение функции которую нужно заменить в поле.
        /// </summary>
        public string Expression { get; }

        /// <summary>
        /// Значение поля по умолчанию.
        /// </summary>
        public string DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                // Assigning the same value again is ignored, so an already converted value is not
                // converted a second time.
                if (_defaultValue == value)
                    return;
                // Null and empty values are stored as they are; anything else is converted using
                // the Type set at this moment, so a later change of Type does not reconvert a
                // stored default.
                _defaultValue = !string.IsNullOrEmpty(value) ? Database.ValuesManager.ConvertDefaultValue(Type, value) : value;
            }
        }

        /// <summary>
        /// Нужно ли создать новое поле или заменить старое?
        /// </summary>
        public bool Add { get; set; }

        /// <summary>
        /// Является ли поле ключевым?
        /// </summary>
        public bool Identity { get; set; }

        /// <summary>
        /// Зашифрована ли колонка?
        /// </summary>
        public bool ColumnEncrypted { get; set; }
        #endregion

        /// <summary>
        /// Used only as a readable label; the SQL Server text actually emitted uses "ADD" or "ALTER
        /// COLUMN", not this exact wording.
        /// </summary>
        public override string ShortDescription
        {
            get { return "ALTER TABLE " + TableName + " " + (Add ? "ADD" : "ALTER") + " COLUMN " + FieldName; }
        }

        /// <summary>
        /// On SQL Server the column is marked as existing before the statement runs, and the
        /// rollback action removes only that column's entry if the transaction is rolled back.
        /// </summary>
        internal override void ChecksBeforeExecution()
        {
            if (Database.DatabaseServer == DatabaseServerType.SqlServer)
            {
                TableColumnsExistCache.Instance.SetColumnExists(Database, TableName, FieldName, true);

                Database.AddAfterRollbackAction(
                    () => TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName));
            }

            base.ChecksBeforeExecution();
        }

        /// <summary>
        /// Marks the column again after execution and registers a rollback action that removes only
        /// this column, whereas the Oracle paths below remove the whole table entry on rollback.
        /// </summary>
        internal override void AfterExecution(object executeResult)
        {
            TableColumnsExistCache.Instance.SetColumnExists(Database, TableName, FieldName, true);

            Database.AddAfterRollbackAction(
                () => TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, FieldName));
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // Reuses an existing query context if one was already assigned, so repeated text
            // building shares the same initialization state.
            Context = Context ?? new QueryContext(this);
            BuildInitializeText(Database, Context);

            string columnName = CommonSqlExtensions.GetTableNameOnly(Database.Schema, Database.DatabaseServer, FieldName);

            // Single quotes are doubled so names containing a quote stay inside the N'...'
            // literals of the sys.columns existence check.
            string checkIfNotExists = String.Format(
                "IF NOT EXISTS(SELECT 1 FROM sys.columns " +
                "WHERE Name = N'{0}' AND Object_ID = Object_ID(N'{1}')) ",
                columnName.Replace("'", "''"),
                TableName.Replace("'", "''"));

            string variant = Add ? "ADD" : "ALTER COLUMN";

            // The existence guard is prepended only for computed columns (non-empty Expression);
            // an ordinary add or alter is emitted without it.
            if (!string.IsNullOrEmpty(Expression))
            {
                builder.Append(checkIfNotExists);
            }

            builder.Append("ALTER TABLE " + TableName + " " + variant + " ");

            // The default goes inline only when adding a non-encrypted column; in every other case
            // it is passed as empty here and may be added by the separate statement below.
            bool withDefaultValue = Add && !ColumnEncrypted;
            string defVal = withDefaultValue ? DefaultValue : "";
            string fieldText = SqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, TableName, FieldName, Type, Size, Nullable, withDefaultValue, defVal, DefaultConstraint, Identity, false, "", 1, 1, -1, Expression);

            builder.Append(fieldText);

            // Example: with Add false, DefaultValue "0" and no Expression, the output is the ALTER
            // COLUMN line followed by a new line reading "ALTER TABLE T ADD DEFAULT (0) FOR F"; an
            // encrypted column being added also takes this route.
            if (!withDefaultValue && !string.IsNullOrEmpty(DefaultValue) && string.IsNullOrEmpty(Expression))
            {
                builder.AppendLine("").Append("ALTER TABLE " + TableName + " ADD DEFAULT (" + DefaultValue + ") FOR " + FieldName);
            }
        }

        /// <summary>
        /// An add is wrapped in a DO block that checks information_schema.columns by the bare table
        /// and column names, so repeating the add does nothing when the column already exists.
        /// </summary>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            if (Add)
            {
                string text = PostgreSqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, TableName, FieldName, Type, Size, Nullable, Add, DefaultValue, DefaultConstraint, Identity, false, "", -1, Expression);
                builder.AppendLine(@"DO $$ BEGIN ");
                builder.AppendLine("IF(NOT EXISTS(SELECT column_name FROM information_schema.columns");
                builder.AppendLine(" WHERE table_name = '" + TableNameOnly.Replace("'", "''") + "' and column_name = '" + FieldNameOnly.Replace("'", "''") + "')) ");
                builder.AppendLine(" THEN");
                builder.AppendLine("  ALTER TABLE " + TableName + " ADD COLUMN " + text + ";");
                builder.AppendLine("END IF;");
                builder.AppendLine("END; $$");
            }
            else
            {
                // An alter emits three separate statements in this order: type, then default, then
                // nullability.
                GetPostgreSqlChangeTypeText(builder);
                GetPostgreSqlChangeDefaultValueText(builder);
                GetPostgreSqlChangeNullableText(builder);
            }
        }

        private void GetPostgreSqlChangeTypeText(StringBuilder builder)
        {
            string dbType = PostgreSqlExtensions.GetDbType(Type, Size, -1);

            string query = "ALTER TABLE " + TableName
                + " ALTER COLUMN " + FieldName + " TYPE " + dbType + ";";
            builder.AppendLine(query);
        }

        /// <summary>
        /// Encrypted columns and empty defaults produce no statement, so an existing default on the
        /// column is left as it is rather than dropped.
        /// </summary>
        private void GetPostgreSqlChangeDefaultValueText(StringBuilder builder)
        {
            if (ColumnEncrypted)
                return;

            if (string.IsNullOrEmpty(DefaultValue))
                return;

            string query = "ALTER TABLE " + TableName
                           + " ALTER COLUMN " + FieldName + " SET DEFAULT " + DefaultValue + ";";
            builder.AppendLine(query);
        }

        /// <summary>
        /// This statement is always emitted on alter: Nullable true yields "DROP NOT" and false
        /// yields "SET NOT", each followed by the null value string.
        /// </summary>
        private void GetPostgreSqlChangeNullableText(StringBuilder builder)
        {
            string setValue = Nullable ? "DROP" : "SET";
            string query = "ALTER TABLE " + TableName
                           + " ALTER COLUMN " + FieldName + " " + setValue + " NOT " + _nullValueString + ";";
            builder.AppendLine(query);
        }

        /// <summary>
        /// The data type is computed up front because the alter path compares it with the type
        /// currently stored in the catalog.
        /// </summary>
        public override object ExecuteOracle(ExecuteType executeType)
        {
            string dataType = Database.ValuesManager.GetDbType(Type, Size);

            if (Add)
            {
                var builder = new StringBuilder();
                GetOracleTextAddColumnQuery(builder);

                // The add statement runs only when the cache does not report the column; otherwise
                // nothing is executed and -1 is returned instead of the execution result.
                if (!TableColumnsExistCache.Instance.CheckColumnExists(Database, TableName, FieldName, true))
                {
                    object result = Database.Execute(executeType, builder.ToString());
                    TableColumnsExistCache.Instance.SetColumnExists(Database, TableName, FieldName, true);

                    Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveTable(Database, TableName));

                    return result;
                }
                return -1;
            }

            // The catalog query matches bare names, so the table name is reduced to its name only
            // and the field name is passed through RemoveParentheses.
            string tableNameOnly = Database.Naming.GetTableNameOnly(TableName);
            string fieldNameOnly = CommonSqlExtensions.RemoveParentheses(FieldName);

            GetCurrentOracleColumnProperties(tableNameOnly, fieldNameOnly, out bool currentNullable, out string currentDataType);

            // Nullability is adjusted first from the catalog value; the type change then receives
            // the old nullability so its copy step can filter rows when a nullable column becomes
            // required.
            ExecuteOracleChangeNullable(currentNullable, Nullable, executeType);
            // The comparison is case-insensitive and succeeds only when GetDbType spells the type
            // exactly as the catalog rebuild does, for example "VARCHAR2(50)".
            if (!string.Equals(dataType, currentDataType, StringComparison.OrdinalIgnoreCase))
            {
                ExecuteOracleChangeColumnType(dataType, currentNullable);
            }
            ExecuteOracleSetDefaultValue(executeType);

            // On the alter path the column is marked as existing, 0 is returned, and a rollback
            // clears the whole table entry from the cache.
            TableColumnsExistCache.Instance.SetColumnExists(Database, TableName, FieldName, true);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveTable(Database, TableName));

            return 0;
        }

        public override void GetOracleText(StringBuilder builder)
        {
            if (Add)
            {
                GetOracleTextAddColumnQuery(builder);
            }
            else
            {
                // The Oracle alter runs several statements chosen at run time from catalog data,
                // so no single text can be shown and a placeholder line is written instead.
                builder.AppendLine("*** ModifyFieldQueryBuilder performs several requests ***");
            }
        }

        private void GetOracleTextAddColumnQuery(StringBuilder builder)
        {
            // A computed column gets no data type: the null type concatenates as an empty string
            // and the definition becomes "AS (expression)" with no nullability clause.
            var hasExpression = !string.IsNullOrEmpty(Expression);
            var dataType = hasExpression ? null : Database.ValuesManager.GetDbType(Type, Size);

            builder.Append("ALTER TABLE " + TableName + " ADD " + FieldName + " " + dataType);

            if (hasExpression)
            {
                builder.Append(" AS (" + Expression + ")");
                return;
            }

            // A default is written only for NOT NULL columns; a nullable column is written with
            // just the null value string, and any default it has is not included.
            if (!Nullable)
            {
                if (!string.IsNullOrEmpty(DefaultValue))
                    builder.Append(" DEFAULT " + DefaultValue);
                builder.Append(" NOT");
            }

            builder.Append(" " + _nullValueString);
        }

        /// <summary>
        /// Reads nullability, type and character length for the column owned by the connecting
        /// user, whose name is upper-cased with the current culture to match the catalog.
        /// </summary>
        private void GetCurrentOracleColumnProperties(string tableName, string fieldName, out bool isNullable, out string currentDataType)
        {
            string query = @"
                SELECT
                    (CASE NULLABLE WHEN 'Y' THEN 1 ELSE 0 END) AS NULLABLE,
                    DATA_TYPE,
                    CHAR_LENGTH
                FROM
                    ALL_TAB_COLUMNS
                WHERE
                    OWNER = '" + Database.UserName.ToUpper(CultureInfo.CurrentCulture).Replace("'", "''") + @"' AND TABLE_NAME = '" + tableName.Replace("'", "''") + @"' AND COLUMN_NAME = '" + fieldName.Replace("'", "''") + "'";

            using (var reader = Database.ExecuteReader(query))
            {
                if (reader.Read())
                {
                    isNullable = reader.GetInt32(0) == 1;
                    currentDataType = reader.GetString(1);
                    // A character column with CHAR_LENGTH 50 and type VARCHAR2 becomes
                    // "VARCHAR2(50)"; a length of zero, as for non-character columns, leaves the
                    // bare type name.
                    int size = reader.GetInt32(2);
                    if (size > 0)
                    {
                        currentDataType += string.Format("({0})", size);
                    }
                }
                else
                {
                    // An alter on a column that does not exist fails here, before any statement
                    // has been executed.
                    throw new InvalidOperationException(string.Format("Column {0} not found in table {1}", FieldName, TableName));
                }
            }
        }

        /// <summary>
        /// Runs a MODIFY only when the nullability actually changes; when the old and new values
        /// are equal, nothing is executed.
        /// </summary>
        private void ExecuteOracleChangeNullable(bool prevIsNullable, bool newIsNullable, ExecuteType executeType)
        {
            if (prevIsNullable == newIsNullable)
                return;

            string strNullable = (newIsNullable ? string.Empty : "NOT ") + _nullValueString;

            string query = "ALTER TABLE " + TableName + "  MODIFY (" + FieldName + " " + strNullable + ")";
            Database.Execute(executeType, query);
        }

        private void ExecuteOracleSetDefaultValue(ExecuteType executeType)
        {
            if (ColumnEncrypted)
                return;

            if (string.IsNullOrEmpty(DefaultValue))
                return;

            string query = "ALTER TABLE " + TableName + " MODIFY (" + FieldName + " DEFAULT " + DefaultValue + ")";
            Database.Execute(executeType, query);
        }

        /// <summary>
        /// Oracle's type change is done by copying: a nullable temporary column is created, values
        /// are copied, the original is dropped and the temporary one renamed, and NOT NULL is set
        /// only after the data is in place.
        /// </summary>
        private void ExecuteOracleChangeColumnType(string dataType, bool isNullable)
        {
            // The temporary name is built from "t_Tmp" plus a unique id, so it cannot collide with
            // the column being changed.
            string tmpFieldName = Field(string.Format("t_Tmp{0}", CommonSqlExtensions.GetNextUniqueId()));
            try
            {
                // The temporary column is created through a nested builder with Add true and
                // Nullable true, so existing rows can receive the value without violating a
                // constraint.
                new AlterFieldQueryBuilder(TableName, tmpFieldName, Type, Database)
                {
                    Add = true,
                    Size = Size,
                    DefaultValue = DefaultValue,
                    Nullable = true
                }.ExecuteNonQuery();

                ExecuteOracleCopyOldColumnValuesToNewColumn(dataType, isNullable, tmpFieldName);

                Database.ExecuteNonQuery("ALTER TABLE " + TableName + " DROP COLUMN " + FieldName);
                Database.ExecuteNonQuery("ALTER TABLE " + TableName + " RENAME COLUMN " + tmpFieldName + " TO " + FieldName);
                // NOT NULL is applied only after the rename, once the column carries the copied
                // data under its final name.
                if (!Nullable)
                {
                    Database.ExecuteNonQuery("ALTER TABLE " + TableName + " MODIFY " + FieldName + " NOT " + _nullValueString);
                }
            }
            catch
            {
                // On any failure the temporary column is dropped; a failure of that drop is only
                // logged, and the original exception is rethrown.
                try
                {
                    new DropFieldQueryBuilder(TableName, tmpFieldName, Database).ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    NLogHelper.Log.Error(ex);
                }
                throw;
            }
        }

        private void ExecuteOracleCopyOldColumnValuesToNewColumn(string dataType, bool isNullable, string tmpFieldName)
        {
            var fieldText = FieldName;

            // CLOB and NCLOB targets wrap the source in TO_CLOB or TO_NCLOB, so the value is
            // converted during the copy.
            if (dataType == "CLOB" || dataType == "NCLOB")
                fieldText = "TO_" + dataType + "(" + FieldName + ")";

            var update = UpdateQueryBuilder.Create(TableName, Database);
            update.SetFieldValue(tmpFieldName, fieldText);
            // When a nullable column becomes NOT NULL, the update is restricted by a not-equal
            // term against the null value string on the old column.
            if (!Nullable & isNullable)
            {
                update.Where.AddTerm(FieldName, OperationType.NotEqual, _nullValueString);
            }

            update.ExecuteNonQuery();
        }
    }
}

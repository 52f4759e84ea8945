/*
 * Builds a DELETE statement for one table as T-SQL, PostgreSQL or Oracle text, and runs the Oracle
 * form. Each form writes DELETE FROM, the table name and any hints. It then adds either the Where
 * terms or, when MultipleOptions is set, a match against a derived table of value rows whose
 * columns are the keys of the base class's Values dictionary. The T-SQL and PostgreSQL generators
 * first create a QueryContext if none exists and call BuildInitializeText, which also prepares the
 * Where block and the recursive CTE query. An existence check for the table is written into the
 * SQL for T-SQL and PostgreSQL, while the Oracle path asks a cache before executing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.ChangingData
{
    /// <summary>
    /// Построитель запросов на удаление данных.
    /// </summary>
    public class DeleteQueryBuilder : FieldValuesQueryBuilder
    {
        /// <summary>
        /// Operator text used for every key-matching term in the multi-row forms, so each Values
        /// key becomes an equality between the target row and the derived row.
        /// </summary>
        private static readonly string _equal = OperationType.Equal.GetOperation();

        /// <summary>
        /// Message thrown by all three multi-row builders when Values has no keys to match on.
        /// </summary>
        private const string _emptyDeleteStringException = "Empty delete fields";
        private const string _deleteFrom = "DELETE FROM ";
        private const string _where = "WHERE";

        /// <summary>
        /// Конструктор построителя запросов на удаление данных.
        /// </summary>
        /// <param name="table">Таблица.</param>
        /// <param name="database">Подключение к базе данных.</param>
        protected DeleteQueryBuilder(string table, DatabaseGateway database)
            : base(table, database)
        {
        }

        /// <summary>
        /// Создает запрос на удаление по имени таблицы.
        /// </summary>
        /// <param name="table">Таблица.</param>
        /// <param name="database">Подключение к базе данных.</param>
        public static DeleteQueryBuilder Create(string table, DatabaseGateway database)
        {
            return new DeleteQueryBuilder(table, database);
        }

        /// <summary>
        /// Создает запрос на удаление по перечислению таблиц.
        /// </summary>
        /// <param name="tableName">Таблица в виде перечисления.</param>
        /// <param name="database">Подключение к базе данных.</param>
        public static DeleteQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database)
        where TEnum : Enum
        {
            // The constructor gets null here because TableName is resolved through the instance's
            // Table method, which needs an existing builder to be called on.
            var result = new DeleteQueryBuilder(null, database);
            result.TableName = result.Table(tableName.EnumToString());

            return result;
        }

        /// <summary>
        /// Создает запрос на удаление по группе параметров.
        /// </summary>
        /// <param name="table">Группа параметров.</param>
        /// <param name="database">Подключение к базе данных.</param>
        public static DeleteQueryBuilder Create(ParameterGroup table, DatabaseGateway database)
        {
            // Same two-step setup as the enum overload, with the table resolved from the parameter
            // group.
            var result = new DeleteQueryBuilder(null, database);
            result.TableName = result.Table(table);

            return result;
        }

        /// <summary>
        /// Рекурсивный запрос для использования с CTE.
        /// </summary>
        public CTEQueryBuilder RecursiveQuery { get; set; }

        /// <summary>
        /// При генерации, сгенерировать условие для проверки того, что таблица существует. 
        /// </summary>
        public bool CheckTableExistence { get; set; }

        /// <inheritdoc/>
        protected override bool SupportsWhereBlock => true;

        /// <summary>
        /// Подсказки для СУБД, которые следует добавить после слова DELETE.
        /// </summary>
        public string Hints { get; set; }

        /// <inheritdoc/>
        protected sealed override bool CanApplyRecursion => base.CanApplyRecursion && RecursiveQuery != null;

        /// <summary>
        /// Pads the hints with one space on the side the caller needs and returns an empty string
        /// when there are none, so no stray space is written. With Hints "X", leftSpace true gives
        /// " X" for the T-SQL form, which puts hints after the table name. False gives "X ", which
        /// the PostgreSQL and Oracle forms place before it.
        /// </summary>
        private string GetHintsQueryText(bool leftSpace = false)
        {
            if (string.IsNullOrEmpty(Hints))
            {
                return string.Empty;
            }

            return leftSpace ? " " + Hints : Hints + " ";
        }

        /// <inheritdoc/>
        public override void GetSqlText(StringBuilder builder)
        {
            // The context is created once and reused by later calls on the same builder.
            Context ??= new QueryContext(this);

            // Initialization runs before any text is written, so the Where block and the recursive
            // query are prepared with this context.
            BuildInitializeText(Database, Context);

            // IF OBJECT_ID('TablaceName','U') IS NOT NULL
            if (CheckTableExistence)
            {
                // OBJECT_ID with type 'U' is null unless a user table of that name exists, so the
                // IF governs the statement written after it. TableName is inserted inside the
                // quoted literal as it stands.
                builder.AppendFormat("IF OBJECT_ID('{0}','U') IS NOT NULL", TableName);
                builder.AppendLine();
            }

            AppendSqlCheckNotExistsSelect(builder);
            // The CTE text is written before DELETE so that its WITH clause leads the statement.
            RecursiveQuery?.GetSqlText(builder);

            builder
                .Append(_deleteFrom)
                .Append(TableName)
                .Append(GetHintsQueryText(leftSpace: true));

            // In multi-row mode T-SQL uses a second FROM clause with a join, which limits the
            // deletion to target rows that match a value row.
            if (MultipleOptions != null)
            {
                BuildSqlValuesPart(builder);
            }

            // Without terms no WHERE clause is written, and the statement is limited only by the
            // join, if there is one.
            if (ExistTermsInWhereBlock)
            {
                builder.AppendLine();
                Where.AppendText(builder, _where);
            }

            AppendOptions(builder);
        }

        private void BuildSqlValuesPart(StringBuilder builder)
        {
            Dictionary<string, object>.KeyCollection selectFieldCollection = Values.Keys;

            // Preconditions of the multi-row form: at least one key, plus non-empty aliases for
            // both the derived table and the target table. Empty strings also raise
            // ArgumentNullException.
            if (selectFieldCollection.Count == 0)
            {
                throw new InvalidOperationException(_emptyDeleteStringException);
            }

            string dataTableAlias = MultipleOptions.DataTableAlias;
            if (string.IsNullOrEmpty(dataTableAlias))
            {
                throw new ArgumentNullException(nameof(MultipleOptions.DataTableAlias));
            }

            if (string.IsNullOrEmpty(TableAlias))
            {
                throw new ArgumentNullException(nameof(TableAlias));
            }

            var termBlock = new TermBlock(this);
            foreach (string fieldName in selectFieldCollection)
            {
                // With keys A and B, TableAlias t and derived alias d, this yields terms equating
                // t.A with d.A and t.B with d.B, written later after ON.
                termBlock.AddTerm(TableAlias, fieldName, _equal, dataTableAlias, fieldName);
            }

            // Produces FROM table alias INNER JOIN ( rows ) derivedAlias ON terms, following the
            // DELETE FROM line.
            builder.AppendLine()
                .AppendFormat("FROM {0} {1} INNER JOIN", TableName, TableAlias).AppendLine()
                .AppendLine("(");

            // The rows between the parentheses come from the base class's BuildValuesPartSql.
            BuildValuesPartSql(builder, false);

            builder.AppendLine()
                .Append(") ").Append(dataTableAlias).AppendLine();

            termBlock.AppendText(builder, "ON");
        }

        /// <inheritdoc/>
        protected override void BuildUnionValuesPartSql(StringBuilder builder)
        {
            // UNION ALL joins the value parts without removing duplicate rows.
            builder.AppendLine()
                .Append("UNION ALL").AppendLine();
        }

        /// <inheritdoc/>
        protected override void AppendValuesPartSql(StringBuilder builder, int startIndex, int partSize)
        {
            // Each part is wrapped as SELECT * FROM ( rows ) AS alias ( columns ), which names the
            // derived columns by key so the ON terms can refer to them.
            builder.Append("SELECT * FROM (")
                .AppendLine();

            BuildTableValuesPartSql(builder, startIndex, partSize);

            if (MultipleOptions == null)
            {
                throw new InvalidOperationException("MultipleOptions");
            }

            builder.AppendLine()
                .Append(") AS ").Append(MultipleOptions.DataTableAlias).AppendLine()
                .Append('(').AppendLine();

            BuildFieldNames(builder);
            builder.Append(')');
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            // The PostgreSQL existence check is an anonymous DO block. It sets the search path to
            // the gateway schema and looks the bare table name up in information_schema.tables
            // among entries whose type contains TABLE. It is written only when there is no
            // not-exists check.
            if (CheckTableExistence && CheckNotExistsSelect == null)
            {
                builder
                    .AppendFormat(
                        "DO $do$ BEGIN SET SEARCH_PATH = '{0}'; IF EXISTS(select(case when table_name is not null then 1 end) \"TableExists\"  from information_schema.tables tables where table_schema = '{0}' and tables.table_type like '%TABLE%'  and tables.table_name = '{1}') THEN ",
                        Database.Schema,
                        Database.Naming.GetTableNameOnly(TableName));

                builder.AppendLine();
            }

            Context ??= new QueryContext(this);

            BuildInitializeText(Database, Context);

            // The recursive query text precedes DELETE, as in the T-SQL form.
            RecursiveQuery?.GetPostgreSqlText(builder);

            builder.Append(_deleteFrom)
                .Append(GetHintsQueryText())
                .Append(TableName);

            if (MultipleOptions != null)
            {
                BuildPostgreSqlValuesPart(builder);
                // The not-exists check joins the EXISTS condition with AND, because the multi-row
                // part has already opened the WHERE clause.
                if (CheckNotExistsSelect != null)
                {
                    AppendPostgreSqlCheckNotExistsSelect(builder, "AND");
                }
            }
            else
            {
                builder.AppendLine();

                // When a not-exists check is present it takes the WHERE keyword, and the Where
                // terms follow it with AND.
                if (CheckNotExistsSelect == null)
                {
                    Where.AppendText(builder, _where);
                }
                else
                {
                    AppendPostgreSqlCheckNotExistsSelect(builder, _where);
                    Where.AppendText(builder, "AND");
                }
            }

            // The same condition as the opening, so the DO block is closed exactly when it was
            // opened.
            if (CheckTableExistence && CheckNotExistsSelect == null)
            {
                builder.AppendLine("; END IF; END $do$");
            }
        }

        private void BuildPostgreSqlValuesPart(StringBuilder builder)
        {
            Dictionary<string, object>.KeyCollection selectFieldCollection = Values.Keys;

            if (selectFieldCollection.Count == 0)
            {
                throw new InvalidOperationException(_emptyDeleteStringException);
            }

            string dataTableAlias = MultipleOptions.DataTableAlias;

            if (string.IsNullOrEmpty(dataTableAlias))
            {
                throw new ArgumentNullException(nameof(MultipleOptions.DataTableAlias));
            }

            if (string.IsNullOrEmpty(TableAlias))
            {
                throw new ArgumentNullException(nameof(TableAlias));
            }

            var termBlock = new TermBlock(this);
            foreach (string fieldName in selectFieldCollection)
            {
                termBlock.AddTerm(TableAlias, fieldName, _equal, dataTableAlias, fieldName);
            }

            // Unlike T-SQL, PostgreSQL matches rows through a correlated EXISTS subquery: alias
            // WHERE EXISTS ( SELECT 1 FROM ( rows ) AS d ( columns ) WHERE terms ).
            builder.AppendLine(" " + TableAlias)
                .AppendLine(" WHERE EXISTS (")
                .AppendLine(" SELECT 1 FROM (");

            // Rows are written by one call here instead of through BuildValuesPartSql, so this
            // form has a single derived table with no UNION ALL parts.
            BuildTableValuesPartSql(builder, 0, -1);

            builder.AppendLine()
                .AppendLine(") AS " + dataTableAlias);
            builder.AppendLine("(");
            BuildFieldNames(builder);
            builder.AppendLine(")");

            var whereCondition = new StringBuilder();
            // The key terms are rendered into a separate buffer and then appended after WHERE
            // inside the subquery.
            termBlock.GetText(Database, whereCondition);

            builder.Append(" WHERE ").AppendLine(whereCondition.ToString());
            // The Where terms go inside the EXISTS subquery with AND, so they filter the same
            // correlated row.
            if (ExistTermsInWhereBlock)
            {
                Where.AppendText(builder, " AND ");
                builder.AppendLine();
            }

            builder.AppendLine(")");
        }

        /// <inheritdoc />
        public override object ExecuteOracle(ExecuteType type)
        {
            // A non-null result from the not-exists check skips the delete and reports 0 without
            // running any statement.
            if (CheckNotExistsSelect?.ExecuteScalar(false) != null)
            {
                return 0;
            }

            // For Oracle, table existence is read from a cache instead of being written into the
            // SQL, and a missing table also gives 0.
            if (CheckTableExistence && !TableExistCache.Instance.CheckTableExists(Database, TableName))
            {
                return 0;
            }

            var queryText = new StringBuilder();
            GetOracleText(queryText);

            // The statement runs with a snapshot of the current parameters, as plain command text.
            return Database.Execute(type, queryText.ToString(), GetParametersSnapshot(), CommandType.Text);
        }

        /// <inheritdoc />
        public override void GetOracleText(StringBuilder builder)
        {
            builder.Append(_deleteFrom);
            builder.Append(GetHintsQueryText());
            builder.Append(TableName);

            // The alias is optional here, but multi-row mode requires it.
            if (!string.IsNullOrEmpty(TableAlias))
            {
                builder.Append(' ').Append(TableAlias);
            }

            // Multi-row mode returns early, so neither RecursiveQuery nor the plain WHERE branch
            // below is written in that case.
            if (MultipleOptions != null)
            {
                BuildOracleMultiplePart(builder);
                return;
            }

            if (RecursiveQuery != null)
            {
                // The recursive query is placed inside the IN subquery, directly before SELECT
                // ROWID. Rows are then deleted by ROWID, with the Where terms applied inside that
                // subquery.
                builder
                    .AppendLine()
                    .AppendLine("WHERE ROWID IN (");

                RecursiveQuery.GetOracleText(builder);
                builder.Append("SELECT ROWID FROM ").Append(TableName);

                if (ExistTermsInWhereBlock)
                {
                    Where.AppendText(builder, _where);
                }

                builder
                    .AppendLine()
                    .Append(')');
            }
            else if (ExistTermsInWhereBlock)
            {
                builder.AppendLine();
                Where.AppendText(builder, _where);
            }
        }

        private void BuildOracleMultiplePart(StringBuilder builder)
        {
            // Copied to a list because the same keys are passed twice to
            // BuildOracleMultipleWithSelectBlock, as the selected columns and as the derived
            // column names.
            var termKeys = Values.Keys.ToList();

            if (termKeys.Count == 0)
            {
                throw new InvalidOperationException(_emptyDeleteStringException);
            }

            string dataTableAlias = MultipleOptions.DataTableAlias;

            if (string.IsNullOrEmpty(dataTableAlias))
            {
                throw new ArgumentNullException(nameof(MultipleOptions.DataTableAlias));
            }

            if (string.IsNullOrEmpty(TableAlias))
            {
                throw new ArgumentNullException(nameof(TableAlias));
            }

            var termBlock = new TermBlock(this);

            foreach (string key in termKeys)
            {
                termBlock.AddTerm(TableAlias, key, _equal, dataTableAlias, key);
            }

            // The Oracle multi-row form is WHERE EXISTS ( SELECT 1 FROM ( rows ) derivedAlias
            // WHERE terms [AND Where terms] ).
            builder
                .AppendLine()
                .AppendLine(" WHERE EXISTS (")
                .Append(" SELECT 1 FROM (");

            BuildOracleMultipleWithSelectBlock(builder, dataTableAlias, termKeys, termKeys, false, true);

            var whereCondition = new StringBuilder();
            termBlock.GetText(Database, whereCondition);

            builder
                .Append(") ").AppendLine(dataTableAlias)
                .Append(" WHERE ").Append(whereCondition.ToString());

            if (ExistTermsInWhereBlock)
            {
                builder.AppendLine();
                // The Where terms continue the subquery's condition with AND.
                Where.AppendText(builder, " AND");
            }

            builder
                .AppendLine()
                .Append(')');
        }

        /// <inheritdoc/>
        public override string ShortDescription => _deleteFrom + TableName;

        /// <inheritdoc/>
        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            // The base initialization always runs first. The suppression flag then stops only the
            // Where and recursive-query initialization that follows.
            base.BuildInitializeText(database, context);

            if (SuppressInitializeTextBuilding)
            {
                return;
            }

            Where.BuildInitializeText(database, context);
            RecursiveQuery?.BuildInitializeText(database, context);
        }
    }
}

/*
 * Builds a SELECT over an inline set of constant rows, written as a VALUES list aliased as a table
 * with named columns, optionally followed by more queries joined with UNION or UNION ALL and then
 * a WHERE clause. Rows are filled either by the caller setting field values or, through the second
 * factory, from a slice of a DynamicDataTable. There are separate renderers for generic SQL,
 * PostgreSQL and Oracle. Generic SQL relies on base-class building that calls back into the two
 * protected overrides here. Queries added with AddSelect share this builder's Parameters, and the
 * All flag is pushed to nested Union objects at render time.
 */
namespace SelroLia.DOCs.Database.Select
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Interfaces;

    /// <summary>Построитель текста конструкции SQL.</summary>
    public class ConstantSelectQueryBuilder : FieldValuesQueryBuilder
    {
        /// <summary>
        /// Only the Oracle renderer reads this flag. Because the constructor is protected, it can
        /// be set only through the Create factories.
        /// </summary>
        private bool _useCte = true;
        private readonly List<Query> _selects = new List<Query>();

        protected ConstantSelectQueryBuilder(string tableName, DatabaseGateway database)
            : base(tableName, database)
        {
        }

        /// <summary>
        /// The capacity is handed to UseMultipleOptions, so a builder made here starts in
        /// multiple-row mode.
        /// </summary>
        public static ConstantSelectQueryBuilder Create(string tableName, DatabaseGateway database, int valuesCapacity = 4, bool useCte = true)
        {
            var queryItem = new ConstantSelectQueryBuilder(tableName, database) {_useCte = useCte};
            queryItem.UseMultipleOptions(valuesCapacity);
            return queryItem;
        }

        public static ConstantSelectQueryBuilder Create(DatabaseGateway database, DynamicDataTable dataTable, bool useCte = true, int? skipPartSize = null, int? takePartSize = null)
        {
            if (dataTable == null)
                throw new System.ArgumentNullException(nameof(dataTable));

            var naming = database.Naming;
            var count = dataTable.RowCount;
            // The slice runs from start up to, but not including, end. For example, with 10 rows,
            // skip 4 and take 3, rows 4 to 6 are used. With take 20, end is clipped to 10. With no
            // take, end equals the row count. If skip is at least the row count, the loop adds no
            // values.
            var start = skipPartSize ?? 0;
            var end = takePartSize != null ? start + takePartSize.Value : count;
            if (end > count)
                end = count;

            var queryItem = new ConstantSelectQueryBuilder(naming.GetTableName(dataTable.Name, true), database) { _useCte = useCte };
            // The capacity passed is end, not the size of the slice.
            queryItem.UseMultipleOptions(end);
            // Columns are the outer loop and rows the inner one, so each field gets its values in
            // row order. Rows therefore line up by index across fields.
            foreach (DynamicDataColumn column in dataTable.Columns)
            {
                var fieldName = naming.GetFieldName(column.Name);
                for (var i = start; i < end; i++)
                {
                    // Each cell is converted to escaped text, taking the column's nullability into
                    // account, before it is stored.
                    var value = ValuesToEscapedConverter.Escape(queryItem, column.GetWrappedValue(i), column.IsNullable);
                    queryItem.SetFieldValue(fieldName, value);
                }
            }

            return queryItem;
        }

        public override string ShortDescription => "SELECT * FROM VALUES as " + TableName;


        protected override bool SupportsWhereBlock => true;

        public bool All { get; set; }

        public bool IsEmptyUnions => _selects.Count == 0;

        public Union AddUnion()
        {
            var queryItem = new Union(Database);
            AddSelect(queryItem);
            return queryItem;
        }

        public void AddSelect(Query queryItem)
        {
            // Adding the builder to itself would make rendering recurse forever, so it is rejected
            // here.
            if (this == queryItem)
                throw new System.ArgumentException("'select' equals to 'this'");
            // The context is created before the shared Parameters object is handed to the child
            // query. The child's parameters then belong to the same collection as this builder's.
            CreateContext();
            queryItem.Parameters = Parameters;
            _selects.Add(queryItem);
            if (queryItem is IQueryItemWithParent queryItemWithParent)
                queryItemWithParent.ParentQuery = this;
        }

        /// <summary>
        /// Emits the added queries with a UNION separator only between them. Each Union's All is
        /// overwritten with this builder's All right before it renders.
        /// </summary>
        void GetText(StringBuilder builder, System.Action<Query, StringBuilder> getSelectText)
        {
            for (var i = 0; i < _selects.Count; i++)
            {
                if (i > 0)
                    builder.AppendLine().AppendLine(All ? " UNION ALL " : " UNION ").AppendLine();

                if (_selects[i] is Union union)
                    union.All = All;

                getSelectText(_selects[i], builder);
            }
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // Rendering fails if any field holds a null entry instead of a value.
            if (Values.Values.Any(value => value == null))
                throw new System.InvalidOperationException("Values contains null element");

            BuildValuesPartSql(builder, true);
            // The VALUES part comes first, then one more separator and the added queries. The
            // WHERE clause is appended after all of them.
            if (!IsEmptyUnions)
            {
                builder.AppendLine().AppendLine(All ? " UNION ALL " : " UNION ").AppendLine();
                GetText(builder, (select, sb) => select.GetSqlText(sb));
            }
            if (Where.Count > 0)
            {
                builder.AppendLine();
                Where.AppendText(builder, "WHERE");
            }
        }

        protected override void BuildUnionValuesPartSql(StringBuilder builder)
        {
            // Parts of the values list are always joined with UNION ALL, whatever All is set to.
            builder.AppendLine().Append("UNION ALL").AppendLine();
        }

        /// <summary>
        /// Each part becomes a derived table aliased with TableName and given the column name list.
        /// </summary>
        protected override void AppendValuesPartSql(StringBuilder builder, int startIndex, int partSize)
        {
            builder
                .Append("SELECT * FROM (")
                .AppendLine();

            BuildTableValuesPartSql(builder, startIndex, partSize);

            builder
                .AppendLine()
                .Append(") AS ")
                .Append(TableName)
                .AppendLine()
                .Append('(')
                .AppendLine();

            BuildFieldNames(builder);
            builder
                .Append(')');
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            if (Values.Values.Any(value => value == null))
                throw new System.InvalidOperationException("Values contains null element");

            builder.Append("SELECT * FROM (").AppendLine();

            if (MultipleOptions != null)
            {
                builder.Append("VALUES");
                CheckTableValues();
                // countRow is the index of the last row, taken from the first field's list. With 3
                // rows it is 2, the loop runs over 0 to 2, and commas follow rows 0 and 1 only.
                var countRow = ((List<object>)Values.First().Value).Count - 1;   // Количество строк
                for (var i = 0; i <= countRow; i++)
                {
                    builder.AppendLine().AppendLine("(");
                    var fields = GetRowValuesAsString(i);
                    for (var j = 0; j < fields.Count; j++)
                    {
                        var field = fields[j];
                        // A value that starts with a double quote followed by @ loses the double
                        // quotes at both ends, so a quoted @p1 is written bare as @p1.
                        if (field.StartsWith("\"@"))
                            fields[j] = field.Trim(new [] { '"' });
                    }
                    builder
                        .Append('\t')
                        .AppendLine(string.Join(", ", fields))
                        .Append(')');

                    if (i != countRow)
                        builder.Append(',');
                }
            }
            else
            {
                // In single-row mode, all values form one parenthesized row, with one value per
                // line.
                builder
                    .AppendLine("VALUES")
                    .AppendLine("(");
                var values = Values.Select(value => $"\t{value.Value}").ToList();
                for (var j = 0; j < values.Count; j++)
                {
                    var fields = values[j];
                    // Each entry carries a leading tab, so the tab is stripped before the quotes
                    // are trimmed and then added back.
                    if (fields.StartsWith("\t\"@"))
                        values[j] = "\t" + fields.TrimStart('\t').Trim(new [] { '"' });
                }

                builder.AppendLine(string.Join(","  + System.Environment.NewLine, values));
            }

            BuildTableFields(builder);

            if (!IsEmptyUnions)
            {
                builder.AppendLine().AppendLine(All ? " UNION ALL " : " UNION ").AppendLine();
                GetText(builder, (q, sb) => q.GetPostgreSqlText(sb));
            }
            // SupportsWhereBlock is always true in this class, so only the condition count decides
            // whether WHERE is written.
            if (SupportsWhereBlock && Where.Count > 0)
            {
                builder.AppendLine();
                Where.AppendText(builder, "WHERE");
            }
        }

        /// <summary>
        /// Closes the derived table opened by the PostgreSQL renderer and appends the alias and the
        /// column name list.
        /// </summary>
        internal void BuildTableFields(StringBuilder builder)
        {
            builder
                .AppendLine()
                .Append(") AS ")
                .Append(TableName)
                .AppendLine()
                .Append('(')
                .AppendLine();

            BuildFieldNames(builder);
            builder.Append(')');
        }

        public override void GetOracleText(StringBuilder builder)
        {
            // The field names are taken in the key order of Values and passed to the Oracle block
            // builder along with the CTE flag.
            var fieldNames = Values.Keys.ToList();
            if (fieldNames.Count == 0)
                throw new System.InvalidOperationException("Empty fields");

            BuildOracleMultipleWithSelectBlock(builder, TableName, fieldNames, selectAll: true, useCte: _useCte);

            if (!IsEmptyUnions)
            {
                builder.AppendLine().AppendLine(All ? " UNION ALL " : " UNION ").AppendLine();
                GetText(builder, (q, sb) => q.GetOracleText(sb));
            }
            if (Where.Count > 0)
            {
                builder.AppendLine();
                Where.AppendText(builder, "WHERE");
            }
        }
    }
}

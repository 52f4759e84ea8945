/*
 * Renders a SQL membership condition for a field in one of four forms: a constant true or false
 * when there is nothing to match, a comparison with a subquery, a function call over the values,
 * or an IN list of literal values. Which constructor runs decides the form, by filling Values,
 * Select or FunctionName. InitInternals reads the database's MaxInListItemsCount, and GetText uses
 * it to split long lists into several IN clauses. Clone and FixedForCloning carry the fixed flag
 * down into a nested query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Terms
{
    public class OneOfTerm : TermBlockItem, IInitializedQueryItem
    {
        /// <summary>
        /// Backs FixedForCloning; Clone sets this field through its object initializer, so the copy
        /// skips the setter's push into Select.
        /// </summary>
        private bool isFixed;

        internal OneOfTerm(string fieldName)
        {
            this.Field = fieldName;
            this.Not = false;
        }

        internal OneOfTerm(string fieldName, bool not)
        {
            this.Field = fieldName;
            this.Not = not;
        }

        /// <summary>
        /// With a type, each value is escaped through the query before the chained constructor
        /// copies it into Values.
        /// </summary>
        internal OneOfTerm(string fieldName, IEnumerable values, ParameterTypeId type, Query query, bool not = false)
            : this(fieldName, GetPreparedValues(values, type, query), not, query.Database)
        {
            this.Not = not;
        }

        /// <summary>
        /// Copies the values into a new list, so later changes to the source don't reach the term;
        /// without a database, MaxInListItemsCount stays 0.
        /// </summary>
        public OneOfTerm(string fieldName, IEnumerable values, bool not = false, DatabaseGateway database = null)
            : this(fieldName, not)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            this.Values = new List<object>();
            foreach (object val in values)
                this.Values.Add(val);

            if (database != null)
                InitInternals(database);
        }

        public OneOfTerm(string fieldName, Query select)
            : this(fieldName)
        {
            this.Select = select ?? throw new ArgumentNullException(nameof(select));
            this.InitInternals(select.WithContext().Database);
        }

        /// <summary>
        /// Leaves Field null, so GetSelectItemText writes nothing before IN unless ExistsInSelect
        /// is set.
        /// </summary>
        public OneOfTerm(Query select)
        {
            this.Select = select ?? throw new ArgumentNullException(nameof(select));
            this.InitInternals(select.WithContext().Database);
        }

        /// <summary>
        /// The array itself becomes Values, so the list is fixed-size; GetText renders it as
        /// FunctionName(a, b) only when FunctionInSelect is true and Select is null.
        /// </summary>
        public OneOfTerm(string functionName, string[] values, bool functionInSelect)
        {
            this.FunctionName = functionName ?? throw new ArgumentNullException(nameof(functionName));
            this.Values = values ?? throw new ArgumentNullException(nameof(values));
            this.FunctionInSelect = functionInSelect;
        }

        public string Field { get; set; }

        public bool Not { get; set; }

        public bool ExistsInSelect { get; set; }

        public bool FunctionInSelect { get; set; }

        public string FunctionName { get; set; }

        public IList<object> Values { get; protected set; }

        public Query Select { get; internal set; }

        protected int MaxInListItemsCount { get; set; }

        public bool AsJoin { get; set; }

        /// <summary>
        /// Joins each segment with commas and attaches a hint for a SQL comment. When the total
        /// exceeds the segment size, every hint gives the segment's count, the total and the start
        /// index; for segments of 999, 999 and 502 out of 2500, the start index reads 0, 999 and
        /// 1998. A lone segment gets a plain count only above 10 items, so a 5-item list carries no
        /// hint.
        /// </summary>
        private List<ValuesPart> ConvertValuesToStrings()
        {
            var result = new List<ValuesPart>();

            if (this.Values.IsNullOrEmpty())
                return result;

            var valuesCount = this.Values.Count;
            var hint = valuesCount > this.MaxInListItemsCount - 1;

            int start = 0;
            foreach (var segment in this.Values.SplitBySegments(this.MaxInListItemsCount - 1))
            {
                var valuesSegmentCount = segment.Count > 10 ? $"count: {segment.Count}" : null;

                var valuesCountHint = hint
                    ? $"count: {segment.Count}; total  {valuesCount}; start index: {start}"
                    : valuesSegmentCount;

                var joinedValues = string.Join(", ", segment);

                result.Add(new ValuesPart(valuesCountHint, joinedValues));

                start += segment.Count;
            }

            return result;
        }

        /// <summary>
        /// Without a type the values pass through untouched; with a type, each value becomes
        /// query.Escape's value. The LINQ Select is deferred, so escaping runs when the caller
        /// enumerates the result.
        /// </summary>
        private static IEnumerable GetPreparedValues(IEnumerable values, ParameterTypeId? type, Query query)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));

            if (values == null)
                throw new ArgumentNullException(nameof(values));

            return type.HasValue
                ? values.Cast<object>().Select(x => query.Escape(x, type.Value).Value)
                : values;
        }

        private void GetValuesPartText(StringBuilder builder, ValuesPart valuesPart, bool multiPart)
        {
            if (multiPart)
                builder.Append('(');

            builder.Append(this.Field ?? "");

            if (this.Not)
                builder.Append(" NOT");

            builder.Append(" IN");

            if (valuesPart.ValuesCountHint != null)
                builder.Append(" /*" + valuesPart.ValuesCountHint + "*/");

            builder
                .Append(" (")
                .Append(valuesPart.JoinedValues)
                .Append(')');

            if (multiPart)
                builder.Append(')');
        }

        private void GetFunctionText(StringBuilder builder)
        {
            builder.Append(this.FunctionName)
                .Append('(')
                .Append(string.Join(", ", this.Values))
                .Append(')');
        }

        /// <summary>
        /// ExistsInSelect ignores Field and wraps the subquery in [NOT] EXISTS. Otherwise Field is
        /// compared with the subquery, written in the dialect of Select's database; any other
        /// server type throws NotSupportedException.
        /// </summary>
        private void GetSelectItemText(StringBuilder builder)
        {
            if (this.ExistsInSelect)
            {
                builder.Append(this.Not ? "NOT EXISTS (" : "EXISTS (");
            }
            else
            {
                builder.Append(this.Field);

                // A TOP 1 subquery yields at most one row, so a non-negated term compares it with =
                // instead of IN.
                if (!this.Not && this.Select is SelectQueryBuilder selectBuilder && selectBuilder.Top == 1)
                    builder.Append(" = (");
                else
                    builder.Append(this.Not ? " NOT IN (" : " IN (");
            }

            builder.AppendLine();

            switch (this.Select.Database.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    this.Select.GetSqlText(builder);
                    break;
                case DatabaseServerType.Oracle:
                    this.Select.GetOracleText(builder);
                    break;
                case DatabaseServerType.PostgreSql:
                    this.Select.GetPostgreSqlText(builder);
                    break;
                default:
                    throw new NotSupportedException($"DatabaseServer = {this.Select.Database.DatabaseServer}");
            }

            builder.AppendLine();
            builder.Append(')');
        }

        /// <summary>
        /// Picks the form in this order. With no Select, no values and no function, the result is 1
        /// = 0, or 1 = 1 under Not, which matches nothing or everything. A Select without
        /// FunctionInSelect gives the subquery. FunctionInSelect without a Select gives the
        /// function call. Anything else falls through to the literal IN list.
        /// </summary>
        internal override bool GetText(DatabaseGateway database, StringBuilder builder)
        {
            if (this.Select == null && this.Values.IsNullOrEmpty() && !this.FunctionInSelect)
            {
                builder.Append("1 = ");
                builder.Append(this.Not ? "1" : "0");
                return true;
            }

            if (this.Select != null && !this.FunctionInSelect)
            {
                this.GetSelectItemText(builder);
                return true;
            }

            if (this.Select == null && this.FunctionInSelect)
            {
                this.GetFunctionText(builder);
                return true;
            }

            var valuesPartStrings = this.ConvertValuesToStrings();

            // IN clauses are joined with OR and NOT IN clauses with AND, because a value is
            // outside the whole list only if it is outside every segment. The outer parentheses
            // keep the joins together inside a larger condition.
            bool multiPart = valuesPartStrings.Count > 1;

            if (multiPart)
            {
                builder.Append('(');
                builder.AppendLine();
            }

            int valuesPartIndex = 0;
            foreach (var valuesPart in valuesPartStrings)
            {                
                if (valuesPartIndex == 0 && multiPart)
                    builder.Append("    ");

                this.GetValuesPartText(builder, valuesPart, multiPart);

                if (multiPart && valuesPartIndex < valuesPartStrings.Count - 1)
                {
                    builder.AppendLine();
                    builder.Append(this.Not ? " AND " : " OR ");
                }

                valuesPartIndex++;
            }

            if (multiPart)
                builder.AppendLine().Append(')');

            return true;
        }

        /// <summary>
        /// The subquery copy is cloned with the current fixed flag, and its constructor re-reads
        /// MaxInListItemsCount from the copy's database. The values copy has no database, so the
        /// limit is copied explicitly; the cast throws if CloneHelper returns something other than
        /// IList&lt;object&gt;.
        /// </summary>
        public override object Clone()
        {
            if (this.Select != null)
            {
                var clonedSelect = CloneHelper.Clone(this.Select, this.FixedForCloning) as Query
                                   ?? throw new InvalidOperationException(nameof(this.Select));

                return new OneOfTerm(this.Field, clonedSelect)
                {
                    Not = this.Not, isFixed = this.FixedForCloning, ExistsInSelect = this.ExistsInSelect
                };
            }
            else
            {
                return new OneOfTerm(this.Field, (IList<object>)CloneHelper.Clone(this.Values, this.FixedForCloning))
                {
                    AsJoin = this.AsJoin,
                    BlockName = this.BlockName,
                    ExistsInSelect = this.ExistsInSelect,
                    FunctionInSelect = this.FunctionInSelect,
                    FunctionName = this.FunctionName,
                    MaxInListItemsCount = this.MaxInListItemsCount,
                    Not = this.Not,
                    isFixed = this.FixedForCloning
                };
            }
        }

        public override bool FixedForCloning
        {
            get
            {
                return this.isFixed;
            }
            // Setting the same value again returns early; a change is pushed into Select when it
            // implements IFixedForClone.
            set
            {
                if (this.isFixed == value)
                    return;

                this.isFixed = value;

                if (this.Select is IFixedForClone fixedForClone)
                    fixedForClone.FixedForCloning = value;
            }
        }

        public virtual void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            this.Select?.BuildInitializeText(database, context);
        }

        protected internal void InitInternals(DatabaseGateway database)
        {
            this.MaxInListItemsCount = database?.Features.MaxInListItemsCount ?? 0;
        }

        /// <summary>
        /// Pairs one segment's optional hint with its comma-joined values.
        /// </summary>
        private sealed class ValuesPart
        {
            public readonly string ValuesCountHint;
            public readonly string JoinedValues;

            public ValuesPart(string valuesCountHint, string joinedValues)
            {
                this.ValuesCountHint = valuesCountHint;
                this.JoinedValues = joinedValues;
            }
        }
    }
}

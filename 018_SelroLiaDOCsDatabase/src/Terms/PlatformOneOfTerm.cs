/*
 * Writes a membership condition whose values sit in a single-column temporary table rather than in
 * a literal list. The values are deduplicated into a set and hashed. BuildInitializeText registers
 * the table-filling SQL once in the root query context, or points TableSubstitute at a table
 * already filled for the same hash. InternalBuildText reaches the table through FullTableName, so
 * it sees a reused table only after initialization has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Terms
{
    public abstract class PlatformOneOfTerm<T> : OneOfTerm, IInitializedQueryItem
    {
        /// <summary>
        /// BuildInitializeText passes true for GenerateSingleColumnTable's key flag only when
        /// FieldType is one of these four types.
        /// </summary>
        internal static HashSet<ParameterTypeId> EnablePrimaryKeyTypes = new HashSet<ParameterTypeId>()
        {
            ParameterTypeId.Int,
            ParameterTypeId.BigInt,
            ParameterTypeId.Float,
            ParameterTypeId.UniqueIdentifier,
        };

        protected abstract PlatformOneOfTerm<T> CreateClone();

        protected PlatformOneOfTerm(string fieldName, ParameterTypeId fieldType, int fieldSize)
            : base(fieldName)
        {
            this.FieldType = fieldType;
            this.FieldSize = fieldSize;
            this.Not = false;
        }

        protected PlatformOneOfTerm(
            string fieldName, ParameterTypeId fieldType, int fieldSize, ICollection<T> values)
            : this(fieldName, fieldType, fieldSize)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // Duplicates are dropped before the hash is computed.
            this.ValuesCore = new HashSet<T>(values);
            this.ValuesHash = ShaHelper.GetCollectionHash(this.ValuesCore);
        }

        protected PlatformOneOfTerm(
            string fieldName, ParameterTypeId fieldType, int fieldSize, HashSet<T> values, string valuesHash)
            : this(fieldName, fieldType, fieldSize)
        {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            this.ValuesCore = new HashSet<T>(values);
            // The hash is taken as given; because it is the lookup key for reusing a filled table,
            // it has to describe these values.
            this.ValuesHash = valuesHash ?? throw new ArgumentNullException(nameof(valuesHash));
        }

        protected ICollection<T> ValuesCore { get; set; }

        public string TableName { get; set; }

        public bool UseTemporaryTable { get; set; }

        public string TableSubstitute { get; set; }

        public string ValuesHash { get; set; }

        public ParameterTypeId FieldType { get; }

        public int FieldSize { get; }

        public bool NeedEscapeValues { get; set; } = true;

        protected virtual string LeftBracket => "[";

        protected virtual String RightBracket => "]";

        public string FullTableName => BuildFullTableName();

        /// <summary>
        /// A null or empty argument falls back to TableSubstitute, then TableName; for example,
        /// TableName "ids" with no substitute gives [#ids] under the default brackets.
        /// </summary>
        public string BuildFullTableName(string tableName = null)
        {
            return $"{LeftBracket}#{(string.IsNullOrEmpty(tableName) ? null : tableName) ?? TableSubstitute ?? TableName}{RightBracket}";
        }

        public string FullTableColumnName => $"{LeftBracket}value{RightBracket}";

        /// <summary>
        /// Returns early when TableName is already registered in the root context, or when a table
        /// filled for the same ValuesHash is found; in that case FullTableName is redirected to the
        /// found table. Otherwise the filling SQL goes into the root context, shared by the whole
        /// query tree, and TableName is recorded with ValuesHash.
        /// </summary>
        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            var rootContext = context.TopOwner?.Context ?? context;

            if (rootContext.ContainsKey(this.TableName))
                return;

            if (TryGetReadyTempTableName(context, false, out string readyTableName))
            {
                this.TableSubstitute = readyTableName;
                return;
            }

            var sql = FilledTableVariableBuilder.GenerateSingleColumnTable(database,
                FullTableName,
                FieldType,
                FieldSize,
                EnablePrimaryKeyTypes.Contains(FieldType),
                this.ValuesCore.Select(value =>
                    this.NeedEscapeValues ? database.Escape(value) : (object)value));

            rootContext.AddInitializeText(BatchInitializeTextBuilder.BuildText(sql));

            rootContext.AddInitializationItem(TableName, ValuesHash);
        }

        /// <summary>
        /// Looks up ValuesHash first in the context of the query stored under "ParentQuery", then
        /// in the root context. A match gives a table name, which is accepted when
        /// allowUninitialized is true or when that name is itself a key in the same context. A
        /// non-Query parent, or a parent without a context, throws.
        /// </summary>
        internal bool TryGetReadyTempTableName(QueryContext context, bool allowUninitialized, out string tableName)
        {
            tableName = null;

            if (context.TryGetValue("ParentQuery", out object q))
            {
                var parentQuery = q as Query
                    ?? throw new InvalidOperationException("ParentQuery");

                QueryContext parentQueryContext = parentQuery.Context
                    ?? throw new InvalidOperationException(nameof(parentQueryContext));

                if (parentQueryContext.TryGetValue(this.ValuesHash, out object realTable))
                {
                    tableName = realTable.ToString();

                    if (allowUninitialized || parentQueryContext.ContainsKey(tableName))
                        return true;
                }
            }

            var rootContext = context.TopOwner?.Context ?? context;

            if (rootContext.TryGetValue(this.ValuesHash, out object realTable2))
            {
                tableName = realTable2.ToString();

                if (allowUninitialized || rootContext.ContainsKey(tableName))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Empty values give 1 = 0, or 1 = 1 under Not. A single value is written inline with the
        /// equal or not-equal operator. AsJoin tests the table's value column, as Select names it,
        /// with IS NOT NULL, or IS NULL under Not. Otherwise Field is checked against a SELECT over
        /// the table.
        /// </summary>
        protected void InternalBuildText(StringBuilder builder, DatabaseValuesManager valuesManager)
        {
            var eq = OperationType.Equal.GetOperation();
            var not = OperationType.NotEqual.GetOperation();

            if (this.ValuesCore.IsNullOrEmpty())
            {
                builder.Append($"1 {eq} {(this.Not ? 1 : 0)}");
            }
            else if (this.ValuesCore.Count == 1)
            {
                // A single value is written inline. It is escaped here, as the temporary table
                // values are, when NeedEscapeValues is set; otherwise it is expected to be escaped
                // upstream.
                var single = this.ValuesCore.First();
                var literal = this.NeedEscapeValues ? valuesManager.Escape(single) : (object)single;
                builder.Append($"{Field} {(this.Not ? not : eq)} {literal}");
            }
            else if (this.AsJoin)
            {
                builder.Append(this.Select.Field(this.FullTableName, this.FullTableColumnName));

                builder.Append(" IS " + (this.Not ? string.Empty : "NOT") + " " + valuesManager.NullValueString);
            }
            else
            {
                builder.Append(this.Field);
                builder.Append(" " + (this.Not ? "NOT" : string.Empty) + " IN (")
                    .Append("SELECT " + this.FullTableColumnName + " ")
                    .Append("FROM " + this.FullTableName)
                    .Append($")  /* count: {this.ValuesCore.Count} */ ");
            }
        }

        /// <summary>
        /// CreateClone supplies the subclass's own copy; the shared settings are copied onto it
        /// here, and Select is the same instance, not a copy.
        /// </summary>
        public override object Clone()
        {
            var clone = CreateClone();
            clone.Not = this.Not;
            clone.AsJoin = this.AsJoin;
            clone.TableName = this.TableName;
            clone.UseTemporaryTable = this.UseTemporaryTable;
            clone.TableSubstitute = this.TableSubstitute;
            clone.Select = this.Select;
            clone.NeedEscapeValues = this.NeedEscapeValues;
            clone.ValuesHash = this.ValuesHash;

            return clone;
        }
    }
}

/*
 * Carries everything one filter needs for a single search term: the query being built, the term
 * block to add conditions to, the term itself, the parameter type, the log field and the resolved
 * first operand. The constructor pulls the term's right-hand value out once, into Value. The
 * query's database is also exposed as Database.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет параметры фильтра для поиска по журналу.
    /// </summary>
    internal sealed class ReaderFieldFilterArgs
    {
		public ReaderFieldFilterArgs(SelectQueryBuilder query, TermBlock termBlock, SearchTerm searchTerm,
            ParameterTypeId parameterType, LogSearchField field, OperandField firstOperand)
        {
            Query = query;
            TermBlock = termBlock;
            SearchTerm = searchTerm;
            ParameterType = parameterType;
            Field = field;
            FirstOperand = firstOperand;
            // searchTerm must not be null, since its Second operand is read here, and Value is
            // fixed from then on.
            Value = GetFilterTermValue(searchTerm.Second);
        }

        public DatabaseGateway Database => Query.Database;

        public SelectQueryBuilder Query { get; }

        public TermBlock TermBlock { get; }

        public SearchTerm SearchTerm { get; }

        /// <summary>
        /// The only settable property, so a filter can change the parameter type after the
        /// arguments are created.
        /// </summary>
        public ParameterTypeId ParameterType { get; set; }

        public LogSearchField Field { get; }

        public OperandField FirstOperand { get; }

        public object Value { get;  }

        /// <summary>
        /// A single value operand yields its wrapped value, a value list yields its wrapped values,
        /// and any other operand kind, or a null value inside, yields null.
        /// </summary>
        private static object GetFilterTermValue(Operand value)
        {
            if (value.IsValue)
            {
                return ((ValueOperand)value).Value?.GetWrappedValue();
            }

            if (value.IsValueList)
            {
                return ((ValueListOperand)value).Values?.GetWrappedValue();
            }

            return null;
        }
    }
}

/*
 * Holds an ORDER BY entry: a name, the sort keyword from SortOrderHelper, and optionally the
 * source field and parameter info.
 */
using System.Text;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database.Select.Fields
{
	public class OrderByField : QueryField
	{
		private readonly string _sortOrder;

		public OrderByField(QueryBuilder query, string name, SortOrder sortOrder, QueryField queryField, ParameterInfo parameterInfo = null) : base(query, name)
		{
			_sortOrder = SortOrderHelper.GetText(sortOrder);
			QueryField = queryField;
			ParameterInfo = parameterInfo;
		}

		public QueryField QueryField { get; }

		public ParameterInfo ParameterInfo { get; }

		/// <summary>
		/// The three dialect methods append nothing; the entry's text comes from ToString.
		/// </summary>
		public override void GetSqlText(StringBuilder builder)
		{
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
		}

		public override void GetOracleText(StringBuilder builder)
		{
		}

		public override string ToString()
		{
			// An empty sort keyword yields just the name; otherwise name, space and keyword.
			return Name + (string.IsNullOrEmpty(_sortOrder) ? string.Empty : " " + _sortOrder);
		}
	}
}

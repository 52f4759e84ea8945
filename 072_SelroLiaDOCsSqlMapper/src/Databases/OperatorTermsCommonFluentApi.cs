/*
 * A fluent helper that sets the term block's logical operator in place and returns that same block
 * for chaining.
 */
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class OperatorTermsCommonFluentApi
	{
		#region methods

		public static TermBlock With(this TermBlock termBlock, LogicalOperator logicalOperator)
		{
			termBlock.LogicalOperator = logicalOperator;
			return termBlock;
		}

		#endregion
	}
}

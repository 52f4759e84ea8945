using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Operator texts for the string form of the query builders' terms (WithTerm(field, operation,
	/// value)), as OperationTypeExtensions.GetOperation gives them.
	/// </summary>
	public static class QueryConstants
	{
		public static class Operation
		{
			public static readonly string Equal = OperationType.Equal.GetOperation();

			/// <summary>
			/// LIKE: the caller passes the value with its own wildcards.
			/// </summary>
			public static readonly string Contains = OperationType.Contains.GetOperation();
		}
	}
}

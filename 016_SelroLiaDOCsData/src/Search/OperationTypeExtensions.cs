/*
 * Turns an OperationType into the SQL-style operator text that goes between operands.
 */
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data.Search
{
	public static class OperationTypeExtensions
	{
		#region Constants
		public const string Not = "NOT";
		public const string Like = "LIKE";
		#endregion

		/// <summary>
		/// Several types share one result: IsClass gives "=", the five pattern kinds give LIKE and
		/// the four negated ones give NOT LIKE, so the operator text alone cannot tell Contains
		/// from StartsWith. For example, NotContain yields "NOT LIKE", and any value not listed
		/// yields "?".
		/// </summary>
		public static string GetOperation( this OperationType type )
		{
			switch ( type )
			{
				case OperationType.IsClass:
				case OperationType.Equal: return "=";
				case OperationType.NotEqual: return "<>";
				case OperationType.GreaterThan: return ">";
				case OperationType.GreaterThanOrEqual: return ">=";
				case OperationType.LessThan: return "<";
				case OperationType.LessThanOrEqual: return "<=";
				case OperationType.Is: return "IS";
				case OperationType.IsNot: return "IS NOT";
				case OperationType.Like:
				case OperationType.Contains:
				case OperationType.StartsWith:
				case OperationType.ContainsNoCase:
				case OperationType.EndsWith: return Like;
				case OperationType.NotLike:
				case OperationType.NotContainsNoCase:
				case OperationType.DoesNotEndWith:
				case OperationType.NotContain: return $"{Not} {Like}";
				case OperationType.IsOneOf: return "IN";
				case OperationType.IsNotOneOf: return "NOT IN";
				default: return "?" ;
			}
		}
	}
}

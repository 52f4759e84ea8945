/*
 * Describes the task field for the person responsible for a resolution; search supports equality,
 * set membership, null checks and current-user comparisons, but not the group operators
 * OnBehalfTaskField offers.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
	public class ResponsibleMailResolutionField : MailTaskField
	{
		public ResponsibleMailResolutionField(string name, string title, ParameterType type, bool nullable,
			GetMailFieldValueDelegate getValueDelegate)
			: base(name, title, type, nullable, getValueDelegate)
		{
		}

		/// <summary>
		/// A new list is returned on every call, so callers may change it freely.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
				ComparisonOperator.IsCurrentUser,
				ComparisonOperator.IsNotCurrentUser,
			};
		}
	}
}

/*
 * Defines a mail task field whose values are users. It offers null, equality, list, current-user
 * and group-membership comparisons, and it parses filter text by first looking for a matching
 * user.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
	public class ControllerMailField : MailTaskField
	{
		public ControllerMailField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate)
			: base(name, title, type, nullable, getValueDelegate)
		{
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>(10)
			{
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,
				ComparisonOperator.IsCurrentUser,
				ComparisonOperator.IsNotCurrentUser,
				ComparisonOperator.IsIncludedInGroup,
				ComparisonOperator.IsNotIncludedInGroup,
			};
		}

		public override object Parse(ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null)
		{
			// The text is matched against the user reference's default visible parameter. Base
			// parsing runs only when no user matches, so a user name takes precedence over any
			// other reading of the same text.
			return connection.References.Users.FindOne(connection.References.Users.ParameterGroup.DefaultVisibleParameter, str)
				   ?? base.Parse(connection, str, provider, @operator);
		}
	}
}

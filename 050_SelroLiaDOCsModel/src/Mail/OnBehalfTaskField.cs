/*
 * Describes the task field naming the person a task was issued on behalf of. Search may compare it
 * with the current user and group membership as well as equality, null and set membership, and
 * parsing text first tries to find a matching user.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
	public class OnBehalfTaskField : MailTaskField
	{
		public OnBehalfTaskField(string name, string title, ParameterType type, bool nullable,
			GetMailFieldValueDelegate getValueDelegate)
			: base(name, title, type, nullable, getValueDelegate)
		{
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>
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
				ComparisonOperator.IsNotIncludedInGroup
			};
		}

		/// <summary>
		/// Looks up a user whose default visible parameter equals the text; if none matches, falls
		/// back to base parsing so the text is still handled the ordinary way.
		/// </summary>
		public override object Parse(ServerConnection connection, string str,
			System.IFormatProvider provider = null, ComparisonOperator @operator = null)
		{
			return connection.References.Users.FindOne(
					connection.References.Users.ParameterGroup.DefaultVisibleParameter, str) ??
				base.Parse(connection, str, provider, @operator);
		}
	}
}

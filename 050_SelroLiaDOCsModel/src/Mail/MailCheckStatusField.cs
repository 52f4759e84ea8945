/*
 * Describes a task field that search filters can test only for equality, null, or membership in a
 * set of values. The second constructor binds the field to an enum type and passes no string-value
 * delegate.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailCheckStatusField : MailTaskField
	{
		public MailCheckStatusField(string name, string title, ParameterType type, bool nullable,
			GetMailFieldValueDelegate getValueDelegate)
			: base(name, title, type, nullable, getValueDelegate)
		{
		}

		public MailCheckStatusField(string name, string title, ParameterType type, bool nullable,
			GetMailFieldValueDelegate getValueDelegate, Type enumType)
			: base(name, title, type, nullable, getValueDelegate,
				(GetMailFieldStringValueDelegate)null, enumType)
		{
		}

		/// <summary>
		/// A new list is built on each call, so a caller may change it without affecting later
		/// calls.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf
			};
		}
	}
}

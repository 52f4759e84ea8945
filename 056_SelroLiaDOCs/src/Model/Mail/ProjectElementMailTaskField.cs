/*
 * Mail task field whose value is a project management element, offering equality, set, substring,
 * mask and null operators. Parse turns user text into an element by trying, in order, a Guid, an
 * exact match on the reference's default visible parameter and a numeric object id, and only then
 * the base parser. ConvertToString writes an element as its Guid, which the first step of Parse
 * accepts again.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using System.Collections.Generic;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
	public class ProjectElementMailTaskField : MailTaskField
	{
		public ProjectElementMailTaskField(string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate)
			: base(name, title, type, nullable, getValueDelegate)
		{
		}

		public override List<ComparisonOperator> GetComparisonOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,
				ComparisonOperator.ContainsSubstring,
				ComparisonOperator.NotContainSubstring,
				ComparisonOperator.MatchMask,
				ComparisonOperator.NotMatchMask,
				ComparisonOperator.IsNotNull,
				ComparisonOperator.IsNull,
			};
		}

		public override object Parse(ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null)
		{
			// Null or empty text means no value and needs no lookup.
			if (string.IsNullOrEmpty(str))
				return null;

			// Substring and mask comparisons work on the raw pattern text, so it is returned
			// unresolved.
			if (@operator is object && (@operator.Type == ComparisonOperatorType.MatchMask || @operator.Type == ComparisonOperatorType.NotMatchMask ||
				@operator.Type == ComparisonOperatorType.ContainsSubstring || @operator.Type == ComparisonOperatorType.NotContainSubstring))
				return str;

			ReferenceInfo refInfo = connection.ReferenceCatalog.Find(SystemParameterGroups.ProjectManagement);
			Reference reference = refInfo.CreateReference();

			// A Guid string is answered by a direct lookup, and the name and id steps below are
			// skipped even when nothing is found.
			if (Guid.TryParse(str, out Guid guid))
				return reference.Find(guid);

			// Builds a filter of a single equality term on the default visible parameter, matching
			// the text against each element's displayed value.
			Filter filter = new Filter(refInfo);

			ReferenceObjectTerm term = new ReferenceObjectTerm(filter.Terms);
			term.Path.AddParameter(refInfo.Description.DefaultVisibleParameter);
			term.Operator = ComparisonOperator.Equal;
			term.Value = str;

			filter.Terms.GroupTerms(new[] { term });
			filter.Validate(null);

			IList<ReferenceObject> objs = reference.Find(filter, null);

			// When several elements share the displayed value, the first one returned wins.
			if (objs != null && objs.Count > 0)
				return objs[0];

			// Numeric ids are tried only after the display match fails, so for the text "42" an
			// element displayed as "42" beats the element whose id is 42.
			if (int.TryParse(str, out int objectID))
				return reference.Find(objectID);

			return base.Parse(connection, str, provider);
		}

		public override object ParseServer(ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null)
		{
			return base.ParseServer(connection, str, provider, @operator);
		}

		public override string ConvertToServerString(object value)
		{
			return base.ConvertToServerString(value);
		}

		public override string ConvertToString(object value)
		{
			// Elements are written as their Guid so that Parse can find the same element again.
			if (value is ReferenceObject obj)
			{
				return obj.SystemFields[SystemParameterType.Guid].ToString();
			}

			return base.ConvertToString(value);
		}
	}
}

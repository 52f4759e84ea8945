/*
 * Failure detail for a state whose to-one link group is empty. Only groups that are link-to-one
 * are accepted; anything else throws ArgumentException with the group in its message.
 */
using System;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	internal class EmptyToOneRelationResultDetail : StateFailureRuleResultDetail
	{
		public EmptyToOneRelationResultDetail(StateObject state, ParameterGroup group) :
			base(state, GetText(group), DetailTypes.ToOneRelation)
		{
			Group = group;
		}

		public ParameterGroup Group { get; }

		private static string GetText(ParameterGroup group)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (!group.IsLinkToOne)
			{
				throw new ArgumentException(string.Format(Resources.Strings.Texts.EmptyToOneRelationDetailErrorFormat, group));
			}

			return string.Format(Resources.Strings.Texts.EmptyToOneDetailTextFormat, group);
		}
	}
}

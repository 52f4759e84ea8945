/*
 * Failure detail for a state whose to-many relation group is empty. The text is chosen by the kind
 * of relation, and the detail type is ToManyRelation.
 */
using System;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	internal class EmptyToManyRelationResultDetail : StateFailureRuleResultDetail
	{
		public EmptyToManyRelationResultDetail(StateObject state, ParameterGroup group) :
			base(state, GetText(group), DetailTypes.ToManyRelation)
		{
			Group = group;
		}

		public ParameterGroup Group { get; }

		/// <summary>
		/// Rejects null and groups that are not to-many relations. Link-to-many is tested before
		/// table one-to-many, so a group flagged as both gets the link text. Any other to-many
		/// group gets the generic text.
		/// </summary>
		private static string GetText(ParameterGroup group)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (!group.IsToManyRelation)
			{
				throw new ArgumentException(string.Format(Resources.Strings.Texts.EmptyToManyRelationDetailErrorFormat, group));
			}

			if (group.IsLinkToMany)
			{
				return string.Format(Resources.Strings.Texts.EmptyToManyLinkDetailTextFormat, group);
			}

			if (group.IsTableOneToMany)
			{
				return string.Format(Resources.Strings.Texts.EmptyToManyTableDetailTextFormat, group);
			}

			return string.Format(Resources.Strings.Texts.EmptyToManyDetailTextFormat, group);
		}
	}
}

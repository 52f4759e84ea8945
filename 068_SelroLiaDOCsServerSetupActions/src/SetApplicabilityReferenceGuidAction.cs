/*
 * Fills the ReferenceGuid field of applicability-in-products records with the key Guid of the
 * reference group whose data holds the same object. All ObjectGuid values are read once and split
 * into chunks. Each chunk is matched against the reference groups that support configuration
 * settings, in the order the gateway returns them. Matches are written with one UPDATE per group
 * and then removed from the chunk, so the first matching group wins. Nothing happens when the
 * applicability group is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	class SetApplicabilityReferenceGuidAction : SetupAction
	{
		public SetApplicabilityReferenceGuidAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var groups = gateway.GetParameterGroups(ParameterGroupType.Reference).Where(x => x.SupportsConfigurationSettings).ToList();

			var applicabilityParameterGroup = gateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true);
			if (applicabilityParameterGroup is null)
				return;

			var applicabilityParameterGroupObjects = SelectQueryBuilder.Create(applicabilityParameterGroup, Database)
				.AddField("ObjectGuid").Get<List<Guid>>(false);

			// A chunk holds at most MaxInListItemsCount - 1 Guids, for example 999 when the limit
			// is 1000, so each chunk fits one IN list in the queries below.
			foreach (var applicabilityParameterGroupObjectsChunk in applicabilityParameterGroupObjects.SplitBySegments(Database.Features.MaxInListItemsCount - 1))
			{
				var applicabilityParameterGroupObjectsGuids = applicabilityParameterGroupObjectsChunk.ToList();

				foreach (var group in groups)
				{
					if (applicabilityParameterGroupObjectsGuids.IsNullOrEmpty())
					{
						break;
					}

					var hierarchyGroup = group;
					// For a complex hierarchy, the objects are looked up in the hierarchy group's
					// table instead of the group itself.
					if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
					{
						hierarchyGroup = gateway.GetHierarchyGroup(group.Key.Id);
					}

					var groupObjects = SelectQueryBuilder.Create(hierarchyGroup, session.Database)
						.AddField(SystemFields.ObjectGuid)
						.WithOneOfTerm(SystemFields.ObjectGuid, applicabilityParameterGroupObjectsGuids)
						.Get<List<Guid>>(false);

					if (groupObjects.Count > 0)
					{
						UpdateQueryBuilder.Create(applicabilityParameterGroup, Database)
							.SetFieldValue(Field("ReferenceGuid"), Database.Escape(group.Key.Guid))
							.WithOneOfTerm(Field("ObjectGuid"), groupObjects)
							.ExecuteNonQuery();

						// With chunk {a, b, c}, G1 holding a and b, and G2 holding c: G1's update
						// sets a and b and the chunk shrinks to {c}, so G2 is checked only for c;
						// once the chunk is empty, the loop breaks.
						applicabilityParameterGroupObjectsGuids.RemoveRange(groupObjects);
					}
				}
			}
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.SetApplicabilityReferenceGuidAction;
	}
}

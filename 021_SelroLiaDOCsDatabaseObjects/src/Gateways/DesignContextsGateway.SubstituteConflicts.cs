/*
 * Marks substitute objects as conflicting with their originals after applicability records change,
 * and reads link data for hierarchy links and reference objects.
 * UpdateConflictForLinkedSubstitutesIfNeed collects the ids of saved and deleted applicability
 * rows. FillSubstitutesToUpdateDesignContextConflicts turns those ids into
 * reference-guid-to-substitute-guid groups, and UpdateConflictForSubstitutes writes the
 * DuringSynchronization conflict state for each group. ReplaceOriginal repoints rows from one
 * original to another within given design contexts. GetLinkData and GetReferenceObjects load base
 * records first, then attach links group by group, with any-reference links read from the
 * cross-links table.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class DesignContextsGateway : Gateway
	{
		/// <summary>
		/// Maps each requested object id to its design context id using one query on the reference
		/// group; ids with no row are simply absent from the result.
		/// </summary>
		internal static Dictionary<int, int> GetContextIds(ReferenceGateway gateway, IEnumerable<int> referenceObjectIds)
		{
			using (DatabaseSession session = new DatabaseSession(gateway.Database,
				nameof( GetContextIds )))
			{
				var resultDictionary = SelectQueryBuilder
					.Create(gateway.Group, gateway.Database)
					.AddField(SystemFields.ID)
					.AddField(SystemFields.DesignContextId)
					.WithOneOfTerm(SystemFields.ID, referenceObjectIds)
					.ExecuteDictionary<int, int>(0, 1, true);
				
				// The commit is reached only when the query succeeded, so a failing query leaves
				// the session uncommitted when it is disposed.
				session.Commit();

				return resultDictionary;
			}
		}
		
		/// <summary>
		/// Does nothing when the applicability group cannot be resolved or when the change set
		/// touches none of its rows.
		/// </summary>
		internal static void UpdateConflictForLinkedSubstitutesIfNeed(ParameterGroupsGateway gateway,
			ChangeObjectsData data)
		{
			ParameterGroup applicabilityGroup =
				gateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true);

			if (applicabilityGroup == null)
			{
				return;
			}

			var applicabilityObjects = new List<int>();

			// Saved objects are matched by their GroupId, deleted ones by ReferenceId; both
			// contribute object ids, so saving object 10 and deleting object 12 of the
			// applicability group gives [10, 12].
			if (!data.ToSave.IsNullOrEmpty())
			{
				applicabilityObjects.AddRange(data.ToSave
					.Where(o => o.GroupId == applicabilityGroup.Key.Id)
					.Select(o => o.Key.Id));
			}

			if (!data.ToDelete.IsNullOrEmpty())
			{
				applicabilityObjects.AddRange(data.ToDelete
					.Where(o => o.ReferenceId == applicabilityGroup.Key.Id)
					.Select(o => o.ObjectId));
			}

			if (applicabilityObjects.IsEmpty())
			{
				return;
			}

			FillSubstitutesToUpdateDesignContextConflicts(gateway,
				applicabilityGroup,
				applicabilityObjects,
				out Dictionary<Guid, List<Guid>> substitutesToUpdateDesignContextConflicts);
			UpdateConflictForSubstitutes(gateway, substitutesToUpdateDesignContextConflicts);
		}
		
		/// <summary>
		/// The out dictionary is always created, even when the group is null, so callers can
		/// iterate it without a null check.
		/// </summary>
		static void FillSubstitutesToUpdateDesignContextConflicts(ParameterGroupsGateway groupsGateway,
			ParameterGroup applicabilityGroup,
			IEnumerable<int> applicabilityObjects,
			out Dictionary<Guid, List<Guid>> substitutesToUpdateDesignContextConflicts)
		{
			substitutesToUpdateDesignContextConflicts = new Dictionary<Guid, List<Guid>>();

			if (applicabilityGroup == null)
			{
				return;
			}
			
			using (DbDataReader reader = SelectQueryBuilder
				.Create(applicabilityGroup, groupsGateway.Database)
				.SetQueryName( "B1829C49-4388-4FD9-9C42-2A7A243D9A95" )
				.AddField("ReferenceGuid")
				.AddField("ObjectGuid")
				.WithTerm(SystemFields.DesignContextId, 
					OperationType.Equal.GetOperation(), 0 )
				.WithOneOfTerm(SystemFields.ID, applicabilityObjects)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					Guid referenceGuid = reader.GetGuid(0);
					Guid substituteGuid = reader.GetGuid(1);
					// References whose group does not support design contexts are skipped, so they
					// never receive a conflict update.
					if (!groupsGateway.GetParameterGroup(referenceGuid, true).SupportsDesignContexts)
						continue;
					var substitutes = substitutesToUpdateDesignContextConflicts.GetOrAdd(referenceGuid, 
						() => new List<Guid>());
					// Contains keeps each substitute guid once per reference even if several
					// applicability rows name it.
					if (!substitutes.Contains(substituteGuid))
					{
						substitutes.Add(substituteGuid);
					}
				}
			}
		}

		/// <summary>
		/// Each dictionary entry is handled on its own, with separate queries per reference guid; a
		/// reference either has a hierarchy group, which is updated, or the reference group itself
		/// is updated.
		/// </summary>
		internal static void UpdateConflictForSubstitutes(ParameterGroupsGateway gateway,
			Dictionary<Guid, List<Guid>> objectForUpdates)
		{
			foreach (var referenceGuidObjectsGuid in objectForUpdates)
			{
				// Entries keyed by an empty guid are ignored.
				if (referenceGuidObjectsGuid.Key == Guid.Empty)
				{
					continue;
				}

				ParameterGroup reference = gateway.GetParameterGroup(referenceGuidObjectsGuid.Key, true);
				ParameterGroup hierarchy = gateway.GetHierarchyGroup(reference.Key.Id, true);

				if (hierarchy == null)
				{
					// Resolves the substitute guids to row ids in the reference group; the update
					// below then targets rows whose ReferenceId points at those ids, not the found
					// rows themselves.
					List<int> objectsToUpdate = SelectQueryBuilder
						.Create(reference, gateway.Database)
						.AddField(SystemFields.ID)
						.WithOneOfTerm(SystemFields.Guid, referenceGuidObjectsGuid.Value)
						.ExecuteList<int>(0, false);

					if (objectsToUpdate.Count > 0)
					{
						// Simple hierarchies go through UpdateConflictForTreeObjects with the
						// gateway session; other hierarchy types get a single bulk update.
						if (reference.HierarchyType == ParameterGroupHierarchyType.Simple)
						{
							UpdateConflictForTreeObjects(objectsToUpdate,
								ConflictWithOriginal.DuringSynchronization,
								reference,
								gateway.Database,
								gateway.Session);
						}
						else
						{
							UpdateQueryBuilder.Create(reference, gateway.Database)
								.SetFieldValue(SystemFields.ConflictWithOriginal,
									(int) ConflictWithOriginal.DuringSynchronization)
								.WithOneOfTerm(SystemFields.ReferenceId, objectsToUpdate)
								.ExecuteNonQuery(false);
						}
					}
				}
				else
				{
					// With a hierarchy group, the guids are matched in the hierarchy table and its
					// ObjectId values drive the update of hierarchy rows that reference them.
					List<int> objectsForUpdate = SelectQueryBuilder
						.Create(hierarchy, gateway.Database)
						.AddField(SystemFields.ObjectId)
						.WithOneOfTerm(SystemFields.Guid, referenceGuidObjectsGuid.Value)
						.ExecuteList<int>(0, false);

					if (objectsForUpdate.Count > 0)
					{
						UpdateQueryBuilder.Create(hierarchy, gateway.Database)
							.SetFieldValue(SystemFields.ConflictWithOriginal, (int) ConflictWithOriginal.DuringSynchronization)
							.WithOneOfTerm(SystemFields.ReferenceId, objectsForUpdate)
							.ExecuteNonQuery(false);
					}
				}
			}
		}
		
		private void ReplaceOriginal(int oldOriginal,
			int newOriginal,
			IEnumerable<ObjectDesignContextId> designContexts,
			ConflictWithOriginal? conflictWithOriginal = null)
		{
			// Original links live in the hierarchy group when one exists, otherwise in the
			// reference group.
			var group = HierarchyGroup ?? ReferenceGroup;
			// Only rows that currently point to oldOriginal and belong to one of the given design
			// contexts are moved to newOriginal, under a row lock.
			var updateQueryBuilder = ((FieldValuesQueryBuilder) UpdateQueryBuilder.Create(group, Database)
				.SetQueryName( "1448249F-303F-4024-9CE6-50AD0F72DFC1" )
				.UpdateWithRowLock())
				.SetFieldValue(SystemFields.ReferenceId, newOriginal)
				.WithTerm(SystemFields.ReferenceId, OperationType.Equal, oldOriginal)
				.WithOneOfTerm(SystemFields.DesignContextId,
					designContexts.Select(c => c.Value));
			// The conflict state is written only when supplied; otherwise the existing
			// ConflictWithOriginal value of the moved rows is kept.
			if (conflictWithOriginal != null)
			{
				updateQueryBuilder.SetFieldValue(SystemFields.ConflictWithOriginal, 
					updateQueryBuilder.Escape((int) conflictWithOriginal.Value));
			}

			// The update runs through ServerRequest.Execute with a retry handler, so a failed
			// attempt can be repeated.
			ServerRequest.Execute(() => updateQueryBuilder.ExecuteNonQuery(false), RequestHandler.Retry(Database, 4, 4000));
		}

        /// <summary>
        /// Builds one entry per link id, fills it from the complex hierarchy reference gateway,
        /// then appends links from each typed link group where the link is the master side.
        /// </summary>
        private List<HierarchyLinkData> GetLinkData(IReadOnlyCollection<int> linkIds)
        {
            List<HierarchyLinkData> data = linkIds.Select(id => new HierarchyLinkData { Id = id }).ToList();
            // считываем связи-ссылки
            data = ComplexHierarchyReferenceGateway.GetLinks(data, true);

            foreach (ParameterGroup linkGroup in HierarchyLinkGroups.Where(l =>
                l.LinkType != LinkType.AnyReference))
            {
                using (DbDataReader reader = SelectQueryBuilder
                    .Create(linkGroup, Database)
                    .AddField(LinkSystemFields.MasterID)
                    .AddField(LinkSystemFields.SlaveID)
                    .WithOneOfTerm(LinkSystemFields.MasterID, linkIds)
                    .ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int masterId = reader.GetInt32(0);
                        int slaveId = reader.GetInt32(1);
                        data.FirstOrDefault(l => l.Id == masterId).AddLink(linkGroup.Key.Id, slaveId);
                    }
                }
            }

            // Any-reference link groups are read separately because their slaves may belong to
            // different groups.
            ReadLinksToAnyReference(data, HierarchyLinkGroups.Where(l => l.LinkType == LinkType.AnyReference));

            // Structure types are attached only when the master group is the nomenclature group.
            if (ComplexHierarchyReferenceGateway.MasterGroup.Key.Guid == SystemParameterGroups.Nomenclature)
            {
                var structureTypesGateway = new StructureTypesGateway(this);
                var structureTypes = structureTypesGateway.GetStructureTypes(linkIds);
                // When the lookup returns nothing, StructureTypes stays unchanged on every entry.
                if (!structureTypes.IsNullOrEmpty())
                {
                    foreach (var element in data)
                    {
                        element.StructureTypes = structureTypes[element.Id];
                    }
                }
            }

            return data;
        }

		/// <summary>
		/// Returns an empty collection for null or empty input without querying; otherwise loads
		/// the base record plus all non-basic parameter groups with access rights checked.
		/// </summary>
		private ReferenceDataObjectCollection GetReferenceObjects(ICollection<int> objectsIds, bool loadDeleted = false)
		{
			if (objectsIds.IsNullOrEmpty())
			{
				return new ReferenceDataObjectCollection();
			}

			List<ParameterGroup> groups = new List<ParameterGroup> { ReferenceGroup };
			groups.AddRange(NotBasicParameterGroups);
			DataLoadSettings settings = new DataLoadSettings(groups);
			// Deleted objects are included only on request.
			if (loadDeleted)
			{
				settings.Deleted = DeletedLoadSettings.Load;
			}

			ReferenceDataObjectCollection data = ReferenceGateway
				.GetRecords(
					objectsIds.ToArray(),
					settings,
					false,
					SelroLia.DOCs.DatabaseObjects.AccessRightsMode.CheckRights)
				.GetObjects();

			foreach (ParameterGroup linkGroup in ReferenceLinkGroups.Where(l =>
				l.LinkType != LinkType.AnyReference))
			{
				string field = Field(LinkSystemFields.MasterID);
				string refField = Field(LinkSystemFields.SlaveID);
				// Object-list groups store the relation as ParentId and ID rather than MasterID
				// and SlaveID.
				if (linkGroup.IsObjectsList)
				{
					field = Field(SystemFields.ParentId);
					refField = Field(SystemFields.ID);
				}

				// When this reference is only the slave side of the link, the columns are swapped
				// so the first column is always this reference's object; for a link from group 5
				// to this group 7, rows are filtered by SlaveID and MasterID becomes the linked
				// id.
				if (linkGroup.SlaveGroupId == ReferenceGroup.Key.Id && linkGroup.MasterGroupId != ReferenceGroup.Key.Id)
				{
					string temp = field;
					field = refField;
					refField = temp;
				}

				using (DbDataReader reader = SelectQueryBuilder
					.Create(linkGroup, Database)
					.AddField(field)
					.AddField(refField)
					.WithOneOfTerm(field, objectsIds)
					.ExecuteReader())
				{
					while (reader.Read())
					{
						int masterId = reader.GetInt32(0);
						int slaveId = reader.GetInt32(1);
						// Rows for objects that were not loaded, for example because rights checks
						// excluded them, are skipped by the null-conditional call.
						data.FirstOrDefault(l => l.Key.Id == masterId)?
							.AddLink(linkGroup.Key.Id, slaveId, true);
					}
				}
			}

			ReadLinksToAnyReference(data, ReferenceLinkGroups.Where(l => l.LinkType == LinkType.AnyReference));
			return data;
		}

		/// <summary>
		/// Issues one cross-links query per any-reference group, filtered by link id and the
		/// entries' ids, and records the slave group id with each slave id.
		/// </summary>
		private void ReadLinksToAnyReference(List<HierarchyLinkData> data, IEnumerable<ParameterGroup> linkGroups)
		{
			if (linkGroups.IsNullOrEmpty() || data.IsNullOrEmpty())
			{
				return;
			}

			foreach (ParameterGroup group in linkGroups)
			{
				using (DbDataReader reader = SelectQueryBuilder
					.Create(SystemTables.CrossLinks, Database)
					.AddField(Fields.CrossLinks.MasterID)
					.AddField(Fields.CrossLinks.SlaveID)
					.AddField(Fields.CrossLinks.SlaveGroupID)
					.WithTerm(Fields.CrossLinks.LinkID, _equal, group.Key.Id)
					.WithOneOfTerm(Fields.CrossLinks.MasterID,
						data.Select(o => o.Id))
					.ExecuteReader())
				{
					while (reader.Read())
					{
						var masterId = reader.GetInt32(0);
						var slaveId = reader.GetInt32(1);
						var slaveGroupId = reader.GetInt32(2);
						data.First(l => l.Id == masterId).AddAnyReferenceLink(group.Key.Id, slaveGroupId, slaveId);
					}
				}
			}
		}

		/// <summary>
		/// Same cross-links reading as the overload above, but entries are matched by Key.Id of the
		/// loaded reference objects.
		/// </summary>
		private void ReadLinksToAnyReference(List<ReferenceDataObject> data, IEnumerable<ParameterGroup> linkGroups)
		{
			if (linkGroups.IsNullOrEmpty() || data.IsNullOrEmpty())
			{
				return;
			}

			foreach (ParameterGroup group in linkGroups)
			{
				using (DbDataReader reader = SelectQueryBuilder
					.Create(SystemTables.CrossLinks, Database)
					.AddField(Fields.CrossLinks.MasterID)
					.AddField(Fields.CrossLinks.SlaveID)
					.AddField(Fields.CrossLinks.SlaveGroupID)
					.WithTerm(Fields.CrossLinks.LinkID, _equal, group.Key.Id)
					.WithOneOfTerm(Fields.CrossLinks.MasterID,
						data.Select(o => o.Key.Id))
					.ExecuteReader())
				{
					while (reader.Read())
					{
						var masterId = reader.GetInt32(0);
						var slaveId = reader.GetInt32(1);
						var slaveGroupId = reader.GetInt32(2);
						data.First(l => l.Key.Id == masterId).AddAnyReferenceLink(group.Key.Id, slaveGroupId, slaveId);
					}
				}
			}
		}
	}
}

/*
 * Collects, for export, the objects linked to objects that are already being exported, plus the
 * product and option GUIDs named by interval objects. AppendLinked and AppendAnyReferenceObjects
 * read link rows through queries built by BuildSlaveLinksSelectQuery and
 * GenerateSlaveObjectsSelectQuery. The linked object ids land in a caller's newObjects collection
 * or in the shared ExternalLinkedObjects. ProcessNewObjects then merges newObjects into the shared
 * LinkedObjects. It prunes ids that were already known and reports whether anything new arrived.
 * LinkedObjects and _linkedReferenceOrders are instance state kept across calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Data;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Common;
using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	public partial class ExportGateway : Gateway, IExportDataSettings
	{
		#region Ссылки на основные блоки

		/// <summary>
		/// Reads three parameters from each interval object: the start product GUID, the end
		/// product GUID and the applicability condition text. Start and end values that are not a
		/// Guid, or are Guid.Empty, are skipped. The group must define all three parameters. The
		/// output lists are not deduplicated, so the same product can appear several times.
		/// </summary>
		private static void GetProductsData(ParameterGroup intervalsGroup, List<ReferenceDataObject> intervalsDataObjects, out List<Guid> productGuids, out List<Guid> optionGuids)
		{
            // Matches a GUID of 8, 4, 4, 4 and 12 hex digits, with optional hyphens and optional
            // braces or parentheses, quoted after the attribute name. The named group "guid"
            // captures it for Guid.TryParse.
            string productRegex = "Products=\"(?<guid>[({]?[a-fA-F0-9]{8}[-]?([a-fA-F0-9]{4}[-]?){3}[a-fA-F0-9]{12}[})]?)\"";
			string optionRegex = "Option=\"(?<guid>[({]?[a-fA-F0-9]{8}[-]?([a-fA-F0-9]{4}[-]?){3}[a-fA-F0-9]{12}[})]?)\"";

			productGuids = new List<Guid>();
			optionGuids = new List<Guid>();

			ParameterInfo startProductParameter = intervalsGroup.Parameters.Find("StartProductGuid");
			ParameterInfo endProductParameter = intervalsGroup.Parameters.Find("EndProductGuid");
			ParameterInfo conditionsParameter = intervalsGroup.Parameters.Find("ApplicabilityConditions");
			foreach (ReferenceDataObject dataObject in intervalsDataObjects)
			{
				// When the object has no value for the parameter, ?. yields null, the `is Guid`
				// test fails and nothing is added.
				object startObject = dataObject.Parameters.Find(p => p.ParameterId == startProductParameter.Key.Id)?.Value;
				if (startObject is Guid)
				{
					Guid startProductGuid = (Guid)startObject;
					if (startProductGuid != Guid.Empty)
						productGuids.Add(startProductGuid);
				}

				object endObject = dataObject.Parameters.Find(p => p.ParameterId == endProductParameter.Key.Id)?.Value;
				if (endObject is Guid)
				{
					Guid endProductGuid = (Guid)endObject;
					if (endProductGuid != Guid.Empty)
						productGuids.Add(endProductGuid);
				}

				string applicabilityCondition = dataObject.Parameters.Find(p => p.ParameterId == conditionsParameter.Key.Id)?.Value as string;
				if (applicabilityCondition != null && applicabilityCondition.IsNotNullOrEmpty())
				{
					// Regex.Match returns only the first occurrence, so a condition naming several
					// products contributes only the first one; the option lookup below works the
					// same way.
					Match match = Regex.Match(applicabilityCondition, productRegex);
					Guid productGuid;
					if (match.Success && Guid.TryParse(match.Groups["guid"].Value, out productGuid))
					{
						productGuids.Add(productGuid);
					}

					match = Regex.Match(applicabilityCondition, optionRegex);
					Guid optionGuid;
					if (match.Success && Guid.TryParse(match.Groups["guid"].Value, out optionGuid))
					{
						optionGuids.Add(optionGuid);
					}
				}
			}
		}

		#endregion

		#region Ссылки на объекты

		/// <summary>
		/// Merges each reference's incoming object ids into LinkedObjects, keyed by reference
		/// order. Ids already present are removed from the incoming set, so newObjects ends up
		/// holding only what this call added. For example, if LinkedObjects[5] holds {1,2} and
		/// newObjects[5] holds {2,3}, then 2 is dropped from the incoming set, 3 is added and the
		/// method returns false. It returns true only when nothing new was stored.
		/// </summary>
		private bool ProcessNewObjects(LinkedObjectsCollection newObjects, bool addToBegin = false)
		{
			bool isEmpty = true;
			foreach (KeyValuePair<int, ReferenceLinkedObjects> pair in newObjects)
			{
				int linkedReferenceOrder = pair.Key;

				// With addToBegin, each reference order is recorded once in
				// _linkedReferenceOrders.
				if (addToBegin && !_linkedReferenceOrders.Contains(linkedReferenceOrder))
					_linkedReferenceOrders.Add(linkedReferenceOrder);

				ReferenceLinkedObjects resultExistsObjects;
				if (!LinkedObjects.TryGetValue(linkedReferenceOrder, out resultExistsObjects))
				{
					// A null value is stored as a placeholder meaning the reference is known but
					// has no collected objects; AppendLinkedGroup creates such entries.
					resultExistsObjects = pair.Value == null ? null : new ReferenceLinkedObjects(pair.Value, pair.Value.Settings);
					LinkedObjects.Add(linkedReferenceOrder, resultExistsObjects);

					if (pair.Value != null)
						isEmpty = false;
				}
				else if (resultExistsObjects == null && pair.Value != null)
				{
					resultExistsObjects = new ReferenceLinkedObjects(pair.Value, pair.Value.Settings);
					LinkedObjects[linkedReferenceOrder] = resultExistsObjects;

					isEmpty = false;
				}
				else if (pair.Value != null && (pair.Value.ChildrenAdded || resultExistsObjects?.ChildrenAdded == true))
				{
					if (resultExistsObjects == null)
					{
						throw new InvalidOperationException("resultObjects");
					}

					resultExistsObjects.ChildrenAdded = true;
					pair.Value.ChildrenAdded = true;
				}

				if (pair.Value != null)
				{
					// Iterates over a snapshot because the loop removes ids from pair.Value.
					int[] array = pair.Value.ToArray();
					foreach (int linkOrder in array)
					{
						if (resultExistsObjects.Contains(linkOrder))
						{
							pair.Value.Remove(linkOrder);
							continue;
						}

						// The incoming set's ObjectsOnly flag is carried with each id as it is
						// added to the merged set.
						resultExistsObjects.Add(linkOrder, pair.Value.ObjectsOnly);
						isEmpty = false;
					}

					if (resultExistsObjects == null)
					{
						throw new InvalidOperationException("resultObjects");
					}

					// The first non-null settings win; later incoming settings do not overwrite
					// them.
					if (resultExistsObjects.Settings == null)
						resultExistsObjects.Settings = pair.Value.Settings;

					// NotChangeObjects lists are concatenated, not deduplicated.
					if (pair.Value.NotChangeObjects != null)
					{
						if (resultExistsObjects.NotChangeObjects == null)
							resultExistsObjects.NotChangeObjects = pair.Value.NotChangeObjects;
						else
							resultExistsObjects.NotChangeObjects.AddRange(pair.Value.NotChangeObjects);
					}
				}
			}

			return isEmpty;
		}

		/// <summary>
		/// Формирует ссылочный список привязок для текущего справочника.
		/// </summary>
		/// <param name="sourceReferences">Идентификаторы справочников, которые выгружаются без привязок от них к текущему справочнику</param>
		/// <param name="newObjects">Ссылочный список, который является выходным параметром метода.</param>
		/// <param name="referenceID">Идентификатор текущего справочника.</param>
		/// <param name="masterObjects">Объекты текущего справочника.</param>
		/// <param name="group">Группа привязок.</param>
		/// <param name="groups">Ссылочный список всех групп привязок базы данных.</param>
		/// <param name="linkedObjectsMode">Решим выгрузки связанных объектов из другого справочника.</param>
		private void AppendLinked(HashSet<int> sourceReferences, LinkedObjectsCollection newObjects, int referenceID, ReferenceLinkedObjects masterObjects,
			ParameterGroup group, ParameterGroupCollection groups, ExportLinkedObjectsMode linkedObjectsMode)
		{
			ExportDataSettings linkedSettings;
			// Stops when the master objects' settings forbid this link group; the settings it
			// yields are given to every collection created below.
			if (!CanExportBySettings(masterObjects.Settings, group, groups, out linkedSettings))
				return;
			ParameterGroup oneParameterValueGroup = null;

			// A link counts as reverse when its slave group is not the current reference. Forward
			// links are also treated as reverse in two cases: a self-link within one reference
			// that is not swapped, and a link whose master is the nomenclature group, which then
			// becomes the owner group.
			var groupIsReverse = group.SlaveGroupId != referenceID;
			if (!groupIsReverse)
			{
				ParameterGroup masterGroup = GroupsGateway.GetParameterGroup(group.MasterGroupId, true) ?? throw new InvalidOperationException(nameof(GroupsGateway.GetParameterGroup));
				if (masterGroup.GroupType == ParameterGroupType.Reference)
				{
					if (group.MasterGroupId == group.SlaveGroupId && !group.Swapped)
						groupIsReverse = true;
				}
				else if (masterGroup.Key.Guid == SystemParameterGroups.Nomenclature)
				{
					groupIsReverse = true;
					oneParameterValueGroup = masterGroup;
				}
			}

			if (oneParameterValueGroup == null)
				oneParameterValueGroup = GroupsGateway.GetParameterGroup(groupIsReverse ? group.MasterGroupId : group.SlaveGroupId, true);

			// The other side of the link is the slave group for reverse links and the master group
			// otherwise; a zero id means there is no such group.
			int processedGroupId = groupIsReverse ? group.SlaveGroupId : group.MasterGroupId;
			if (processedGroupId == 0)
				return;//пропускаем ссылки через окружение

			processedGroupId = GetReferenceGroup(processedGroupId);
			// After mapping to its reference group, a forward link that points back into the
			// current reference is kept only when the link's master group is that reference
			// itself.
			if (!groupIsReverse && processedGroupId == referenceID)
			{
				if (group.MasterGroupId != referenceID)
					return;
			}

			bool include = false;
			// MasterOnly is accepted for reverse links and SlaveOnly for forward links.
			bool visibilityCondition = group.LinkVisibility == LinkVisibility.Anywhere || group.LinkVisibility == (groupIsReverse ? LinkVisibility.MasterOnly : LinkVisibility.SlaveOnly);
			// All always includes the linked objects. Dependencies modes need the visibility
			// condition and include only when ObjectsMode is Specified. In None mode, forward or
			// invisible links only register the linked reference. Visible reverse links carry on
			// with include false, and ReadSlaveLinksSelect then routes their ids.
			switch (linkedObjectsMode)
			{
				case ExportLinkedObjectsMode.All: //выгружаем все привязки
					include = true;
					break;

				case ExportLinkedObjectsMode.Dependencies:
				case ExportLinkedObjectsMode.DependenciesWithStructure: //выгружаем по настройкам отображения
					if (!visibilityCondition)
						return;

					include = ObjectsMode == ExportObjectsMode.Specified;
					break;

				case ExportLinkedObjectsMode.None:
					if (!visibilityCondition || !groupIsReverse)
					{
						AppendLinkedGroup(newObjects, referenceID, processedGroupId, include);
						return;
					}
					break;

			}

			// Если текущий справочник - Координаты, то всегда выгружаем все объекты
			if (IncludeCoordinates && group.Key.Guid == SystemParameterGroups.NomenclatureHierarchyCoordinates)
				include = true;

			ReferenceLinkedObjects referenceObjects = null;

			if (include)
			{
				// When include is set, the target collection is created up front so that an empty
				// result still leaves an entry for the reference.
				if (!newObjects.TryGetValue(processedGroupId, out referenceObjects) || referenceObjects == null)
				{
					newObjects[processedGroupId] = referenceObjects = new ReferenceLinkedObjects(linkedSettings);
				}
			}

			// Link rows are read only when there are master objects and the link is not a
			// search-query link; the reference is registered either way.
			if (masterObjects.Count != 0 && group.LinkType != LinkType.SearchQuery)
			{
				ParameterGroup masterGroup = groups.GetMasterGroup() ?? throw new InvalidOperationException(nameof(groups.GetMasterGroup));
				// groupIsReverse is passed as ReadSlaveLinks' isForwardLink. When it is true, the
				// query returns SlaveID and filters on MasterID.
				ReadSlaveLinks(masterGroup, sourceReferences, newObjects, masterObjects, group, linkedObjectsMode, groupIsReverse, oneParameterValueGroup, ref include, processedGroupId, ref referenceObjects, linkedSettings);
			}

			AppendLinkedGroup(newObjects, referenceID, processedGroupId, include);
		}

		/// <summary>
		/// Uses one query, joined to the exported-objects subquery, when the master exports the
		/// whole reference. Otherwise it sends one query per batch of MaxInListItemsCount - 1 ids.
		/// For example, with a limit of 1000, 2500 ids become batches of 999, 999 and 502. The ref
		/// arguments carry include and the target collection across batches.
		/// </summary>
		private void ReadSlaveLinks(ParameterGroup referenceGroup, HashSet<int> sourceReferences, LinkedObjectsCollection newObjects, ReferenceLinkedObjects masterObjects,
			ParameterGroup group, ExportLinkedObjectsMode linkedObjectsMode, bool isForwardLink, ParameterGroup linkOwnerGroup,
			ref bool include, int linkedReferenceId, ref ReferenceLinkedObjects objects, ExportDataSettings linkSettings)
		{
			// Если мастер это все - делаем подзапрос
			if (masterObjects.ObjectsMode == ExportObjectsMode.All)
			{
				SelectQueryBuilder sqb = BuildExportedReferenceObjectsQuery(linkOwnerGroup, true);
				SelectQueryBuilder query = BuildSlaveLinksSelectQuery(referenceGroup, group, isForwardLink,
					linkOwnerGroup, objectsQuery: sqb);
				ReadSlaveLinksSelect(query, ref include, linkedObjectsMode, sourceReferences, linkedReferenceId, ref objects, linkSettings, newObjects);
			}
			else
			{
				foreach (IReadOnlyList<int> list in masterObjects.SplitBySegments(
					         Database.Features.MaxInListItemsCount - 1))
				{
					SelectQueryBuilder query = BuildSlaveLinksSelectQuery(referenceGroup, group, isForwardLink, linkOwnerGroup, list);
					ReadSlaveLinksSelect(query, ref include, linkedObjectsMode, sourceReferences, linkedReferenceId, ref objects, linkSettings, newObjects);
				}
			}

			GarbageCollectorRunner.Collect();
		}

		private SelectQueryBuilder BuildSlaveLinksSelectQuery(ParameterGroup referenceGroup, ParameterGroup group, bool isForwardLink,
			ParameterGroup linkOwnerGroup, IReadOnlyList<int> objects = null, SelectQueryBuilder objectsQuery = null)
		{
			// Selects the distinct ids on the other side of the link. Links deleted in a
			// changelist or deleted in this client view are dropped, and only links added in no
			// client view (0) or in this one are kept. The timeout is 900 seconds.
			SelectQueryBuilder query = SelectQueryBuilder.Create(group, Database);
			query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
			query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;

			query.Distinct(true)
				.AddField(isForwardLink ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID)
				.WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
				.WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, ClientViewId)
				.WithOneOfTerm(LinkSystemFields.AddedClientViewID, new[] { 0, ClientViewId });

			if (group.IsAsymmetricLink)
			{
				// Asymmetric links exclude Direction 2 when the flag is true and Direction 1 when
				// it is false.
				query.WithTerm(LinkSystemFields.Direction, OperationType.NotEqual, isForwardLink ? 2 : 1);
			}

			if (linkOwnerGroup.GroupType == ParameterGroupType.Reference ||
			    linkOwnerGroup.GroupType == ParameterGroupType.Reference)
			{
				// For a reference owner group, the source ids come either from an inner join to
				// objectsQuery under alias "r" or from an IN list.
				if (objectsQuery != null)
				{
					query.AddJoinQuery(objectsQuery, "r", JoinType.Inner).On.AddTermEquals("r", SystemFields.Id, null,
						isForwardLink ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID);
				}
				else
				{
					query.WithOneOfTerm(isForwardLink ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID, objects);
				}
			}
			else
			{
				// For other owner groups, a subquery maps the reference object ids to owner-group
				// ids; a null list leaves that subquery unfiltered.
				query.WithOneOfTerm(isForwardLink ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID,
					GenerateSlaveObjectsSelectQuery(
						referenceGroup,
						linkOwnerGroup,
						objects));
			}

			return query;
		}

		private void ReadSlaveLinksSelect(SelectQueryBuilder query, ref bool include,
			ExportLinkedObjectsMode linkedObjectsMode, HashSet<int> sourceReferences,
			int linkedReferenceId, ref ReferenceLinkedObjects objects,
			ExportDataSettings linkSettings, LinkedObjectsCollection newObjects)
		{
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int linkedObjectOrder = reader.GetInt32(0);
					// The first row decides where ids go, and include is then set through ref so
					// that later rows and batches reuse the same collection. In None mode, ids go
					// to ExternalLinkedObjects when the linked reference is not a source
					// reference, or when its collected set lacks the first id; otherwise they go
					// to newObjects.
					if (!include)
					{
						if (linkedObjectsMode == ExportLinkedObjectsMode.None &&
						    (!sourceReferences.Contains(linkedReferenceId) ||
						     LinkedObjects.TryGetValue(linkedReferenceId, out var resultObjects) &&
						     resultObjects != null &&
						     !resultObjects.Contains(linkedObjectOrder)))
						{
							if (!ExternalLinkedObjects.TryGetValue(linkedReferenceId, out objects))
							{
								ExternalLinkedObjects.Add(linkedReferenceId,
									objects = new ReferenceLinkedObjects(linkSettings));
							}
						}
						else if (!newObjects.TryGetValue(linkedReferenceId, out objects) || objects == null)
						{
							newObjects[linkedReferenceId] = objects = new ReferenceLinkedObjects(linkSettings);
						}
						
						include = true;
					}

					if (objects == null)
					{
						throw new InvalidOperationException(nameof(objects));
					}

					objects.Add(linkedObjectOrder);
				}
			}
		}

		private void AppendLinkedGroup(LinkedObjectsCollection newObjects, int referenceID, int linkedReferenceId, bool include)
		{
			// Registers the linked reference with a null placeholder when objects are included or
			// the current reference already has collected objects. An existing entry is never
			// overwritten.
			if (include ||
				LinkedObjects.TryGetValue(referenceID, out var resultObjects) && resultObjects != null)
			{
				if (!newObjects.ContainsKey(linkedReferenceId))
					newObjects.Add(linkedReferenceId, null);
			}
		}

		/// <summary>
		/// Формирует ссылочный список привязок для текущего справочника с типом привязки "любой -> объекты".
		/// </summary>
		private void AppendAnyReferenceObjects(ParameterGroup referenceGroup, HashSet<int> sourceReferences, LinkedObjectsCollection newObjects, ReferenceLinkedObjects referenceObjects,
			ParameterGroup group, ParameterGroupCollection groups)
		{
			ExportDataSettings linkedSettings;
			// Reads the cross-links table, where each row gives the slave's group id and object
			// id. Unlike ReadSlaveLinksSelect, every row is routed on its own, and new collections
			// are created without settings.
			if (!CanExportBySettings(referenceObjects.Settings, group, groups, out linkedSettings))
				return;

			foreach (IReadOnlyList<int> list in referenceObjects.SplitBySegments(
				         Database.Features.MaxInListItemsCount - 1))
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.CrossLinks, Database);
				query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
				query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;

				query.Distinct(true)
					.AddField(Fields.CrossLinks.SlaveGroupID)
					.AddField(Fields.CrossLinks.SlaveID)
					.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, group.Key.Id)
					.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
					.WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.NotEqual, ClientViewId)
					.WithOneOfTerm(Fields.CrossLinks.AddedClientViewID, new[] { 0, ClientViewId });

				ParameterGroup masterGroup = GroupsGateway.GetParameterGroup(group.MasterGroupId, true) ?? throw new InvalidOperationException(nameof(GroupsGateway.GetParameterGroup));
				// When the master is a reference, ids are filtered directly; the added MasterID
				// column is not read, since only columns 0 and 1 are used. Other masters go
				// through the owner-group subquery.
				if (masterGroup.GroupType == ParameterGroupType.Reference)
				{
					query.AddField(Fields.CrossLinks.MasterID).WithOneOfTerm(Fields.CrossLinks.MasterID, list);
				}
				else
				{
					query.WithOneOfTerm(Fields.CrossLinks.MasterID, GenerateSlaveObjectsSelectQuery(referenceGroup, masterGroup, list));
				}

				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						int linkedReferenceId = reader.GetInt32(0);
						int linkOrder = reader.GetInt32(1);

						ReferenceLinkedObjects objects;
						// Uses the LinkedObjectsMode property, not a parameter: in None mode,
						// objects of references outside sourceReferences go to
						// ExternalLinkedObjects.
						if (LinkedObjectsMode == ExportLinkedObjectsMode.None && !sourceReferences.Contains(linkedReferenceId))
						{
							if (!ExternalLinkedObjects.TryGetValue(linkedReferenceId, out objects))
							{
								ExternalLinkedObjects.Add(linkedReferenceId, objects = new ReferenceLinkedObjects());
							}
						}
						else if (!newObjects.TryGetValue(linkedReferenceId, out objects) || objects == null)
						{
							newObjects[linkedReferenceId] = objects = new ReferenceLinkedObjects();
						}

						objects.Add(linkOrder);
					}
				}
			}
		}

		private SelectQueryBuilder GenerateSlaveObjectsSelectQuery(ParameterGroup referenceGroup, ParameterGroup linkOwnerGroup, IReadOnlyCollection<int> referenceObjects)
		{
			// Builds a query returning distinct owner-group object ids whose top reference object
			// is in referenceObjects; a null list returns all of them.
			SelectQueryBuilder query = SelectQueryBuilder.Create(linkOwnerGroup, Alias(linkOwnerGroup), Database);
			query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
			query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;
			query.Distinct = true;

			ParameterGroup currentGroup = linkOwnerGroup;
			// Walks up MasterGroupId from the owner group, joining each level until it reaches a
			// reference group. A nomenclature level joins on NomenclatureGroupId instead of Id.
			// Additional terms are added on each join with no access rights check and deleted rows
			// excluded.
			while (currentGroup.GroupType != ParameterGroupType.Reference)
			{
				ParameterGroup masterGroup = GroupsGateway.GetParameterGroup(currentGroup.MasterGroupId, true);
				Join join = query.AddJoin(masterGroup, Alias(masterGroup));
				SystemFields systemField = currentGroup.Key.Guid == SystemParameterGroups.Nomenclature ?
					SystemFields.NomenclatureGroupId : SystemFields.Id;
				join.On.AddTerm(currentGroup, systemField, OperationType.Equal, masterGroup, SystemFields.Id);
				QueryTermsManager.AddAdditionalTerms(this, currentGroup, Alias(currentGroup), query, join.On, referenceGroup.SupportsDesktop, AccessRightsMode.None, DeletedLoadSettings.NotLoad, null);
				currentGroup = masterGroup;
			}

			query.AddField(linkOwnerGroup, SystemFields.Id);
			// The id filter applies to the top reference group that the loop stopped at, not to
			// the owner group.
			if (referenceObjects != null)
				query.Where.AddOneOfTerm(currentGroup, SystemFields.Id, referenceObjects);

			return query;
		}

		#endregion
	}
}

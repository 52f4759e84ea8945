/*
 * Attaches loaded linked entities to a batch of owner entities, keyed by owner id. The row-based
 * entry points first turn parallel master-id and slave-id columns into an owner-to-target map. A
 * Set* method then walks the owner dictionary and, for the given link id, sets either the resolved
 * entities or an empty marker. The to-one, to-many and hierarchy variants differ only in the map
 * shape, the EntitySet lookup and the empty marker they use. SetMasterToMany builds its map from
 * the loaded link records themselves and also points each record back at its master.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	internal static class FillLinks
	{
		public static void SetEmpty<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntityLinkLoadSettings linkSettings) where TEntity : BaseEntity
		{
			// IsLinkToOne picks the single-entity empty marker; otherwise every entity gets the
			// collection empty marker.
			if (linkSettings.LinkGroup.IsLinkToOne)
			{
				foreach (var entity in idsMap.Values)
				{
					entity.SetEmptyLinkEntity(linkId);
				}
			}
			else
			{
				foreach (var entity in idsMap.Values)
				{
					entity.SetEmptyLinkEntities(linkId);
				}
			}
		}

		/// <summary>
		/// Same split as SetEmpty, but using the hierarchy form of each empty marker.
		/// </summary>
		public static void SetEmptyHierarchy<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntityLinkLoadSettings linkSettings) where TEntity : BaseEntity
		{
			if (linkSettings.LinkGroup.IsLinkToOne)
			{
				foreach (var entity in idsMap.Values)
				{
					entity.SetEmptyLinkHierarchyEntity(linkId);
				}
			}
			else
			{
				foreach (var entity in idsMap.Values)
				{
					entity.SetEmptyLinkHierarchyEntities(linkId);
				}
			}
		}

		public static void SetToOne<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, FrozenDynamicDataColumn<int> masterIdColumn, FrozenDynamicDataColumn<int> slaveIdColumn, int rowCount) where TEntity : BaseEntity
		{
			// The rowCount capacity is only an upper bound, since rows with no slave id or a
			// repeated master id add no entry.
			var linkMap = new Dictionary<int, int>(rowCount);
			FillToOneLinkMap(linkMap, masterIdColumn, slaveIdColumn, rowCount);
			SetToOne(idsMap, linkId, linkData, linkMap);
		}

		public static void SetToMany<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, FrozenDynamicDataColumn<int> masterIdColumn, FrozenDynamicDataColumn<int> slaveIdColumn, int rowCount) where TEntity : BaseEntity
		{
			var linkMap = new Dictionary<int, List<int>>(rowCount);
			FillToManyLinkMap(linkMap, masterIdColumn, slaveIdColumn, rowCount);
			SetToMany(idsMap, linkId, linkData, linkMap);
		}

		public static void SetToOneHierarchy<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, FrozenDynamicDataColumn<int> masterIdColumn, FrozenDynamicDataColumn<int> slaveIdColumn, int rowCount) where TEntity : BaseEntity
		{
			var linkMap = new Dictionary<int, int>(rowCount);
			FillToOneLinkMap(linkMap, masterIdColumn, slaveIdColumn, rowCount);
			SetToOneHierarchy(idsMap, linkId, linkData, linkMap);
		}

		public static void SetToManyHierarchy<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, FrozenDynamicDataColumn<int> masterIdColumn, FrozenDynamicDataColumn<int> slaveIdColumn, int rowCount) where TEntity : BaseEntity
		{
			var linkMap = new Dictionary<int, List<int>>(rowCount);
			FillToManyLinkMap(linkMap, masterIdColumn, slaveIdColumn, rowCount);
			SetToManyHierarchy(idsMap, linkId, linkData, linkMap);
		}

		public static void SetMasterToMany<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData) where TEntity : BaseEntity
		{
			// Groups the loaded link records by MasterId, storing the records' own ids rather than
			// values from a slave column. Masters outside idsMap still get a list, but SetToMany
			// walks idsMap and never reads it.
			var linkMap = new Dictionary<int, List<int>>(linkData.EntitiesCountLoaded);
			foreach (var linkInfo in linkData.GetLoadedEntitiesCore())
			{
				var masterId = linkInfo.MasterId;
				if (!linkMap.TryGetValue(masterId, out var list))
				{
					list = new List<int>();
					linkMap.Add(masterId, list);
				}

				list.Add(linkInfo.Id);

				// The back-reference from a link record to its master is set only when the master
				// is in this batch and is an Entity or a HierarchyEntity; any other BaseEntity
				// kind leaves the record without one.
				if (idsMap.TryGetValue(masterId, out var entityInfo))
				{
					if (entityInfo is Entity masterEntity)
					{
						linkInfo.SetLinkEntity(LinkEntityKeys.Master, masterEntity);
					}
					else if (entityInfo is HierarchyEntity hierarchyEntity)
					{
						linkInfo.SetLinkEntity(LinkEntityKeys.Master, hierarchyEntity);
					}
				}
			}

			SetToMany(idsMap, linkId, linkData, linkMap);
		}

		public static void FillToOneLinkMap(Dictionary<int, int> linkMap, FrozenDynamicDataColumn<int> masterIdColumn, FrozenDynamicDataColumn<int> slaveIdColumn, int rowCount)
		{
			for (int rowNumber = 0; rowNumber < rowCount; rowNumber++)
			{
				var slaveId = slaveIdColumn.GetValue(ref rowNumber);
				// A slave id of zero or below means the row has no target, so it is skipped. When
				// two rows share a master id the later row overwrites the earlier, e.g. rows (1,4)
				// then (1,6) leave 1→6.
				if (slaveId > 0)
				{
					linkMap[masterIdColumn.GetValue(ref rowNumber)] = slaveId;
				}
			}
		}

		public static void FillToManyLinkMap(Dictionary<int, List<int>> linkMap, FrozenDynamicDataColumn<int> masterIdColumn, FrozenDynamicDataColumn<int> slaveIdColumn, int rowCount)
		{
			for (int rowNumber = 0; rowNumber < rowCount; rowNumber++)
			{
				var slaveId = slaveIdColumn.GetValue(ref rowNumber);
				// Non-positive slave ids are skipped here too. The others are appended in row
				// order and duplicates are kept, so rows (1,4),(1,6),(1,4) give 1→[4,6,4].
				if (slaveId > 0)
				{
					var masterId = masterIdColumn.GetValue(ref rowNumber);
					if (!linkMap.TryGetValue(masterId, out var list))
					{
						list = new List<int>();
						linkMap.Add(masterId, list);
					}

					list.Add(slaveId);
				}
			}
		}

		/// <summary>
		/// With forced at its default of true, an owner is cleared whenever its target is absent
		/// from the map or not loaded in linkData. With forced false, an owner that already has the
		/// link keeps its existing value.
		/// </summary>
		public static void SetToOne<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, Dictionary<int, int> linkMap, bool forced = true) where TEntity : BaseEntity
		{
			foreach (var pair in idsMap)
			{
				if (linkMap.TryGetValue(pair.Key, out var id) && linkData.TryGetLoadedEntity(id, out var linkedEntity))
				{
					pair.Value.SetLinkEntity(linkId, linkedEntity);
				}
				else if (forced || !pair.Value.HasLink(linkId))
				{
					pair.Value.SetEmptyLinkEntity(linkId);
				}
			}
		}

		public static void SetToMany<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, Dictionary<int, List<int>> linkMap, bool forced = true) where TEntity : BaseEntity
		{
			foreach (var pair in idsMap)
			{
				if (linkMap.TryGetValue(pair.Key, out var idsList))
				{
					// Slots for ids not loaded in linkData stay null and are flagged for
					// compaction, e.g. ids [5,7,9] with 7 not loaded give [e5,null,e9], then
					// [e5,e9].
					var entities = new Entity[idsList.Count];
					bool hasNull = false;
					for (int i = 0; i < idsList.Count; i++)
					{
						if (linkData.TryGetLoadedEntity(idsList[i], out var linkedEntity))
						{
							entities[i] = linkedEntity;
						}
						else
						{
							hasNull = true;
						}
					}

					if (hasNull)
					{
						Resize(ref entities);
					}

					pair.Value.SetLinkEntities(linkId, entities);
				}
				else if (forced || !pair.Value.HasLink(linkId))
				{
					// A master with no rows is given an empty list.
					pair.Value.SetEmptyLinkEntities(linkId);
				}
			}
		}

		public static void SetToOneHierarchy<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, Dictionary<int, int> linkMap, bool forced = true) where TEntity : BaseEntity
		{
			foreach (var pair in idsMap)
			{
				// Like SetToOne, but the target is resolved through TryGetLoadedHierarchyEntity
				// and a miss is cleared with the hierarchy empty marker.
				if (linkMap.TryGetValue(pair.Key, out var id) && linkData.TryGetLoadedHierarchyEntity(id, out var linkedEntity))
				{
					pair.Value.SetLinkEntity(linkId, linkedEntity);
				}
				else if (forced || !pair.Value.HasLink(linkId))
				{
					pair.Value.SetEmptyLinkHierarchyEntity(linkId);
				}
			}
		}

		public static void SetToManyHierarchy<TEntity>(Dictionary<int, TEntity> idsMap, int linkId, EntitySet linkData, Dictionary<int, List<int>> linkMap, bool forced = true) where TEntity : BaseEntity
		{
			foreach (var pair in idsMap)
			{
				if (linkMap.TryGetValue(pair.Key, out var idsList))
				{
					// Mirrors the SetToMany build-and-compact steps with HierarchyEntity slots and
					// the hierarchy lookup.
					var entities = new HierarchyEntity[idsList.Count];
					bool hasNull = false;
					for (int i = 0; i < idsList.Count; i++)
					{
						if (linkData.TryGetLoadedHierarchyEntity(idsList[i], out var linkedEntity))
						{
							entities[i] = linkedEntity;
						}
						else
						{
							hasNull = true;
						}
					}

					if (hasNull)
					{
						Resize(ref entities);
					}

					pair.Value.SetLinkEntities(linkId, entities);
				}
				else if (forced || !pair.Value.HasLink(linkId))
				{
					// As in the non-hierarchy case, the empty marker used is the to-many form.
					pair.Value.SetEmptyLinkHierarchyEntities(linkId);
				}
			}
		}

		static void Resize<TEntity>(ref TEntity[] entities) where TEntity : BaseEntity
		{
			// Non-null entries are copied in their original order. If every slot was null the
			// result is an empty array rather than null, so the owner still gets its link set.
			var notNullCount = entities.Count(e => e != null);
			if (notNullCount == 0)
			{
				entities = new TEntity[0];
				return;
			}

			var notNullEntities = new TEntity[notNullCount];
			var destIndex = 0;
			foreach (var entity in entities)
			{
				if (entity != null)
				{
					notNullEntities[destIndex++] = entity;
				}
			}

			entities = notNullEntities;
		}
	}
}

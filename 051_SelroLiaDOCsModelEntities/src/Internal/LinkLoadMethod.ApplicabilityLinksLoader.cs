/*
 * Loads product applicability intervals for an entity set's entities and attaches them to each
 * entity as applicability link specials. Load and LoadAsync follow the same path. GetObjectsMap
 * builds a Guid-keyed map of the set's entities, or of its hierarchy entities for complex
 * hierarchies. The applicability reference is then queried for those Guids while adjusted
 * configuration settings are held, and Fill groups the returned intervals by object Guid. A null
 * result means there is nothing further to load: either the set had no entities or the query
 * returned no intervals.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	internal static class ApplicabilityLinksLoader
	{
		/// <summary>
		/// Synchronous path. It returns null before touching the reference when the set has no
		/// entities to map.
		/// </summary>
		public static LinkLoadData Load(EntitySet entitySet, EntityLinkLoadSettings linkSettings, EntitySetCache cache)
		{
			var mapInfo = GetObjectsMap(entitySet);
			var objectsMap = mapInfo.map;
			var parameterGroup = mapInfo.parameterGroup;
			if (objectsMap == null)
			{
				return null;
			}

			var reference = entitySet.ParameterGroup.Connection.References.ProductsApplicability;
			// The changed settings are held only for the duration of the using block, so the
			// applicability query runs under them. When no settings were changed the helper
			// returns null, and C# using simply skips disposal.
			using (ChangeAndHoldConfigurationSettings(entitySet, parameterGroup, reference))
			{
				var intervals = reference.GetApplicability(objectsMap.Keys);
				return Fill(objectsMap, intervals, linkSettings, cache);
			}
		}

		public static async ValueTask<LinkLoadData> LoadAsync(EntitySet entitySet, EntityLinkLoadSettings linkSettings, EntitySetCache cache)
		{
			var mapInfo = GetObjectsMap(entitySet);
			var objectsMap = mapInfo.map;
			var parameterGroup = mapInfo.parameterGroup;
			if (objectsMap == null)
			{
				return null;
			}

			// The async variant gets the reference through its async getter and passes the set's
			// cancellation token to both awaited calls.
			var reference = await entitySet.ParameterGroup.Connection.References.GetProductsApplicabilityAsync(entitySet.CancellationToken).ConfigureAwait(false);
			using (ChangeAndHoldConfigurationSettings(entitySet, parameterGroup, reference))
			{
				var intervals = await reference.GetApplicabilityAsync(objectsMap.Keys, entitySet.CancellationToken).ConfigureAwait(false);
				return Fill(objectsMap, intervals, linkSettings, cache);
			}
		}

		/// <summary>
		/// Copies the load's configuration settings instead of altering them, and clears the design
		/// context on the copy when the parameter group does not support design contexts. Returns
		/// null, changing nothing, when the load has no configuration settings.
		/// </summary>
		private static IDisposable ChangeAndHoldConfigurationSettings(EntitySet entitySet, ParameterGroup parameterGroup, ProductsApplicabilityReference applicabilityReference)
		{
			var configurationSettings = entitySet.LoadSettings.ConfigurationSettings;
			if (configurationSettings == null)
			{
				return null;
			}

			var newConfigurationSettings = new ConfigurationSettings(configurationSettings);
			if (!parameterGroup.SupportsDesignContexts)
			{
				newConfigurationSettings.DesignContext = null;
			}

			return applicabilityReference.ChangeAndHoldConfigurationSettings(newConfigurationSettings);
		}

		/// <summary>
		/// Returns the map together with the group actually used, because a hierarchy table is
		/// replaced by its master group. That group's SupportsDesignContexts is what
		/// ChangeAndHoldConfigurationSettings later checks. Both values are null when there are no
		/// entities.
		/// </summary>
		private static (Dictionary<Guid, BaseEntity> map, ParameterGroup parameterGroup) GetObjectsMap(EntitySet entitySet)
		{
			var parameterGroup = entitySet.ParameterGroup;
			if (parameterGroup.IsHierarchyTable)
			{
				parameterGroup = parameterGroup.MasterGroup;
			}

			if (parameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				var hierarchyEntities = entitySet.GetHierarchyEntitiesCore();
				if (hierarchyEntities.Count == 0)
				{
					return (null, null);
				}

				var hierarchyObjectsMap = new Dictionary<Guid, BaseEntity>();
				foreach (var hierarchyEntity in hierarchyEntities.Values)
				{
					// Assignment through the indexer means a repeated Guid keeps the last entity
					// instead of throwing.
					hierarchyObjectsMap[hierarchyEntity.Guid] = hierarchyEntity;
				}

				return (hierarchyObjectsMap, parameterGroup);
			}
			else
			{
				var entities = entitySet.GetEntitiesCore();
				if (entities.Count == 0)
				{
					return (null, null);
				}

				var objectsMap = new Dictionary<Guid, BaseEntity>();
				foreach (var entity in entities)
				{
					objectsMap[entity.Guid] = entity;
				}

				return (objectsMap, parameterGroup);
			}
		}

		private static LinkLoadData Fill(
			Dictionary<Guid, BaseEntity> map,
			IReadOnlyList<IntervalReferenceObject> intervals,
			EntityLinkLoadSettings linkSettings,
			EntitySetCache cache)
		{
			// With zero intervals, every entity is marked with an empty applicability link and no
			// LinkLoadData is produced.
			if (intervals.Count == 0)
			{
				return FillEmpty(map);
			}

			return FillCore(map, intervals, linkSettings, cache);
		}

		private static LinkLoadData FillEmpty(Dictionary<Guid, BaseEntity> map)
		{
			foreach (var entity in map.Values)
			{
				entity.SetEmptyLinkSpecials(LinkEntityKeys.Applicability);
			}

			return null;
		}

		private static LinkLoadData FillCore(
			Dictionary<Guid, BaseEntity> map,
			IReadOnlyList<IntervalReferenceObject> intervals,
			EntityLinkLoadSettings linkSettings,
			EntitySetCache cache)
		{
			var intervalsMap = new Dictionary<Guid, List<Entity>>();
			var intervalEntities = intervals.ConvertToEntity();
			foreach (Entity interval in intervalEntities)
			{
				// Intervals deleted in the design context are skipped, so an object whose
				// intervals are all deleted ends up with no list.
				if (interval.DeletedInDesignContext)
				{
					continue;
				}

				var objectGuid = interval.GetParameter<Guid>(IntervalReferenceObject.FieldKeys.ObjectGuid);
				if (!intervalsMap.TryGetValue(objectGuid, out var list))
				{
					intervalsMap.Add(objectGuid, list = new List<Entity>());
				}

				list.Add(interval);
			}

			foreach (var pair in map)
			{
				// Entities without intervals pass a null list. For example, with objects A and B
				// and intervals only for A, A receives its list and B receives null.
				intervalsMap.TryGetValue(pair.Key, out var list);
				pair.Value.SetLinkSpecials(LinkEntityKeys.Applicability, list);
			}

			var linkSettingsList = linkSettings.GetLinks();
			// The entity set is taken from the first converted interval. Fill only calls this
			// method when the interval list is non-empty.
			return new LinkLoadData(intervalEntities[0].EntitySet, linkSettingsList, cache);
		}
	}
}

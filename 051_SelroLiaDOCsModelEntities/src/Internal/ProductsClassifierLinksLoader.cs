/*
 * Resolves the start and end product links of interval products-applicability entities in an
 * entity set. For the chosen parameter it groups the interval entities by the product Guid they
 * hold. It then loads all the referenced objects with one filtered query on those Guids. Each
 * loaded object is attached to every entity that referenced it, and the remaining entities get an
 * empty link. The sync and async paths share the grouping and filling steps and differ only in how
 * the query runs; each entry point returns null when no interval entity exists or nothing is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal static class ProductsClassifierLinksLoader
    {
        /// <summary>
        /// Link id under which start-product links are stored on an entity; the end link uses a
        /// separate id, so one entity can hold both links side by side.
        /// </summary>
        private const int StartProductLinkId = 2147483641;
        private const int EndProductLinkId = 2147483640;

        /// <summary>
        /// Returns null without querying when no entity qualifies, so callers must handle null even
        /// for a non-empty set.
        /// </summary>
        public static LinkLoadData LoadStart(EntitySet entitySet, EntityLinkLoadSettings linkSettings, EntitySetCache cache)
        {
            var map = GetProductObjectsMap(entitySet, IntervalReferenceObject.FieldKeys.StartProductGuid);

            if (map.Count == 0)
                return null;

            var loadingEntitySet = Load(entitySet, linkSettings, map);
            return Fill(map, loadingEntitySet, StartProductLinkId, linkSettings, cache);
        }

        public static async ValueTask<LinkLoadData> LoadStartAsync(
            EntitySet entitySet,
            EntityLinkLoadSettings linkSettings,
            EntitySetCache cache)
        {
            var map = GetProductObjectsMap(entitySet, IntervalReferenceObject.FieldKeys.StartProductGuid);

            if (map.Count == 0)
                return null;

            var loadingEntitySet = await LoadAsync(entitySet, linkSettings, map).ConfigureAwait(false);
            return Fill(map, loadingEntitySet, StartProductLinkId, linkSettings, cache);
        }

        /// <summary>
        /// Same flow as LoadStart, but it groups by the end product Guid and stores the links under
        /// EndProductLinkId.
        /// </summary>
        public static LinkLoadData LoadEnd(EntitySet entitySet, EntityLinkLoadSettings linkSettings, EntitySetCache cache)
        {
            var map = GetProductObjectsMap(entitySet, IntervalReferenceObject.FieldKeys.EndProductGuid);

            if (map.Count == 0)
                return null;

            var loadingEntitySet = Load(entitySet, linkSettings, map);
            return Fill(map, loadingEntitySet, EndProductLinkId, linkSettings, cache);
        }

        public static async ValueTask<LinkLoadData> LoadEndAsync(EntitySet entitySet,
            EntityLinkLoadSettings linkSettings,
            EntitySetCache cache)
        {
            var map = GetProductObjectsMap(entitySet, IntervalReferenceObject.FieldKeys.EndProductGuid);

            if (map.Count == 0)
                return null;

            var loadingEntitySet = await LoadAsync(entitySet, linkSettings, map).ConfigureAwait(false);
            return Fill(map, loadingEntitySet, EndProductLinkId, linkSettings, cache);
        }

        /// <summary>
        /// Builds a map from product Guid to the entities that reference it, taking only entities
        /// whose class is an interval ProductsApplicabilityType. Entities with the same Guid share
        /// one list: three entities pointing at product G give one key G with three entries, and G
        /// is loaded once.
        /// </summary>
        private static Dictionary<Guid, List<Entity>> GetProductObjectsMap(EntitySet entitySet, Guid parameterGuid)
        {
            var entities = entitySet.GetEntitiesCore();

            if (entities.Count == 0)
                return new Dictionary<Guid, List<Entity>>();

            var result = new Dictionary<Guid, List<Entity>>(entities.Count);

            foreach (var entity in entities)
            {
                if (!(entity.Class is ProductsApplicabilityType classifierProductsType) || !classifierProductsType.IsInterval)
                    continue;

                // The value is used as read, with no filtering, so all entities holding the same
                // value fall into one bucket.
                var guid = entity.GetParameter<Guid>(parameterGuid);
                if (!result.TryGetValue(guid, out var entitiesList))
                    result.Add(guid, entitiesList = new List<Entity>());

                entitiesList.Add(entity);
            }

            return result;
        }

        private static EntitySet Load(
            EntitySet entitySet,
            EntityLinkLoadSettings linkSettings,
            Dictionary<Guid, List<Entity>> map)
        {
            // The filter is disposed on leaving the block, after Find and Init have both run.
            using (var filter = CreateFilter(linkSettings, map))
            {
                var loadSettings = FillLoadSettings.CreateLoadSettings(linkSettings, filter, null, null, false);
                var loadingEntitySet = EntityLoader.Find(linkSettings, loadSettings, entitySet.ConfigurationSettings);
                // Init runs before returning so that Fill can read EntitiesCountLoaded and
                // enumerate the loaded entities.
                loadingEntitySet.Init();
                return loadingEntitySet;
            }
        }

        /// <summary>
        /// Async counterpart of Load. Unlike Load, it also passes the child links of the settings
        /// and the set's cancellation token to the finder. It disposes the filter in finally, so a
        /// failure or cancellation still releases it.
        /// </summary>
        private static async ValueTask<EntitySet> LoadAsync(
            EntitySet entitySet,
            EntityLinkLoadSettings linkSettings,
            Dictionary<Guid, List<Entity>> map)
        {
            var filter = CreateFilter(linkSettings, map);
            try
            {
                var loadSettings = await FillLoadSettings.CreateLoadSettingsAsync(linkSettings,
                    filter, null, null, false,
                    entitySet.CancellationToken).ConfigureAwait(false);
                var loadingEntitySet = await EntityLoader.FindAsync(linkSettings,
                    loadSettings,
                    entitySet.ConfigurationSettings,
                    null,
                    linkSettings.GetLinks(),
                    RelationLoadSettings.RecursiveLoadDirection.None,
                    true,
                    false,
                    entitySet.CancellationToken).ConfigureAwait(false);
                await loadingEntitySet.InitAsync().ConfigureAwait(false);
                return loadingEntitySet;
            }
            finally
            {
                filter?.Dispose();
            }
        }

        private static Filter CreateFilter(EntityLinkLoadSettings linkSettings, Dictionary<Guid, List<Entity>> map)
        {
            // A single IsOneOf term on the master group's Guid parameter selects every referenced
            // object in one query, however many entities share each Guid.
            var filter = new Filter(linkSettings.MasterGroup);
            filter.Terms.AddTerm(
                linkSettings.MasterGroup[SystemParameterType.Guid],
                ComparisonOperator.IsOneOf,
                map.Keys);
            return filter;
        }

        /// <summary>
        /// When nothing is loaded, every grouped entity gets an empty link and null is returned;
        /// otherwise linking is done by FillCore.
        /// </summary>
        private static LinkLoadData Fill(Dictionary<Guid, List<Entity>> map,
            EntitySet loadingEntitySet,
            int linkId,
            EntityLinkLoadSettings linkSettings,
            EntitySetCache cache)
        {
            if (loadingEntitySet.EntitiesCountLoaded == 0)
                return FillEmpty(map, linkId);

            return FillCore(map, loadingEntitySet, linkId, linkSettings, cache);
        }

        private static LinkLoadData FillEmpty(Dictionary<Guid, List<Entity>> map, int linkId)
        {
            foreach (var entitiesList in map.Values)
            {
                foreach (var entity in entitiesList)
                    entity.SetEmptyLinkEntity(linkId);
            }
            return null;
        }

        /// <summary>
        /// Works in two passes. The first links each loaded object to all entities in its bucket
        /// and skips loaded objects whose Guid is not in the map. The second gives empty links to
        /// buckets whose Guid never appeared. Every entity in the map therefore ends with either a
        /// link or an empty link under linkId.
        /// </summary>
        private static LinkLoadData FillCore(Dictionary<Guid, List<Entity>> map,
            EntitySet loadingEntitySet,
            int linkId,
            EntityLinkLoadSettings linkSettings,
            EntitySetCache cache)
        {
            var foundGuids = new HashSet<Guid>();
            foreach (var loadingEntity in loadingEntitySet.GetEntities())
            {
                if (!map.TryGetValue(loadingEntity.Guid, out var entitiesList))
                    continue;

                foundGuids.Add(loadingEntity.Guid);
                foreach (var entity in entitiesList)
                    entity.SetLinkEntity(linkId, loadingEntity);
            }

            foreach (var pair in map)
            {
                if (foundGuids.Contains(pair.Key))
                    continue;

                foreach (var entity in pair.Value)
                    entity.SetEmptyLinkEntity(linkId);
            }

            var childLinkSettingsList = linkSettings.GetLinks();
            // The result is built from the entity set of the first loaded entity; this line is
            // reached only when EntitiesCountLoaded is non-zero.
            return new LinkLoadData(loadingEntitySet[0].EntitySet, childLinkSettingsList, cache);
        }
    }
}

/*
 * Attaches linked entities to a set of already-loaded entities, keyed by id in a dictionary, for
 * one link id. The links come either from cached mapping tables, whose id and link columns are
 * folded into id maps, or from a links table of MasterID/SlaveID pairs. For hierarchy links, the
 * hierarchy ids named in the link data drive a fresh entity search, and the found set is merged
 * with the link data. Every path ends in a FillLinks setter that writes the link onto the entities
 * in idsMap. The public fill methods return a LinkLoadedData wrapping the entity set they used.
 * The async variants mirror the sync ones and flow the link data's cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal static class FillLinksLoader
    {
        /// <summary>
        /// Builds one id map across all mapping tables, then hands it to the to-one or to-many
        /// setter, choosing the hierarchy variant when hierarchy is true. Returns the linked ids
        /// seen in every table only when a static reference is configured; otherwise it returns
        /// null, so callers must check for null.
        /// </summary>
        public static HashSet<int> FillLinkEntitiesFromCache<TEntity, TEntityMapping>
            (Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, EntitySet entitySet, List<TEntityMapping> entityTables,
            int linkId, EntitySet linkData, bool hierarchy)
            where TEntity : BaseEntity
            where TEntityMapping : BaseEntityMapping
        {
            // The set exists only when there is a static reference. Its null state is what makes
            // both loops skip id collection.
            var loadReferencesId = linkSettings.StaticReference != null ? new HashSet<int>() : null;

            if (linkSettings.LinkGroup.IsLinkToOne)
            {
                // For to-one links, each entity id maps to a single linked id. The capacity is
                // only a size hint taken from the number of entities being filled.
                var entityIdsMap = new Dictionary<int, int>(idsMap.Count);

                foreach (var entityTabel in entityTables)
                {
                    var idColumn = entityTabel.GetIdColumn();
                    var linkColumn = entityTabel.GetLinkColumn(linkId);

                    // The same map is passed for every table, so rows from all tables accumulate
                    // into one map before any setter runs.
                    FillLinks.FillToOneLinkMap(entityIdsMap, idColumn, linkColumn, entityTabel.RowCount);

                    // The HashSet drops duplicates: rows linking to 7, 7 and 9 add just {7, 9}.
                    if (loadReferencesId != null)
                        loadReferencesId.AddRange(linkColumn.GetValues(entityTabel.RowCount));
                }

                // Both setters receive the finished map, so the choice here only decides how the
                // links are written, not which ids are gathered.
                if (hierarchy)
                   FillLinks.SetToOneHierarchy(idsMap, linkId, linkData, entityIdsMap, false);
                else
                    FillLinks.SetToOne(idsMap, linkId, linkData, entityIdsMap, false);
            }
            else
            {
                // For to-many links, each entity id maps to a list of linked ids.
                var entityIdsMap = new Dictionary<int, List<int>>(idsMap.Count);

                // The to-many branch walks the same entityTables argument that the to-one branch
                // uses.
                foreach (var entityTabel in entityTables)
                {
                    var idColumn = entityTabel.GetIdColumn();
                    var linkColumn = entityTabel.GetLinkColumn(linkId);

                    FillLinks.FillToManyLinkMap(entityIdsMap, idColumn, linkColumn, entityTabel.RowCount);

                    if (loadReferencesId != null)
                        loadReferencesId.AddRange(linkColumn.GetValues(entityTabel.RowCount));
                }
             
                if (hierarchy)
                    FillLinks.SetToManyHierarchy(idsMap, linkId, linkData, entityIdsMap, false);
                else
                    FillLinks.SetToMany(idsMap, linkId, linkData, entityIdsMap, false);
            }

            return loadReferencesId;
        }

        /// <summary>
        /// Initializes the link data against the cache before checking it. With zero entities
        /// loaded, the link is marked empty and the result carries false, true; otherwise
        /// master-to-many links are set and it carries true, true.
        /// </summary>
        public static LinkLoadedData FillObjectList<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, EntitySetCache cache,
            int linkId, EntitySet linkData)
            where TEntity : BaseEntity
        {
            // EntitiesCountLoaded is read after this call, so moving the check above Init would
            // test the set before it is filled from the cache.
            linkData.Init(cache: cache);

            if (linkData.EntitiesCountLoaded == 0)
            {
                FillLinks.SetEmpty(idsMap, linkId, linkSettings);
                return new LinkLoadedData(linkData, false, true);
            }

            FillLinks.SetMasterToMany(idsMap, linkId, linkData);
            return new LinkLoadedData(linkData, true, true);
        }

        /// <summary>
        /// Takes the links table from the link data before anything else. If the table is missing
        /// or has no rows, it initializes the link data and marks the hierarchy link empty.
        /// Otherwise it searches for the hierarchy objects, merges the link data into the result,
        /// initializes it, and returns that new set rather than linkData.
        /// </summary>
        public static LinkLoadedData FillHierarchy<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, EntitySetCache cache,
            IReadOnlyCollection<EntityLinkLoadSettings> childSettingsList,
            int linkId, EntitySet linkData)
            where TEntity : BaseEntity
        {
            var linksTable = linkData.GetLinksTable();

            if (linksTable == null || linksTable.RowCount == 0)
            {
                linkData.Init(cache: cache);

                FillLinks.SetEmptyHierarchy(idsMap, linkId, linkSettings);
                return new LinkLoadedData(linkData, false, true);
            }

            // The filter limits the search to the object ids that the link data reports for the
            // hierarchy.
            var (loadSettings, filter) = CreateHierarchyLoadSettings(linkData, cache, childSettingsList);

            var settings = FillLoadSettings.CreateLoadSettings(loadSettings, linkSettings.ConfigurationSettings, true, filter, false);
            var data = EntityLoader.Find(loadSettings, settings, linkSettings.ConfigurationSettings, null, null, linkSettings.HierarchyDirection, false, true);

            // The parts of linkData are appended before Init and InitHierarchy run, so both calls
            // act on the combined set.
            data.AppendParts(linkData);

            data.Init(cache: cache);
            data.InitHierarchy(settings, cache);

            // The links are written from the original linksTable, which was read from linkData,
            // while the entities come from the merged search result.
            FillHierarchyLinkEntities(idsMap, linkSettings, linkId, data, linksTable);

            return new LinkLoadedData(data, true, true);
        }

        /// <summary>
        /// Follows the same steps as FillHierarchy, passing the link data's cancellation token to
        /// the settings creation and to the search.
        /// </summary>
        public static async ValueTask<LinkLoadedData> FillHierarchyAsync<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, EntitySetCache cache,
            IReadOnlyCollection<EntityLinkLoadSettings> childSettingsList,
            int linkId, EntitySet linkData)
            where TEntity : BaseEntity
        {
            var linksTable = linkData.GetLinksTable();

            if (linksTable == null || linksTable.RowCount == 0)
            {
                linkData.Init(cache: cache);

                FillLinks.SetEmptyHierarchy(idsMap, linkId, linkSettings);
                return new LinkLoadedData(linkData, false, true);
            }

            var (loadSettings, filter) = CreateHierarchyLoadSettings(linkData, cache, childSettingsList);

            var settings = await FillLoadSettings.CreateLoadSettingsAsync(loadSettings, linkSettings.ConfigurationSettings, true, filter, false, linkData.CancellationToken).ConfigureAwait(false);
            var data = await EntityLoader.FindAsync(loadSettings, settings, linkSettings.ConfigurationSettings, null, null, linkSettings.HierarchyDirection, false, true, linkData.CancellationToken).ConfigureAwait(false);

            data.AppendParts(linkData);

            await data.InitAsync(cache: cache).ConfigureAwait(false);
            await data.InitHierarchyAsync(settings, cache).ConfigureAwait(false);

            FillHierarchyLinkEntities(idsMap, linkSettings, linkId, data, linksTable);

            return new LinkLoadedData(data, true, true);
        }

        /// <summary>
        /// Builds an ObjectId IsOneOf filter over the reference group from the hierarchy ids. The
        /// load settings are the first child settings whose master group id equals the reference
        /// group id; if there is none, or childSettingsList is null, settings are built from the
        /// reference group.
        /// </summary>
        private static (EntityLoadSettings, Filter) CreateHierarchyLoadSettings(EntitySet linkData, EntitySetCache cache, IReadOnlyCollection<EntityLinkLoadSettings> childSettingsList)
        {
            var ids = linkData.GetHierarchyObjectIds();

            var group = linkData.LoadSettings.ReferenceGroup;
            var referenceId = group.Id;

            var filter = new Filter(group);
            filter.Terms.AddTerm(group[SystemParameterType.ObjectId], ComparisonOperator.IsOneOf, ids);

            // Example: with child master groups 3 and 5 and reference group id 5, the second entry
            // is chosen. Entries whose MasterGroup is null yield a null id and never match.
            var reloadSettings = childSettingsList?.FirstOrDefault(l => l.MasterGroup?.Id == referenceId) ?? CreateHierarchyReferenceLoadSettings(linkData);

            // Replace takes the settings by ref, so the instance returned in the tuple may differ
            // from the one chosen above.
            cache.Replace(ref reloadSettings);

            return (reloadSettings, filter);
        }

        /// <summary>
        /// Creates settings for the reference group and merges the link data's own load settings
        /// into them.
        /// </summary>
        private static EntityLoadSettings CreateHierarchyReferenceLoadSettings(EntitySet linkData)
        {
            var loadSettings = EntityLoadSettings.Create(linkData.LoadSettings.ReferenceGroup, false);
            loadSettings.MergeFrom(linkData.LoadSettings, false);
            return loadSettings;
        }

        /// <summary>
        /// Reads the links table, then records whether Init against the cache reported true. An
        /// empty or missing table marks the link empty. Otherwise links are filled from the master
        /// and slave id columns. The result is false, false only when Init reported false and every
        /// entity already has this link loaded; otherwise it is true, true.
        /// </summary>
        public static LinkLoadedData FillObjects<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, EntitySetCache cache,
            int linkId, EntitySet linkData)
            where TEntity : BaseEntity
        {
            var linksTable = linkData.GetLinksTable();
            var loaded = linkData.Init(cache: cache);

            if (linksTable == null || linksTable.RowCount == 0)
            {
                FillLinks.SetEmpty(idsMap, linkId, linkSettings);
                return new LinkLoadedData(linkData, false, true);
            }

            FillLinkEntitiesFromServer(idsMap, linkSettings, linkId, linkData, linksTable);

            // Example: Init returned false and all three entities report the link loaded, so
            // false, false is returned. If one of them does not, the result is true, true. An
            // empty entity sequence counts as all loaded.
            if (!loaded && linkData.GetEntities().All(e => e.IsLinkLoaded(linkId)))
            {
                return new LinkLoadedData(linkData, false, false);
            }

            return new LinkLoadedData(linkData, true, true);

        }

        /// <summary>
        /// Async counterpart of FillObjects with the same branches and result flags. Here Init's
        /// result is named hasNewEntities.
        /// </summary>
        public static async ValueTask<LinkLoadedData> FillObjectsAsync<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, EntitySetCache cache,
            int linkId, EntitySet linkData)
            where TEntity : BaseEntity
        {
            var linksTable = linkData.GetLinksTable();
            var hasNewEntities = await linkData.InitAsync(cache: cache).ConfigureAwait(false);

            if (linksTable == null || linksTable.RowCount == 0)
            {
                FillLinks.SetEmpty(idsMap, linkId, linkSettings);
                return new LinkLoadedData(linkData, false, true);
            }

            await FillLinkEntitiesFromServerAsync(idsMap, linkSettings, linkId, linkData, linksTable).ConfigureAwait(false);

            if (!hasNewEntities && linkData.GetEntities().All(e => e.IsLinkLoaded(linkId)))
            {
                return new LinkLoadedData(linkData, false, false);
            }

            return new LinkLoadedData(linkData, true, true);
        }

        /// <summary>
        /// Reads the MasterID and SlaveID int columns by name and freezes them. Each master/slave
        /// row pair becomes a link through the to-one or to-many setter. The slave ids are then
        /// offered to the static reference loader.
        /// </summary>
        private static void FillLinkEntitiesFromServer<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, int linkId, EntitySet linkData, DynamicDataTable linksTable)
            where TEntity : BaseEntity
        {
            var masterIdColumn = linksTable.Find<int>(LinkSystemFields.MasterID.EnumToString()).ToFrozen();
            var slaveIdColumn = linksTable.Find<int>(LinkSystemFields.SlaveID.EnumToString()).ToFrozen();

            if (linkSettings.LinkGroup.IsLinkToOne)
                FillLinks.SetToOne(idsMap, linkId, linkData, masterIdColumn, slaveIdColumn, linksTable.RowCount);
            else
                FillLinks.SetToMany(idsMap, linkId, linkData, masterIdColumn, slaveIdColumn, linksTable.RowCount);

            // ReSharper disable once AccessToModifiedClosure
            ReferenceLoader.LoadInStatic(linkSettings, () => slaveIdColumn.GetValues(linksTable.RowCount));
        }

        /// <summary>
        /// Async counterpart of FillLinkEntitiesFromServer; the static reference load is awaited.
        /// </summary>
        private static async ValueTask FillLinkEntitiesFromServerAsync<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, int linkId, EntitySet linkData, DynamicDataTable linksTable)
            where TEntity : BaseEntity
        {
            var masterIdColumn = linksTable.Find<int>(LinkSystemFields.MasterID.EnumToString()).ToFrozen();
            var slaveIdColumn = linksTable.Find<int>(LinkSystemFields.SlaveID.EnumToString()).ToFrozen();

            if (linkSettings.LinkGroup.IsLinkToOne)
                FillLinks.SetToOne(idsMap, linkId, linkData, masterIdColumn, slaveIdColumn, linksTable.RowCount);
            else
                FillLinks.SetToMany(idsMap, linkId, linkData, masterIdColumn, slaveIdColumn, linksTable.RowCount);

            // ReSharper disable once AccessToModifiedClosure
            await ReferenceLoader.LoadInStaticAsync(linkSettings, () => slaveIdColumn.GetValues(linksTable.RowCount)).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same MasterID/SlaveID columns as the server path but calls the hierarchy
        /// setters, and it does no static reference loading.
        /// </summary>
        private static void FillHierarchyLinkEntities<TEntity>(Dictionary<int, TEntity> idsMap, EntityLinkLoadSettings linkSettings, int linkId, EntitySet linkData, DynamicDataTable linksTable)
            where TEntity : BaseEntity
        {
            var masterIdColumn = linksTable.Find<int>(LinkSystemFields.MasterID.EnumToString()).ToFrozen();
            var slaveIdColumn = linksTable.Find<int>(LinkSystemFields.SlaveID.EnumToString()).ToFrozen();

            if (linkSettings.LinkGroup.IsLinkToOne)
                FillLinks.SetToOneHierarchy(idsMap, linkId, linkData, masterIdColumn, slaveIdColumn, linksTable.RowCount);
            else
                FillLinks.SetToManyHierarchy(idsMap, linkId, linkData, masterIdColumn, slaveIdColumn, linksTable.RowCount);
        }
    }
}

/*
 * Works out, for every link setting of an entity set, how its linked objects are loaded, fills
 * them into link data, and collects each result that still has child links to load. Applicability,
 * start-product and end-product settings go to their own loaders. Every other link goes through
 * LoadData, over hierarchy rows or plain entities depending on the set's group. The collected
 * steps go to DataLinksLoader together with the caller's next load list. A null list marks a set
 * whose own parts are still available. The async path mirrors the sync one step for step and takes
 * its cancellation token from the set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	/// <summary>
	/// Loads, for each link setting, the linked objects of a set's entities, fills the linked
	/// entity sets and hands their own links on as the next load steps.
	/// </summary>
	internal static class LinksLoader
	{
		/// <summary>
		/// Without master ids the set's own entities are the masters. A set built by the caller
		/// (no next load list) still holds its parts, so to-one links sent with its own request
		/// are taken from them; every other link is asked of the server by the master ids and the
		/// link path.
		/// </summary>
		public static void Load(EntitySet entitySet, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, EntitySetCache cache,
			IReadOnlyCollection<int> masterIds = null, List<int> path = null, List<LinkLoadData> nextLoadList = null)
		{
			// Collects only non-null results; a null result means this link needs no further step.
			var postLoadList = new List<LinkLoadData>();
			// Nested calls pass a next load list, so only the top-level call reads the set's own
			// tables for links sent with its request.
			bool ownData = nextLoadList == null;

			foreach (var linkSettings in linkSettingsList)
			{
				LinkLoadData linkLoadData;

				switch (linkSettings.Type)
				{
					case LoadSettingsType.Applicability:
						linkLoadData = ApplicabilityLinksLoader.Load(entitySet, linkSettings, cache);
						break;
					case LoadSettingsType.StartProduct:
						linkLoadData = ProductsClassifierLinksLoader.LoadStart(entitySet, linkSettings, cache);
						break;
					case LoadSettingsType.EndProduct:
						linkLoadData = ProductsClassifierLinksLoader.LoadEnd(entitySet, linkSettings, cache);
						break;
					default:
						// For a hierarchy-table group the masters are the hierarchy rows,
						// otherwise the loaded entities; tables are passed only when the set's own
						// parts may be used.
						linkLoadData = entitySet.ParameterGroup.IsHierarchyTable
							? LoadData(entitySet, entitySet.GetHierarchyEntitiesCore(), ownData ? entitySet.GetHierarchyEntityTables() : null, linkSettings, cache, masterIds, path, ownData)
							: LoadData(entitySet, GetEntitiesMap(entitySet), ownData ? entitySet.GetEntityTables() : null, linkSettings, cache, masterIds, path, ownData);
						break;
				}

				if (linkLoadData != null)
					postLoadList.Add(linkLoadData);
			}

			// PostLoad runs only after every setting is processed, so it receives the steps of all
			// this set's links together.
			DataLinksLoader.PostLoad(postLoadList, nextLoadList);
		}

		/// <summary>
		/// Settings are awaited one by one, so the links of a set load in sequence, never
		/// concurrently.
		/// </summary>
		public static async ValueTask LoadAsync(EntitySet entitySet, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, EntitySetCache cache,
			IReadOnlyCollection<int> masterIds = null, List<int> path = null, List<LinkLoadData> nextLoadList = null)
		{
			var postLoadList = new List<LinkLoadData>();
			bool ownData = nextLoadList == null;

			foreach (var linkSettings in linkSettingsList)
			{
				LinkLoadData linkLoadData;

				switch (linkSettings.Type)
				{
					case LoadSettingsType.Applicability:
						linkLoadData = await ApplicabilityLinksLoader.LoadAsync(entitySet, linkSettings, cache).ConfigureAwait(false);
						break;
					case LoadSettingsType.StartProduct:
						linkLoadData = await ProductsClassifierLinksLoader.LoadStartAsync(entitySet, linkSettings, cache).ConfigureAwait(false);
						break;
					case LoadSettingsType.EndProduct:
						linkLoadData = await ProductsClassifierLinksLoader.LoadEndAsync(entitySet, linkSettings, cache).ConfigureAwait(false);
						break;
					default:
						linkLoadData = entitySet.ParameterGroup.IsHierarchyTable
							? await LoadDataAsync(entitySet, entitySet.GetHierarchyEntitiesCore(), ownData ? entitySet.GetHierarchyEntityTables() : null, linkSettings, cache, masterIds, path, ownData).ConfigureAwait(false)
							: await LoadDataAsync(entitySet, GetEntitiesMap(entitySet), ownData ? entitySet.GetEntityTables() : null, linkSettings, cache, masterIds, path, ownData).ConfigureAwait(false);
						break;
				}

				if (linkLoadData != null)
					postLoadList.Add(linkLoadData);
			}

			await DataLinksLoader.PostLoadAsync(postLoadList, nextLoadList).ConfigureAwait(false);
		}

		/// <summary>
		/// Every loaded entity is a master, the parents and root loaded beside the set's own
		/// entities too.
		/// </summary>
		private static Dictionary<int, Entity> GetEntitiesMap(EntitySet entitySet)
		{
			var entities = entitySet.GetLoadedEntitiesCore();
			// The map is presized to the entity count. The indexer overwrites instead of throwing,
			// so a repeated id keeps the later entity.
			var map = new Dictionary<int, Entity>(entities.Count);

			foreach (var entity in entities)
				map[entity.Id] = entity;

			return map;
		}

		private static LinkLoadData LoadData<TEntity, TEntityMapping>(EntitySet entitySet, Dictionary<int, TEntity> idsMap, List<TEntityMapping> entityTables,
			EntityLinkLoadSettings linkSettings, EntitySetCache cache, IReadOnlyCollection<int> masterIds, List<int> path, bool ownData)
			where TEntity : BaseEntity
			where TEntityMapping : BaseEntityMapping
		{
			// No masters means nothing to ask for; returning null keeps this link out of the
			// post-load list.
			if (idsMap == null || idsMap.Count == 0)
				return null;

			var linkGroup = linkSettings.LinkGroup;
			var childSettingsList = linkSettings.GetLinks();

			// Hierarchy settings (the group's hierarchy added as a link): the links they hold
			// belong to the hierarchy rows, which get a set of their own.
			if (linkGroup.IsHierarchyTable)
			{
				var hierarchyEntities = entitySet.GetHierarchyEntitiesCore();
				// Hierarchy rows get a set of their own only from the set's own data, and only if
				// there are child links to pass on.
				if (!ownData || childSettingsList == null || hierarchyEntities == null || hierarchyEntities.Count == 0)
					return null;

				// The rows are copied into a new list, so later changes to the dictionary do not
				// reach the hierarchy data.
				var hierarchyData = entitySet.CreateHierarchyData(hierarchyEntities.Values.ToList(), linkSettings, childSettingsList);
				return new LinkLoadData(hierarchyData, childSettingsList, cache);
			}

			EntityLoadSettings loadSettings = linkSettings;
			// Both settings are passed by ref so the cache can substitute its own instances; every
			// later step uses whatever values it leaves in them.
			cache.Replace(ref loadSettings, ref linkSettings);

			int linkId = linkGroup.Id;
			bool hierarchy = linkSettings.MasterGroup.IsHierarchyTable;
			// The link's own configuration settings take precedence; the set's are used only when
			// the link has none.
			var configurationSettings = linkSettings.ConfigurationSettings ?? entitySet.ConfigurationSettings;

			// A to-one link sent with the set's own request: the linked objects are a table of the
			// same part, named after the link, and each master row holds the linked id.
			if (ownData && masterIds == null && linkGroup.IsLinkToOne && entitySet.ContainsTable(linkId) &&
				entityTables.All(t => t.ContainsLinkColumn(linkId)))
			{
				// In this case the linked rows already sit in the set's part, so the link data is
				// built from them and no request is made.
				var linkSettingsData = FillLoadSettings.CreateLoadSettings(loadSettings, configurationSettings, true);
				var linkData = entitySet.CreateLinkData(loadSettings, linkSettingsData, childSettingsList);

				// The table name passed is the link id as text, the name the part's table is
				// checked under above.
				if (hierarchy)
					linkData.HierarchyInit(true, linkId.ToString(), cache);
				else
					linkData.Init(true, linkId.ToString(), cache);

				// Ids that the cached rows cannot fill are loaded into the static references
				// instead. Returning null afterwards means a link sent with the set's request
				// never yields a next step, even when it has child links.
				var staticIds = FillLinksLoader.FillLinkEntitiesFromCache(idsMap, linkSettings, entitySet, entityTables, linkId, linkData, hierarchy);
				if (staticIds != null && staticIds.Count > 0)
					ReferenceLoader.LoadInStatic(linkSettings, staticIds);

				return null;
			}

			var loadMasterIds = masterIds;
			// GetLinkPath may replace the master ids through ref. If they are still null
			// afterwards, the map's keys are used: masters 5 and 7 ask for the objects linked to
			// {5, 7}.
			var linkPath = DataLinksLoader.GetLinkPath(entitySet.ParameterGroup.Id, linkGroup, path, linkGroup.IsTableOneToMany, ref loadMasterIds, linkSettings);
			if (loadMasterIds == null)
				loadMasterIds = idsMap.Keys;

			var settings = FillLoadSettings.CreateLoadSettings(loadSettings, configurationSettings, true);
			// A single request loads the linked objects of all master ids along the link path.
			var loadedSet = EntityLoader.LoadLinkedObjects(loadSettings, settings, configurationSettings, loadMasterIds, linkPath, hierarchy, null);

			LinkLoadedData loaded;
			// One-to-many tables are checked first, so such a link is filled as an object list
			// even when the master group is a hierarchy table.
			if (linkGroup.IsTableOneToMany)
				loaded = FillLinksLoader.FillObjectList(idsMap, linkSettings, cache, linkId, loadedSet);
			else if (hierarchy)
				loaded = FillLinksLoader.FillHierarchy(idsMap, linkSettings, cache, childSettingsList, linkId, loadedSet);
			else
				loaded = FillLinksLoader.FillObjects(idsMap, linkSettings, cache, linkId, loadedSet);

			// A next step is made only when new entities arrived and child links exist. It carries
			// these master ids and this path so the child links are asked for in the same way.
			if (!loaded.HasNewEntities || childSettingsList == null)
				return null;

			return DataLinksLoader.Create(loaded.LinkData, childSettingsList, cache, loadMasterIds, linkPath, loaded.ApplyChildSettings);
		}

		private static async ValueTask<LinkLoadData> LoadDataAsync<TEntity, TEntityMapping>(EntitySet entitySet, Dictionary<int, TEntity> idsMap, List<TEntityMapping> entityTables,
			EntityLinkLoadSettings linkSettings, EntitySetCache cache, IReadOnlyCollection<int> masterIds, List<int> path, bool ownData)
			where TEntity : BaseEntity
			where TEntityMapping : BaseEntityMapping
		{
			if (idsMap == null || idsMap.Count == 0)
				return null;

			var linkGroup = linkSettings.LinkGroup;
			var childSettingsList = linkSettings.GetLinks();
			// The set's token serves both the settings build and the linked-object request of this
			// link.
			var token = entitySet.CancellationToken;

			if (linkGroup.IsHierarchyTable)
			{
				var hierarchyEntities = entitySet.GetHierarchyEntitiesCore();
				if (!ownData || childSettingsList == null || hierarchyEntities == null || hierarchyEntities.Count == 0)
					return null;

				var hierarchyData = entitySet.CreateHierarchyData(hierarchyEntities.Values.ToList(), linkSettings, childSettingsList);
				return new LinkLoadData(hierarchyData, childSettingsList, cache);
			}

			EntityLoadSettings loadSettings = linkSettings;
			cache.Replace(ref loadSettings, ref linkSettings);

			int linkId = linkGroup.Id;
			bool hierarchy = linkSettings.MasterGroup.IsHierarchyTable;
			var configurationSettings = linkSettings.ConfigurationSettings ?? entitySet.ConfigurationSettings;

			if (ownData && masterIds == null && linkGroup.IsLinkToOne && entitySet.ContainsTable(linkId) &&
				entityTables.All(t => t.ContainsLinkColumn(linkId)))
			{
				var linkSettingsData = await FillLoadSettings.CreateLoadSettingsAsync(loadSettings, configurationSettings, true, token: token).ConfigureAwait(false);
				var linkData = entitySet.CreateLinkData(loadSettings, linkSettingsData, childSettingsList);

				if (hierarchy)
					await linkData.HierarchyInitAsync(true, linkId.ToString(), cache).ConfigureAwait(false);
				else
					await linkData.InitAsync(true, linkId.ToString(), cache).ConfigureAwait(false);

				var staticIds = FillLinksLoader.FillLinkEntitiesFromCache(idsMap, linkSettings, entitySet, entityTables, linkId, linkData, hierarchy);
				if (staticIds != null && staticIds.Count > 0)
					await ReferenceLoader.LoadInStaticAsync(linkSettings, staticIds).ConfigureAwait(false);

				return null;
			}

			var loadMasterIds = masterIds;
			var linkPath = DataLinksLoader.GetLinkPath(entitySet.ParameterGroup.Id, linkGroup, path, linkGroup.IsTableOneToMany, ref loadMasterIds, linkSettings);
			if (loadMasterIds == null)
				loadMasterIds = idsMap.Keys;

			var settings = await FillLoadSettings.CreateLoadSettingsAsync(loadSettings, configurationSettings, true, token: token).ConfigureAwait(false);
			var loadedSet = await EntityLoader.LoadLinkedObjectsAsync(loadSettings, settings, configurationSettings, loadMasterIds, linkPath, hierarchy, null, token).ConfigureAwait(false);

			LinkLoadedData loaded;
			// FillObjectList has no async form, so it is called synchronously here too; the other
			// two fills are awaited.
			if (linkGroup.IsTableOneToMany)
				loaded = FillLinksLoader.FillObjectList(idsMap, linkSettings, cache, linkId, loadedSet);
			else if (hierarchy)
				loaded = await FillLinksLoader.FillHierarchyAsync(idsMap, linkSettings, cache, childSettingsList, linkId, loadedSet).ConfigureAwait(false);
			else
				loaded = await FillLinksLoader.FillObjectsAsync(idsMap, linkSettings, cache, linkId, loadedSet).ConfigureAwait(false);

			// As in the sync path, no new entities or no child links means no next step.
			if (!loaded.HasNewEntities || childSettingsList == null)
				return null;

			return DataLinksLoader.Create(loaded.LinkData, childSettingsList, cache, loadMasterIds, linkPath, loaded.ApplyChildSettings);
		}
	}
}

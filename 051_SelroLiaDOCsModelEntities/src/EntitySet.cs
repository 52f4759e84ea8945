using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities.Extensions;
using SelroLia.DOCs.Model.Entities.Internal;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Catalogs;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;

using DataLoadSettings = SelroLia.DOCs.Data.EntityLoadSettings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Entities
{
	/// <summary>
	/// Набор объектов, загруженных в модель.
	/// </summary>
	public class EntitySet
	{
		/// <summary>
		/// Key under which a cached entity stores its parents collection. FillSimpleHierarchy reads
		/// it from other sets in the cache so a parent need not be reloaded.
		/// </summary>
		private const int ParentsCollectionId = int.MaxValue - 1;

		private readonly bool _canRecursiveLoad;

		private List<Entity> _entities;
		private List<HierarchyEntity> _hierarchyEntities;
		private Dictionary<int, Entity> _loadedEntities;
		private Dictionary<int, HierarchyEntity> _loadedHierarchyEntities;
		private ConcurrentDictionary<int, FileServerConnection> _fileServers;
        private TempSetData _tempData;

		/// <summary>
		/// Настройки загрузки объектов.
		/// </summary>
		public EntityLoadSettings LoadSettings { get; }

		/// <summary>
		/// Настройки конфигурации.
		/// </summary>
		public ConfigurationSettings ConfigurationSettings { get; }

		/// <summary>
		/// Группа параметров, с помощью которой загружены объекты.
		/// </summary>
		public ParameterGroup ParameterGroup => LoadSettings.MasterGroup;

		/// <summary>
		/// Направление рекурсивной загрузки объектов.
		/// </summary>
		public RelationLoadSettings.RecursiveLoadDirection LoadDirection { get; }

		/// <summary>
		/// Возвращает коллекцию загруженных объектов.
		/// </summary>
		/// <returns>Коллекция загруженных объектов.</returns>
		public ReadOnlyCollection<Entity> GetEntities() => new ReadOnlyCollection<Entity>(_entities);

		/// <summary>
		/// Возвращает первый объект, если коллекция загруженных объектов пуста, то возвращает null.
		/// </summary>
		/// <returns>Первый объект, либо null, если коллекция загруженных объектов пуста.</returns>
		public Entity GetFirstEntity()
		{
			return _entities.Count == 0 ? null : _entities[0];
		}

		/// <summary>
		/// Возвращает коллекцию загруженных иерархических объектов.
		/// </summary>
		/// <returns>Коллекция загруженных объектов.</returns>
		public IReadOnlyCollection<HierarchyEntity> GetHierarchyEntities() => _hierarchyEntities != null ? new ReadOnlyCollection<HierarchyEntity>(_hierarchyEntities) : Array.Empty<HierarchyEntity>();

		/// <summary>
		/// Возвращает загруженный объект по индексу.
		/// </summary>
		/// <param name="index"></param>
		/// <returns>Загруженный объект.</returns>
		public Entity this[int index] => _entities[index];

		/// <summary>
		/// Возвращает коллекцию всех загруженных объектов модели.
		/// </summary>
		/// <returns>Коллекция загруженных объектов модели.</returns>
		public IReadOnlyCollection<Entity> GetLoadedEntities() => _loadedEntities.Values;

		/// <summary>
		/// Возвращает загруженный объект с указанным ID.
		/// </summary>
		/// <param name="id">ID объекта.</param>
		/// <returns>Найденный объект, либо null, если объект не был найден.</returns>
		public Entity FindLoadedEntity(int id) => _loadedEntities.TryGetValue(id, out Entity entity) ? entity : null;

		/// <summary>
		/// Ищет объект по ID и возвращает результат поиска.
		/// </summary>
		/// <param name="id">ID объекта.</param>
		/// <param name="entity">Найденный объект, либо null, если объект не был найден.</param>
		/// <returns>true, если объект найден; false - в противном случае.</returns>
		public bool TryFindLoadedEntity(int id, out Entity entity) => _loadedEntities.TryGetValue(id, out entity);

		/// <summary>
		/// Определяет, содержится ли объект с указанным ID в модели.
		/// </summary>
		/// <param name="id">ID объекта.</param>
		/// <returns>true - если объект найден; false - в противном случае.</returns>
		public bool ContainsLoadedEntity(int id) => _loadedEntities.ContainsKey(id);

		/// <summary>
		/// Возвращает коллекцию ID всех загруженных объектов модели.
		/// </summary>
		/// <returns>Коллекция ID загруженных объектов модели.</returns>
		public IReadOnlyCollection<int> GetLoadedIdEntities() => _loadedEntities.Keys;

		/// <summary>
		/// Возвращает коллекцию всех загруженных иерархических объектов модели.
		/// </summary>
		/// <returns>Коллекция загруженных объектов модели.</returns>
		public IReadOnlyCollection<HierarchyEntity> GetLoadedHierarchyEntities() => (IReadOnlyCollection<HierarchyEntity>)_loadedHierarchyEntities?.Values ?? Array.Empty<HierarchyEntity>();

		/// <summary>
		/// Возвращает коллекцию ID всех загруженных объектов модели.
		/// </summary>
		/// <returns>Коллекция ID загруженных объектов модели.</returns>
		public IReadOnlyCollection<int> GetLoadedIdHierarchyEntities() => (IReadOnlyCollection<int>)_loadedHierarchyEntities?.Keys ?? Array.Empty<int>();

		///<summary>
		/// Количество загруженных объектов в модели.
		///</summary>
		public int EntitiesCountLoaded => _entities.Count;

		/// <summary>
		/// Возвращает строку, выводя наименование группы параметров и количество загруженных объектов. 
		/// </summary>
		/// <returns>Список загруженных объектов.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(ParameterGroup.Name);

			if (_entities != null)
				sb.Append(" Count:").Append(_entities.Count);

			if (_loadedHierarchyEntities != null)
				sb.Append(" Hierarchy: ").Append(_loadedHierarchyEntities.Count);

			return sb.ToString();
		}

		/// <summary>
		/// Builds a set from hierarchy rows. It loads the objects at both ends of each row, links
		/// them, then loads system parameters and links.
		/// </summary>
		internal EntitySet HierarchyInit(bool fullLoad = true, string entityTableName = null, EntitySetCache cache = null)
		{
			BuildHierarchyData(_tempData.Settings, _tempData.LinkSettingsList, fullLoad, entityTableName, cache);

			// A full build ends by dropping the temporary data and the cancellation token. After
			// this the set can no longer read parts, tables or the iterator, so any further
			// loading must happen before this point.
			if (fullLoad)
				Clear();

			return this;
		}

		internal async ValueTask<EntitySet> HierarchyInitAsync(bool fullLoad = true, string entityTableName = null,
			EntitySetCache cache = null)
		{
			CancellationToken.ThrowIfCancellationRequested();
			await BuildHierarchyDataAsync(_tempData.Settings, _tempData.LinkSettingsList, fullLoad, entityTableName, cache).ConfigureAwait(false);

			// Same as HierarchyInit: after a full build the temporary data is released.
			if (fullLoad)
				Clear();

			return this;
		}

		private (List<HierarchyEntityMapping> HierarchyEntityTables, int HierarchyEntityCapacity) BuildHierarchyDataPrepare(
			bool fullLoad, string hierarchyEntityTableName, ref EntitySetCache cache)
		{
			if (fullLoad && cache == null)
				cache = new EntitySetCache(LoadSettings);

			// The part count is recorded before any extra loads append parts.
			// FillHierarchyEntities puts only rows from these first tables into the public
			// hierarchy list; rows from tables added later go only into the map.
			_tempData.InitialPartsCount = _tempData.Parts.Count;

			if (hierarchyEntityTableName == null)
				hierarchyEntityTableName = ParameterGroup.Id.ToString();

			List<HierarchyEntityMapping> hierarchyEntityTables = new List<HierarchyEntityMapping>(_tempData.Parts.Count + 1);

			int hierarchyEntityCapacity = FillTables.Hierarchy(this, _tempData.Parts, hierarchyEntityTableName, hierarchyEntityTables);

			_entities = new List<Entity>();
			// The dictionary is sized at twice the hierarchy row count, because each hierarchy row
			// can add both a parent and a child entity.
			_loadedEntities = new Dictionary<int, Entity>(hierarchyEntityCapacity * 2);

			// The entity table list is reset here. LoadCore below appends the tables of the
			// objects it loads to this list.
			_tempData.Set(new List<EntityMapping>());

			// возвращаем применяемые ниже объекты
			return (hierarchyEntityTables, hierarchyEntityCapacity);
		}

		private void BuildHierarchyData(DataLoadSettings settings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, bool fullLoad, string entityTableName, EntitySetCache cache)
		{
			(List<HierarchyEntityMapping> hierarchyEntityTables, int hierarchyEntityCapacity) =
				BuildHierarchyDataPrepare(fullLoad, entityTableName, ref cache);

			// These are the ids of both ends of every hierarchy row. Their entities must be loaded
			// before FillHierarchyData can link rows to objects.
			HashSet<int> loadIds = GetHierarchyObjectIds(hierarchyEntityTables);

			if (loadIds.Count > 0)
			{
				(EntityLoadSettings linkSettings, DataLoadSettings loadingSettings) = GetLoadingSettings(linkSettingsList);

				// The hierarchy is built from the rows already read, so recursion into further
				// hierarchy levels is turned off for this load.
				LoadCore(loadingSettings, cache, loadIds, false, linkSettings);
			}

			bool fillEntities = LoadDirection != RelationLoadSettings.RecursiveLoadDirection.Unknow;

			// The map is sized by the hierarchy row count.
			Dictionary<int, HierarchyEntity> hierarchyEntityMap = new Dictionary<int, HierarchyEntity>(hierarchyEntityCapacity);

			FillHierarchyData(hierarchyEntityTables, fillEntities, hierarchyEntityMap, cache);

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemParametersForSettings())
				SystemParametersLoader.Load(this);

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemHierarchyParametersForSettings())
				SystemParametersLoader.LoadHierarchy(this);

			// A partial build stops before loading links. The hierarchy itself is already filled
			// at this point.
			if (!fullLoad)
				return;

			if (_entities.Count > 0 && linkSettingsList != null)
				LinksLoader.Load(this, linkSettingsList, cache);
		}

		private async ValueTask BuildHierarchyDataAsync(DataLoadSettings settings,
			IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, bool fullLoad, string entityTableName,
			EntitySetCache cache)
		{
			(List<HierarchyEntityMapping> hierarchyEntityTables, int hierarchyEntityCapacity) =
				BuildHierarchyDataPrepare(fullLoad, entityTableName, ref cache);

			HashSet<int> loadIds = GetHierarchyObjectIds(hierarchyEntityTables);

			if (loadIds.Count > 0)
			{
				(EntityLoadSettings linkSettings, DataLoadSettings loadingSettings) = GetLoadingSettings(linkSettingsList);

				await LoadCoreAsync(loadingSettings, cache, loadIds, false, linkSettings)
					.ConfigureAwait(false);
			}

			// Entities get parents and children collections only when a recursive direction is
			// set.
			bool fillEntities = LoadDirection != RelationLoadSettings.RecursiveLoadDirection.Unknow;

			Dictionary<int, HierarchyEntity> hierarchyEntityMap = new Dictionary<int, HierarchyEntity>(hierarchyEntityCapacity);

			FillHierarchyData(hierarchyEntityTables, fillEntities, hierarchyEntityMap, cache);

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemParametersForSettings())
				await SystemParametersLoader.LoadAsync(this, CancellationToken).ConfigureAwait(false);

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemHierarchyParametersForSettings())
				await SystemParametersLoader.LoadHierarchyAsync(this, CancellationToken).ConfigureAwait(false);

			if (!fullLoad)
				return;

			if (_entities.Count > 0 && linkSettingsList != null)
				await LinksLoader.LoadAsync(this, linkSettingsList, cache).ConfigureAwait(false);
		}

		/// <summary>
		/// Collects the parent and child ids of every hierarchy row in the parts, without building
		/// tables.
		/// </summary>
		internal HashSet<int> GetHierarchyObjectIds()
		{
			string parameterGroupId = ParameterGroup.Id.ToString();
			HashSet<int> hierarchyObjectIds = new HashSet<int>();

			foreach (var p in _tempData.Parts)
			{
				DynamicDataTable ddt = p.Find(parameterGroupId);

				if (ddt != null)
				{
					var table = HierarchyEntityMapping.Get(this, ParameterGroup, ddt);
					table.AppendParentIds(hierarchyObjectIds);
					table.AppendChildIds(hierarchyObjectIds);
				}
			}

			return hierarchyObjectIds;
		}

		internal static HashSet<int> GetHierarchyObjectIds(List<HierarchyEntityMapping> hierarchyEntityTables)
		{
			HashSet<int> hierarchyObjectIds = new HashSet<int>();

			foreach (var hierarchyEntityTable in hierarchyEntityTables)
			{
				hierarchyEntityTable.AppendParentIds(hierarchyObjectIds);
				hierarchyEntityTable.AppendChildIds(hierarchyObjectIds);
			}

			return hierarchyObjectIds;
		}

		private (EntityLoadSettings, DataLoadSettings) GetLoadingSettings(
			IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList)
		{
			int linkedReferenceId = LoadSettings.ReferenceGroup.Id;
			// If the caller supplied link settings for the referenced group, those fields are
			// loaded. Otherwise minimal settings are built for that group.
			EntityLoadSettings linkSettings = linkSettingsList?.FirstOrDefault(s => s.LinkGroup.Id == linkedReferenceId);

			if (linkSettings == null)
				linkSettings = CreateLoadingSettingsForHierarchy();

			DataLoadSettings loadingSettings = FillLoadSettings.CreateLoadSettings(linkSettings, null, null);

			return (linkSettings, loadingSettings);
		}

		private EntityLoadSettings CreateLoadingSettingsForHierarchy()
		{
			// The objects loaded for a hierarchy ignore configuration settings. The constructor
			// turns this flag into a null ConfigurationSettings.
			EntityLoadSettings loadingSettings = EntityLoadSettings.Create(LoadSettings.ReferenceGroup, false);
			loadingSettings.UseConfigurationSettings = false;

			return loadingSettings;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal EntitySet CreateHierarchyData(List<HierarchyEntity> hierarchyEntities, EntityLoadSettings loadSettings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList)
		{
			// The new set shares this set's parts list. It gets no cancellation token, unlike
			// CreateLinkData.
			EntitySet entitySet = new EntitySet(loadSettings, null, ConfigurationSettings, null, linkSettingsList,
				loadSettings.HierarchyDirection, _tempData.Parts, true, true, default);

			// The set is built from existing hierarchy objects, so no database load happens here.
			entitySet.InitCore(hierarchyEntities, _tempData.HierarchyEntityTables);

			return entitySet;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal EntitySet CreateLinkData(EntityLoadSettings loadSettings, DataLoadSettings settings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList)
		{
			var linkEntitySet = new EntitySet(loadSettings, settings, ConfigurationSettings, null, linkSettingsList,
				loadSettings.HierarchyDirection, _tempData.Parts, true, true, CancellationToken);

			return linkEntitySet;
		}

		/// <summary>
		/// Builds entities from the loaded parts. It returns false when nothing new was built, or
		/// when the build was partial.
		/// </summary>
		internal bool Init(bool fullLoad = true, string entityTableName = null, EntitySetCache cache = null, ReferenceObject rootObject = null)
		{
			bool result = BuildData(_tempData.Settings, _tempData.LinkSettingsList, fullLoad, entityTableName, cache, rootObject);

			// Partial builds keep the temporary data. LoadCore depends on this to copy the child
			// set's entity tables after calling Init(false).
			if (fullLoad)
				Clear();

			return result;
		}

		internal async ValueTask<bool> InitAsync(bool fullLoad = true, string entityTableName = null,
			EntitySetCache cache = null, ReferenceObject rootObject = null)
		{
			CancellationToken.ThrowIfCancellationRequested();
			bool result = await BuildDataAsync(_tempData.Settings, _tempData.LinkSettingsList, fullLoad, entityTableName,
				cache, rootObject).ConfigureAwait(false);

			if (fullLoad)
				Clear();

			return result;
		}

		private void InitCore(List<HierarchyEntity> hierarchyEntities, List<HierarchyEntityMapping> hierarchyEntityTables)
		{
			_entities = new List<Entity>();
			_loadedEntities = new Dictionary<int, Entity>();

			// The map is keyed by hierarchy row id. A duplicate id keeps the last object in the
			// list.
			var hierarchyEntityMap = new Dictionary<int, HierarchyEntity>(hierarchyEntities.Count);
			foreach (var hierarchyEntity in hierarchyEntities)
				hierarchyEntityMap[hierarchyEntity.Id] = hierarchyEntity;
			_loadedHierarchyEntities = hierarchyEntityMap;

			_tempData.Init(hierarchyEntityTables);
		}

		private bool FillEntities(List<EntityMapping> entityTables, List<Entity> entities, Dictionary<int, Entity> entityMap, EntitySetCache cache)
		{
			var dataFilled = true;
			// Without a list cache for this set, every row becomes a new entity. With one, cached
			// entities are reused and only their missing parameters are added.
			EntitySetListCache listCache = cache.FindList(this);

			if (listCache == null)
				FillEntitiesCore(entityTables, entities, entityMap);
			else
				dataFilled = FillEntitiesCore(entityTables, entities, entityMap, listCache);

			// The set is registered in the cache after filling, so later loads sharing the cache
			// can find its entities.
			cache.Add(this);

			return dataFilled;
		}

		private static void FillEntitiesCore(List<EntityMapping> entityTables, List<Entity> entities, Dictionary<int, Entity> entityMap)
		{
			foreach (var entityTable in entityTables)
				for (int i = 0; i < entityTable.RowCount; i++)
				{
					int id = entityTable.GetId(i);
					// An id that appears in more than one table, or twice in a table, keeps only
					// its first row.
					if (!entityMap.ContainsKey(id))
					{
						Entity entity = new Entity(entityTable, i);
						entities.Add(entity);
						entityMap.Add(id, entity);
					}
				}
		}

		private static bool FillEntitiesCore(List<EntityMapping> entityTables, List<Entity> entities, Dictionary<int, Entity> entityMap, EntitySetListCache listCache)
		{
			// This stays false when every row was found in the cache. Callers treat that as
			// "nothing new loaded".
			var dataFilled = false;
			var tableParametersCache = new Dictionary<int, List<int>>();

			foreach (var entityTable in entityTables)
				for (int i = 0; i < entityTable.RowCount; i++)
				{
					int id = entityTable.GetId(i);
					if (!entityMap.ContainsKey(id))
					{
						if (!listCache.TryFind(id, out Entity entity))
						{
							entity = new Entity(entityTable, i);
							dataFilled = true;
						}
						else
							AppendParameters(entity, entityTable, i, tableParametersCache);

						entities.Add(entity);
						entityMap.Add(id, entity);
					}
				}

			return dataFilled;
		}

		private static void AppendParameters(Entity entity, EntityMapping entityTable, int row,
			Dictionary<int, List<int>> tableParametersCache)
		{
			// Missing parameter indexes are computed once per source table of the cached entity
			// and reused for later rows from the same table. The key is the table's hash code.
			int hash = entity._table.GetHashCode();
			if (!tableParametersCache.TryGetValue(hash, out var parameters))
			{
				parameters = entity.GetMissingParameters(entityTable);
				tableParametersCache.Add(hash, parameters);
			}

			// The cached entity already has every column of this table.
			if (parameters.Count == 0)
				return;

			foreach (var index in parameters)
				entity.AppendParameter(index, entityTable.GetParameter(in index, in row));
		}

		private void FillHierarchyEntities(List<HierarchyEntityMapping> hierarchyEntityTables, Dictionary<int, HierarchyEntity> hierarchyEntityMap, EntitySetCache cache)
		{
			// The initial capacity is the total row count of the first table in each initial part.
			List<HierarchyEntity> hierarchyEntities = new List<HierarchyEntity>(_tempData.Parts.Take(_tempData.InitialPartsCount).Sum(p => p.Tables[0].RowCount));

			for (int p = 0; p < hierarchyEntityTables.Count; p++)
			{
				var hierarchyEntityTable = hierarchyEntityTables[p];
				// Only rows from the tables present before extra loads are exposed through
				// GetHierarchyEntities.
				bool initialTable = p < _tempData.InitialPartsCount;

				for (int i = 0; i < hierarchyEntityTable.RowCount; i++)
				{
					int id = hierarchyEntityTable.GetId(i);
					// A hierarchy row id seen twice keeps its first occurrence.
					if (!hierarchyEntityMap.ContainsKey(id))
					{
						int childId = hierarchyEntityTable.GetChildId(i);
						if (!_loadedEntities.TryGetValue(childId, out var childEntity))
						{
							// A child that is not in this set can still come from another set in
							// the cache. Rows whose child is found nowhere are dropped.
							cache?.TryFind(this, childId, out childEntity);

							if (childEntity == null)
								continue;
						}

						int parentId = hierarchyEntityTable.GetParentId(i);

						// When missing parents were supposed to be loaded, a parent still absent
						// means the row is dropped. Otherwise the row is kept with a null parent.
						if (!_loadedEntities.TryGetValue(parentId, out var parentEntity) &&
							LoadSettings.LoadMissingParents)
							continue;

						var hierarchyEntity = new HierarchyEntity(hierarchyEntityTable, i, parentEntity, childEntity);
						hierarchyEntityMap.Add(hierarchyEntity.Id, hierarchyEntity);

						if (initialTable)
							hierarchyEntities.Add(hierarchyEntity);
					}
				}
			}

			_hierarchyEntities = hierarchyEntities;
		}

		private bool BuildDataPrepare(bool fullLoad, string entityTableName, ref EntitySetCache cache, ReferenceObject rootObject)
		{
			if (fullLoad && cache == null)
				cache = new EntitySetCache(LoadSettings);

			// Recorded before loading starts, for the same reason as in BuildHierarchyDataPrepare.
			_tempData.InitialPartsCount = _tempData.Parts.Count;

			if (entityTableName == null)
				entityTableName = ParameterGroup.Id.ToString();

			List<EntityMapping> entityTables = new List<EntityMapping>(_tempData.Parts.Count);
			int entityCapacity = FillTables.Objects(this, _tempData.Parts, entityTableName, entityTables);
			List<Entity> entities = new List<Entity>(entityCapacity);
			Dictionary<int, Entity> entityMap = new Dictionary<int, Entity>(entityCapacity);

			bool dataFilled = FillEntities(entityTables, entities, entityMap, cache);

			_entities = entities;
			_loadedEntities = entityMap;
			_tempData.Set(entityTables);

			if (_tempData.Iterator != null)
				SetIteratorState();

			return dataFilled;
		}

		private bool BuildData(DataLoadSettings settings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, bool fullLoad, string entityTableName, EntitySetCache cache, ReferenceObject rootObject)
		{
			bool dataFilled = BuildDataPrepare(fullLoad, entityTableName, ref cache, rootObject);

			// False means every row was already cached and no new entity was built. Root handling,
			// recursion, system parameters, hierarchy and links are then skipped, and the caller
			// gets false.
			if (!dataFilled)
				return false;

			if (rootObject != null && !_loadedEntities.ContainsKey(rootObject.Id))
			{
				Entity entity = rootObject.ConvertToEntity(ConfigurationSettings, LoadSettings, linkSettingsList);
				_loadedEntities.Add(entity.Id, entity);
			}

			if (_canRecursiveLoad && ParameterGroup.HasHierarchy && _entities.Count > 0 &&
				LoadSettings.HierarchyDirection != RelationLoadSettings.RecursiveLoadDirection.Unknow)
			{
				// Recursive loading forces a full load for the rest of this call. This lets
				// hierarchy and link loading below run even when the caller asked for a partial
				// build.
				fullLoad = true; // hack для загрузки ссылок в объектах иерархии
				RecursiveLoad(cache);
			}

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemParametersForSettings())
				SystemParametersLoader.Load(this);

			if (!fullLoad)
				return false;

			if (settings.LoadHierarchy)
				InitHierarchy(settings, cache);

			if (_entities.Count > 0 && linkSettingsList != null)
				LinksLoader.Load(this, linkSettingsList, cache);

			return true;
		}

		private async ValueTask<bool> BuildDataAsync(DataLoadSettings settings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList,
			bool fullLoad, string entityTableName, EntitySetCache cache, ReferenceObject rootObject)
		{
			bool dataFilled = BuildDataPrepare(fullLoad, entityTableName, ref cache, rootObject);

			// Same early exit as BuildData when the cache supplied every entity.
			if (!dataFilled)
				return false;

			if (rootObject != null && !_loadedEntities.ContainsKey(rootObject.Id))
			{
				Entity entity =
					await rootObject.ConvertToEntityAsync(ConfigurationSettings, LoadSettings, linkSettingsList, CancellationToken).ConfigureAwait(false);
				_loadedEntities.Add(entity.Id, entity);
			}

			if (_canRecursiveLoad && ParameterGroup.HasHierarchy && _entities.Count > 0 &&
				LoadSettings.HierarchyDirection != RelationLoadSettings.RecursiveLoadDirection.Unknow)
			{
				// Same as the synchronous path: a recursive load forces the hierarchy and link
				// steps to run.
				fullLoad = true; // hack для загрузки ссылок в объектах иерархии
				await RecursiveLoadAsync(cache).ConfigureAwait(false);
			}

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemParametersForSettings())
				await SystemParametersLoader.LoadAsync(this, CancellationToken).ConfigureAwait(false);

			if (!fullLoad)
				return false;

			if (settings.LoadHierarchy)
				await InitHierarchyAsync(settings, cache).ConfigureAwait(false);

			if (_entities.Count > 0 && linkSettingsList != null)
				await LinksLoader.LoadAsync(this, linkSettingsList, cache).ConfigureAwait(false);

			return true;
		}

		private void RecursiveLoad(EntitySetCache cache)
		{
			DataLoadSettings recursiveSettings = FillLoadSettings.CreateLoadSettings(LoadSettings, ConfigurationSettings,
				_tempData.IsSlave);

			// Recursive loading starts from the ids of every entity loaded so far, including the
			// root object.
			recursiveSettings.ObjectIds = _loadedEntities.Keys;

			// ChildrenAndParents is checked as a flag so that this value runs both passes below.
			bool childrenParents = LoadSettings.HierarchyDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenAndParents);

			if (childrenParents || LoadSettings.HierarchyDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children))
			{
				SetChildrenLoadSettings(recursiveSettings);

				// The recursive loads pass false for recursion, so they go one level from the
				// current ids and no further.
				LoadCore(recursiveSettings, cache, false);
			}

			if (childrenParents || LoadSettings.HierarchyDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents))
			{
				SetParentsLoadSettings(recursiveSettings);

				LoadCore(recursiveSettings, cache, false);
			}
		}

		private async ValueTask RecursiveLoadAsync(EntitySetCache cache)
		{
			DataLoadSettings recursiveSettings = await FillLoadSettings.CreateLoadSettingsAsync(LoadSettings, ConfigurationSettings,
				_tempData.IsSlave, null, null, CancellationToken).ConfigureAwait(false);

			recursiveSettings.ObjectIds = _loadedEntities.Keys;

			bool childrenParents = LoadSettings.HierarchyDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenAndParents);

			if (childrenParents || LoadSettings.HierarchyDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children))
			{
				SetChildrenLoadSettings(recursiveSettings);

				await LoadCoreAsync(recursiveSettings, cache, false)
					.ConfigureAwait(false);
			}

			if (childrenParents || LoadSettings.HierarchyDirection.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents))
			{
				SetParentsLoadSettings(recursiveSettings);

				await LoadCoreAsync(recursiveSettings, cache, false)
					.ConfigureAwait(false);
			}
		}

		internal void InitHierarchy(DataLoadSettings settings, EntitySetCache cache)
		{
			if (_loadedEntities.Count == 0)
				return;

			switch (ParameterGroup.HierarchyType)
			{
				case ReferenceHierarchyType.Simple:
					BuildSimpleHierarchyData(settings, cache);
					break;
				case ReferenceHierarchyType.Complex:
					// The entity list's capacity equals the row count computed when the entities
					// were filled. Boundary loading compares this number with the requested count.
					BuildComplexHierarchyData(settings, cache, _tempData.EntityTables, _entities.Capacity);
					break;
			}
		}

		internal async ValueTask InitHierarchyAsync(DataLoadSettings settings, EntitySetCache cache)
		{
			if (_loadedEntities.Count == 0)
				return;

			switch (ParameterGroup.HierarchyType)
			{
				case ReferenceHierarchyType.Simple:
					await BuildSimpleHierarchyDataAsync(settings, cache)
						.ConfigureAwait(false);
					break;
				case ReferenceHierarchyType.Complex:
					await BuildComplexHierarchyDataAsync(settings, cache, _tempData.EntityTables, _entities.Capacity)
						.ConfigureAwait(false);
					break;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void SetParentsLoadSettings(DataLoadSettings recursiveSettings)
		{
			// Parents are requested with inheritance level -1 and children with 0, as set here and
			// in SetChildrenLoadSettings.
			recursiveSettings.InheritanceLevel = -1;

			// In a simple hierarchy the parent id is stored on each entity, so the request is
			// narrowed to those ids. Ids of 0 or below mean there is no parent.
			if (ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
			{
				HashSet<int> parentIds = new HashSet<int>(_loadedEntities.Keys.Count);

				foreach (Entity entity in _loadedEntities.Values)
				{
					int parentId = entity.ParentId;

					if (parentId > 0)
						parentIds.Add(parentId);
				}

				recursiveSettings.ObjectIds = parentIds;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void SetChildrenLoadSettings(DataLoadSettings recursiveSettings)
		{
			recursiveSettings.InheritanceLevel = 0;
		}

		/// <summary>
		/// Advances the iterator to the chunk after this one.
		/// </summary>
		private void SetIteratorState()
		{
			// The next iterator position is the largest last id across the entity tables. With no
			// tables it is 0.
			int lastId = _tempData.EntityTables.Count == 0
				? 0
				: _tempData.EntityTables.Select(t => t.GetIdColumn().GetLastOrDefaultValue(t.RowCount)).Max();
			// The end is treated as reached when fewer entities were built than the iterator asked
			// for. For example, a request for 100 that yields 37 means the end was reached.
			var endReached = _entities.Count < _tempData.Iterator.Count;

			_tempData.Iterator.SetNextState(lastId, endReached);
		}

		/// <summary>
		/// Returns the parent ids referenced by hierarchy rows whose entities are not loaded yet.
		/// </summary>
		private HashSet<int> GetLoadingParentIds(List<HierarchyEntityMapping> hierarchyEntityTables)
		{
			HashSet<int> loadingParentIds = new HashSet<int>();

			foreach (var hierarchyEntityTable in hierarchyEntityTables)
			{
				for (int i = 0; i < hierarchyEntityTable.RowCount; i++)
				{
					int parentId = hierarchyEntityTable.GetParentId(i);
					// The set collects only parents that are not yet loaded. Each id appears once,
					// however many rows point to it.
					if (!_loadedEntities.ContainsKey(parentId))
						loadingParentIds.Add(parentId);
				}
			}

			return loadingParentIds;
		}

		private void BuildComplexHierarchyData(DataLoadSettings settings, EntitySetCache cache, List<EntityMapping> entityTables, int entityCapacity)
		{
			string hierarchyEntityTableName = ParameterGroup.HierarchyGroup.Id.ToString();
			List<HierarchyEntityMapping> hierarchyEntityTables = new List<HierarchyEntityMapping>(_tempData.Parts.Count + 1);

			int hierarchyEntityCapacity = FillTables.Hierarchy(this, _tempData.Parts, hierarchyEntityTableName, hierarchyEntityTables);

			bool fillEntities = LoadDirection != RelationLoadSettings.RecursiveLoadDirection.Unknow;

			// Boundary objects are loaded only for a page load without an iterator, and only when
			// entities are linked to hierarchy rows.
			if (fillEntities && _tempData.Iterator == null)
				hierarchyEntityCapacity += LoadBoundaryObjects(settings, cache, entityTables, entityCapacity, hierarchyEntityTableName, hierarchyEntityTables);

			Dictionary<int, HierarchyEntity> hierarchyEntityMap = new Dictionary<int, HierarchyEntity>(hierarchyEntityCapacity);

			// Parents referenced by hierarchy rows but not yet loaded are fetched before the rows
			// are linked. This keeps those rows from being dropped in FillHierarchyEntities.
			if (LoadSettings.LoadMissingParents)
			{
				HashSet<int> loadIds = GetLoadingParentIds(hierarchyEntityTables);

				if (loadIds.Count > 0)
					LoadCore(settings, cache, loadIds, false);
			}

			FillHierarchyData(hierarchyEntityTables, fillEntities, hierarchyEntityMap, cache);

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemHierarchyParametersForSettings())
				SystemParametersLoader.LoadHierarchy(this);
		}

		private async ValueTask BuildComplexHierarchyDataAsync(DataLoadSettings settings, EntitySetCache cache,
			List<EntityMapping> entityTables, int entityCapacity)
		{
			string hierarchyEntityTableName =
				ParameterGroup.HierarchyGroup.Id.ToString();
			List<HierarchyEntityMapping> hierarchyEntityTables =
				new List<HierarchyEntityMapping>(_tempData.Parts.Count + 1);

			int hierarchyEntityCapacity =
				FillTables.Hierarchy(this, _tempData.Parts, hierarchyEntityTableName, hierarchyEntityTables);

			bool fillEntities = LoadDirection != RelationLoadSettings.RecursiveLoadDirection.Unknow;

			if (fillEntities && _tempData.Iterator == null)
				hierarchyEntityCapacity += await LoadBoundaryObjectsAsync(settings, cache, entityTables, entityCapacity,
						hierarchyEntityTableName, hierarchyEntityTables)
					.ConfigureAwait(false);

			Dictionary<int, HierarchyEntity> hierarchyEntityMap =
				new Dictionary<int, HierarchyEntity>(hierarchyEntityCapacity);

			if (LoadSettings.LoadMissingParents)
			{
				HashSet<int> loadIds = GetLoadingParentIds(hierarchyEntityTables);

				if (loadIds.Count > 0)
					await LoadCoreAsync(settings, cache, loadIds, false).ConfigureAwait(false);
			}

			FillHierarchyData(hierarchyEntityTables, fillEntities, hierarchyEntityMap, cache);

			if (LoadSettings.PreloadSystemParameters && LoadSettings.HasSystemHierarchyParametersForSettings())
				await SystemParametersLoader.LoadHierarchyAsync(this, CancellationToken).ConfigureAwait(false);
		}

		private void FillHierarchyData(List<HierarchyEntityMapping> hierarchyEntityTables, bool fillEntities, Dictionary<int, HierarchyEntity> hierarchyEntityMap, EntitySetCache cache)
		{
			FillHierarchyEntities(hierarchyEntityTables, hierarchyEntityMap, cache);

			if (fillEntities)
				FillHierarchyData(hierarchyEntityMap);

			_loadedHierarchyEntities = hierarchyEntityMap;
			_tempData.Set(hierarchyEntityTables);
		}

		private void BuildSimpleHierarchyData(DataLoadSettings settings, EntitySetCache cache)
		{
			(HashSet<int> loadingParentIds, List<Entity> loadingEntities) = FillSimpleHierarchy(cache);

			// With no missing parents, or with loading of missing parents turned off, nothing more
			// is loaded.
			if (loadingParentIds.IsNullOrEmpty())
				return;

			// The parents are loaded without their own hierarchy. They are then assigned to the
			// entities waiting for them.
			LoadCore(settings, cache, loadingParentIds, false);

			FillSimpleParents(loadingParentIds, loadingEntities);
		}

		private async ValueTask BuildSimpleHierarchyDataAsync(DataLoadSettings settings, EntitySetCache cache)
		{
			(HashSet<int> loadingParentIds, List<Entity> loadingEntities) = FillSimpleHierarchy(cache);

			if (loadingParentIds.IsNullOrEmpty())
				return;

			await LoadCoreAsync(settings, cache, loadingParentIds, false)
				.ConfigureAwait(false);

			FillSimpleParents(loadingParentIds, loadingEntities);
		}

		private (HashSet<int> LoadingParentIds, List<Entity> LoadingEntities) FillSimpleHierarchy(EntitySetCache cache)
		{
			// Children collections are filled only when the direction includes children. Parents
			// are always set.
			bool fillChildren =
				LoadDirection == RelationLoadSettings.RecursiveLoadDirection.Children ||
				LoadDirection == RelationLoadSettings.RecursiveLoadDirection.ChildrenAndParents;

			Dictionary<int, List<Entity>> childEntitiesByParent = new Dictionary<int, List<Entity>>(_loadedEntities.Count);
			HashSet<int> missingParentIds = LoadSettings.LoadMissingParents ? new HashSet<int>() : null;
			List<Entity> loadingEntities = missingParentIds != null ? new List<Entity>() : null;

			foreach (var entity in _loadedEntities.Values)
			{
				int parentId = entity.ParentId;

				// A parent id of 0 marks a root, which gets an empty parents collection.
				if (parentId == 0)
				{
					entity.Parents = EntityCollection.Empty;
				}
				else
				{
					if (_loadedEntities.TryGetValue(parentId, out Entity parentEntity))
						entity.Parents = SimpleParentsEntityCollection.Create(parentEntity);
					else if (cache.TryFind(this, entity.Id, out Entity cachedEntity,
						e => !ReferenceEquals(this, e) && e.HasEntityCollection(ParentsCollectionId)))
						entity.Parents = cachedEntity.GetEntityCollection(ParentsCollectionId);
					else if (missingParentIds != null)
					{
						missingParentIds.Add(parentId);
						loadingEntities.Add(entity);
					}

					if (fillChildren)
					{
						if (!childEntitiesByParent.TryGetValue(parentId, out var childEntities))
							childEntitiesByParent.Add(parentId, childEntities = new List<Entity>());

						childEntities.Add(entity);
					}
				}
			}

			if (fillChildren)
			{
				// дети(родителей)
				foreach (var entity in _loadedEntities.Values)
				{
					// Entities without children pass null here.
					childEntitiesByParent.TryGetValue(entity.Id, out var childEntities);

					entity.Children = SimpleChildrenEntityCollection.Create(childEntities);
				}
			}

			return (missingParentIds, loadingEntities);
		}

		private void FillSimpleParents(HashSet<int> loadingParentIds, List<Entity> loadingEntities)
		{
			// Entities whose parent still failed to load keep no parents collection.
			foreach (var entity in loadingEntities)
				if (_loadedEntities.TryGetValue(entity.ParentId, out Entity parent))
					entity.Parents = SimpleParentsEntityCollection.Create(parent);
		}

		/// <summary>
		/// Returns the ids of the objects just before and after the page, when the page is cut by
		/// an offset or by a full count.
		/// </summary>
		private static bool TryGetIdsForBoundaryObjects(DataLoadSettings settings, List<EntityMapping> entityTables, int entityCapacity, out List<int> loadingIds)
		{
			loadingIds = new List<int>();

			// With an offset, the first object of the page is reloaded so its hierarchy rows
			// reaching before the page are read. The id comes from row 0 of the first table, so
			// the table must not be empty.
			if (settings.Offset > 0)
				loadingIds.Add(entityTables[0].GetId(0));

			// A full page may cut the hierarchy after its last object, so that object is reloaded
			// too. For example, with Count 50 and 50 rows loaded, the last row's id is added. With
			// 49 rows it is not.
			if (settings.Count > 0 && settings.Count == entityCapacity)
			{
				var lastTable = entityTables[entityTables.Count - 1];

				loadingIds.Add(lastTable.GetId(lastTable.RowCount - 1));
			}

			return loadingIds.Count > 0;
		}

		private int LoadBoundaryObjects(DataLoadSettings settings, EntitySetCache cache, List<EntityMapping> entityTables, int entityCapacity, string hierarchyEntityTableName, List<HierarchyEntityMapping> hierarchyEntityTables)
		{
			if (!TryGetIdsForBoundaryObjects(settings, entityTables, entityCapacity, out var loadingIds))
				return 0;

			// The returned parts are the rows read for the boundary objects. Their hierarchy
			// tables are appended, and the added row count goes into the map capacity.
			var dataParts = LoadCore(settings, cache, loadingIds);

			return FillTables.Hierarchy(this, dataParts, hierarchyEntityTableName, hierarchyEntityTables);
		}

		private async ValueTask<int> LoadBoundaryObjectsAsync(DataLoadSettings settings, EntitySetCache cache,
			List<EntityMapping> entityTables, int entityCapacity, string hierarchyEntityTableName,
			List<HierarchyEntityMapping> hierarchyEntityTables)
		{
			if (!TryGetIdsForBoundaryObjects(settings, entityTables, entityCapacity, out var loadingIds))
				return 0;

			var dataParts = await LoadCoreAsync(settings, cache, loadingIds).ConfigureAwait(false);

			return FillTables.Hierarchy(this, dataParts, hierarchyEntityTableName, hierarchyEntityTables);
		}

		/// <summary>
		/// Loads the given ids with settings derived from the template and merges the resulting
		/// entities into this set.
		/// </summary>
		private List<DynamicDataSet> LoadCore(DataLoadSettings settings, EntitySetCache cache, IReadOnlyCollection<int> entityIds, bool loadHierarchy = true, EntityLoadSettings loadSettings = null)
		{
			// The load-settings argument overrides this set's own settings, for example with the
			// link settings of a hierarchy load.
			var createdSettings = FillLoadSettings.CreateSettings(loadSettings ?? LoadSettings, settings, entityIds, _tempData.IsSlave, loadHierarchy);

			return LoadCore(createdSettings, cache, loadHierarchy);
		}

		private async ValueTask<List<DynamicDataSet>> LoadCoreAsync(DataLoadSettings settings, EntitySetCache cache,
			IReadOnlyCollection<int> entityIds, bool loadHierarchy = true, EntityLoadSettings loadSettings = null)
		{
			var createdSettings = await FillLoadSettings.CreateSettingsAsync(loadSettings ?? LoadSettings, settings, entityIds,
				_tempData.IsSlave, CancellationToken, loadHierarchy).ConfigureAwait(false);

			return await LoadCoreAsync(createdSettings, cache, loadHierarchy).ConfigureAwait(false);
		}

		/// <summary>
		/// Runs a separate load, builds it partially, and merges its tables and entities into this
		/// set. It returns the raw parts of that load.
		/// </summary>
		private List<DynamicDataSet> LoadCore(DataLoadSettings settings, EntitySetCache cache, bool canRecursiveLoad = true, EntityLoadSettings loadSettings = null)
		{
			if (loadSettings == null)
				loadSettings = LoadSettings;

			// The cache may swap in an equivalent settings instance it already holds, so entities
			// built through it can be shared.
			cache.Replace(ref loadSettings);

			EntitySet result = EntityLoader.Find(loadSettings, settings, ConfigurationSettings, canRecursiveLoad: canRecursiveLoad, isSlave: _tempData.IsSlave);

			var dataParts = result._tempData.Parts;

			// The result is built with fullLoad false, so it keeps its temporary tables and they
			// can be copied below. Its entities are named by the loaded group's id table.
			result.Init(false, loadSettings.ReferenceGroup.Id.ToString(), cache);

			_tempData.Parts.AddRange(dataParts);

			_tempData.EntityTables.AddRange(result._tempData.EntityTables);
			if (!result._loadedEntities.IsNullOrEmpty())
				foreach (var loadedEntity in result._loadedEntities)
				{
					// An entity already in this set wins over a newly loaded one with the same id.
					if (!_loadedEntities.ContainsKey(loadedEntity.Key))
						_loadedEntities.Add(loadedEntity.Key, loadedEntity.Value);
				}

			return dataParts;
		}

		private async ValueTask<List<DynamicDataSet>> LoadCoreAsync(DataLoadSettings settings,
			EntitySetCache cache, bool canRecursiveLoad = true, EntityLoadSettings loadSettings = null)
		{
			if (loadSettings == null)
				loadSettings = LoadSettings;

			cache.Replace(ref loadSettings);

			EntitySet data = await EntityLoader.FindAsync(loadSettings, settings, ConfigurationSettings,
				canRecursiveLoad: canRecursiveLoad, isSlave: _tempData.IsSlave, token: CancellationToken).ConfigureAwait(false);

			var dataParts = data._tempData.Parts;

			await data.InitAsync(false, loadSettings.ReferenceGroup.Id.ToString(), cache).ConfigureAwait(false);

			// The loaded parts are appended here, so later steps can see the new objects' tables.
			_tempData.Parts.AddRange(dataParts);
			_tempData.EntityTables.AddRange(data._tempData.EntityTables);
			foreach (var loadedEntity in data._loadedEntities)
			{
				// An existing entity is kept when the id repeats.
				if (!_loadedEntities.ContainsKey(loadedEntity.Key))
					_loadedEntities.Add(loadedEntity.Key, loadedEntity.Value);
			}

			return dataParts;
		}

		/// <summary>
		/// Fills each entity's parents and children collections from the complex hierarchy rows, as
		/// far as LoadDirection asks.
		/// </summary>
		private void FillHierarchyData(Dictionary<int, HierarchyEntity> hierarchyEntities)
		{
			// parents
			if (LoadDirection == RelationLoadSettings.RecursiveLoadDirection.Parents ||
				LoadDirection == RelationLoadSettings.RecursiveLoadDirection.ChildrenAndParents)
			{
				// One list is made per child id. An entity can have several parents in a complex
				// hierarchy.
				Dictionary<int, List<HierarchyEntity>> hierarchyEntitiesByChild =
					new Dictionary<int, List<HierarchyEntity>>(_loadedEntities.Count);
				foreach (var hierarchyEntity in hierarchyEntities.Values)
				{
					if (!hierarchyEntitiesByChild.TryGetValue(hierarchyEntity.Child.Id, out var childHierarchyEntities))
						hierarchyEntitiesByChild.Add(hierarchyEntity.Child.Id,
							childHierarchyEntities = new List<HierarchyEntity>());

					childHierarchyEntities.Add(hierarchyEntity);
				}

				foreach (var entity in _loadedEntities.Values)
				{
					// Entities that appear in no hierarchy row as a child pass null.
					hierarchyEntitiesByChild.TryGetValue(entity.Id, out var childHierarchyEntities);

					entity.Parents = ComplexParentsEntityCollection.Create(childHierarchyEntities);
				}
			}

			// children
			if (LoadDirection == RelationLoadSettings.RecursiveLoadDirection.Children ||
				LoadDirection == RelationLoadSettings.RecursiveLoadDirection.ChildrenAndParents)
			{
				Dictionary<int, List<HierarchyEntity>> hierarchyEntitiesByParent =
					new Dictionary<int, List<HierarchyEntity>>(_loadedEntities.Count);
				foreach (var hierarchyEntity in hierarchyEntities.Values)
				{
					if (hierarchyEntity.Parent == null)
						continue;

					if (!hierarchyEntitiesByParent.TryGetValue(hierarchyEntity.Parent.Id,
						out var parentHierarchyEntities))
						hierarchyEntitiesByParent.Add(hierarchyEntity.Parent.Id,
							parentHierarchyEntities = new List<HierarchyEntity>());

					parentHierarchyEntities.Add(hierarchyEntity);
				}

				foreach (var entity in _loadedEntities.Values)
				{
					// Entities that appear in no hierarchy row as a parent pass null.
					hierarchyEntitiesByParent.TryGetValue(entity.Id, out var parentHierarchyEntities);

					entity.Children = ComplexChildrenEntityCollection.Create(parentHierarchyEntities);
				}
			}
		}

		/// <summary>
		/// Replaces entities in this set with the instances of another set that share their ids.
		/// </summary>
		internal void ReplaceSelf(EntitySet entitySet)
		{
			foreach (var item in entitySet._loadedEntities)
			{
				int id = item.Key;

				// Each replaced id triggers a linear search of the entity list. Ids not present in
				// this set are ignored in both collections.
				int idx = _entities.FindIndex(e => e.Id == id);
				if (idx >= 0)
					_entities[idx] = item.Value;

				if (_loadedEntities.ContainsKey(id))
					_loadedEntities[id] = item.Value;
			}
		}

		internal EntitySet(EntityLoadSettings loadSettings, DataLoadSettings settings,
			ConfigurationSettings configurationSettings, ObjectIterator iterator, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList,
			RelationLoadSettings.RecursiveLoadDirection loadDirection, List<DynamicDataSet> parts, bool canRecursiveLoad, bool isSlave, CancellationToken token = default)
		{
			// When the load settings opt out of configuration settings, the set keeps none,
			// whatever the caller passed. CreateLoadingSettingsForHierarchy relies on this to load
			// hierarchy objects without configuration settings.
			if (!loadSettings.UseConfigurationSettings)
				configurationSettings = null;

			LoadSettings = loadSettings;

			ConfigurationSettings = configurationSettings;

			LoadDirection = loadDirection;

			CancellationToken = token;

			_canRecursiveLoad = canRecursiveLoad;

			// The temporary data holds the parts, settings, iterator and links used while the set
			// is being built.
			_tempData = new TempSetData(settings, iterator, linkSettingsList, parts, isSlave);
		}

		/// <summary>
		/// The token is used by the async steps and is reset by Clear.
		/// </summary>
		internal CancellationToken CancellationToken { get; private set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal bool ContainsTable(int id)
		{
			// Only the first part is searched for a table. Later parts added by extra loads are
			// not considered.
			return _tempData.Parts.FirstOrDefault()?.Find(id.ToString()) != null;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal DynamicDataTable FindTable(int id)
		{
			return _tempData.Parts.FirstOrDefault()?.Find(id.ToString());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<EntityMapping> GetEntityTables()
		{
			return _tempData.EntityTables;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<HierarchyEntityMapping> GetHierarchyEntityTables()
		{
			return _tempData.HierarchyEntityTables;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<Entity> GetEntitiesCore()
		{
			return _entities;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal int GetLoadedEntitiesCount()
		{
			return _loadedEntities.Count;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IReadOnlyCollection<Entity> GetLoadedEntitiesCore()
		{
			return _loadedEntities.Values;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal Dictionary<int, HierarchyEntity> GetHierarchyEntitiesCore()
		{
			return _loadedHierarchyEntities;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal bool TryGetLoadedEntity(int id, out Entity entity)
		{
			return _loadedEntities.TryGetValue(id, out entity);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal bool TryGetLoadedHierarchyEntity(int id, out HierarchyEntity entity)
		{
			return _loadedHierarchyEntities.TryGetValue(id, out entity);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal DynamicDataTable GetLinksTable()
		{
			// The links table is looked up in the part named after it.
			return _tempData.Parts.FirstOrDefault(ds => ds.Name == SystemDataSetTables.LinkDataTable)?.Find(SystemDataSetTables.LinkDataTable);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal void AppendParts(EntitySet entitySet)
		{
			_tempData.Parts.AddRange(entitySet._tempData.Parts);
		}

		/// <summary>
		/// Drops the load-time data. Methods that read the temporary data cannot be used
		/// afterwards.
		/// </summary>
		internal void Clear()
		{
			_tempData = null;
			CancellationToken = default;
		}

		/// <summary>
		/// Returns a cached connection to the file server holding a file, creating it if needed.
		/// </summary>
		internal FileServerConnection GetFileServer(FileServerObject fileServer, string path)
		{
			// A file with no file server cannot be opened. The message includes the file path.
			if (fileServer == null)
				throw new InvalidOperationException(string.Format(Messages.FileServerNotFoundForFile, path));

			int key = fileServer.Id;
			// The connection dictionary is created on first use.
			if (_fileServers == null)
				_fileServers = new ConcurrentDictionary<int, FileServerConnection>();

			if (!_fileServers.TryGetValue(key, out FileServerConnection result))
			{
				// Only a set of the Files group is passed to the callback itself. Other groups
				// pass null.
				var entitySet = ParameterGroup.Guid == SystemParameterGroups.Files ? this : null;
				EntityFileServerCallback callback = EntityFileServerCallback.Create(fileServer.ServerAddress, fileServer.Reference, entitySet);
				// The connection is created once per file server id and reused for later files on
				// the same server.
				_fileServers[key] = result = new FileServerConnection(callback, ParameterGroup.Connection);
            }

			return result;
		}

		internal async ValueTask<FileServerConnection> GetFileServerAsync(FileServerObject fileServer, string path,
			CancellationToken token)
		{
			if (fileServer == null)
				throw new InvalidOperationException(string.Format(Messages.FileServerNotFoundForFile, path));

			int key = fileServer.Id;
			if (_fileServers == null)
				_fileServers = new ConcurrentDictionary<int, FileServerConnection>();

			if (!_fileServers.TryGetValue(key, out FileServerConnection result))
			{
				// Same rule as the synchronous path: only a Files set passes itself to the
				// callback.
				var entitySet = ParameterGroup.Guid == SystemParameterGroups.Files ? this : null;
				EntityFileServerCallback callback = await EntityFileServerCallback.CreateAsync(fileServer.ServerAddress, fileServer.Reference, entitySet, token).ConfigureAwait(false);
				// The connection is created once per server id and cached for reuse.
				_fileServers[key] = result = new FileServerConnection(callback, ParameterGroup.Connection);
            }

			return result;
		}

#region статические методы загрузки без кэширования

		/// <summary>
		/// Загружает из БД объекты принадлежащие указанной группе параметров.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <returns>Загруженные объекты.</returns>
		public static EntitySet Find(EntityLoadSettings loadSettings, Filter filter = null,
			ReferenceObject rootObject = null, int offset = 0,
			int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false)
		{
			DataLoadSettings settings = FillLoadSettings.CreateLoadSettings(loadSettings, filter, rootObject, formulaContext, false, false, iterator, offset, count, false, onlyChildren);
			// The configuration settings come from the filter. Without a filter, none are passed.
			EntitySet result = EntityLoader.Find(loadSettings, settings, filter?.GetConfigurationSettings(), iterator, loadSettings.GetLinks(), loadSettings.HierarchyDirection, filter != null);
			// A full build: it loads the hierarchy and links if the settings ask for them, then
			// releases the temporary data.
			result.Init(rootObject: rootObject);

			return result;
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Загруженные объекты.</returns>
		public static async ValueTask<EntitySet> FindAsync(EntityLoadSettings loadSettings, Filter filter = null,
			ReferenceObject rootObject = null, int offset = 0,
			int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false,
			CancellationToken token = default)
		{
			DataLoadSettings settings = await FillLoadSettings.CreateLoadSettingsAsync(
				loadSettings, 
				filter, 
				rootObject, 
				formulaContext, 
				false, 
				token, 
				false, 
				iterator, 
				offset, 
				count, 
				false, 
				onlyChildren).ConfigureAwait(false);

			EntitySet entitySet = await EntityLoader.FindAsync(
				loadSettings, 
				settings, 
				filter?.GetConfigurationSettings(), 
				iterator, 
				loadSettings.GetLinks(), 
				loadSettings.HierarchyDirection, 
				filter != null, 
				token: token).ConfigureAwait(false);

			await entitySet.InitAsync(rootObject: rootObject)
				.ConfigureAwait(false);

			return entitySet;
		}

		/// <summary>
		/// Загружает из БД объекты принадлежащие указанной группе параметров 
		/// частями из нескольких источников данных.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="onPartLoaded">Делегат, описывающий действие с загруженным фрагментом.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		public static void Load(EntityLoadSettings loadSettings,
			Action<ChunkEntitiesArgs> onPartLoaded, Filter filter = null, ReferenceObject rootObject = null,
			int offset = 0, int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false)
		{
			// The delegate is checked before any settings are built or anything is loaded.
			if (onPartLoaded == null)
				throw new ArgumentNullException(nameof(onPartLoaded));

			DataLoadSettings settings =
				FillLoadSettings.CreateLoadSettings(loadSettings, filter, rootObject, formulaContext, false, false, iterator, offset, count, false, onlyChildren);
			// The chunk loader builds the sets and calls the delegate for each loaded chunk.
			EntityChunkLoader.Load(loadSettings, settings, onPartLoaded, filter, rootObject, iterator);
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров,
		/// частями из нескольких источников данных.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="onPartLoaded">Делегат, описывающий действие с загруженным фрагментом.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <param name="token">Токен для отмены операции.</param>
		public static async ValueTask LoadAsync(EntityLoadSettings loadSettings,
			Action<ChunkEntitiesArgs> onPartLoaded, Filter filter = null, ReferenceObject rootObject = null,
			int offset = 0, int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false,
			CancellationToken token = default)
		{
			if (onPartLoaded == null)
				throw new ArgumentNullException(nameof(onPartLoaded));

			DataLoadSettings settings = await FillLoadSettings.CreateLoadSettingsAsync(
				loadSettings, 
				filter, 
				rootObject, 
				formulaContext, 
				false, 
				token, 
				false, 
				iterator, 
				offset, 
				count, 
				false, 
				onlyChildren).ConfigureAwait(false);

			await EntityChunkLoader.LoadAsync(loadSettings, settings, onPartLoaded, filter, rootObject, iterator, token)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров,
		/// частями из нескольких источников данных.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="onPartLoaded">Делегат, описывающий действие с загруженным фрагментом.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <param name="token">Токен для отмены операции.</param>
		public static async ValueTask LoadAsync(EntityLoadSettings loadSettings,
			Func<ChunkEntitiesArgs, ValueTask> onPartLoaded, Filter filter = null, ReferenceObject rootObject = null,
			int offset = 0, int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false,
			CancellationToken token = default)
		{
			if (onPartLoaded == null)
				throw new ArgumentNullException(nameof(onPartLoaded));

			DataLoadSettings settings = await FillLoadSettings.CreateLoadSettingsAsync(
				loadSettings, 
				filter, 
				rootObject, 
				formulaContext, 
				false, 
				token, 
				false, 
				iterator, 
				offset, 
				count, 
				false, 
				onlyChildren).ConfigureAwait(false);

			await EntityChunkLoader.LoadAsync(loadSettings, settings, onPartLoaded, filter, rootObject, iterator, token)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров,
		/// частями из нескольких источников данных.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Загруженные объекты.</returns>
		public static IAsyncEnumerable<ChunkEntitiesArgs> LoadAsync(EntityLoadSettings loadSettings, Filter filter = null,
			ReferenceObject rootObject = null, int offset = 0,
			int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false,
			CancellationToken token = default)
		{
			// Loading starts only when the returned sequence is enumerated.
			return EntityChunkLoader.LoadAsync(loadSettings, filter, rootObject, offset, count, formulaContext, iterator,
				onlyChildren, token);
		}

		/// <summary>
		/// Загружает из БД объекты принадлежащие указанной группе параметров,
		/// но только входящие в указанную папку справочников.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="catalogFolder">Папка справочников.</param>
		/// <returns>Загруженные объекты.</returns>
		public static EntitySet Find(EntityLoadSettings loadSettings, CatalogFolder catalogFolder)
		{
			DataLoadSettings settings = FillCatalogLoadSettings.CreateLoadSettings(loadSettings, catalogFolder);
			// A catalog load passes no configuration settings and no iterator.
			EntitySet result = EntityLoader.Find(loadSettings, settings, linkSettingsList: loadSettings.GetLinks(), hierarchyDirection: loadSettings.HierarchyDirection);

			result.Init();

			return result;
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров,
		/// но только входящие в указанную папку справочников.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="catalogFolder">Папка справочников.</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Загруженные объекты.</returns>
		public static async ValueTask<EntitySet> FindAsync(EntityLoadSettings loadSettings, CatalogFolder catalogFolder, CancellationToken token = default)
		{
			DataLoadSettings settings = FillCatalogLoadSettings.CreateLoadSettings(loadSettings, catalogFolder);
			EntitySet entitySet = await EntityLoader.FindAsync(loadSettings, settings, linkSettingsList: loadSettings.GetLinks(), hierarchyDirection: loadSettings.HierarchyDirection, token: token)
				.ConfigureAwait(false);

			await entitySet.InitAsync().ConfigureAwait(false);

			return entitySet;
		}

		/// <summary>
		/// Загружает из БД объекты принадлежащие указанной в спавочнике групеп параметров.
		/// </summary>
		/// <param name="referenceInfo">Информация о загружаемых объектах.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависят загружаемые объекты.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекта частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <returns>Загруженные объекты.</returns>
		public static EntitySet Find(ReferenceInfo referenceInfo, Filter filter = null, ReferenceObject rootObject = null, int offset = 0,
			int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false)
		{
			// The settings built here ignore configuration settings, unlike those a caller can
			// pass.
			return Find(EntityLoadSettings.Create(referenceInfo, false), filter, rootObject, offset, count, formulaContext, iterator, onlyChildren);
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров,
		/// указанной в справочнике.
		/// </summary>
		/// <param name="referenceInfo">Информация о загружаемых объектах.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Загруженные объекты.</returns>
		public static ValueTask<EntitySet> FindAsync(ReferenceInfo referenceInfo, Filter filter = null, 
			ReferenceObject rootObject = null,
			int offset = 0, int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false,
			CancellationToken token = default)
		{
			return FindAsync(EntityLoadSettings.Create(referenceInfo, false), filter, rootObject, offset, count,
				formulaContext, iterator, onlyChildren, token);
		}

		/// <summary>
		/// Загружает из БД объекты принадлежащие указанной группе параметров.
		/// </summary>
		/// <param name="referenceGroup">Группа параметров загружаемых объектов.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <returns>Загруженные объекты.</returns>
		public static EntitySet Find(ParameterGroup referenceGroup, Filter filter = null, 
			ReferenceObject rootObject = null,
			int offset = 0, int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false)
		{
			return Find(EntityLoadSettings.Create(referenceGroup, false), filter, rootObject, offset, count,
				formulaContext, iterator, onlyChildren);
		}

		/// <summary>
		/// Асинхронно загружает из БД объекты, принадлежащие указанной группе параметров.
		/// </summary>
		/// <param name="referenceGroup">Группа параметров загружаемых объектов.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="offset">Индекс первого загружаемого объекта.</param>
		/// <param name="count">Количество загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="iterator">Итератор, позволяющий загружать объекты частями.</param>
		/// <param name="onlyChildren">Признак того, что родитель тоже должен быть загружен.</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Загруженные объекты.</returns>
		public static ValueTask<EntitySet> FindAsync(ParameterGroup referenceGroup, Filter filter = null, 
			ReferenceObject rootObject = null,
			int offset = 0, int count = 0, MacroContext formulaContext = null, ObjectIterator iterator = null, bool onlyChildren = false,
			CancellationToken token = default)
		{
			return FindAsync(EntityLoadSettings.Create(referenceGroup, false), filter, rootObject, offset, count,
				formulaContext, iterator, onlyChildren, token);
		}

		/// <summary>
		/// Метод для получения количества записей.
		/// Его можно вызывать только на сервере. Т.к. подразумевается загрузка только
		/// количества объектов без их построения в модели.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="objectsOnly">Объекты (true) или файлы (false).</param>
		/// <returns>Количество подходящих записей.</returns>
		public static int GetCount(EntityLoadSettings loadSettings, Filter filter = null, ReferenceObject rootObject = null, MacroContext formulaContext = null, bool objectsOnly = false)
		{
			// A count needs only ids, so no fields are requested. The count is computed by the
			// server and no entities are built.
			var settings = FillLoadSettings.CreateLoadSettings(loadSettings, filter, rootObject, formulaContext, false, objectsOnly, countOnlyMode: true);
			ModelCallContext context = new ModelCallContext(ConnectionTimeouts.Load);

			// The call uses the load timeout of the group's own connection.
			return loadSettings.Connection.Server.GetEntitiesCount(settings, context);
		}

		/// <summary>
		/// Асинхронно получает количество записей.
		/// </summary>
		/// <param name="loadSettings">Загружаемые поля и группа объектов</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="objectsOnly">Объекты (true) или файлы (false).</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Количество подходящих записей.</returns>
		public static async ValueTask<int> GetCountAsync(EntityLoadSettings loadSettings, Filter filter = null, 
			ReferenceObject rootObject = null,
			MacroContext formulaContext = null, bool objectsOnly = false, CancellationToken token = default)
		{
			var settings = await FillLoadSettings.CreateLoadSettingsAsync(loadSettings, filter, rootObject, formulaContext,
				false, token, objectsOnly, countOnlyMode: true).ConfigureAwait(false);

			// The token is passed to the server call through the context.
			ModelCallContext context = new ModelCallContext(ConnectionTimeouts.Load, token);

			return await loadSettings.Connection.Server.GetEntitiesCountAsync(settings, context).ConfigureAwait(false);
		}

		/// <summary>
		/// Метод для получения количества записей.
		/// Его можно вызывать только на сервере. Т.к. подразумевается загрузка только
		/// количества объектов без их построения в модели.
		/// </summary>
		/// <param name="referenceInfo">Информация о загружаемых объектах.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="objectsOnly">Объекты (true) или файлы (false).</param>
		/// <returns>Количество подходящих записей.</returns>
		public static int GetCount(ReferenceInfo referenceInfo, Filter filter = null, ReferenceObject rootObject = null, MacroContext formulaContext = null, bool objectsOnly = false)
		{
			return GetCount(EntityLoadSettings.Create(referenceInfo, false), filter, rootObject, formulaContext, objectsOnly);
		}

		/// <summary>
		/// Асинхронно получает количество записей.
		/// </summary>
		/// <param name="referenceInfo">Информация о загружаемых объектах.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="objectsOnly">Объекты (true) или файлы (false).</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Количество подходящих записей.</returns>
		public static ValueTask<int> GetCountAsync(ReferenceInfo referenceInfo, Filter filter = null, 
			ReferenceObject rootObject = null,
			MacroContext formulaContext = null, bool objectsOnly = false, CancellationToken token = default)
		{
			return GetCountAsync(EntityLoadSettings.Create(referenceInfo, false), filter, rootObject, formulaContext,
				objectsOnly, token);
		}

		/// <summary>
		/// Метод для получения количества записей.
		/// Его можно вызывать только на сервере. Т.к. подразумевается загрузка только
		/// количества объектов без их построения в модели.
		/// </summary>
		/// <param name="referenceGroup">Группа параметров загружаемых объектов.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="objectsOnly">Объекты (true) или файлы (false).</param>
		/// <returns>Количество подходящих записей.</returns>
		public static int GetCount(ParameterGroup referenceGroup, Filter filter = null, ReferenceObject rootObject = null, MacroContext formulaContext = null, bool objectsOnly = false)
		{
			return GetCount(EntityLoadSettings.Create(referenceGroup, false), filter, rootObject, formulaContext,
				objectsOnly);
		}

		/// <summary>
		/// Асинхронно получает количество записей.
		/// </summary>
		/// <param name="referenceGroup">Группа параметров загружаемых объектов.</param>
		/// <param name="filter">Условия отбора загружаемых объектов.</param>
		/// <param name="rootObject">Родитель загружаемых объектов.</param>
		/// <param name="formulaContext">Контекст, от которого зависит объект.</param>
		/// <param name="objectsOnly">Объекты (true) или файлы (false).</param>
		/// <param name="token">Токен для отмены операции.</param>
		/// <returns>Количество подходящих записей.</returns>
		public static ValueTask<int> GetCountAsync(ParameterGroup referenceGroup, Filter filter = null, 
			ReferenceObject rootObject = null,
			MacroContext formulaContext = null, bool objectsOnly = false, CancellationToken token = default)
		{
			return GetCountAsync(EntityLoadSettings.Create(referenceGroup, false), filter, rootObject, formulaContext,
				objectsOnly, token);
		}

#endregion
	}
}

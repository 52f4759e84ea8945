/*
 * ResourcesManager is a facade over a group of per-manager services: storages for resources,
 * ResourcesUsedReferenceObject items and the relations between them, plus projects, groups,
 * calendars, usage calculation, collisions and loading. Managers form a tree. A child manager
 * registers with its parent, limits its visible areas to the parent's, and hands loading status,
 * filters, cache eviction and visible-area refresh to the root. Initialization is lazy and guarded
 * across threads. CreateAndInitServices builds every service in dependency order, and InitServices
 * then computes the visible areas and initializes the services in a fixed sequence. Most public
 * members forward to one of those services, and several then trigger a collision update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.ProjectManagement.Collisions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;
// ReSharper disable InvertIf
// ReSharper disable InlineOutVariableDeclaration
// ReSharper disable ReplaceWithStringIsNullOrEmpty
// ReSharper disable CoVariantArrayConversion
#pragma warning disable 612, 618

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Sealed facade; every service field below stays null until CreateAndInitServices runs, so
	/// members that reach a service need initialization first.
	/// </summary>
	public sealed class ResourcesManager
	{
		/// <summary>
		/// Null for a root manager. GetRootManager, the loading-status properties, Reload,
		/// DeleteFromCache and AcceptFilters all walk this link upward.
		/// </summary>
		private readonly ResourcesManager _parentResourceManager;
		/// <summary>
		/// Filled by each child's own CreateAndInitServices, not by the factory calls. It is read
		/// when refreshing visible areas, cascading cache eviction and propagating collision
		/// results.
		/// </summary>
		private readonly List<ResourcesManager> _childrenResourcesManagers = new List<ResourcesManager>();
		/// <summary>
		/// Holds the storages common to all managers. Each per-manager storage wraps one of them,
		/// together with this manager's visible area and id.
		/// </summary>
		private readonly SharedState _sharedState;

		/// <summary>
		/// Both flags are read and written under _state.Lock, apart from the unlocked early check
		/// in CreateAndInitServices. Once set, _isInitialized is never cleared.
		/// </summary>
		private bool _isInitializationStarted;
		private bool _isInitialized;
		/// <summary>
		/// A manual-reset event: after it is set the first time, it stays open, so later waiters
		/// return at once.
		/// </summary>
		private readonly ManualResetEvent _initializationLock = new ManualResetEvent(false);

		/// <summary>
		/// Carries either the start project or the start resource list, the three visible-area
		/// storages, the manager id and the lock used for initialization.
		/// </summary>
		private readonly ResourceManagerState _state;
		
		private ResourcesManagerLoader _resourcesManagerLoader;
		private WorkTimeManagersLoader _workTimeManagersLoader;
		private WorkTimeManagerCacheService _workTimeManagerCacheService;
		private CollisionsManager _collisionManager;
		private WorkTimeManagementService _workTimeManagementService;
		private HierarchyLinkIntervalService _hierarchyLinkIntervalService;
		private GroupsService _groupsService;
		private ProjectsService _projectsService;
		/// <summary>
		/// Internal and assigned during CreateAndInitServices, so it is null before that call.
		/// </summary>
		internal UsedResourceUpdateHelper UsedResourceUpdateHelper;
		private UsedResourceService _usedResourceService;
		private ResourceUsageCalculator _resourceUsageCalculator;
		private ResourcesStorage _resourcesStorage;
		private LoadingCancellationHelper _loadingCancellationHelper;
		private UsedResourcesStorage _usedResourcesStorage;
		private ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;
		private MasterObjectsService _masterObjectsService;
		private ResourcesLoadedEventManager _resourcesLoadedEventManager;

		/// <summary>
		/// Computed on the first read of PlanningSpaces and kept from then on.
		/// </summary>
		private List<Guid> _planningSpaces;
		/// <summary>
		/// Only this manager's own flag. The Destroyed property also reports true when any ancestor
		/// is destroyed.
		/// </summary>
		private bool _destroyed;

		#region Конструкторы

		// ReSharper disable once RedundantArgumentDefaultValue
		internal ResourcesManager(ProjectElement project, ResourcesManager parentManager, SharedState sharedState)
		{
			// A null parent makes this a root manager.
			_parentResourceManager = parentManager;
			_sharedState = sharedState;
			_state = new ResourceManagerState(project);

			// The storage found from the project's reference. Subscribing to its BeforeClear makes
			// clearing the storage evict this manager from the cache.
			Storage = project.Reference.FindStorageInReference();
			Storage.BeforeClear += Storage_BeforeClear;
		}

		// ReSharper disable once RedundantArgumentDefaultValue
		internal ResourcesManager(List<ProjectResourcesReferenceObject> resources, ResourcesManager parentManager, SharedState sharedState)
		{
			_parentResourceManager = parentManager;
			_sharedState = sharedState;
			_state = new ResourceManagerState(resources);

			// Storage is taken from the first resource, so an empty list throws
			// InvalidOperationException from First(). All resources are assumed to share that
			// storage.
			Storage = resources.First().Reference.FindStorageInReference();
			Storage.BeforeClear += Storage_BeforeClear;
		}

		#endregion

		#region Открытие сервисов

		/// <summary>
		/// Must run before nearly any other member. It is idempotent, and concurrent callers share
		/// a single initialization.
		/// </summary>
		internal void CreateAndInitServices()
		{
			// Unlocked fast path. The same flag is checked again under the lock, because another
			// thread may finish between the two checks.
			if(_isInitialized) return;

			bool waitOnInit = false;
			lock(_state.Lock)
			{
				if(_isInitialized) return;
				if(_isInitializationStarted)
					waitOnInit = true;
				else
					_isInitializationStarted = true;
			}

			// Waiting callers block until InitServices sets _initializationLock, so they never see
			// half-created services. If the first caller throws before the event is set, the
			// started flag is cleared so that a later caller runs initialization again.
			if(waitOnInit)
			{
				_initializationLock.WaitOne();
				return;
			}

			try
			{

			#region Создание всех сервисов 

			// The child joins the parent's list before its services exist. The catch block takes
			// it out again if initialization fails before completion.
			_parentResourceManager?._childrenResourcesManagers.Add(this);

			// Each constructor below receives services created on earlier lines. Moving a line
			// above one of its dependencies would pass a null field into that constructor.
			_resourcesStorage = new ResourcesStorage(_sharedState.ResourcesStorageShared, _state.ResourcesVisibleArea, _state.ResourcesManagerId);
			_loadingCancellationHelper = new LoadingCancellationHelper();
			_usedResourcesStorage = new UsedResourcesStorage(_sharedState.UsedResourcesStorageShared, _state.UsedResourcesVisibleArea, _state.ResourcesManagerId);

			// Joins the resource and used-resource storages of this manager with the shared
			// relation storage, scoped by both visible areas.
			_resourceUsedResourceRelationStorage = new ResourceUsedResourceRelationStorage(_resourcesStorage, _usedResourcesStorage,
				_sharedState.ResourceUsedResourceRelationStorage, _state.UsedResourcesVisibleArea, _state.ResourcesVisibleArea, _state.ResourcesManagerId);

			_masterObjectsService = new MasterObjectsService(_sharedState.MasterObjectsStorageShared, _state.ResourcesVisibleArea, _state.ResourcesManagerId);

			_projectsService = new ProjectsService(_sharedState.ProjectsStorage, _usedResourcesStorage, _state.ProjectsVisibleArea, _state.ResourcesManagerId);

			_hierarchyLinkIntervalService =
				new HierarchyLinkIntervalService(_resourcesStorage);

			_groupsService = new GroupsService(_state,
				_hierarchyLinkIntervalService, _usedResourcesStorage, _resourcesStorage,
				_resourceUsedResourceRelationStorage, _sharedState.GroupsStorageShared, _state.UsedResourcesVisibleArea);

			_workTimeManagementService = new WorkTimeManagementService(_projectsService,
				_sharedState.Connection,
				_resourceUsedResourceRelationStorage, _sharedState.WorkTimeManagerSharedState, _state.ResourcesVisibleArea, _state.ResourcesManagerId);

			_workTimeManagerCacheService = new WorkTimeManagerCacheService(_sharedState.WorkTimeManagerCacheSharedState, _state.ResourcesVisibleArea,
				_state.ResourcesManagerId, _workTimeManagementService);

			_workTimeManagersLoader = new WorkTimeManagersLoader(_workTimeManagementService, _projectsService, _resourcesStorage, _masterObjectsService,
				_sharedState.ReferenceCache, _workTimeManagerCacheService);

			_usedResourceService = new UsedResourceService(_groupsService, _usedResourcesStorage, _resourceUsedResourceRelationStorage);

			UsedResourceUpdateHelper = new UsedResourceUpdateHelper(this, _state, _projectsService, _groupsService, _workTimeManagersLoader, _resourcesStorage,
				_usedResourcesStorage, _resourceUsedResourceRelationStorage, _loadingCancellationHelper, _masterObjectsService);

			// The calculator also receives the ProjectResources reference from the shared
			// reference cache. The trailing true is passed to ReferenceCache.Get here and at every
			// other Get call.
			_resourceUsageCalculator = new ResourceUsageCalculator(_projectsService,
				_workTimeManagementService, UsedResourceUpdateHelper, _hierarchyLinkIntervalService, _groupsService, _resourcesStorage, _usedResourcesStorage, _resourceUsedResourceRelationStorage, _sharedState.ReferenceCache.Get(ProjectResourcesReference.ReferenceId, true));

			_collisionManager = new CollisionsManager(this, _state,
				_workTimeManagementService,
				_hierarchyLinkIntervalService, _groupsService, _projectsService, UsedResourceUpdateHelper, _resourceUsageCalculator,
				_usedResourcesStorage,
				_resourcesStorage, _resourceUsedResourceRelationStorage);
			// This handler starts ProcessCollissionsEvaluated, which notifies ancestors and makes
			// descendants recompute their collisions.
			_collisionManager.OnCollissionsEvaluated += _collisionManager_OnCollissionsEvaluated;

			// The loader receives nearly every service. Its Filter is read by InitVisibilityArea,
			// which is why it is created before InitServices runs.
			_resourcesManagerLoader = new ResourcesManagerLoader(_state, _workTimeManagersLoader, _workTimeManagementService, _hierarchyLinkIntervalService, _groupsService, _projectsService,
				_collisionManager, _resourcesStorage, _usedResourcesStorage, _resourceUsedResourceRelationStorage, _loadingCancellationHelper, _masterObjectsService, _sharedState.ReferenceCache, _workTimeManagerCacheService);

			// Owns the OnResourcesLoadedEvent subscription list, so subscribing is only possible
			// after this line.
			_resourcesLoadedEventManager = new ResourcesLoadedEventManager(_resourcesManagerLoader, UsedResourceUpdateHelper, this);

			#endregion

			// Also called again by RefreshVisibleAreas, so its steps must tolerate being repeated
			// on an initialized manager.
			InitServices();
			}
			catch
			{
				// When InitServices has already set _isInitialized and a later step threw, the
				// child keeps its registration. The started flag is still cleared before
				// rethrowing.
				if(!_isInitialized)
					_parentResourceManager?._childrenResourcesManagers.Remove(this);
				lock(_state.Lock)
					_isInitializationStarted = false;
				throw;
			}
		}
        
		/// <summary>
		/// Visible areas are rebuilt first. The services' Init calls then run on the same
		/// VisibleAreaStorage objects they received in their constructors.
		/// </summary>
		private void InitServices()
		{
			InitVisibilityArea();
			
			//Для фильтров.
			_masterObjectsService.Init(); 
			_projectsService.Init();
			_resourcesStorage.Init();
			_usedResourcesStorage.Init();
			
			_groupsService.Init();

			// Кэш календарей должен быть до WorkTimeManagement
			_workTimeManagerCacheService.Init();
			_workTimeManagementService.Init();

			_resourceUsedResourceRelationStorage.Init();

			// Rebuilds the hierarchy link intervals from the resource storage once the other
			// services are initialized.
			_hierarchyLinkIntervalService.Regenerate();

			// On a re-run from RefreshVisibleAreas this block is skipped, so the event is set
			// exactly once.
			if(!_isInitialized)
			{
				lock(_state.Lock)
				{
					_isInitialized = true;
					_initializationLock.Set(); //Открывает дорогу остальным потокам.
				}
			}

			// A child recomputes collisions only if its parent has already evaluated them. A root
			// has no parent, so the expression yields false and the root skips this step.
			if(_parentResourceManager?.CollisionsEvaluated ?? false) UpdateCollisions();
		}

		/// <summary>
		/// Callable on any manager; the work always starts from the root.
		/// </summary>
		internal void RefreshVisibleAreas()
		{
			RefreshVisibleAreas(false);
		}

		/// <summary>
		/// A non-root forwards to the root. The root re-initializes every descendant with fromRoot
		/// true, but not itself. For example, with root A, child B and grandchild C,
		/// C.RefreshVisibleAreas() calls A, and then B and C each clear their loader and rerun
		/// InitServices.
		/// </summary>
		private void RefreshVisibleAreas(bool fromRoot)
		{
			if(_parentResourceManager == null)
				_childrenResourcesManagers.FlattenMany(x => x._childrenResourcesManagers).ForEach(x => x.RefreshVisibleAreas(true));
			else
			{
				if(!fromRoot)
				{
					GetRootManager().RefreshVisibleAreas();
					return;
				}

				// The loader is cleared before InitServices so the re-initialized services start
				// from an empty load.
				_resourcesManagerLoader.Clear();
				InitServices();
			}
		}

		/// <summary>
		/// Rebuilds the three visible areas in _state. The starting base is the parent's areas for
		/// a child, or every project and resource id in shared state for a root. The base is then
		/// narrowed by the start project or start resources.
		/// </summary>
		private void InitVisibilityArea()
		{
			VisibleAreaStorage visibleProject, visibleResource;
			var projectVisibleArea = new HashSet<int>();
			var resourceVisibleArea = new HashSet<int>();

			if(_parentResourceManager != null)
			{
				visibleProject = _parentResourceManager._state.ProjectsVisibleArea;
				visibleResource = _parentResourceManager._state.ResourcesVisibleArea;
			}
			else
			{
				visibleProject = new VisibleAreaStorage(_sharedState.ProjectsStorage.AllProjectsId);
				visibleResource = new VisibleAreaStorage(_sharedState.ResourcesStorageShared.AllResourcesId);
			}

			// Project-based manager. It takes the stored copy of the project when one exists,
			// loads all descendants recursively, and makes the project plus those descendants
			// visible. It also adds the projects service's used-resource ids and every base
			// resource id.
			if(_state.StartProject != null)
			{
				var project = _state.StartProject;
				project = (ProjectElement)_sharedState.ProjectsStorage.GetProjectById(project.SystemFields.Id) ?? project;
				var initializedProjectChildren = project.Children.RecursiveLoad();
				initializedProjectChildren.Add(project);

				projectVisibleArea.AddRange(initializedProjectChildren.Select(x => x.SystemFields.Id));
				projectVisibleArea.ForEach(x => _state.ProjectsVisibleArea.Add(x));
				// For a root this assigns null, because there is no parent filter to inherit.
				ProjectsFilter = _parentResourceManager?.ProjectsFilter;

				_projectsService.UsedRusIds.ForEach(x => _state.UsedResourcesVisibleArea.Add(x));
				visibleResource.ForEach(x => _state.ResourcesVisibleArea.Add(x));
			}

			// Resource-based manager, the mirror of the project branch: the start resources and
			// all their descendants become visible, along with their related used-resource ids and
			// every base project.
			if(_state.StartResourcesList != null)
			{
				var initializedResources = _state.StartResourcesList.SelectMany(x => x.Children.RecursiveLoad()).ToList();
				initializedResources.AddRange(_state.StartResourcesList);
				var initializedResourceIds = initializedResources.Select(x => x.SystemFields.Id).ToArray();

				// Related ids are gathered from the shared relation storage for this manager id.
				// When the loader has a filter, an id is kept only if the shared storage holds it
				// and its object matches that filter.
				var relatedRuIds = initializedResourceIds
					.SelectMany(x => _sharedState.ResourceUsedResourceRelationStorage.GetRuIdByResourceId(x, _state.ResourcesManagerId))
					.ToList()
					.Where(x => _resourcesManagerLoader.Filter == null || (_sharedState.UsedResourcesStorageShared.Contains(x) && _resourcesManagerLoader.Filter.Match(_sharedState.UsedResourcesStorageShared.GetRuById(x))))
					.ToList();

				initializedResourceIds.ForEach(x => _state.ResourcesVisibleArea.Add(x));
				resourceVisibleArea.AddRange(initializedResourceIds);

				relatedRuIds.ForEach(x => _state.UsedResourcesVisibleArea.Add(x));

				visibleProject.ForEach(x => _state.ProjectsVisibleArea.Add(x));
			}

			// A child initializes its relation storage here so that the lookup on the next lines
			// works on it. A root's relation storage is initialized only later, in InitServices.
			if(_parentResourceManager != null)
				_resourceUsedResourceRelationStorage.Init();

			// Visible resources with at least one related used-resource id join the local set. In
			// the project branch the local set starts empty, so only resources that are actually
			// used survive there.
			resourceVisibleArea.AddRange(_state.ResourcesVisibleArea.Where(x => _resourceUsedResourceRelationStorage.GetRUIdsforResourcesId(new[] { x }).Any()));
			// Adds the children of the resources gathered so far, flattened and de-duplicated by
			// Guid. Ids that the resource storage cannot resolve are skipped.
			resourceVisibleArea.AddRange(resourceVisibleArea.Select(_resourcesStorage.GetResourceById).SkipNulls().FlattenManyUnique(x => x.Children.OfType<ProjectResourcesReferenceObject>(), x => x.SystemFields.Guid).Select(x => x.SystemFields.Id));
			// Same expansion for projects: visible projects that have used resources are added,
			// then the children of those projects, de-duplicated by Guid.
			projectVisibleArea.AddRange(_state.ProjectsVisibleArea.Where(x => _projectsService.GetRuByProjectsId(x.AsEnumerable()).Any()));
			projectVisibleArea.AddRange(projectVisibleArea.Select(_projectsService.GetProjectById).SkipNulls().FlattenManyUnique(x => x.Children.OfType<ProjectResourcesReferenceObject>(), x => x.SystemFields.Guid).Select(x => x.SystemFields.Id));

			// The contents are replaced in place, not swapped for new objects, because the
			// services hold references to these VisibleAreaStorage instances.
			_state.ResourcesVisibleArea.Clear();
			resourceVisibleArea.ForEach(x => _state.ResourcesVisibleArea.Add(x));

			_state.ProjectsVisibleArea.Clear();
			projectVisibleArea.ForEach(x => _state.ProjectsVisibleArea.Add(x));

			// A child inherits the parent's resource and project filters and links each of its
			// areas to the matching parent area through SetParent.
			if(_parentResourceManager != null)
			{
				ProjectsFilter = _parentResourceManager.ProjectsFilter;
				ResourcesFilter = _parentResourceManager.ResourcesFilter;
				_state.ResourcesVisibleArea.SetParent(_parentResourceManager._state.ResourcesVisibleArea);
				_state.ProjectsVisibleArea.SetParent(_parentResourceManager._state.ProjectsVisibleArea);
				_state.UsedResourcesVisibleArea.SetParent(_parentResourceManager._state.UsedResourcesVisibleArea);
			}
		}

		#endregion

		#region Load

		/// <summary>
		/// These four status properties read only the root's loader. A child's own loader state is
		/// never reported by them.
		/// </summary>
		public bool IsLoading => _parentResourceManager?.IsLoading ?? _resourcesManagerLoader.IsLoading;

		public bool IsLoaded => _parentResourceManager?.IsLoaded ?? _resourcesManagerLoader.IsLoaded;

		public bool IsFaulted => _parentResourceManager?.IsFaulted ?? _resourcesManagerLoader.IsFaulted;

		public bool IsStartedLoad => _parentResourceManager?.IsStartedLoad ?? _resourcesManagerLoader.IsStartedLoad;

		#endregion

		internal ReferencesStorage Storage { get; }

		public ServerConnection Connection => _sharedState.Connection;
		/// <summary>
		/// StartDate and EndDate come from the used-resource storage, not from the start project.
		/// </summary>
		public DateTime StartDate => _usedResourcesStorage.StartDate;
		public DateTime EndDate => _usedResourcesStorage.EndDate;
		public ReadOnlyCollection<ResourcesUsedReferenceObject> ResourcesUsed => _usedResourcesStorage.ResourcesUsed;
		/// <summary>
		/// The id that scopes this manager's views into every shared storage.
		/// </summary>
		public int Id => _state.ResourcesManagerId;
		public ReadOnlyCollection<ResourcesUsedReferenceObject> AllResourcesUse => _usedResourcesStorage.AllResourcesUsed;

		#region Load resources

		public List<ProjectResourcesReferenceObject> Resources => _resourcesStorage.AllResources;
		/// <summary>
		/// Falls back to the cached ProjectResources reference when no resource is loaded.
		/// </summary>
		public Reference ResourcesReference => Resources.FirstOrDefault()?.Reference ?? _sharedState.ReferenceCache.Get(ProjectResourcesReference.ReferenceId, true);
		public WorkTimeManager DefaultWorkTimeManager => _workTimeManagementService.DefaultWorkTimeManager;
		public ProjectElement RootProject => _state.StartProject;
		public List<ProjectResourcesReferenceObject> RootResources => _state.StartResourcesList;

		/// <summary>
		/// Cached on the first read and not recomputed afterward. A resource-based manager returns
		/// the distinct planning spaces of its loaded used resources; a project-based one returns
		/// the single planning space of the start project.
		/// </summary>
		public List<Guid> PlanningSpaces => _planningSpaces ??
			(_planningSpaces = _state.StartProject == null ? _usedResourcesStorage.ResourcesUsed.Select(ru => ru.PlanningSpace.Value).Distinct().ToList() : new List<Guid> { _state.StartProject.GetPlanningSpace() });

		/// <summary>
		/// Follows parent links to the top. It never returns null, and it returns this for a root.
		/// </summary>
		public ResourcesManager GetRootManager()
		{
			var parentManager = this;
			while(parentManager._parentResourceManager != null)
				parentManager = parentManager._parentResourceManager;

			return parentManager;
		}

		public bool Destroyed
		{
			// True if this manager or any ancestor has been evicted through DeleteFromCache.
			get => _destroyed || (_parentResourceManager?.Destroyed ?? false);
			private set => _destroyed = value;
		}

		/// <summary>
		/// Static entry points build root managers: the factory receives a null parent. viewId
		/// defaults to Guid.Empty.
		/// </summary>
		public static ResourcesManager GetResourcesManager(List<ProjectResourcesReferenceObject> resources, Guid viewId = default(Guid)) => 
			ResourcesManagerFactory.GetResourcesManager(resources, null, viewId);

		/// <summary>
		/// Wraps the single resource in a one-element list and goes through the same factory path
		/// as the list overload.
		/// </summary>
		public static ResourcesManager GetResourcesManager(ProjectResourcesReferenceObject resource, Guid viewId = default(Guid)) => 
			ResourcesManagerFactory.GetResourcesManager(new List<ProjectResourcesReferenceObject>(1) { resource }, null, viewId);

		#endregion
		
		#region Load project

		public static ResourcesManager GetResourcesManager(ProjectElement project, Guid viewId = default(Guid)) => 
			ResourcesManagerFactory.GetResourcesManager(project, null, viewId);

        #endregion

        #region Дочерние менеджеры ресурсов

        /// <summary>
        /// Creates a child through the factory with this as parent, then gives it this manager's
        /// filters.
        /// </summary>
        public ResourcesManager GetChildResourcesManager(ProjectResourcesReferenceObject resource, Guid viewId = default)
        {
            var manager = ResourcesManagerFactory.GetResourcesManager(new List<ProjectResourcesReferenceObject>(1) { resource }, this, viewId);

            CopyFilters(this, manager);

            return manager;
        }

        public ResourcesManager GetChildResourcesManager(ProjectElement project, Guid viewId = default)
        {
            var manager = ResourcesManagerFactory.GetResourcesManager(project, this, viewId);

            CopyFilters(this, manager);

            return manager;
        }

        /// <summary>
        /// Copies both filters to the target, then calls AcceptFilters on it. Because the target is
        /// not the root, that call pushes the filters up to the root and back down through every
        /// included manager.
        /// </summary>
        static void CopyFilters(ResourcesManager source, ResourcesManager target)
        {
            target.ResourcesFilter = source.ResourcesFilter;
            target.ProjectsFilter = source.ProjectsFilter;

            target.AcceptFilters();
        }

        #endregion

        #region Кэширование новых объектов
        
        /// <summary>
        /// Both overloads route objects through the shared reference cache, and TakeList turns the
        /// list overload's result into a List.
        /// </summary>
        public List<T> GetCachedObject<T>(List<T> source) where T : ReferenceObject => _sharedState.ReferenceCache.Append(source).TakeList();
        public T GetCachedObject<T>(T source) where T : ReferenceObject=> _sharedState.ReferenceCache.Append(source);

        #endregion

        #region Удаление из кэша

        /// <summary>
        /// Runs when the owning ReferencesStorage is about to clear, so managers do not outlive
        /// their storage.
        /// </summary>
        void Storage_BeforeClear(ReferencesStorage obj) => DeleteFromCache();

        /// <summary>
        /// A non-root always redirects eviction to the root, so the whole tree is evicted together.
        /// </summary>
        public void DeleteFromCache() => DeleteFromCache(_parentResourceManager == null);

        /// <summary>
        /// The root resets the resources-manager cache of each distinct project, resets the
        /// previous manager of non-expendable used resources and detaches every used resource from
        /// this manager. It then clears the loader, removes itself from the factory and marks
        /// itself destroyed. Finally each child repeats the same steps with fromRoot true.
        /// </summary>
        private void DeleteFromCache(bool fromRoot)
        {
            if(fromRoot)
            {
                // Only ProjectElement entries that have a Project are handled, de-duplicated by
                // Guid so each project is reset once.
                _projectsService.Projects.OfType<ProjectElement>()
                    .Select(x => x.Project).SkipNulls().Distinct(x => x.SystemFields.Guid)
                    .ForEach(x => x.ResetResourcesManagerCache());
                _usedResourcesStorage.ResourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>() 
                    .ForEach(x => x.ResetPreviousResourcesManager());
                _usedResourcesStorage.ResourcesUsed.ForEach(x => x.SetResourcesManager(null));

                _resourcesManagerLoader.Clear(); //НЕ УДАЛЯТЬ! ПРИ УДАЛЕНИИ _resourcesManagerLoader угаработа события OnTakeNextWork

                ResourcesManagerFactory.DeleteFromCache(this);
                Destroyed = true;
                _childrenResourcesManagers.ForEach(x => x.DeleteFromCache(true));
            }
            else
                GetRootManager()?.DeleteFromCache();
        }

        #endregion

        /// <summary>
        /// Waits on this manager's own loader only; no ancestor is involved.
        /// </summary>
        internal void WaitLoad(CancellationToken token, bool waitAll = true)
        {
            _resourcesManagerLoader.WaitLoad(token, waitAll);
        }

        /// <summary>
        /// Recurses to the parent before acting, so the root reloads first and then each manager
        /// down to this one. Siblings and children are not reloaded.
        /// </summary>
        public void Reload(bool async = true, CancellationToken token = default(CancellationToken))
        {
            _parentResourceManager?.Reload(async, token);
            _resourcesManagerLoader.Reload(async, token);
        }

        /// <summary>
        /// Same ancestor-first chain as Reload, but it calls MakeLoaded on each loader.
        /// </summary>
        public void MakeLoaded(bool async = true, CancellationToken token = default(CancellationToken))
        {
            _parentResourceManager?.MakeLoaded(async, token);
            _resourcesManagerLoader.MakeLoaded(async, token);
        }

        /// <summary>
        /// Cancels the whole ancestor chain, root first, ending with this manager.
        /// </summary>
        public void CancelLoading()
        {
            _parentResourceManager?.CancelLoading();
            _resourcesManagerLoader.CancelLoading();
        }

        /// <summary>
        /// Both obsolete overloads end in MakeLoaded; this one passes CancellationToken.None.
        /// </summary>
        [Obsolete("Use MakeLoaded")]
        public void Load(bool async)
        {
            Load(async, CancellationToken.None);
        }
        
        [Obsolete("Use MakeLoaded")]
        public void Load(bool async = true, CancellationToken token = default(CancellationToken))
        {
            MakeLoaded(async, token);
        }

        #region Loading.UsedResources 

        internal ResourcesUsedReferenceObject GetRUById(int id) => _usedResourcesStorage.GetRUById(id);

        internal void ChangeRUResource(ResourcesUsedReferenceObject resourceUsed)
        {
            UsedResourceUpdateHelper.ChangeRUResource(resourceUsed);
        }

        /// <summary>
        /// After every delete, add or update, collision recomputation is attempted.
        /// TryUpdateCollisions can skip the work, for example when updates are locked.
        /// </summary>
        public void DeleteRU(int id, bool forceDelete = false)
        {
            UsedResourceUpdateHelper.DeleteRU(id, forceDelete);
            _collisionManager.TryUpdateCollisions();
        }

        /// <summary>
        /// skipChangingObjectCheck is passed unchanged to the update helper.
        /// </summary>
        public void AddRU(ResourcesUsedReferenceObject newObject, bool skipChangingObjectCheck = false)
        {
            UsedResourceUpdateHelper.AddRU(newObject, skipChangingObjectCheck);
            _collisionManager.TryUpdateCollisions();
        }

        public bool ContainsRu(ResourcesUsedReferenceObject resourceUsed) => _usedResourcesStorage.Contains(resourceUsed);
        public Reference RuReference => _sharedState.ReferenceCache.Get(ResourcesUsedReference.ReferenceId, true);

        public void UpdateRU(ResourcesUsedReferenceObject resourceUsed)
        {
            UsedResourceUpdateHelper.UpdateRU(resourceUsed);
            _collisionManager.TryUpdateCollisions();
        }

        /// <summary>
        /// Returns true only when the relation storage maps the RU to the given resource's id and
        /// the projects service maps it to the given project. A null resource, or a missing
        /// resource or project for the RU, gives false.
        /// </summary>
        internal bool CheckRUComponents(ResourcesUsedReferenceObject resourceUsed, ReferenceObject resource, ReferenceObject project)
        {
            if(resource == null)
                return false;

            var staleResourceId = resource.SystemFields.Id;
            // An RU with no relation entry fails here, before any project lookup.
            if(!_resourceUsedResourceRelationStorage.TryGetResourceIdByRu(resourceUsed, out var ruResourceId))
                return false;

            if(ruResourceId != staleResourceId)
                return false;

            var ruProject = _projectsService.GetProjectByRu(resourceUsed);
            if(ruProject == null)
                return false;

            if(project != ruProject)
                return false;

            return true;
        }

        /// <summary>
        /// Keeps only the RUs whose related resource id equals this resource's id exactly, so RUs
        /// of child resources are dropped. A null list or null resource gives a new empty list.
        /// </summary>
        public List<ResourcesUsedReferenceObject> FiltrateRUByResource(List<ResourcesUsedReferenceObject> resourcesUsed, ProjectResourcesReferenceObject resource)
        {
            if(resourcesUsed == null || resource == null)
                return new List<ResourcesUsedReferenceObject>();

            var id = resource.SystemFields.Id;
            return resourcesUsed.Where(ru =>
                    _resourceUsedResourceRelationStorage.TryGetResourceIdByRu(ru, out var realResId) && 
                    realResId == id)
                .ToList();
        }

        /// <summary>
        /// For each project element it first corrects resource usage for every distinct non-group
        /// resource. Then it either reorders RUs and recalculates the end date, when the project
        /// computes time by resources, or copies the element's dates onto its group RUs.
        /// </summary>
        public void AdjustResourceUsageIntervalToProject(ProjectElement[] projectElements)
        {
            foreach (var projectElement in projectElements)
            {
                var resourceUsedList = GetRUbyProject(projectElement);

                // The Guid Distinct means a resource used by several RUs is corrected once. A null
                // ask is passed to CorrectResourceUsingInProject.
                foreach (var resource in resourceUsedList.Where(x => !x.Class.IsGroupUsedResourcesUsedReference).Select(GetResourceByRU).SkipNulls().Distinct(x => x.SystemFields.Guid).ToArray())
                    _collisionManager.CorrectResourceUsingInProject(resource.SystemFields.Id, projectElement.SystemFields.Id, null);

                if (projectElement.Project != null && projectElement.Project.CalcTimeByResources)
                {
                    // The RU list is fetched again after the corrections above instead of reusing
                    // resourceUsedList. The reorder is forced.
                    var rusForProject = GetRUbyProject(projectElement);
                    CorrectResourceUsagesOrder(rusForProject, true);
                    projectElement.RecalcEndDate();
                }
                else
                {
                    // Group RUs are taken from the list read before the corrections.
                    var groupRu = resourceUsedList.OfType<GroupUsedResourcesUsedReferenceObject>().ToArray();

                    void SaveAction(ReferenceObjectSaveSet saveSet)
                    {
                        groupRu.ForEach(x => x.Modify(y => y.SetDatesFromProjectElement(projectElement), saveSet));
                    }

                    // All group RU modifications of this element go into one save set through
                    // RunWithSaveSet.
                    ReferenceObjectSaveSetExtensions.RunWithSaveSet(SaveAction);
                }
            }
        }

        /// <summary>
        /// Setting a filter here only stores it in the relation storage; nothing is refiltered
        /// until AcceptFilters runs.
        /// </summary>
        public HashSet<int> ResourcesFilter
        {
            get => _resourceUsedResourceRelationStorage.ResourcesFilter;
            set => _resourceUsedResourceRelationStorage.ResourcesFilter = value;
        }

        public HashSet<int> GroupUsedFilter 
        {
            get => _resourceUsedResourceRelationStorage.GroupUsedFilter;
            set => _resourceUsedResourceRelationStorage.GroupUsedFilter = value;
        }

        /// <summary>
        /// Reports the relation storage's own view of whether the resource filter applies.
        /// </summary>
        public bool IsResourcesFilterActive => _resourceUsedResourceRelationStorage.IsResourcesFilterActive;

        #endregion

        #region Loading.Resources

        // ReSharper disable once MemberCanBePrivate.Global
        public bool ContainsResource(ProjectResourcesReferenceObject resource) => _resourcesStorage.ContainsResource(resource);

        public ProjectResourcesReferenceObject GetResourceById(int id) => _resourcesStorage.GetResourceById(id);

        /// <summary>
        /// Obsolete overload that returns null for any argument.
        /// </summary>
        [Obsolete("Use GetResourcesInUsing()")]
        public List<ProjectResourcesReferenceObject> GetResourcesInUsing(bool filtered) => null;
        public List<ProjectResourcesReferenceObject> GetResourcesInUsing() => _resourceUsedResourceRelationStorage.GetResourcesInUsing();
        internal List<ProjectResourcesReferenceObject> GetRootResources() => _usedResourceService.GetRootResources();
        public ProjectResourcesReferenceObject GetResourceByRU(ResourcesUsedReferenceObject resourceUsed) 
        {
            if(resourceUsed == null)
                return null;
            return _resourceUsedResourceRelationStorage.GetResourceByRU(resourceUsed);
        }

        public int GetResourceIdByRU(ResourcesUsedReferenceObject resourceUsed) => _resourceUsedResourceRelationStorage.GetResourceIdByRU(resourceUsed);

        public List<ProjectResourcesReferenceObject> GetResourcesByRU(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed) =>
            _resourceUsedResourceRelationStorage.GetResourcesByRU(resourcesUsed);

        public List<ResourcesUsedReferenceObject> GetRUforResourceOnly(ProjectResourcesReferenceObject resource) => 
            _resourceUsedResourceRelationStorage.GetRUforResourceOnly(resource);
        
        /// <summary>
        /// Both the group and the RU collection are passed through the reference cache before the
        /// service call.
        /// </summary>
        public List<ResourcesUsedReferenceObject> GetRUWithChildrenForResource(ProjectResourcesReferenceObject group, ICollection<ResourcesUsedReferenceObject> resourcesUsed)
        {
            return _usedResourceService.GetRUWithChildrenForResource(_sharedState.ReferenceCache.Append(group), _sharedState.ReferenceCache.Append(resourcesUsed));
        }

        public HashSet<ProjectResourcesReferenceObject> GetResourcesNotInGroups(HashSet<ProjectResourcesReferenceObject> groups) => 
            _usedResourceService.GetResourcesNotInGroups(groups);

        /// <summary>
        /// Drops null entries, then keeps only the roots of the remaining resources.
        /// </summary>
        public List<ProjectResourcesReferenceObject> GetNextStepResourceChildren(List<ProjectResourcesReferenceObject> childResources) => 
            RootsHelper.GetRoots(childResources.SkipNulls());

        /// <summary>
        /// Collects all descendants of the resource that are in use by this manager, then returns
        /// only the topmost of those.
        /// </summary>
        internal List<ProjectResourcesReferenceObject> GetNextStepResourceChildren(ProjectResourcesReferenceObject resource)
        {
            var inUsing = new HashSet<int>(GetResourcesInUsing().Select(r => r.SystemFields.Id));

            return RootsHelper.GetRoots(
                _sharedState.ReferenceCache.Append(resource)
                    .Children.RecursiveLoad()
                    .OfType<ProjectResourcesReferenceObject>()
                    .Where(c => inUsing.Contains(c.SystemFields.Id))
                    .Distinct());
        }

        /// <summary>
        /// Checks recursive descendants only, so a resource is never its own child. Null arguments
        /// or a parent without children give false.
        /// </summary>
        public bool IsChild(ProjectResourcesReferenceObject parent, ProjectResourcesReferenceObject child)
        {
            if(parent == null || child == null || !parent.HasChildren)
                return false;

            return parent.Children.RecursiveLoad().Contains(child);
        }


        /// <summary>
        /// Resolves the RU's resource through the relation storage, then uses the resource
        /// overload. A null result there gives false.
        /// </summary>
        public bool IsChild(ProjectResourcesReferenceObject parent, ResourcesUsedReferenceObject child)
        {
            var childResource = _resourceUsedResourceRelationStorage.GetResourceByRU(child);
            return IsChild(parent, childResource);
        }

        #region Группы используемых ресурсов

        public HashSet<ProjectResourcesReferenceObject> GetResourcesGroupUsed() => _groupsService.GetResourcesGroupUsed();

        public ProjectResourcesReferenceObject GetGroupByRUWithoutSearchResourceParent(ResourcesUsedReferenceObject resourceUsed)
        {
            return _groupsService.GetGroupByRUWithoutSearchResourceParent(resourceUsed);
        }

        public ProjectResourcesReferenceObject GetGroupByRU(ResourcesUsedReferenceObject resourceUsed) => 
            _groupsService.GetGroupByRU(resourceUsed);

        /// <summary>
        /// Internal forwarder to the groups service, keyed by the given parent resource.
        /// </summary>
        internal ReadOnlyCollection<ResourcesUsedReferenceObject> GetRUFilteredByResourceParentContext(ProjectResourcesReferenceObject resourceParent) => 
            _groupsService.GetRuFilteredByResourceParentContext(resourceParent);

        /// <summary>
        /// Forwards to the groups service's SetGroup, which changes which group the RU belongs to.
        /// </summary>
        internal void ChangeRUGroup(ResourcesUsedReferenceObject resourceUsed, ReferenceObject newGroup) => 
            _groupsService.SetGroup(resourceUsed, newGroup);

        internal bool IsOutOfGroupTimeInclude(ProjectResourcesReferenceObject resource, ProjectResourcesReferenceObject parent, 
            DateTime start, DateTime end, bool checkChildren = false) => 
            _groupsService.IsOutOfGroupTimeInclude(resource, parent, start, end, checkChildren);


        #endregion

        #endregion

        #region Loading.Project

        public Reference ProjectReference => _sharedState.ReferenceCache.Get(ProjectManagementReference.ReferenceId, true);

        public List<ReferenceObject> ProjectsUsed => _projectsService.ProjectsUsed;
        public HashSet<int> ProjectsFilter 
        {
            get => _projectsService.ProjectsFilter;
            set => _projectsService.ProjectsFilter = value;
        }

        public bool IsProjectFilterActive => _projectsService.IsProjectFilterActive;
        internal List<ReferenceObject> ProjectsMatchingFilter => _projectsService.ProjectsMatchingFilter;

        /// <summary>
        /// The project overloads append their arguments to the reference cache before querying, so
        /// the service works on cached instances.
        /// </summary>
        public List<ResourcesUsedReferenceObject> GetRUbyProject(ProjectElement project) => 
            _projectsService.GetRUbyProject(_sharedState.ReferenceCache.Append(project));
        public List<ResourcesUsedReferenceObject> GetRUbyProjectWithChildren(ProjectElement project) => 
            _projectsService.GetRUbyProjectWithChildren(_sharedState.ReferenceCache.Append(project));

        public List<ResourcesUsedReferenceObject> GetRUbyProjectWithChildren(ProjectElement project, List<ResourcesUsedReferenceObject> resourcesUsed) => 
            _projectsService.GetRUbyProjectWithChildren(_sharedState.ReferenceCache.Append(project), _sharedState.ReferenceCache.Append(resourcesUsed).TakeList());

        public List<ResourcesUsedReferenceObject> GetRUbyProjectWithChildren(ReferenceObject project) => 
            _projectsService.GetRUbyProjectWithChildren(_sharedState.ReferenceCache.Append(project));

        /// <summary>
        /// Unlike GetProjectIdByRU, this passes the RU to the service without appending it to the
        /// cache first.
        /// </summary>
        public ReferenceObject GetProjectByRU(ResourcesUsedReferenceObject resourceUsed) => 
            _projectsService.GetProjectByRu(resourceUsed);

        public int GetProjectIdByRU(ResourcesUsedReferenceObject resourceUsed) =>
            _projectsService.GetProjectIdByRu(_sharedState.ReferenceCache.Append(resourceUsed));

        internal List<ReferenceObject> GetRootProjectsUsed() => _projectsService.GetRootProjectsUsed();

        internal List<ReferenceObject> GetRootProjects() => _projectsService.GetRootProjects();

        public bool ContainsProject(ProjectElement project) => _projectsService.ContainsProject(project);

        /// <summary>
        /// Same recursive-descendant test as the resource overload, but for project elements.
        /// </summary>
        public bool IsChild(ProjectElement parent, ProjectElement child)
        {
            if (parent == null || child == null || !parent.HasChildren)
                return false;

            return parent.Children.RecursiveLoad().Contains(child);
        }

        #endregion
        
        #region Временные расчеты

        /// <summary>
        /// Maps the entity to a system planning category chosen by entity.IsActual(), then calls
        /// the category overload.
        /// </summary>
        [Obsolete("Use GetValue(.., PlanningCategory category, ...)")]
        public double GetValue(ProjectResourcesReferenceObject resource, ReferenceObject project, DateTime start, DateTime end, ChartResourceEntity entity,
            CancellationToken ct, bool withResourceChildren = true, bool withProjectChildren = true)
        {
            var category = PlanningCategoriesHelper.GetSystemCategory(entity.IsActual(), Connection, Storage);
            return GetValue(resource, project, start, end, category, ct, withResourceChildren, withProjectChildren);
        }
        public double GetValue(ProjectResourcesReferenceObject resource, ReferenceObject project, DateTime start, DateTime end, PlanningCategory category,
            CancellationToken ct, bool withResourceChildren = true, bool withProjectChildren = true)
        {
            return _resourceUsageCalculator.GetValue(resource, project, start, end, category, ct, withResourceChildren, withProjectChildren);
        }

        internal double GetValueInBaseUnit(ExpendableResourcesUsedReferenceObject expRU, double value) => 
            _resourceUsageCalculator.GetValueInBaseUnit(expRU, value);
        
        internal double GetValueInBaseUnit(ExpendableResourcesUsedReferenceObject expRU) => _resourceUsageCalculator.GetValueInBaseUnit(expRU);

        internal double GetValueForInterval(NonExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct) => 
            _resourceUsageCalculator.GetValueForInterval(resourceUsed, start, end, ct);


        internal double GetValueForInterval(ResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct) => _resourceUsageCalculator.GetValueForInterval(resourceUsed, start, end, ct);

        internal double GetValueForIntervalFromUtilisation(NonExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct) => _resourceUsageCalculator.GetValueForIntervalFromUtilisation(resourceUsed, start, end, ct);

        
        /// <summary>
        /// Forwarder to the calculator method of the same name.
        /// </summary>
        public double CalcWorkTimeWithCheckingChanges(NonExpendableResourcesUsedReferenceObject resourceUsed, DateTime start, DateTime end, CancellationToken ct)
        {
            return _resourceUsageCalculator.CalcWorkTimeWithCheckingChanges(resourceUsed, start, end, ct);
        }

        /// <summary>
        /// innerResourceGuid defaults to null and is passed to the calculator unchanged.
        /// </summary>
        public double GetValueForInterval(IEnumerable<ResourcesUsedReferenceObject> resourcesUsed, DateTime start, DateTime end, CancellationToken ct, Guid? innerResourceGuid = null)
        {
            return _resourceUsageCalculator.GetValueForInterval(resourcesUsed, start, end, ct, innerResourceGuid);
        }

        public double CalcWorkTime(ProjectResourcesReferenceObject resource, ProjectResourcesReferenceObject parent, DateTime start, DateTime end, CancellationToken ct,
            IWorkTimeChangeCollection changeCollection = null)
        {
            return _resourceUsageCalculator.CalcWorkTime(resource, parent, start, end, ct, changeCollection);
        }

        public DateTime CalcEndDateByResourceUsage(ITask pe, DateTime start, double usageMultiplier)
        {
            return _resourceUsageCalculator.CalcEndDateByResourceUsage(pe, start, usageMultiplier);
        }

        public DateTime CalcStartDateByResourceUsage(ITask pe, DateTime end, double usageMultiplier)
        {
            return _resourceUsageCalculator.CalcStartDateByResourceUsage(pe, end, usageMultiplier);
        }

        /// <summary>
        /// Always uses a usage multiplier of 1. calcEnd chooses between the end date and the start
        /// date.
        /// </summary>
        public DateTime CalcDatesByOrderedResourceUsage(List<ResourcesUsedReferenceObject> resourcesUsed, DateTime time, bool calcEnd)
        {
            const double usageMultiplier = 1;
            return _resourceUsageCalculator.CalcDatesByOrderedResourceUsage(resourcesUsed, time, usageMultiplier, calcEnd);
        }

        #endregion

        #region Calendars

        public WorkTimeManager GetWMByResource(ProjectResourcesReferenceObject resource) => 
            _workTimeManagementService.GetWmByResource(resource);


        public WorkTimeManager GetWMByRU(NonExpendableResourcesUsedReferenceObject resourceUsed) => 
            _workTimeManagementService.GetWmbyRu(resourceUsed);

        internal WorkTimeManager GetWMByRU(ExpendableResourcesUsedReferenceObject resourceUsed) =>
            _workTimeManagementService.GetWmbyRu(resourceUsed);

        public WorkTimeManager GetWMByRU(ResourcesUsedReferenceObject resourceUsed) =>
            _workTimeManagementService.GetWmbyRu(resourceUsed);

        internal WorkTimeManager GetWMByProject(ReferenceObject project) => 
            _workTimeManagementService.GetWmByProject(project);
        
        internal CalendarReferenceObject GetCalendarForResource(ProjectResourcesReferenceObject resource) => 
            _workTimeManagementService.GetCalendarForResource(resource);

        internal List<WorkTimeReferenceObject> GetCalendarChangesForResource(ProjectResourcesReferenceObject resource) => _workTimeManagementService.GetCalendarChangesForResource(resource);

        #endregion

        #region Collisions

        /// <summary>
        /// Exposes the collision manager created during CreateAndInitServices; null before that.
        /// </summary>
        public CollisionsManager CollisionManager => _collisionManager;

        internal bool HasCollisions(List<ResourcesUsedReferenceObject> resourcesUsed) => _collisionManager.ContainsRU(resourcesUsed);
        public List<ResourcesCollectionCollision> GetCollisions(ProjectElement project) => _collisionManager.GetCollisions(project);
        public List<ResourcesCollectionCollision> GetCollisions(ProjectElement project, ProjectResourcesReferenceObject resource) => 
            _collisionManager.GetCollisions(project, resource);

        public List<ResourcesCollectionCollision> GetCollisionsById(int projectId, int resourceId) => _collisionManager.GetCollisionsById(projectId, resourceId);
        public List<ResourcesCollectionCollision> GetCollisionsByGuid(int projectId, Guid resourceGuid) => _collisionManager.GetCollisionsByGuid(projectId, resourceGuid);

        public List<ResourcesCollectionCollision> GetCollisions(List<ResourcesUsedReferenceObject> resourcesUsed) => _collisionManager.GetCollisions(resourcesUsed);

        public List<ResourcesCollectionCollision> GetCollisions(ResourcesUsedReferenceObject resourceUsed) => _collisionManager.GetCollisions(resourceUsed);

        public void UpdateCollisions(Action doAfterUpdate = null)
        {
            _collisionManager.TryUpdateCollisions(doAfterUpdate);
        }

        public delegate void OnCollissionsEvaluatedEventHandler();
        public event OnCollissionsEvaluatedEventHandler OnCollissionsEvaluated;
        /// <summary>
        /// Reflects this manager's own collision manager. InitServices of a child reads it on the
        /// parent.
        /// </summary>
        public bool CollisionsEvaluated => _collisionManager.CollisionsEvaluated;

        /// <summary>
        /// Lock and unlock are passed straight through. forceUpdate is handed to the collision
        /// manager on unlock.
        /// </summary>
        public void LockCollisionsUpdate()
        {
            _collisionManager.LockCollisionsUpdate();
        }

        public void UnlockCollisionsUpdate(bool forceUpdate = false)
        {
            _collisionManager.UnlockCollisionsUpdate(forceUpdate);
        }

        internal void StopCollisions()
        {
            _collisionManager.StopCollisions();
        }

        /// <summary>
        /// Entry for this manager's own collision results, with neither flag set.
        /// </summary>
        private void _collisionManager_OnCollissionsEvaluated() => 
            ProcessCollissionsEvaluated(false, false);

        /// <summary>
        /// Own results make every manager reached by flattening the parent chain raise
        /// OnCollissionsEvaluated, and make every descendant recompute its collisions. fromChildren
        /// only raises the event; fromParent only recomputes.
        /// </summary>
        private void ProcessCollissionsEvaluated(bool fromParent, bool fromChildren)
        {
            // Setting both flags at once is rejected with a plain Exception.
            if(fromChildren && fromParent) throw new Exception();
            if(fromChildren) // Вызвано с дочернего менеджера
            {
                RaiseOnCollissionsEvaluated();
            }
            else if(fromParent) //С родительского
            {
                UpdateCollisions();
            }
            else //Стандартная ситуация
            {
                // ToArray takes a snapshot before the ForEach runs.
                this.Flatten(x => x._parentResourceManager).ToArray().ForEach(x => x.ProcessCollissionsEvaluated(false, true));
                
                _childrenResourcesManagers.FlattenMany(x => x._childrenResourcesManagers).ToArray()
                    .ForEach(x => x.ProcessCollissionsEvaluated(true, false));
            }
        }

        private void RaiseOnCollissionsEvaluated()
        {
            OnCollissionsEvaluated?.Invoke();
        }

        #endregion
        #region Loading Events
        
        public delegate void ResourcesLoadedEventHandler(object sender, ResourcesLoadEventArgs e);

        /// <summary>
        /// Subscriptions are stored on the event manager, which exists only after
        /// CreateAndInitServices. Subscribing earlier dereferences a null field.
        /// </summary>
        public event ResourcesLoadedEventHandler OnResourcesLoadedEvent
        {
            add => _resourcesLoadedEventManager.ResourcesLoadedEvent += value;
            remove => _resourcesLoadedEventManager.ResourcesLoadedEvent -= value;
        }

        public delegate void ResourcesStartLoadWMEventHandler();

        /// <summary>
        /// Forwards to the work-time managers loader, which is likewise created during
        /// initialization.
        /// </summary>
        public event ResourcesStartLoadWMEventHandler OnStartLoadWMEvent
        {
            add => _workTimeManagersLoader.OnStartLoadWmEvent += value;
            remove => _workTimeManagersLoader.OnStartLoadWmEvent -= value;
        }

        #endregion

        /// <summary>
        /// Returns the highest Priority among the ProjectElement projects of the given RUs. For
        /// projects with priorities 3 and 5 it returns 5. A null or empty list, or RUs with no
        /// ProjectElement project, give 0.
        /// </summary>
        internal int GetPriorityByRU(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            if(resourcesUsed == null || !resourcesUsed.Any()) return 0;
            var projects = resourcesUsed.Select(_projectsService.GetProjectByRu).OfType<ProjectElement>().ToList();
            return !projects.Any() ? 0 : projects.Select(p => p.Priority.Value).Max();
        }

        #region Интеграция с представлением

        /// <summary>
        /// Builds a view object from the resource's RUs, including RUs of its children, taken from
        /// all RUs in the storage. It uses the resource's text as the name and the icon chosen by
        /// GetIconForResource.
        /// </summary>
        public ResourceObject GetResourceObject(ProjectResourcesReferenceObject resource)
        {
            GetIconForResource(resource, out var icon, out var iconKey);
            return new ResourceObject(this, _usedResourceService.GetRUWithChildrenForResource(resource, _usedResourcesStorage.ResourcesUsed), null,
                resource, null)
            {
                Name = resource.ToString(),
                Icon = icon,
                IconKey = iconKey
            };
        }

        internal ResourceObject GetResourceObject(ResourceContext context)
        {
            var rus = _usedResourceService.GetRUWithChildrenForResource(context, _usedResourcesStorage.ResourcesUsed);
            // For non-expendable resources the RUs are split by GroupUsed. A group context keeps
            // only those with a non-empty GroupUsed Guid, and any other context keeps only those
            // with Guid.Empty. RUs that are not non-expendable are dropped in both cases.
            if(context.Resource.Class.IsNonExpendableResourcesReference)
                rus = context.IsGroupUsedRu
                    ? rus.Where(x => x is NonExpendableResourcesUsedReferenceObject o && o.GroupUsed.GetGuid() != Guid.Empty)
                        .ToList()
                    : rus.Where(x => x is NonExpendableResourcesUsedReferenceObject o && o.GroupUsed.GetGuid() == Guid.Empty)
                        .ToList();

            GetIconForResource(context.Resource, out var icon, out var iconKey);
            return new ResourceObject(this, rus, null, context.Resource, null)
            {
                Name = context.Resource.ToString(),
                Icon = icon,
                IconKey = iconKey
            };
        }

        /// <summary>
        /// Obsolete; always returns a new empty list whatever the arguments.
        /// </summary>
        [Obsolete("Use IResourceObjectsProvider.GetRootObjects(...)")]
        public List<ResourceObject> GetRootResourceObjects(ICollection<ResourcesUsedReferenceObject> resourcesUsed, ProjectElement project,
            IResourceObjectsProvider viewMode, Guid skipCheckRuGuid, CancellationToken cancellationToken)
        {
            return new List<ResourceObject>();
        }

        #endregion
        /// <summary>
        /// These four internal members forward used-resource corrections straight to the collision
        /// manager.
        /// </summary>
        internal void CorrectResourceUsingInProject(int resourceId, int projectId, Func<bool> ask)
        {
            _collisionManager.CorrectResourceUsingInProject(resourceId, projectId, ask);
        }

        internal void DeclarifyResourceUsing(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            _collisionManager.DeclarifyResourceUsing(resourcesUsed);
        }

        internal void DeclarifyResourceUsingWithSpliting(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            _collisionManager.DeclarifyResourceUsingWithSpliting(resourcesUsed);
        }

        internal void TrimResourceUsedByGroupTimeInclude(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            _collisionManager.TrimResourceUsedByGroupTimeInclude(resourcesUsed);
        }

        /// <summary>
        /// Public wrapper that ignores whether TrySetFilter changed anything.
        /// </summary>
        public void SetFilter(DateTime start, DateTime end, List<Guid> planningSpaces)
        {
            TrySetFilter(start, end, planningSpaces);
        }

        /// <summary>
        /// The last date range and planning spaces that TrySetFilter applied, compared on the next
        /// call to avoid rebuilding an identical filter.
        /// </summary>
        private DateTime? _filterStart;
        private DateTime? _filterEnd;
        private List<Guid> _filterPlanningSpaces;

        /// <summary>
        /// Returns false and changes nothing when the range and planning spaces match the previous
        /// call. Otherwise it stores the new values, builds a date-overlap filter for the loader
        /// and returns true.
        /// </summary>
        public bool TrySetFilter(DateTime start, DateTime end, List<Guid> planningSpaces)
        {
            // The nested ifs have no braces. The final else belongs to the planningSpaces check,
            // so both null with the same range returns false, while exactly one null falls through
            // to a rebuild.
            if(_filterStart.HasValue && _filterEnd.HasValue && _filterStart.Value == start && _filterEnd.Value == end)
                if((_filterPlanningSpaces == null && planningSpaces == null) || (_filterPlanningSpaces != null && planningSpaces != null))
                    if(planningSpaces != null)
                    {
                        // The spaces are compared as sets. For example, a previous {A, B} and a
                        // new {B, A, A} leave both differences empty, so the call returns false.
                        var newIds = planningSpaces.Except(_filterPlanningSpaces).ToArray();
                        var existIds = _filterPlanningSpaces.Except(planningSpaces).ToArray();

                        if(newIds.Length == 0 && existIds.Length == 0)
                            return false;
                    }
                    else
                        return false;

            _filterStart = start;
            _filterEnd = end;
            // A copy is stored, so later changes to the caller's list do not affect the next
            // comparison. An empty list is stored as empty, not null, so a later call with null
            // still rebuilds.
            _filterPlanningSpaces = planningSpaces?.ToList();

            var description = _sharedState.Connection.ReferenceCatalog.Find(ResourcesUsedReference.ReferenceId).Description;

            var filter = new Filter(description);
            // Keeps RUs whose EndDate is after start and whose StartDate is before end. An RU
            // ending exactly at start is excluded, as is one starting exactly at end.
            filter.Terms.AddTerm(description[ResourcesUsedReferenceObject.FieldKeys.EndDate], ComparisonOperator.GreaterThan, start);
            filter.Terms.AddTerm(description[ResourcesUsedReferenceObject.FieldKeys.StartDate], ComparisonOperator.LessThan, end).LogicalOperator = LogicalOperator.And;

            // An empty planning-space list adds no term, so it filters the same way as null.
            if(planningSpaces != null && planningSpaces.Count > 0)
                filter.Terms.AddTerm(description[ResourcesUsedReferenceObject.FieldKeys.PlanningSpace], ComparisonOperator.IsOneOf, planningSpaces).LogicalOperator = LogicalOperator.And;

            SetFilter(filter);
            return true;
        }

        /// <summary>
        /// Filtering is done by the loader. ResetFilter passes null to remove any loader filter.
        /// </summary>
        private void SetFilter(Filter loadFilter) => _resourcesManagerLoader.SetFilter(loadFilter);
		
        public void ResetFilter() => SetFilter(null);

        /// <summary>
        /// Restricts loading to project objects whose Parent is the start project. It needs a
        /// project-based manager, because _state.StartProject is dereferenced.
        /// </summary>
        public void SetOnlyRootProjectFilter()
        {
            var description = _sharedState.Connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId).Description;

            var filter = new Filter(description);
            filter.Terms.AddTerm(description.SystemParameters.Find(SystemParameterType.Parent), ComparisonOperator.Equal, _state.StartProject.SystemFields.Guid);

            SetFilter(filter);
        }
        
        /// <summary>
        /// The icon comes from the resource's master object class if there is one, otherwise from
        /// the resource's class. A null resource with no master falls back to the resources
        /// reference icon. The key is the chosen class Guid, or the reference's parameter group
        /// Guid, as a string.
        /// </summary>
        public void GetIconForResource(ProjectResourcesReferenceObject resource, out IconImage icon, out string iconKey)
        {
            var master = _masterObjectsService.GetMasterObjectByResource(resource);
            if(master != null)
            {
                icon = master.Class.Icon;
                iconKey = master.Class.Guid.ToString();
            }
            else if(resource != null)
            {
                icon = resource.Class.Icon;
                iconKey = resource.Class.Guid.ToString();
            }
            else
            {
                icon = ResourcesReference.Icon;
                iconKey = ResourcesReference.ParameterGroup.Guid.ToString();
            }
        }

        public void AcceptFilters() => AcceptFilters(false);

        /// <summary>
        /// A non-root, unless called with fromRoot, copies its three filters to the root and lets
        /// the root apply them. The root applies the filters to itself, then copies them to every
        /// included manager and applies them there with fromRoot true, which stops further
        /// recursion.
        /// </summary>
        public void AcceptFilters(bool fromRoot)
        {
            var rootManager = GetRootManager();
            if(!ReferenceEquals(rootManager, this) && !fromRoot)
            {
                rootManager._resourceUsedResourceRelationStorage.ResourcesFilter = _resourceUsedResourceRelationStorage.ResourcesFilter;
                rootManager._resourceUsedResourceRelationStorage.GroupUsedFilter = _resourceUsedResourceRelationStorage.GroupUsedFilter;
                rootManager._projectsService.ProjectsFilter = _projectsService.ProjectsFilter;
                
                rootManager.AcceptFilters();
                return;
            }

            _resourceUsedResourceRelationStorage.AcceptFilters();
            // The project filter is applied to the used-resource storage only when set. The second
            // argument is true only when no resource filter is set.
            if(_projectsService.ProjectsFilter != null)
            {
                var filteredRUIds = _projectsService.GetRuIdsFilteredByProjectFilter();
                _usedResourcesStorage.AcceptFilter(filteredRUIds, _resourceUsedResourceRelationStorage.ResourcesFilter == null);
            }

            if(fromRoot)
                return;

            foreach(var resMan in GetIncludedResourceManagers())
            {
                resMan._resourceUsedResourceRelationStorage.ResourcesFilter = _resourceUsedResourceRelationStorage.ResourcesFilter;
                resMan._resourceUsedResourceRelationStorage.GroupUsedFilter = _resourceUsedResourceRelationStorage.GroupUsedFilter;
                resMan._projectsService.ProjectsFilter = _projectsService.ProjectsFilter;
                
                resMan.AcceptFilters(true);
            }
        }

        /// <summary>
        /// Clears the three filters and the used-resource storage filter on this manager only.
        /// </summary>
        private void ClearRMFilters()
        {
            ResourcesFilter = null;
            GroupUsedFilter = null;
            ProjectsFilter = null;

            _usedResourcesStorage.ClearFilter();
        }

        /// <summary>
        /// Clears the root and all of its included managers, whichever manager calls.
        /// </summary>
        public void ClearFilters()
        {
            var rootManager = GetRootManager();
            rootManager.ClearRMFilters();
            foreach(var manager in rootManager.GetIncludedResourceManagers())
                manager.ClearRMFilters();
        }

        /// <summary>
        /// Finds descendants at any depth among the managers the factory holds for this Storage. It
        /// builds a parent-to-children map, flattens from this manager by reference identity and
        /// excludes this manager itself.
        /// </summary>
        private ResourcesManager[] GetIncludedResourceManagers()
        {
            var managerArray = ResourcesManagerFactory.GetAllManagers(Storage);
            var parentToChildrenMap = managerArray
                .Where(x => x._parentResourceManager != null)
                .GroupBy(x => x._parentResourceManager)
                .ToDictionary(x => x.Key, x => x.ToArray());
            var includedResourceManagers = this
                .FlattenManyUnique(
                    x => parentToChildrenMap.GetDictValueOrDefault(x) ?? Array.Empty<ResourcesManager>(), 
                    x => x)
                .Except(this)
                .ToArray();
            return includedResourceManagers;
        }

        /// <summary>
        /// Loads synchronously first, so the reorder runs on loaded data. A usage multiplier of 1
        /// is passed, and the forceCorrectOrder flag is handed through.
        /// </summary>
        public void CorrectResourceUsagesOrder(List<ResourcesUsedReferenceObject> resourceUsages, bool forceCorrectOrder = false)
        {
            MakeLoaded(false);
            _resourceUsageCalculator.CorrectResourceUsagesOrder(resourceUsages, 1, forceCorrectOrder);
        }

        /// <summary>
        /// Forwards straight to the calculator with no prior load.
        /// </summary>
        public void CorrectResourceUsagesIndexes(List<ResourcesUsedReferenceObject> resourceUsages)
        {
            _resourceUsageCalculator.CorrectResourceUsagesIndexes(resourceUsages);
        }
    }
}

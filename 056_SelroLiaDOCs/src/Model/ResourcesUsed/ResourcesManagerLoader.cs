/*
 * Loads the resource-usage data for one start project or a list of start resources into injected
 * storages and services, then loads work-time managers and refreshes collisions. MakeLoaded
 * decides whether to do nothing, wait, reload or start, and Load builds the task under the state
 * lock. The load goes through LoadResources, which builds the load settings, fills a RelationTree
 * and passes it to FillMaps. FillMaps adds resources used, resources, projects, groups, master
 * objects and units in that order. _loadTask, _isResourcesTreeLoad and _loadFilter are shared
 * across these calls, and Clear empties every storage so the data can be loaded again.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Interfaces;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using Texts = SelroLia.DOCs.Resources.ProjectManagement.Texts;
using ReferenceCache = SelroLia.DOCs.Utils.ReferenceCache;
using Task = System.Threading.Tasks.Task;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Keeps no loaded data itself; everything read from the tree goes into the injected storages
	/// and services, and the loading-state properties are derived only from _loadTask and the
	/// helper's LoadingCt.
	/// </summary>
	internal sealed class ResourcesManagerLoader
	{
		/// <summary>
		/// Supplies the lock that Load holds, the start project or start resources, and the visible
		/// areas that Clear empties.
		/// </summary>
		private readonly ResourceManagerState _state;
		private readonly WorkTimeManagersLoader _workTimeManagersLoader;
		private readonly WorkTimeManagementService _workTimeManagementService;
		private readonly WorkTimeManagerCacheService _workTimeManagerCacheService;
		private readonly HierarchyLinkIntervalService _hierarchyLinkIntervalService;
		private readonly GroupsService _groupsService;
		private readonly ProjectsService _projectsService;
		private readonly CollisionsManager _collisionManager;
		private readonly ResourcesStorage _resourcesStorage;
		private readonly UsedResourcesStorage _usedResourcesStorage;
		private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;
		private readonly LoadingCancellationHelper _loadingCancellationHelper;
		private readonly MasterObjectsService _masterObjectsService;
		/// <summary>
		/// Used to look up the resources reference and passed into every LoadSettings before it is
		/// filled.
		/// </summary>
		private readonly ReferencesStorage _sharedStateReferenceCache;

		/// <summary>
		/// Null when no load was started or after Clear. In async mode it holds the continuation
		/// that runs after LoadResources, so it completes only after work-time managers and
		/// collisions are done.
		/// </summary>
		private Task _loadTask;
		/// <summary>
		/// Set to true once the project or resource branch of LoadResources returns without
		/// throwing, including an early return on a cancelled token. This lets WaitLoad with
		/// waitAll false stop waiting before work-time managers load.
		/// </summary>
		private bool _isResourcesTreeLoad;

		/// <summary>
		/// Read at load time both to pick root objects and to put a filter on matching relation
		/// settings, so it must be set before Load to have any effect.
		/// </summary>
		private Filter _loadFilter;

		public ResourcesManagerLoader(
			ResourceManagerState state,
			WorkTimeManagersLoader workTimeManagersLoader,
			WorkTimeManagementService workTimeManagementService,
			HierarchyLinkIntervalService hierarchyLinkIntervalService,
			GroupsService groupsService,
			ProjectsService projectsService,
			CollisionsManager collisionManager,
			ResourcesStorage resourcesStorage,
			UsedResourcesStorage usedResourcesStorage,
			ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage,
			LoadingCancellationHelper loadingCancellationHelper,
			MasterObjectsService masterObjectsService,
			ReferencesStorage sharedStateReferenceCache,
			WorkTimeManagerCacheService workTimeManagerCacheService
		)
		{
			_state = state;
			_workTimeManagersLoader = workTimeManagersLoader;
			_workTimeManagementService = workTimeManagementService;
			_hierarchyLinkIntervalService = hierarchyLinkIntervalService;
			_workTimeManagerCacheService = workTimeManagerCacheService;
			_groupsService = groupsService;
			_projectsService = projectsService;
			_collisionManager = collisionManager;
			_resourcesStorage = resourcesStorage;
			_usedResourcesStorage = usedResourcesStorage;
			_resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
			_loadingCancellationHelper = loadingCancellationHelper;
			_masterObjectsService = masterObjectsService;
			_sharedStateReferenceCache = sharedStateReferenceCache;
		}

		#region Loading State

		public bool IsLoading => _loadTask is { IsCompleted: false } && !IsCancelled;

		/// <summary>
		/// A cancelled task also counts as completed, so IsCancelled is needed here to keep a
		/// cancelled load from counting as loaded.
		/// </summary>
		public bool IsLoaded => _loadTask is { IsCompleted: true, IsFaulted: false } && !IsCancelled;

		public bool IsFaulted => _loadTask is { IsFaulted: true };

		/// <summary>
		/// True only while a task exists that has neither succeeded, faulted nor been cancelled,
		/// which means a load is still in progress.
		/// </summary>
		public bool IsStartedLoad => _loadTask != null && !IsLoaded && !IsFaulted && !IsCancelled;

		/// <summary>
		/// Can be true with _loadTask null or still running, because it also reads the helper's
		/// token, which Clear cancels.
		/// </summary>
		public bool IsCancelled => (_loadTask?.IsCanceled ?? false) || _loadingCancellationHelper.LoadingCt.IsCancellationRequested;

		public Filter Filter => _loadFilter;

		#endregion

		#region Events

		/// <summary>
		/// Raised twice per load: ResourceTreeLoaded from the tree step on the loading thread, then
		/// WorkTimeManagersLoaded from a continuation.
		/// </summary>
		public event ResourcesManager.ResourcesLoadedEventHandler OnResourcesLoadedEvent;

		public void RaiseResourcesLoadedEvent(ResourcesLoadEventArgs e)
		{
			OnResourcesLoadedEvent?.Invoke(this, e);
		}

		#endregion

		/// <summary>
		/// Affects only later loads; data that is already loaded is not filtered again.
		/// </summary>
		public void SetFilter(Filter loadFilter)
		{
			_loadFilter = loadFilter;
		}

		/// <summary>
		/// Objects from other parameter groups always pass; only objects in the filter's master
		/// group must match. For example, with a filter on group A, a group-B object is kept, while
		/// a group-A object is kept only if Match returns true. The method always returns a new
		/// list.
		/// </summary>
		private List<T> GetFilteredObjects<T>(IEnumerable<T> source) where T : ReferenceObject
		{
			if (_loadFilter != null)
			{
				return source
					.Where(o => o.Reference.ParameterGroup != _loadFilter.MasterGroup || _loadFilter.Match(o))
					.ToList();
			}

			return source.ToList();
		}

		/// <summary>
		/// Faulted or cancelled loads are cleared and started again. A load in progress is waited
		/// on even when async is true, and no load runs if one has already succeeded.
		/// </summary>
		public void MakeLoaded(bool async = true, CancellationToken token = default)
		{
			if (IsLoaded)
			{
				return;
			}

			if (IsFaulted || IsCancelled)
			{
				Reload(async, token);
				return;
			}

			if (IsStartedLoad)
			{
				WaitLoad(token);
				return;
			}

			Load(async, token);
		}

		private void Load(bool async = true, CancellationToken token = default)
		{
			if (IsLoaded)
			{
				return;
			}

			// The state is checked again under the lock so two callers cannot both create a task.
			// A second synchronous caller waits for the first load instead of starting one.
			lock (_state.Lock)
			{
				if (IsStartedLoad)
				{
					if (!async)
					{
						WaitLoad(token);
					}
					return;
				}

				// Returns without creating a task when a start object is new, so _loadTask stays
				// null and the loader reports neither loaded nor started.
				if (!CanLoad())
				{
					return;
				}

				// Registers the caller's token with the helper. The returned disposable is
				// disposed by the last continuation, and LoadingCt is the token passed to every
				// loading step.
				var ctsDisposable = _loadingCancellationHelper.AddToken(token);
				var finalToken = _loadingCancellationHelper.LoadingCt;
				if (finalToken.IsCancellationRequested)
				{
					return;
				}

				if (async)
				{
					// Created cold and started only after the whole continuation chain is wired.
					// The continuation gets finalToken, so a cancellation before it runs leaves
					// _loadTask cancelled rather than faulted.
					var initTask = new Task(() => LoadResources(finalToken));
					_loadTask = initTask.ContinueWith(res =>
					{
						// Turns a fault in initTask into a fault of _loadTask, so IsFaulted also
						// reports failures of the tree load.
						RethrowTaskExceptions(res);
						if (res.Status == TaskStatus.RanToCompletion && !finalToken.IsCancellationRequested)
						{
							_workTimeManagersLoader.LoadWm(finalToken);

							_collisionManager.TryUpdateCollisions();
						}
					}, finalToken);

					// The event continuation has no continuation options, so it runs whatever the
					// outcome of _loadTask, unless token is cancelled. The OnlyOnFaulted step
					// resets _loadTask only when raising the event throws, and the last step
					// disposes the token registration.
					_loadTask.ContinueWith(_ => RaiseResourcesLoadedEvent(new ResourcesLoadEventArgs(ResourceLoadEnum.WorkTimeManagersLoaded)), token).ContinueWith(_ =>
					{
						_loadTask = null;
						return Task.CompletedTask;
					}, TaskContinuationOptions.OnlyOnFaulted).ContinueWith(_ => ctsDisposable.Dispose(), token);

					initTask.Start();
					// Throws only if initTask has already faulted at this moment; otherwise
					// failures surface through _loadTask.
					RethrowTaskExceptions(initTask);
				}
				else
				{
					// All three steps run in one task on the calling thread while the lock is
					// still held.
					_loadTask = new Task(() =>
					{
						LoadResources(finalToken);
						_workTimeManagersLoader.LoadWm(finalToken);

						_collisionManager.TryUpdateCollisions();
					});

					var lastTask = _loadTask.ContinueWith(_ => RaiseResourcesLoadedEvent(new ResourcesLoadEventArgs(ResourceLoadEnum.WorkTimeManagersLoaded)), token).ContinueWith(_ => ctsDisposable.Dispose(), token);

					_loadTask.RunSynchronously();

					// Exceptions from waiting, including cancellation of token, are ignored here;
					// real faults are rethrown just below from both tasks.
					try
					{
						lastTask.Wait(token);
					}
					catch (Exception)
					{
					}

					RethrowTaskExceptions(_loadTask);
					RethrowTaskExceptions(lastTask);
				}
			}
		}

		/// <summary>
		/// Null, cancelled and successful tasks pass silently. A faulted task's AggregateException
		/// is wrapped in a new AggregateException.
		/// </summary>
		private void RethrowTaskExceptions(Task task)
		{
			if (task == null)
			{
				return;
			}

			if (!task.IsFaulted)
			{
				return;
			}

			throw new AggregateException("Exception in load task in ResourcesManagerLoader", task.Exception);
		}

		/// <summary>
		/// The start project takes precedence over the resource list. Every listed resource must be
		/// not new; for example, with three resources and one new, the method returns false. With
		/// neither start object set it throws.
		/// </summary>
		private bool CanLoad()
		{
			if (_state.StartProject != null)
			{
				return !IsNew(_state.StartProject);
			}

			if (_state.StartResourcesList != null && _state.StartResourcesList.Any())
			{
				return _state.StartResourcesList.All(x => !IsNew(x));
			}

			throw new Exception(Texts.ExceptionObjectToLoadNotSet);
		}

		/// <summary>
		/// An OperationCanceledException is swallowed, so cancellation ends the task normally. Any
		/// other exception is wrapped with a message that names the start project or the
		/// comma-joined start resources.
		/// </summary>
		private void LoadResources(CancellationToken cts)
		{
			try
			{
				_isResourcesTreeLoad = false;
				if (_state.StartProject != null)
				{
					LoadResources(_state.StartProject, cts);
				}
				else if (_state.StartResourcesList != null && _state.StartResourcesList.Any())
				{
					LoadResources(_state.StartResourcesList, cts);
				}
				else
				{
					throw new Exception(Texts.ExceptionObjectToLoadNotSet);
				}

				_isResourcesTreeLoad = true;
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				throw new AggregateException(Texts.ResourceLoadException.FormatWith(_state.StartProject?.ToString() ?? _state.StartResourcesList?.Select(x => x.ToString()).Join(",")), ex);
			}
		}

		/// <summary>
		/// Returns at once when no task exists or the task is cancelled. A wait that is cancelled
		/// or fails is silent unless the load task itself faulted.
		/// </summary>
		internal void WaitLoad(CancellationToken token, bool waitAll = true)
		{
			if(_loadTask == null || _loadTask.IsCanceled)
			{
				return;
			}

			if(!waitAll && _isResourcesTreeLoad)
			{
				return;
			}

			try
			{
				_loadTask.Wait(token);
			}
			catch
			{
				RethrowTaskExceptions(_loadTask);
			}
		}

		/// <summary>
		/// In synchronous mode the current load is awaited before clearing; in async mode Clear
		/// cancels it straight away.
		/// </summary>
		public void Reload(bool async = true, CancellationToken token = default)
		{
			if (!async)
			{
				WaitLoad(token);
			}

			Clear();
			Load(async, token);
		}

		internal void Clear()
		{
			// Cancelling first signals the running load through LoadingCt before the storages it
			// writes to are emptied.
			CancelLoading();

			_resourcesStorage.Clear();
			_usedResourcesStorage.Clear();
			_masterObjectsService.Clear();
			_projectsService.Clear();
			_groupsService.Clear();
			_resourceUsedResourceRelationStorage.Clear();
			_workTimeManagementService.Clear();
			_workTimeManagerCacheService.Clear();
			_hierarchyLinkIntervalService.Clear();
			// With the task reset, MakeLoaded next treats the loader as never started and calls
			// Load.
			_loadTask = null;

			_state.ProjectsVisibleArea.Clear();
			_state.ResourcesVisibleArea.Clear();
			_state.UsedResourcesVisibleArea.Clear();
		}

		public void CancelLoading()
		{
			_loadingCancellationHelper.Cancel();
		}

		#region Loading Resources by System Language

		/// <summary>
		/// Uses the first resource's reference for the whole list. The settings are cloned so that
		/// the reference's own LoadSettings stay untouched. The resource-to-RU relation is added,
		/// with the mirror to projects loaded upward.
		/// </summary>
		private void LoadResources(List<ProjectResourcesReferenceObject> resources, CancellationToken token)
		{
			if(token.IsCancellationRequested)
			{
				return;
			}

			// Null entries are rejected before First; an empty list does not reach here because
			// CanLoad and the caller require Any.
			if(resources == null || resources.Any(x => x == null))
			{
				throw new ArgumentNullException(nameof(resources));
			}

			var resourcesReference = resources.First().Reference;
			var settings = resourcesReference.LoadSettings.Clone();
			var resourceSettings = FillResourceLoadSettings(
				token,
				settings,
				ProjectResourcesReferenceObject.RelationKeys.ResourcesLink,
				ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks,
				RelationLoadSettings.RecursiveLoadDirection.Up
			);
			// A null result means cancellation happened while the settings were being built.
			if (resourceSettings == null)
			{
				return;
			}

			// RecursiveLoad returns the descendants, and the start resources are appended so they
			// are roots too.
			var rootObjects = resourcesReference.RecursiveLoad(resources, RelationLoadSettings.RecursiveLoadDirection.Down);
			rootObjects.AddRange(resources);
			rootObjects = GetFilteredObjects(rootObjects);

			LoadResources(false, token, settings, rootObjects);
		}

		#endregion

		#region Loading Resources by Projects

		/// <summary>
		/// Builds project to RU through ProjectElementResLinks, then RU to resource loaded
		/// downward. Root objects are the project plus its ancestors.
		/// </summary>
		private void LoadResources(ProjectElement project, CancellationToken token)
		{
			if(token.IsCancellationRequested)
			{
				return;
			}

			if (project == null)
			{
				throw new ArgumentNullException(nameof(project));
			}

			var projectReference = project.Reference;
			var settings = projectReference.LoadSettings.Clone();
			var resourceSettings = FillResourceLoadSettings(
				token,
				settings,
				ProjectManagementReferenceObject.RelationKeys.ProjectElementResLinks,
				ResourcesUsedReferenceObject.RelationKeys.ResourcesLink,
				RelationLoadSettings.RecursiveLoadDirection.Down);

			if (resourceSettings == null)
			{
				return;
			}

			// The returned setting is the RU's resource group relation, which here loads its
			// hierarchy upward.
			resourceSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.Up;

			var rootObjects = projectReference.RecursiveLoad(project.AsEnumerable(), RelationLoadSettings.RecursiveLoadDirection.Up);
			rootObjects.Add(project);
			rootObjects = GetFilteredObjects(rootObjects);

			LoadResources(true, token, settings, rootObjects);
		}

		#endregion

		/// <summary>
		/// An empty root list after filtering ends the load silently, without the tree event being
		/// raised.
		/// </summary>
		private void LoadResources(bool forProjects, CancellationToken token, LoadSettings settings, List<ReferenceObject> rootObjects)
		{
			if (rootObjects.Count == 0)
			{
				return;
			}

			RelationTree tree = new RelationTree(rootObjects);
			if(token.IsCancellationRequested)
			{
				return;
			}

			ReferenceCache.SetStaticReferencesInLoadSettings(_sharedStateReferenceCache, settings);
			SetFilterToLoadSettings(settings);
			// The tree is filled in one pass from the settings built above, after the filter has
			// been put on them.
			tree.Fill(settings);

			if (forProjects)
			{
				FillMaps(tree, rootObjects, token);
			}
			else
			{
				// In the resource branch only resource objects are kept from the roots.
				FillMaps(tree, rootObjects.OfType<ProjectResourcesReferenceObject>().ToList(), token);
			}

			if(token.IsCancellationRequested)
			{
				return;
			}

			// Raised before work-time managers load, so listeners can use the tree data early.
			RaiseResourcesLoadedEvent(new ResourcesLoadEventArgs(ResourceLoadEnum.ResourceTreeLoaded));
		}

		private void SetFilterToLoadSettings(LoadSettings settings)
		{
			if (_loadFilter == null)
			{
				return;
			}

			// Visits relation settings at every depth, without repeats, and sets the filter only
			// on those whose master group equals the filter's master group.
			settings.Relations.ToArray()
			        .FlattenManyUnique(x => x.Relations, x => x)
			        .ToArray()
			        .Where(x => x.MasterGroup == _loadFilter.MasterGroup)
			        .ForEach(x => x.Filter = _loadFilter);
		}

		/// <summary>
		/// Builds root → resourceUsedRelationKey → mirrorRelationKey, with the given recursion on
		/// the mirror. It then adds one downward relation per active resource-type link and finally
		/// the RU's resource group relation, which it returns. It returns null whenever
		/// cancellation is seen.
		/// </summary>
		private RelationLoadSettings FillResourceLoadSettings(
			CancellationToken token,
			LoadSettings settings,
			Guid resourceUsedRelationKey,
			Guid mirrorRelationKey,
			RelationLoadSettings.RecursiveLoadDirection resourceLoadDirection
		)
		{
			var ruResLink = settings.AddRelation(resourceUsedRelationKey);
			ruResLink.AddMasterGroupParameters();

			var proLink = ruResLink.AddRelation(mirrorRelationKey);
			proLink.AddMasterGroupParameters();
			proLink.RecursiveLoadHierarchy = resourceLoadDirection;
			if(token.IsCancellationRequested)
			{
				return null;
			}

			var resourcesReference = GetResourcesReference();
			// Takes the first relation setting whose master group is the resources reference's
			// group; First throws if there is none.
			var resGroups = settings.FlattenMany(x => x.Relations).First(x => x.MasterGroup.Guid == resourcesReference.ParameterGroup.Guid);
			foreach (var actualGroupRelationAttribute in resourcesReference.Classes.AllClasses.OfType<ProjectResourcesType>().Where(t => t.Attributes.ResourceLink != null && (Guid)t.Attributes.ResourceLink.Value != Guid.Empty))
			{
				var groupLinkGuid = (Guid)actualGroupRelationAttribute.Attributes.ResourceLink.Value;
				var resourceGroup = resGroups.MasterGroup.GetRelations().Find(groupLinkGuid);
				// A link is skipped if its guid is not among the group's relations or if its slave
				// group's reference is not in Normal activity status.
				if (resourceGroup?.SlaveGroup == null || resourceGroup.SlaveGroup.ReferenceGroup.ReferenceInfo.ActivityStatus != GroupActivityStatus.Normal)
				{
					continue;
				}

				var actualGroupMirrorRelation = resGroups.AddRelation(groupLinkGuid);
				actualGroupMirrorRelation.AddMasterGroupParameters();
				actualGroupMirrorRelation.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.Down;
				if(token.IsCancellationRequested)
				{
					return null;
				}
			}

			var resGroup = ruResLink.AddRelation(ResourcesUsedReferenceObject.RelationKeys.ResourceGroupLink);
			resGroup.AddMasterGroupParameters();
			if(token.IsCancellationRequested)
			{
				return null;
			}

			return resGroup;
		}

		/// <summary>
		/// In the resource branch the resources are the start list itself, so the setter returns a
		/// tuple holding null only to signal that filling goes on. Master objects are then read
		/// from the tree's top-level relations.
		/// </summary>
		private void FillMaps(RelationTree tree, List<ProjectResourcesReferenceObject> resourcesList, CancellationToken cancellationToken)
		{
			FillMaps(tree, cancellationToken, ProjectResourcesReferenceObject.RelationKeys.ResourcesLink, x =>
			{
				FillMapsForResources(resourcesList, x);
				return new Tuple<RelationTree.Relation>(null);
			}, FillMapsForProjects, (_, x) => x.Relations);
		}

		/// <summary>
		/// A null tuple, when the RU has no resource relation, stops filling after the resources
		/// used are stored. Master objects come from the resource relation's slave relations.
		/// </summary>
		private void FillMaps(RelationTree tree, List<ReferenceObject> projectsList, CancellationToken cancellationToken)
		{
			FillMaps(tree, cancellationToken, ProjectManagementReferenceObject.RelationKeys.ProjectElementResLinks,
				x => TryFillMapsForResources(x, out var slaveRelations) ? Tuple.Create(slaveRelations) : null,
				x => FillMapsForProjects(projectsList, x), (x, _) => x.SlaveRelations);
		}

		/// <summary>
		/// The order matters: resources used are stored first because projects are checked against
		/// them with Contains. Then come resources and their links, hierarchy regeneration,
		/// projects, groups, master objects and units.
		/// </summary>
		private void FillMaps(RelationTree tree, CancellationToken cancellationToken, Guid resourcesUsedRelationGuid, Func<RelationTree.Relation, Tuple<RelationTree.Relation>> resourceSetter, Action<RelationTree.Relation> projectsSetter, Func<RelationTree.Relation, RelationTree, ICollection<RelationTree.Relation>> masterObjectSourceGetter)
		{
			if(cancellationToken.IsCancellationRequested)
			{
				return;
			}

			if (tree == null)
			{
				throw new ArgumentNullException(nameof(tree));
			}

			var ruRelation = tree.Relations.FirstOrDefault(r => r.LoadSettings.Relation.Guid == resourcesUsedRelationGuid);
			if (ruRelation == null)
			{
				return;
			}

			_usedResourcesStorage.Add(false, ruRelation.Objects.OfType<ResourcesUsedReferenceObject>().ToArray());

			var resourcesRelation = resourceSetter(ruRelation);
			if (resourcesRelation == null)
			{
				return;
			}

			_hierarchyLinkIntervalService.Regenerate();

			if(cancellationToken.IsCancellationRequested)
			{
				return;
			}

			projectsSetter(ruRelation);
			FillMapsForGroupsAndMasterObjects(cancellationToken, ruRelation, masterObjectSourceGetter(resourcesRelation.Item1, tree));
		}


		/// <summary>
		/// In the mirror relation a link's master is the RU id and its slave is the project id.
		/// Links to projects not in the map are skipped, and ToDictionary throws on a duplicate
		/// project id.
		/// </summary>
		private void FillMapsForProjects(RelationTree.Relation resourcesUsedRelation)
		{
			var mirrorRelation = resourcesUsedRelation.SlaveRelations.FirstOrDefault(r => r.LoadSettings.Relation.Guid == ResourcesUsedReferenceObject.RelationKeys.ProjectElementResLinks);
			if (mirrorRelation != null)
			{
				Dictionary<int, ReferenceObject> projectMap = mirrorRelation.Objects.ToDictionary(p => p.SystemFields.Id);
				_projectsService.AddProject(projectMap.Values.ToArray());
				foreach (var link in mirrorRelation.Links)
				{
					if (projectMap.TryGetValue(link.SlaveObjectId, out var p))
					{
						// A non-project object becomes null, which makes
						// FillMapsUpdateProjectResources remove that RU.
						var project = p as ProjectElement;
						var resourceKey = link.MasterObjectId;
						FillMapsUpdateProjectResources(resourceKey, project, true);
					}
				}
			}
		}

		/// <summary>
		/// Here a link's master is the project id and its slave is the RU id. Projects in Plan
		/// state are kept, and a null lookup removes the RU.
		/// </summary>
		private void FillMapsForProjects(List<ReferenceObject> projectsList, RelationTree.Relation resourcesUsedRelation)
		{
			_projectsService.AddProject(projectsList.ToArray());
			foreach (var link in resourcesUsedRelation.Links)
			{
				var project = _projectsService.GetProjectById(link.MasterObjectId);
				var resourceKey = link.SlaveObjectId;
				FillMapsUpdateProjectResources(resourceKey, project, false);
			}
		}

		/// <summary>
		/// A link's master is the resource id and its slave is the RU id. The dictionary is keyed
		/// by RU id, so a duplicate RU id throws.
		/// </summary>
		private void FillMapsForResources(List<ProjectResourcesReferenceObject> resourcesList, RelationTree.Relation resourcesUsedRelation)
		{
			_resourcesStorage.Add(resourcesList);

			resourcesUsedRelation.Links.ToDictionary(l => l.SlaveObjectId, l => l.MasterObjectId).ForEach(x => _resourceUsedResourceRelationStorage.Add(_resourcesStorage.GetResourceById(x.Value), _usedResourcesStorage.GetRUById(x.Key)));
		}

		/// <summary>
		/// Here a link's master is the RU id and its slave is the resource id. Returns false when
		/// the RU has no ResourcesLink relation in the tree.
		/// </summary>
		private bool TryFillMapsForResources(RelationTree.Relation resourcesUsedRelation, out RelationTree.Relation resourcesRelation)
		{
			resourcesRelation = resourcesUsedRelation.SlaveRelations.FirstOrDefault(r => r.LoadSettings.Relation.Guid == ResourcesUsedReferenceObject.RelationKeys.ResourcesLink);
			if (resourcesRelation == null)
			{
				return false;
			}

			_resourcesStorage.Add(resourcesRelation.Objects.OfType<ProjectResourcesReferenceObject>());

			resourcesRelation.Links.ToDictionary(l => l.MasterObjectId, l => l.SlaveObjectId).ForEach(x => _resourceUsedResourceRelationStorage.Add(_resourcesStorage.GetResourceById(x.Value), _usedResourcesStorage.GetRUById(x.Key)));
			return true;
		}

		/// <summary>
		/// Removes the RU when there is no project, or when excludePlanning is set and the project
		/// is in Plan state. For example, RU 15 linked to a Plan project in the resource branch is
		/// removed. An RU that is not stored is ignored; otherwise the RU is bound to its project.
		/// </summary>
		private void FillMapsUpdateProjectResources(int resourceKey, ReferenceObject ro, bool excludePlanning)
		{
			var maybeProject = ro as ProjectElement;
			var isPlanning = maybeProject != null && maybeProject.State == ProjectElementState.Plan;
			if (ro == null || excludePlanning && isPlanning)
			{
				_usedResourcesStorage.TryRemoveRu(resourceKey);

				return;
			}

			if (!_usedResourcesStorage.Contains(resourceKey))
			{
				return;
			}

			_projectsService.SetProjectFoRuId(resourceKey, ro);
		}

		/// <summary>
		/// Group links map RU id to group object, and only groups present in the relation's objects
		/// are added. Master objects use the same resource-type link guids that
		/// FillResourceLoadSettings requested.
		/// </summary>
		private void FillMapsForGroupsAndMasterObjects(CancellationToken cancellationToken, RelationTree.Relation resourcesUsedRelation, ICollection<RelationTree.Relation> masterObjectSource)
		{
			if(cancellationToken.IsCancellationRequested)
			{
				return;
			}

			var groupsRelation = resourcesUsedRelation.SlaveRelations.FirstOrDefault(r => r.LoadSettings.Relation.Guid == ResourcesUsedReferenceObject.RelationKeys.ResourceGroupLink);
			if (groupsRelation != null)
			{
				Dictionary<int, ProjectResourcesReferenceObject> resourceGroupMap = groupsRelation.Objects.OfType<ProjectResourcesReferenceObject>().ToDictionary(g => g.SystemFields.Id);
				foreach (var link in groupsRelation.Links)
				{
					if (resourceGroupMap.TryGetValue(link.SlaveObjectId, out var g))
					{
						_groupsService.Add(link.MasterObjectId, g);
					}
				}
			}

			if(cancellationToken.IsCancellationRequested)
			{
				return;
			}

			var overridenResourceAttribute = _sharedStateReferenceCache.Get(ProjectResourcesReference.ReferenceId, true).Classes.AllClasses.OfType<ProjectResourcesType>()
									.Where(t => t.Attributes.ResourceLink != null && (Guid)t.Attributes.ResourceLink.Value != Guid.Empty);

			foreach (var actualGroupRelationAttribute in overridenResourceAttribute)
			{
				var masterObjectGuid = (Guid)actualGroupRelationAttribute.Attributes.ResourceLink.Value;
				var resourcesRelation = masterObjectSource.FirstOrDefault(r => r.LoadSettings.Relation.Guid == masterObjectGuid);
				if (resourcesRelation != null)
				{
					// Keys are the slave objects' ids and each link's master is a resource id;
					// ToDictionary throws on duplicate ids.
					Dictionary<int, ReferenceObject> resourceMap = resourcesRelation.Objects.ToDictionary(mo => mo.SystemFields.Id);
					foreach (var link in resourcesRelation.Links)
					{
						if (resourceMap.TryGetValue(link.SlaveObjectId, out var mq))
						{
							_masterObjectsService.TryAdd(link.MasterObjectId, mq);
						}
					}
				}
			}

			LoadUnits();
		}

		private Reference GetResourcesReference()
		{
			return _sharedStateReferenceCache.Get(ProjectResourcesReference.ReferenceId, true);
		}

		/// <summary>
		/// Works on every expendable RU in storage, not only those from this tree. It loads RU
		/// units through UnitLink and then loads the units of the related resources through
		/// UnitsLink. Each step uses the first item's reference for the whole batch.
		/// </summary>
		private void LoadUnits()
		{
			var ruObjects = _usedResourcesStorage.ResourcesUsed.OfType<ExpendableResourcesUsedReferenceObject>().ToList();
			if (ruObjects.Count == 0)
			{
				return;
			}

			var ru = ruObjects.First().Reference;

			var settings = ru.LoadSettings.Clone();
			settings.AddRelation(ResourcesUsedReferenceObject.RelationKeys.UnitLink).AddMasterGroupParameters();
			
			ReferenceCache.SetStaticReferencesInLoadSettings(_sharedStateReferenceCache, settings);
			ru.LoadLinks(ruObjects.OfType<ReferenceObject>().ToList(), settings); // Тянем единицы измерения ресурсов

			var res = _resourceUsedResourceRelationStorage.GetResourcesByRUIds(ruObjects.Select(ru => ru.SystemFields.Id).ToList());
			if (!res.Any())
			{
				return;
			}

			var resource = res.First().Reference;

			settings = resource.LoadSettings.Clone();
			settings.AddRelation(ProjectResourcesReferenceObject.RelationKeys.UnitsLink).AddMasterGroupParameters();
			
			ReferenceCache.SetStaticReferencesInLoadSettings(_sharedStateReferenceCache, settings);
			resource.LoadLinks(res.OfType<ReferenceObject>().ToList(), settings);
		}

		/// <summary>
		/// Objects with IsAdded set count as new, and CanLoad refuses to load them.
		/// </summary>
		internal static bool IsNew(ReferenceObject ro)
		{
			return ro.IsAdded;
		}
	}
}

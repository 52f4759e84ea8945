/*
 * Keeps one resources manager's used-resource records in step with its storages and passes
 * additions and deletions on to the other managers that share the same storage. AddRU stores a
 * record through AddRuImpl and then calls OnAddRu on each other manager's helper, which adds the
 * record only if it falls under that manager's start project or start resource list. The first
 * record seen for a resource triggers a synchronous UploadCore that loads the resource subtree,
 * its linked master objects and work time managers; later records for that resource only start a
 * background recalculation. A static set of locked record ids drives IsRuLocked and its change
 * event, and mutations of both lock sets and the adding set happen under the shared state lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class UsedResourceUpdateHelper
	{
		/// <summary>
		/// Static, so it is shared by every helper instance: IsRuLocked reports records locked by
		/// any manager, not just this one.
		/// </summary>
		private static readonly HashSet<int> _lockedRu = new HashSet<int>();

		private readonly ResourcesManager _resourcesManager;
		private readonly ResourceManagerState _state;
		private readonly ProjectsService _projectsService;
		private readonly GroupsService _groupsService;
		private readonly WorkTimeManagersLoader _workTimeManagersLoader;
		private readonly ResourcesStorage _resourcesStorage;
		private readonly UsedResourcesStorage _usedResourcesStorage;
		private readonly ResourceUsedResourceRelationStorage _resourceUsedResourceRelationStorage;
		private readonly LoadingCancellationHelper _loadingCancellationHelper;
		private readonly MasterObjectsService _masterObjectsService;
		/// <summary>
		/// Ids of resources this helper is uploading right now; UploadCore uses it to skip a second
		/// upload of the same resource, and IsResourceLocked exposes it.
		/// </summary>
		private readonly HashSet<int> _lockedResources = new HashSet<int>();
		/// <summary>
		/// Records this helper is currently passing on to other managers; OnAddRu on this helper
		/// returns early for them, so a record being broadcast here is not added again through a
		/// notification.
		/// </summary>
		private readonly HashSet<ResourcesUsedReferenceObject> _currentAddingRu = new HashSet<ResourcesUsedReferenceObject>();

		public UsedResourceUpdateHelper(
			ResourcesManager resourcesManager,
			ResourceManagerState state,
			ProjectsService projectsService,
			GroupsService groupsService,
			WorkTimeManagersLoader workTimeManagersLoader,
			ResourcesStorage resourcesStorage,
			UsedResourcesStorage usedResourcesStorage,
			ResourceUsedResourceRelationStorage resourceUsedResourceRelationStorage,
			LoadingCancellationHelper loadingCancellationHelper,
			MasterObjectsService masterObjectsService)
		{
			_resourcesManager = resourcesManager;
			_state = state;
			_projectsService = projectsService;
			_groupsService = groupsService;
			_workTimeManagersLoader = workTimeManagersLoader;
			_resourcesStorage = resourcesStorage;
			_usedResourcesStorage = usedResourcesStorage;
			_resourceUsedResourceRelationStorage = resourceUsedResourceRelationStorage;
			_loadingCancellationHelper = loadingCancellationHelper;
			_masterObjectsService = masterObjectsService;
		}

		public bool IsRuLocked => _lockedRu.Count != 0;

		public event Action IsRuLockedChangedEvent;
		public event ResourcesManager.ResourcesLoadedEventHandler OnResourcesLoadedEvent;

		internal bool IsResourceLocked(ProjectResourcesReferenceObject resource)
		{
			return _lockedResources.Contains(resource.SystemFields.Id);
		}

		/// <summary>
		/// The record is removed with a forced delete in this and every other manager, then
		/// re-added, so its relation to the new resource is built fresh and rebroadcast.
		/// </summary>
		internal void ChangeRUResource(ResourcesUsedReferenceObject resourceUsed)
		{
			DeleteChangedRU(resourceUsed.SystemFields.Id);

			AddRU(resourceUsed, false);
		}

		private void DeleteChangedRU(int ruId)
		{
			DeleteRU(ruId, true);

			// The other managers are taken from the factory by storage, excluding this one, and
			// copied with ToArray before iterating.
			ResourcesManagerFactory.GetAllManagers(_resourcesManager.Storage).Except(_resourcesManager).ToArray().ForEach(x => { x.DeleteRU(ruId, true); });
		}

		/// <summary>
		/// With forceDelete the relation and project entries are cleared even when this storage
		/// does not hold the id, as happens in other managers during ChangeRUResource.
		/// </summary>
		internal void DeleteRU(int id, bool forceDelete = false)
		{
			if (_usedResourcesStorage.Contains(id) || forceDelete)
			{
				_usedResourcesStorage.TryRemoveRu(id);
				_resourceUsedResourceRelationStorage.DeleteRu(id);
				_projectsService.DeleteRuById(id);
			}
		}

		/// <summary>
		/// The local add happens before the broadcast; the finally removes the record from the
		/// adding set even if a notification throws.
		/// </summary>
		public void AddRU(ResourcesUsedReferenceObject newObject, bool skipChangingObjectCheck = false)
		{
			AddRuImpl(newObject, skipChangingObjectCheck);

			lock (_state.Lock)
			{
				_currentAddingRu.Add(newObject);
			}

			try
			{

				ResourcesManagerFactory.GetAllManagers(_resourcesManager.Storage).Except(_resourcesManager).ToArray().ForEach(x => { x.UsedResourceUpdateHelper.OnAddRu(newObject); });
			}
			finally
			{
				lock (_state.Lock)
				{
					_currentAddingRu.Remove(newObject);
				}
			}
		}

		/// <summary>
		/// A record needs a project, and a resource unless it is a group record. It is then added
		/// if its project is the start project, its resource is in the start list, or its project
		/// lies in the start project's subtree; when more than one holds, the repeated AddRuImpl
		/// call returns at its Contains check.
		/// </summary>
		private void OnAddRu(ResourcesUsedReferenceObject newObject)
		{
			lock (_state.Lock)
			{
				if (_currentAddingRu.Contains(newObject))
					return;
			}


			if (newObject.Project == null || (!newObject.Class.IsGroupUsedResourcesUsedReference && newObject.Resource == null))
				return;

			if (newObject.Project.SystemFields.Id == _state.StartProject?.SystemFields?.Id || (!newObject.Class.IsGroupUsedResourcesUsedReference && _state.StartResourcesList?.Any(x => x.SystemFields.Id == newObject.Resource.SystemFields.Id) == true))
			{
				AddRuImpl(newObject);
			}

			if (_state.StartProject != null && _state.StartProject.Children.RecursiveLoad().Any(x => x.SystemFields.Id == newObject.Project.SystemFields.Id))
			{
				AddRuImpl(newObject);
			}
		}

		/// <summary>
		/// Returns at once for a stored record. A non-group record without a resource returns right
		/// after storing, so it gets no group or project link.
		/// </summary>
		private void AddRuImpl(
			ResourcesUsedReferenceObject newObject,
			bool skipChangingObjectCheck = false)
		{
			if (_usedResourcesStorage.Contains(newObject))
				return;

			_usedResourcesStorage.Add(skipChangingObjectCheck, newObject);

			if (!newObject.Class.IsGroupUsedResourcesUsedReference)
			{
				var resource = newObject.Resource;

				if (resource == null)
					return;

				// The ContainsResource check is taken before the relation is stored, so it reflects
				// only earlier records.
				var hasEarlierRecords = _resourceUsedResourceRelationStorage.ContainsResource(resource);
				_resourceUsedResourceRelationStorage.Add(resource, newObject);

				// Example: the first record for resource 12 finds no earlier relation and uploads
				// it; a second record for 12 only recalculates, and only if flagged.
				if (!hasEarlierRecords)
				{
					UploadCore(resource, newObject);
				}
				else if (newObject.IsNeedToRecalc)
				{
					RecalcAsync(newObject);
				}
			}

			// Only an existing, non-new non-expendable record whose group link is a project
			// resource gets its group set.
			if (newObject is NonExpendableResourcesUsedReferenceObject npObject && !npObject.IsNew)
			{
				if (newObject.ResourceGroupLink is ProjectResourcesReferenceObject resourceReference)
				{
					_groupsService.SetGroup(npObject, resourceReference);
				}
			}

			var projectRef = newObject.ProjectElementResLinks;

			if (projectRef != null)
			{
				var project = _projectsService.GetOrAddProject(projectRef);

				_projectsService.SetProjectForRu(newObject, project);
			}
		}

		public void UpdateRU(ResourcesUsedReferenceObject resourceUsed)
		{
			_usedResourcesStorage.TryUpdateShared(resourceUsed);
		}

		/// <summary>
		/// Runs synchronously on the caller's thread. The resource id and record are locked for the
		/// whole load, and the loaded event is raised only after a run that does not throw and does
		/// not leave at the first check.
		/// </summary>
		private void UploadCore(
			ProjectResourcesReferenceObject resource,
			ResourcesUsedReferenceObject resourceUsed)
		{
			if (_lockedResources.Contains(resource.SystemFields.Id))
				return;

			lock (_state.Lock)
			{
				_lockedResources.Add(resource.SystemFields.Id);
			}

			LockRu(resourceUsed);

			try
			{
			var cancellationToken = _loadingCancellationHelper.LoadingCt;

			var rootManager = _resourcesManager.GetRootManager();

			// The resource is stored before Upload runs, so a later record for it will not upload
			// again.
			if (!_resourcesStorage.ContainsResource(resource))
			{
				_resourcesStorage.TryAdd(resource);
				Upload(resource, cancellationToken);
			}

			// The resource is released before the recalculation; the finally repeats the release
			// for the case where loading throws.
			if (_lockedResources.Contains(resource.SystemFields.Id))
				lock (_state.Lock)
				{
					_lockedResources.Remove(resource.SystemFields.Id);
				}

			if (resourceUsed is NonExpendableResourcesUsedReferenceObject nonExpendableRu)
			{
				nonExpendableRu.SetResourcesManager(rootManager);
				nonExpendableRu.Recalc(false, false);
				nonExpendableRu.IsNeedToRecalc = false;
			}
			}
			finally
			{
			if (_lockedResources.Contains(resource.SystemFields.Id))
				lock (_state.Lock)
				{
					_lockedResources.Remove(resource.SystemFields.Id);
				}

			UnlockRu(resourceUsed);
			}

			OnOnResourcesLoadedEvent(new ResourcesLoadEventArgs(ResourceLoadEnum.ResourcesUploaded));
		}

		/// <summary>
		/// Does nothing once loading is cancelled. For every resource type with a non-empty link
		/// guid it adds a descendant relation to a cloned copy of the load settings, loads the
		/// resource and its subtree, and fills the relation tree from those settings.
		/// </summary>
		private void Upload(
			ProjectResourcesReferenceObject resource,
			System.Threading.CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
				return;

			var reference = resource.Reference;
			var loadSettings = reference.LoadSettings.Clone();

			foreach (var projectResourcesType in reference.Classes.AllClasses.OfType<ProjectResourcesType>().Where(t => t.Attributes.ResourceLink != null && (Guid)t.Attributes.ResourceLink.Value != Guid.Empty))
			{
				var targetObjectGuid = (Guid)projectResourcesType.Attributes.ResourceLink.Value;
				var relationLoadSettings = loadSettings.AddRelation(targetObjectGuid);
				relationLoadSettings.AddMasterGroupParameters();
				relationLoadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.Descendant;
			}

			// The subtree is loaded first, and the resource itself is added so it takes part in
			// the relation load.
			var objects = resource.Children.RecursiveLoad().OfType<ProjectResourcesReferenceObject>().ToList();
			objects.Add(resource);

			var tree = new RelationTree(objects);
			reference.RecursiveLoad(objects, RelationLoadSettings.RecursiveLoadDirection.Descendant, null);

			tree.Fill(loadSettings);

			var loadedObjects = new List<ProjectResourcesReferenceObject>();

			foreach (var loadedResource in objects)
			{
				if (_resourcesStorage.TryAdd(loadedResource))
				{
					loadedObjects.Add(loadedResource);
				}
			}

			// UploadCore has already stored the resource, so TryAdd above may reject it; it is
			// added here so its links still count as loaded.
			if (!loadedObjects.Contains(resource))
				loadedObjects.Add(resource);

			var rIDs = new HashSet<int>(loadedObjects.Select(r => r.SystemFields.Id));
			var masterObjects = new List<ReferenceObject>();

			foreach (var projectResourcesType in reference.Classes.AllClasses.OfType<ProjectResourcesType>().Where(t => t.Attributes.ResourceLink != null && (Guid)t.Attributes.ResourceLink.Value != Guid.Empty))
			{
				var masterObjectGuid = (Guid)projectResourcesType.Attributes.ResourceLink.Value;
				var relation = tree.Relations.FirstOrDefault(r => r.LoadSettings.Relation.Guid == masterObjectGuid);

				if (relation != null)
				{
					var objectIndex = relation.Objects.ToDictionary(mo => mo.SystemFields.Id);

					// Only links whose master id belongs to a loaded resource are used; the slave
					// object is found by id and kept only if the master objects service accepts it
					// for that master id.
					foreach (var link in relation.Links.Where(l => rIDs.Contains(l.MasterObjectId)))
					{
						if (objectIndex.TryGetValue(link.SlaveObjectId, out var masterObject) && _masterObjectsService.TryAdd(link.MasterObjectId, masterObject))
						{
							masterObjects.Add(masterObject);
						}
					}
				}
			}

			// Work time managers are loaded for the newly stored resources and the newly
			// registered master objects.
			_workTimeManagersLoader.LoadWm(loadedObjects, masterObjects, cancellationToken);
		}

		/// <summary>
		/// Skips a record that is already locked by any helper. The lock is taken before the task
		/// starts, so IsRuLocked stays true until the task's finally releases it; the task is not
		/// awaited.
		/// </summary>
		private void RecalcAsync(ResourcesUsedReferenceObject resourceUsed)
		{
			if (_lockedRu.Contains(resourceUsed.SystemFields.Id))
				return;

			LockRu(resourceUsed);

			Task.Factory.StartNew(() =>
			{
				try
				{
				var rootManager = _resourcesManager.GetRootManager();

				// Если объект не был удален вслед за своим калькулятором. Бывает, что калькулятор \
				//   не загрузился в другом соединении, но загружен на текущем.
				if (resourceUsed.CanEdit)
				{
					if (resourceUsed is NonExpendableResourcesUsedReferenceObject nonExpendableRu)
					{
						nonExpendableRu.SetResourcesManager(rootManager);
						nonExpendableRu.Recalc(false, false);
					}
					// The flag is cleared only for editable records; a record that cannot be
					// edited keeps its recalculation request.
					resourceUsed.IsNeedToRecalc = false;
				}
				}
				finally
				{
					UnlockRu(resourceUsed);
				}
			});
		}

		/// <summary>
		/// The change event fires only when the shared set goes from empty to one entry: locking
		/// ids 5 then 7 raises it once, at count 1.
		/// </summary>
		private void LockRu(ResourcesUsedReferenceObject resourceUsed)
		{
			if (!_lockedRu.Contains(resourceUsed.SystemFields.Id))
			{
				lock (_state.Lock)
				{
					_lockedRu.Add(resourceUsed.SystemFields.Id);
				}

				if (_lockedRu.Count == 1)
					OnIsRuLockedChangedEvent();
			}
		}

		/// <summary>
		/// The event fires only when the last locked id is removed, so with 5 and 7 locked it fires
		/// after the second unlock.
		/// </summary>
		private void UnlockRu(ResourcesUsedReferenceObject resourceUsed)
		{
			if (_lockedRu.Contains(resourceUsed.SystemFields.Id))
			{
				lock (_state.Lock)
				{
					_lockedRu.Remove(resourceUsed.SystemFields.Id);
				}

				if (!IsRuLocked)
					OnIsRuLockedChangedEvent();
			}
		}

		/// <summary>
		/// Raised with this helper as the sender.
		/// </summary>
		private void OnOnResourcesLoadedEvent(ResourcesLoadEventArgs e)
		{
			OnResourcesLoadedEvent?.Invoke(this, e);
		}

		private void OnIsRuLockedChangedEvent()
		{
			IsRuLockedChangedEvent?.Invoke();
		}
	}
}

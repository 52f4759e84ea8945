/*
 * Keeps a thread-guarded cache of project objects, indexed by id and by Guid, plus a two-way link
 * between resource-usage ids and project ids. Add stores projects and records their usage for a
 * resource manager; Clear(resourceManagerId) drops the project ids the clear helper returns, then
 * unlinks their usage records. SetProjectFoRuId and DeleteRuById keep the two usage maps in step.
 * Every read and write of shared state happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class ProjectsStorage
	{
		/// <summary>
		/// Maps a resource-usage id to its project id; the reverse of _projectsToRuIdMap.
		/// </summary>
		private readonly Dictionary<int, int> _projectsUsed = new Dictionary<int, int>();
		private readonly Dictionary<int, HashSet<int>> _projectsToRuIdMap = new Dictionary<int, HashSet<int>>();
		private readonly Dictionary<int, ReferenceObject> _allProjects = new Dictionary<int, ReferenceObject>();
		private readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();
		private readonly Common.DataStructures.TwoDirectionOneToOneMap<int, Guid> _allProjectsGuids =
			new Common.DataStructures.TwoDirectionOneToOneMap<int, Guid>();

		/// <summary>
		/// Guards all five maps and the helper; Monitor locks are reentrant, so Clear and Add can
		/// call other locking members on the same thread.
		/// </summary>
		private readonly object _locker = new object();
		private readonly References.ReferencesStorage _referenceCache;

		internal IEnumerable<int> AllProjectsId
		{
			get
			{
				lock (_locker)
				{
					// Copies the keys, so callers can enumerate the array after the lock is
					// released.
					return _allProjects.Keys.ToArray();
				}
			}
		}
		public ProjectsStorage(References.ReferencesStorage referenceCache)
		{
			_referenceCache = referenceCache;
		}
		public ReferenceObject GetProjectByRu(ResourcesUsedReferenceObject resourceUsed)
		{
			int projectId = GetProjectIdByRu(resourceUsed);
			return GetProjectById(projectId);
		}
		public int GetProjectIdByRu(ResourcesUsedReferenceObject resourceUsed)
		{
			// A null input or an unknown id both yield -1, which GetProjectById then resolves to
			// null.
			if (resourceUsed == null)
				return -1;

			lock (_locker)
			{
				return _projectsUsed.TryGetValue(resourceUsed.SystemFields.Id, out var projId) ? projId : -1;
			}
		}
		public List<int> GetRuIdByProjectId(int projectId)
		{
			// Returns a copy of the set, or an empty list for an unknown project.
			lock (_locker) return _projectsToRuIdMap.GetDictValueOrDefault(projectId)?.ToList() ?? new List<int>();
		}
		public List<int> GetRuIdByProjectId(ReferenceObject project)
		{
			if (project == null) return new List<int>();
			return GetRuIdByProjectId(project.SystemFields.Id);
		}
		public bool IsProjectHasResources(ReferenceObject project)
		{
			return GetRuIdByProjectId(project).Any();
		}
		public ReferenceObject GetProjectById(int id)
		{
			lock (_locker)
				if (_allProjects.TryGetValue(id, out ReferenceObject project))
					return project;
			return null;
		}
		public ReferenceObject GetProjectById(Guid guid)
		{
			lock (_locker)
				if (_allProjectsGuids.TryGetValue(guid, out int id) && _allProjects.TryGetValue(id, out ReferenceObject project))
					return project;
			return null;
		}
		public void Clear(int resourceManagerId)
		{
			lock (_locker)
				foreach (var id in _sharedStateClearHelper.ClearRm(resourceManagerId))
				{
					// The usage ids are read before the project is removed, because DeleteRuById
					// needs the mappings to still exist.
					var ruIds = GetRuIdByProjectId(id);
					_allProjects.Remove(id);
					_allProjectsGuids.Remove(id);
					// The loop runs over the copied list, so removing from the underlying set does
					// not alter the sequence being enumerated.
					ruIds.ForEach(DeleteRuById);
				}
		}
		public void AddUsage(IEnumerable<int> ids, int resourceManagerId)
		{
			lock (_locker)
				_sharedStateClearHelper.AddUsage(ids, resourceManagerId);
		}
		public void Add(int resourceManagerId, params ReferenceObject[] projects)
		{
			// Append runs outside the lock; its result may contain nulls, which are skipped below.
			var addedReferenceObjects = _referenceCache.Append(projects, true);
			lock (_locker)
			{
				// TryAdd keeps the first object stored for an id, so adding a duplicate id later
				// does not replace it.
				addedReferenceObjects.SkipNulls().ForEach(x => _allProjects.TryAdd(x.SystemFields.Id, x));
				addedReferenceObjects.SkipNulls().ForEach(x => _allProjectsGuids.TryAdd(x.SystemFields.Id, x.SystemFields.Guid));
			}
			// Nulls are skipped here as in the maps above.
			AddUsage(addedReferenceObjects.SkipNulls().Select(x => x.SystemFields.Id), resourceManagerId);
		}
		internal void SetProjectFoRuId(int ruId, int projectId)
		{
			lock (_locker)
			{
				// This overwrites any earlier project for ruId in this map.
				_projectsUsed[ruId] = projectId;
				_projectsToRuIdMap.GetOrAdd(projectId, () => new HashSet<int>()).Add(ruId);
			}
		}
		internal void DeleteRuById(int ruId)
		{
			lock (_locker)
			{
				// An unknown ruId gives -1, whose set lookup normally returns null, and the ?.
				// below then makes the removal a no-op.
				var projectId = _projectsUsed.GetDictValueOrDefault(ruId, -1);
				_projectsUsed.Remove(ruId);
				var ruIds = _projectsToRuIdMap.GetDictValueOrDefault(projectId);
				ruIds?.Remove(ruId);
			}
		}
	}
}

/*
 * Caches ResourcesManager instances for one ReferencesStorage, so that repeated requests for the
 * same project, or the same set of resources, within a view can resolve to one manager. A request
 * is routed by view Guid to a ViewCache, which is created on first use, and every view shares one
 * SharedState. Each ViewCache keeps two maps, one by project id and one by an order-independent
 * ResourcesKey, both guarded by a single lock. Deleting a manager removes its key from every view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class ResourcesManagerCache
	{
		private readonly SharedState _sharedState;
		// Проекту или подразделению соответствует свой ResourcesManager
		private readonly Dictionary<Guid, ViewCache> _viewCacheById = new Dictionary<Guid, ViewCache>();

		public ResourcesManagerCache(ReferencesStorage storage)
		{
			_sharedState = new SharedState(storage);
			// The empty-Guid view exists from the start, and callers that omit viewId pass new
			// Guid(), which equals Guid.Empty.
			_viewCacheById.Add(Guid.Empty, new ViewCache(_sharedState));
		}

		#region public

		/// <summary>
		/// Views are never removed from the dictionary, so this depends only on whether any view
		/// still holds entries.
		/// </summary>
		public bool IsEmpty => _viewCacheById.Values.All(c => c.IsEmpty);

		public ResourcesManager[] GetAllManagers()
		{
			return _viewCacheById.Values.SelectMany(cache => cache.GetAllManagers()).ToArray();
		}

		public ResourcesManager GetResourcesManager(List<ProjectResourcesReferenceObject> resources, ResourcesManager parent = null, Guid viewId = new Guid())
		{
			return _viewCacheById.GetOrAdd(viewId, () => new ViewCache(_sharedState))
				?.GetResourcesManager(resources, parent);
		}

		public ResourcesManager GetResourcesManager(ProjectElement project, ResourcesManager parent = null, Guid viewId = new Guid())
		{
			return _viewCacheById.GetOrAdd(viewId, () => new ViewCache(_sharedState))
				?.GetResourcesManager(project, parent);
		}

		#endregion

		#region internal

		internal void DeleteFromCache(ResourcesManager manager)
		{
			_viewCacheById.Values.ForEach(cache => cache.DeleteFromCache(manager));
		}

		#endregion

		#region Nested

		private class ViewCache
		{
			private readonly SharedState _sharedState;
			private readonly object _lockCache = new object();
			private readonly Dictionary<Int32, ResourcesManager> _cacheByProject = new Dictionary<Int32, ResourcesManager>();
			private readonly Dictionary<ResourcesKey, ResourcesManager> _cacheByResources = new Dictionary<ResourcesKey, ResourcesManager>();

			public ViewCache(SharedState sharedState)
			{
				_sharedState = sharedState;
			}

			public bool IsEmpty
			{
				get
				{
					lock (_lockCache)
					{
						return _cacheByProject.Count == 0 && _cacheByResources.Count == 0;
					}
				}
			}

			public ResourcesManager[] GetAllManagers()
			{
				ResourcesManager[] managers;
				lock (_lockCache)
				{
					managers = _cacheByProject.Values.Concat(_cacheByResources.Values).Distinct().ToArray();
				}

				return managers;
			}

			public ResourcesManager GetResourcesManager(List<ProjectResourcesReferenceObject> resources, ResourcesManager parent = null)
			{
				ResourcesManager manager;
				// CreateAndInitServices below runs on every call, for cached hits too, and only
				// after this lock is released.
				lock (_lockCache)
				{
					// Each resource is replaced by the object the shared reference cache returns,
					// and a new manager receives that replaced list.
					resources = resources.Select(x => _sharedState.ReferenceCache.Append(x)).ToList();
					// The key depends only on the ids, so [7, 3] and [3, 7] reach the same entry.
					var key = new ResourcesKey(resources.Select(x => x.SystemFields.Id));
					manager = _cacheByResources.GetOrAdd(key, () => new ResourcesManager(resources, parent, _sharedState));
				}

				// Эта функция нужна, для избежания рекурсии при конструировании
				manager.CreateAndInitServices();

				return manager;
			}

			public ResourcesManager GetResourcesManager(ProjectElement project, ResourcesManager parent = null)
			{
				ResourcesManager manager;
				lock (_lockCache)
				{
					manager = _cacheByProject.GetOrAdd(project.SystemFields.Id, () => new ResourcesManager(_sharedState.ReferenceCache.Append(project), parent, _sharedState));
				}

				// Эта функция нужна, для избежания рекурсии при конструировании
				manager.CreateAndInitServices();

				return manager;
			}

			internal void DeleteFromCache(ResourcesManager manager)
			{
				// A manager with a root project is removed only from the project map, even if it
				// also has root resources. Otherwise the key is rebuilt from its root resources
				// and sorted, as it was on insertion.
				if (manager.RootProject != null)
				{
					var id = manager.RootProject.SystemFields.Id;
					lock (_lockCache)
					{
						_cacheByProject.Remove(id);
					}
				}
				else if (manager.RootResources != null)
				{
					var rIds = manager.RootResources.Select(x => x.SystemFields.Id).ToArray();
					lock (_lockCache)
					{
						_cacheByResources.Remove(new ResourcesKey(rIds));
					}
				}
			}
		}

		private sealed class ResourcesKey : IEquatable<ResourcesKey>
		{
			private readonly Int32[] _rIds;
			private readonly Int32 _hashCode;

			public ResourcesKey(IEnumerable<Int32> rIds)
			{
				// Sorting makes the key order-independent, but duplicates stay: [5, 3, 5] becomes
				// [3, 5, 5], which does not equal [3, 5].
				_rIds = rIds.OrderBy(x => x).ToArray();
				_hashCode = GetHashCode(_rIds);
			}

			public bool Equals(ResourcesKey other)
			{
				if (other is null)
				{
					return false;
				}

				if (ReferenceEquals(this, other))
				{
					return true;
				}

				// Different cached hashes reject most mismatches before the element loop, while
				// equal hashes still need the full comparison.
				if (GetHashCode() != other.GetHashCode())
				{
					return false;
				}

				if (_rIds.Length != other._rIds.Length)
				{
					return false;
				}

				for (var i = 0; i < _rIds.Length; i++)
				{
					if (_rIds[i] != other._rIds[i])
					{
						return false;
					}
				}

				return true;
			}

			public override bool Equals(object obj)
			{
				return Equals(obj as ResourcesKey);
			}

			public override int GetHashCode()
			{
				return _hashCode;
			}

			private static Int32 GetHashCode(Int32[] rIds)
			{
				var hashCode = 0;
				for (var i = 0; i < rIds.Length; i++)
				{
					// Int32.GetHashCode returns the value itself, so [2, 3] gives 794 and then
					// 1191 XOR 794 = 1981.
					hashCode = (rIds[i].GetHashCode() * 397) ^ hashCode;
				}

				return hashCode;
			}

			/// <summary>
			/// Static object.Equals handles a null on either side before it reaches the typed
			/// Equals through the override.
			/// </summary>
			public static bool operator ==(ResourcesKey left, ResourcesKey right) => Equals(left, right);

			public static bool operator !=(ResourcesKey left, ResourcesKey right) => !Equals(left, right);
		}

		#endregion
	}
}

/*
 * Holds one ResourcesManagerCache per ReferencesStorage in a process-wide dictionary behind a
 * static lock. A request resolves the storage of its objects, gets or creates that storage's
 * cache, and delegates to it. When no storage is found, one is created from the reference's
 * connection and marked as local. Deletion drops a cache once it is empty, and it also deletes a
 * local storage from ReferenceCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.Utils;
using ReferenceCache = SelroLia.DOCs.Utils.ReferenceCache;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	public static class ResourcesManagerFactory
	{
		private static readonly object _lockCache = new object();
		private static readonly Dictionary<ReferencesStorage, ResourcesManagerCache> _caches = new Dictionary<ReferencesStorage, ResourcesManagerCache>();
		/// <summary>
		/// Only storages created by the GetStorage fallback are listed here and deleted when their
		/// cache empties.
		/// </summary>
		private static readonly HashSet<ReferencesStorage> _localStorages = new HashSet<ReferencesStorage>();

		[Obsolete("Use GetAllManagers(ReferencesStorage storage)")]
		public static ResourcesManager[] GetAllManagers(ServerConnection connection)
		{
			ResourcesManagerCache cache;
			lock (_lockCache)
			{
				// If several storages share this connection, the one found depends on dictionary
				// enumeration order.
				cache = _caches.FirstOrDefault(x => x.Key.Connection == connection).Value;
			}

			return cache?.GetAllManagers() ?? Array.Empty<ResourcesManager>();
		}

		public static ResourcesManager[] GetAllManagers(ReferencesStorage storage)
		{
			ResourcesManagerCache cache;
			lock (_lockCache)
			{
				cache = _caches.GetDictValueOrDefault(storage);
			}

			return cache?.GetAllManagers() ?? Array.Empty<ResourcesManager>();
		}

		public static ResourcesManager GetResourcesManager(List<ProjectResourcesReferenceObject> resources, ResourcesManager parent = null, Guid viewId = new Guid())
		{
			if (resources == null || resources.Count == 0)
			{
				return null;
			}

			// A list holding only nulls passes the count check, then reaches the fallback with no
			// objects, where Single throws.
			resources = resources.SkipNulls().ToList();

			var objects = resources.ToArray();
			var storage = GetStorage(objects);
			ResourcesManagerCache cache;
			lock (_lockCache)
			{
				cache = _caches.GetOrAdd(storage, () => new ResourcesManagerCache(storage));
			}

			return cache.GetResourcesManager(resources, parent, viewId);
		}

		public static ResourcesManager GetResourcesManager(ProjectElement project, ResourcesManager parent = null, Guid viewId = new Guid())
		{
			if (project == null)
			{
				return null;
			}

			var storage = GetStorage(project);
			ResourcesManagerCache cache;
			lock (_lockCache)
			{
				cache = _caches.GetOrAdd(storage, () => new ResourcesManagerCache(storage));
			}

			return cache.GetResourcesManager(project, parent, viewId);
		}

		private static ReferencesStorage GetStorage(params ReferenceObject[] objects)
		{
			// This throws when the objects resolve to more than one distinct storage, a storage
			// mixed with null included.
			var storage = objects.Select(x => x.Reference.FindStorageInReference()).Distinct().SingleOrDefault();
			if (storage != null)
			{
				return storage;
			}

			// Something is wrong, if we reach here
			var reference = objects.Select(x => x.Reference).Distinct().Single();
			// The fallback requires all objects to come from one reference, which is then passed
			// to the new storage's Get.
			storage = ReferenceCache.Create(reference.Connection);
			storage.Get(reference, true);
			_localStorages.Add(storage);

			return storage;
		}

		internal static void DeleteFromCache(ResourcesManager manager)
		{
			var storage = manager.Storage;
			ResourcesManagerCache cache;
			lock (_lockCache)
			{
				cache = _caches.GetDictValueOrDefault(storage);
			}

			if (cache == null)
			{
				return;
			}

			cache.DeleteFromCache(manager);
			lock (_lockCache)
			{
				// A cache that still holds managers stays, and only an empty one is removed
				// together with its storage entry.
				if (cache.IsEmpty)
				{
					_caches.Remove(storage);
					if (_localStorages.Contains(storage))
					{
						ReferenceCache.DeleteCache(storage);
						_localStorages.Remove(storage);
					}
				}
			}
		}
	}
}

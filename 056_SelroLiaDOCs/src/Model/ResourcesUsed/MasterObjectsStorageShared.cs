/*
 * Holds master objects keyed by resource id for several resources managers, guarding the map and
 * the usage tracker with one lock. SharedStateClearHelper records which manager uses which id, so
 * Clear removes only the ids that ClearRm returns for that manager.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class MasterObjectsStorageShared
	{
		private readonly ReferencesStorage _referenceCache;
		private readonly Dictionary<int, ReferenceObject> _masterObjects = new Dictionary<int, ReferenceObject>();
		private readonly SharedStateClearHelper _sharedStateClearHelper = new SharedStateClearHelper();
		private readonly object _locker = new object();
		public MasterObjectsStorageShared(ReferencesStorage referenceCache)
		{
			this._referenceCache = referenceCache;

		}
		internal ReferenceObject GetMasterObjectByResourceId(int id)
		{
			lock (this._locker)
			{
				return this._masterObjects.TryGetValue(id, out var h) ? h : null;
			}
		}

		internal void AddUsage(IEnumerable<int> ids, int resourceManagerId)
		{
			lock (this._locker)
			{
				this._sharedStateClearHelper.AddUsage(ids, resourceManagerId);
			}
		}

		internal bool TryAdd(int id, ReferenceObject value, int resourceManagerId) 
		{
			// The object returned by Append is what gets stored, and Append runs outside the lock.
			var cacheItem = this._referenceCache.Append(value);

			lock (this._locker)
			{
				// Usage is recorded even when the id already exists and TryAdd returns false.
				this._sharedStateClearHelper.AddUsage(id, resourceManagerId);
				return this._masterObjects.TryAdd(id, cacheItem);
			}
		}

	

		internal void Clear(int resourceManagerId) 
		{
			lock (this._locker)
			{
				this._sharedStateClearHelper.ClearRm(resourceManagerId).ForEach(x =>
				{
					this._masterObjects.Remove(x);
				});
			}
		}
	}
}

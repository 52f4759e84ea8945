/*
 * Keeps one resource manager's view of used resources: its own set of ids in a visible-area store,
 * with the objects themselves fetched by id from a storage shared between managers. Lookups only
 * return objects whose id is both in this view and present in the shared dictionary. An optional
 * id filter narrows ResourcesUsed and the date range, while AllResourcesUsed ignores it. The
 * earliest start and latest end are computed lazily and cached until ids are added, removed or
 * cleared, or a shared object is updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class UsedResourcesStorage
	{
		private readonly UsedResourcesStorageShared _storageShared;
		private readonly VisibleAreaStorage _ru;
		private readonly int _resourcesManagerId;
		private HashSet<int> _ruIdFiltered;
		/// <summary>
		/// DateTime.MinValue means "not computed yet" for both date caches.
		/// </summary>
		private DateTime _startDate = DateTime.MinValue;
		private DateTime _endDate = DateTime.MinValue;		
		
		public UsedResourcesStorage(UsedResourcesStorageShared storageShared, VisibleAreaStorage usedResourcesVisibleArea, int resourcesManagerId)
		{
			_storageShared = storageShared;
			_ru = usedResourcesVisibleArea;
			_resourcesManagerId = resourcesManagerId;
		}

		public DateTime StartDate
		{
			get
			{
				if (_startDate != DateTime.MinValue)
					return _startDate;

				// Start dates equal to MinValue are ignored; if none remain, the cache stays
				// MinValue and is recomputed on the next read.
				var r = ResourcesUsed.Select(x => (DateTime)x.StartDate).Where(x => x != DateTime.MinValue).ToArray();
				
				if (r.Length != 0)
					_startDate = r.Min();

				return _startDate;
			}
		}

		public DateTime EndDate
		{
			get
			{
				if (_endDate != DateTime.MinValue)
					return _endDate;
				
				// Open end dates (MaxValue) are excluded, so the result is the latest real end
				// date.
				var r = ResourcesUsed.Select(x => (DateTime)x.EndDate).Where(x => x != DateTime.MaxValue).ToArray();

				if(r.Length != 0)
					_endDate = r.Max();

				return _endDate;
			}
		}

		public ReadOnlyCollection<ResourcesUsedReferenceObject> ResourcesUsed
		{
			get
			{
				// A null filter lets every id through; ids with no object in the shared storage
				// are dropped.
				return _ru
					.Where(x => _ruIdFiltered?.Contains(x) ?? true)
					.Select(x => _storageShared.GetRuById(x))
					.SkipNulls()
					.ToList()
					.AsReadOnly();
			}
		}

		public ReadOnlyCollection<ResourcesUsedReferenceObject> AllResourcesUsed
		{
			get
			{
				return _ru
					.Select(x => _storageShared.GetRuById(x))
					.SkipNulls()
					.ToList()
					.AsReadOnly();
			}
		}

		internal void Init()
		{
			_storageShared.AddUsage(_ru, _resourcesManagerId);
		}

		internal void AcceptFilter(HashSet<int> ruIdFiltered, bool fromRawSource = true)
		{
			// With fromRawSource false the new set is intersected with the current filter, e.g.
			// current {1,2,3} and new {2,4} give {2}, so a filter must already be set.
			_ruIdFiltered = fromRawSource ? ruIdFiltered : _ruIdFiltered.Where(ruIdFiltered.Contains).ToHashSet();
		}

		internal void ClearFilter()
		{
			_ruIdFiltered = null;
		}

		internal void Clear()
		{
			_storageShared.Clear(_resourcesManagerId);
			_ru.Clear();
			ResetDateCache();
		}

		private void ResetDateCache()
		{
			this._startDate = DateTime.MinValue;
			this._endDate = DateTime.MinValue;
		}

		internal void Add(bool skipChangingObjectCheck = false, params ResourcesUsedReferenceObject[] rus)
		{
			// Objects are registered in the shared storage before their ids join this view.
			rus.ForEach(x => _storageShared.TryAdd(x, _resourcesManagerId, skipChangingObjectCheck));
			rus.ForEach(x => _ru.Add(x.SystemFields.Id));
			ResetDateCache();
		}
		
		internal bool TryRemoveRu(int resourceKey)
		{
			var r = false;
			r = _storageShared.TryRemoveRu(resourceKey, _resourcesManagerId);
			// The result is true if either the shared entry or the local id was removed.
			if (_ru.Remove((int)resourceKey))
			{
				ResetDateCache();
				r = true;
			}
			

			return r;
		}
		internal bool Contains(ResourcesUsedReferenceObject ru)
		{
			if(ru == null)
				return false;
			return Contains(ru.SystemFields.Id);
		}

		internal bool TryUpdateShared(ResourcesUsedReferenceObject ru)
		{
			ResetDateCache();
			return _storageShared.TryUpdate(ru);
		}
		
		internal bool Contains(int ruId)
		{
			return _ru.Contains(ruId) && _storageShared.Contains(ruId);
		}

		internal ResourcesUsedReferenceObject GetRUById(int id)
		{
			// The local id check keeps objects that belong only to other managers out of reach.
			if (!_ru.Contains(id))
				return null;

			return _storageShared.GetRuById(id);
		}

		internal List<ResourcesUsedReferenceObject> GetRusByIds(int[] ids)
		{
			List<ResourcesUsedReferenceObject> resourcesUsedList = new List<ResourcesUsedReferenceObject>(ids.Length);
			// Unknown ids are skipped; found objects keep the order of ids.
			for (int i = 0; i < ids.Length; i++)
			{
				var currentResourcesUsed = this.GetRUById(ids[i]);
				if (currentResourcesUsed != null)
					resourcesUsedList.Add(currentResourcesUsed);
			}
			return resourcesUsedList;
		}
	}
}

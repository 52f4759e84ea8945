using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;

namespace SelroLia.DOCs.Model.References
{
	// using this class instead Dictionary<int, Reference.Object> allow optimize objects loading from the server
	// because we have only identifiers on the client side, and we need object by referenceId + version
	// we can't use Dictionary<int, Reference.Object> because sometimes objects version update
	internal class LoadedObjectsCollection : Dictionary<int, ReferenceObject>
	{
		private bool _supportVersions;
		private readonly GuidToIdCache _guidToIdCache = new GuidToIdCache();
		private Dictionary<VersionKey, ReferenceObject> _objectVersions;

		public bool SupportVersions
		{
			get => _supportVersions;
			set
			{
				// Returns early so re-enabling does not discard versions already stored.
				if (_supportVersions == value)
				{
					return;
				}

				_supportVersions = value;
				// Turning versions off keeps the old dictionary; turning them on again later
				// starts a new empty one.
				if (_supportVersions)
				{
					_objectVersions = new Dictionary<VersionKey, ReferenceObject>();
				}
			}
		}

		#region Индексатор

		public ReferenceObject this[int objectId, int version]
		{
			// Throws when versions were never enabled, and KeyNotFoundException when the pair is
			// absent.
			get => _objectVersions[new VersionKey(objectId, version)];
			set => _objectVersions[new VersionKey(objectId, version)] = value;
		}

		public bool TryGetVersion(int objectId, int version, out ReferenceObject referenceObject)
		{
			return _objectVersions.TryGetValue(new VersionKey(objectId, version), out referenceObject);
		}

		public void UpdateGuidCache(int objectId, Guid guid)
		{
			// The guid only maps to an id; the object itself must also be stored under that id for
			// the guid lookup to succeed.
			_guidToIdCache.SetId(guid, objectId);
		}

		public bool TryGetValue(Guid key, out ReferenceObject value)
		{
			// Fails when either the guid is unknown or the mapped id has no loaded object.
			if (_guidToIdCache.GetId(key, out int id) && TryGetValue(id, out value))
			{
				return true;
			}

			value = null;
			return false;
		}
		#endregion
	}
}

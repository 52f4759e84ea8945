/*
 * Wraps a ReferenceDataObject with working values: version, new order, primary key, client view
 * id, state, and old parent, class and standalone values. The constructors are private, so
 * instances come only from Create and CreateMap. CreateMap builds lookup dictionaries keyed by the
 * wrapped object's Key.Id.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference {
	internal sealed class TempDataObject {
		/// <summary>
		/// Unless set, Version is 1 and NewOrder is -1; the three-argument Create overwrites
		/// Version.
		/// </summary>
		public int Version { get; set; } = 1;
		public int NewOrder { get; set; } = -1;

		private TempDataObject(ReferenceDataObject dataObject) {
			// A null object throws ArgumentNullException.
			DataObject = dataObject ?? throw new ArgumentNullException(nameof(dataObject));
		}

		private TempDataObject(ReferenceDataObject dataObject, int version, int clientViewId) : this(dataObject) {
			Version = version;
			ClientViewId = clientViewId;
		}

		public ReferenceDataObject DataObject { get; }
		public int PrimaryKey { get; set; }
		public int ClientViewId { get; set; }
		public ReferenceDataObject.States ObjectState { get; set; }

		public int OldParentId { get; set; }
		public int AccessObjectId { get; set; }

		public int OldClassId { get; set; }
		public bool OldIsStandaloneProductValue { get; set; }

		/// <summary>
		/// Takes a snapshot of the wrapped object's current ClassId into OldClassId.
		/// </summary>
		public void RefreshOldClassId() {
			OldClassId = DataObject.ClassId;
		}

		public override string ToString() {
			return DataObject.ToString();
		}

		public static TempDataObject Create(ReferenceDataObject dataObject) {
			return new TempDataObject(dataObject);
		}

		public static TempDataObject Create(ReferenceDataObject dataObject, int version, int clientViewId) {
			return new TempDataObject(dataObject, version, clientViewId);
		}

		/// <summary>
		/// Dictionary.Add throws if two objects share a Key.Id, so ids must be unique; an empty
		/// collection gives an empty map.
		/// </summary>
		public static Dictionary<int, TempDataObject> CreateMap(ReferenceDataObjectCollection dataObjects) {
			Dictionary<int, TempDataObject> map = new Dictionary<int, TempDataObject>(dataObjects.Count);
			foreach (ReferenceDataObject dataObject in dataObjects) {
				map.Add(dataObject.Key.Id, new TempDataObject(dataObject));
			}
			return map;
		}

		/// <summary>
		/// Reuses the given wrappers instead of creating new ones; duplicate ids also throw.
		/// </summary>
		public static Dictionary<int, TempDataObject> CreateMap(ICollection<TempDataObject> dataList) {
			Dictionary<int, TempDataObject> map = new Dictionary<int, TempDataObject>(dataList.Count);
			foreach (TempDataObject data in dataList) {
				map.Add(data.DataObject.Key.Id, data);
			}
			return map;
		}
	}
}

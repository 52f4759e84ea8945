/*
 * Collects the desktop objects that take part in one desktop operation, such as check-in,
 * check-out or restore, and arranges them as a tree of DesktopOperationItem entries. Create and
 * CreateAsync run a fixed order: preload parents, children and has-children flags, let each object
 * register itself through OnDesktopOperation, then fetch objects that were queued only by key and
 * register them under their queued parents. Top-level entries live in _rootItems by Guid, while
 * _items holds every distinct object by ObjectKey, so one item can sit under several parents. Sync
 * and async methods mirror each other step by step. The finished set can be turned into a
 * PacketOperationInfo.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.IO;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using AnyReferenceLink = SelroLia.DOCs.Model.References.Links.AnyReferenceLink;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;

namespace SelroLia.DOCs.Model.Desktop
{
	#region Перечисления: DesktopOperationInfoContextType

	/// <summary>
	/// Keys for contexts attached with AddContext; the operation holds at most one context per
	/// value.
	/// </summary>
	public enum DesktopOperationInfoContextType
	{
		Print,
		MoveFileReferenceObjectToStorage,
	}

	#endregion Перечисления: DesktopOperationInfoContextType

	/// <summary>
	/// Информация о рабочей операции объектов рабочего стола.
	/// </summary>
	public sealed class DesktopOperationInfo
	{
		#region Конструкторы

		/// <summary>
		/// Connection comes from the first item of any kind and the storage from the first
		/// ReferenceObject; both stay null when items is empty, and the storage also stays null
		/// when no ReferenceObject is present.
		/// </summary>
		private DesktopOperationInfo(DesktopOperationType type, IEnumerable<DesktopObject> items)
		{
			Type = type;
			Connection = items.FirstOrDefault()?.Reference.Connection;
			_storage = items.OfType<ReferenceObject>().FirstOrDefault()?.Reference.Storage;
		}

		#endregion Конструкторы

		#region Методы

		/// <summary>
		/// The order matters: loading comes first so that registration sees preloaded parents and
		/// children, and ProcessAddedItems runs last to fetch and attach the objects that
		/// registration queued by key through AddItem(int, int, ...).
		/// </summary>
		internal static DesktopOperationInfo Create(
			DesktopOperationType type,
			IEnumerable<DesktopObject> items,
			int packetSize,
			Dictionary<int, bool> restoreChildrenForGroups = null)
		{
			var operation = new DesktopOperationInfo(type, items);
			operation.OnLoad(items);
			operation._restoreChildrenForGroups = restoreChildrenForGroups;
			OnDesktopOperation(operation, items, packetSize);
			operation.ProcessAddedItems(packetSize);
			return operation;
		}

		/// <summary>
		/// Same sequence as Create, with the token passed to loading and to processing of queued
		/// keys; the registration step itself runs synchronously.
		/// </summary>
		internal static async ValueTask<DesktopOperationInfo> CreateAsync(
			DesktopOperationType type,
			IEnumerable<DesktopObject> items,
			int packetSize,
			CancellationToken token,
			Dictionary<int, bool> restoreChildrenForGroups = null)
		{
			var operation = new DesktopOperationInfo(type, items);
			await operation.OnLoadAsync(items, token).ConfigureAwait(false);
			operation._restoreChildrenForGroups = restoreChildrenForGroups;
			OnDesktopOperation(operation, items, packetSize);
			await operation.ProcessAddedItemsAsync(token, packetSize).ConfigureAwait(false);
			return operation;
		}

		/// <summary>
		/// Each item registers with a null parent, so it becomes a root entry; the packet set is
		/// created with the ReferenceObjects and packetSize before the loop and disposed after it.
		/// </summary>
		private static void OnDesktopOperation(DesktopOperationInfo operation, IEnumerable<DesktopObject> items, int packetSize)
		{
			using (new ReferenceObjectPacketSet(items.OfType<ReferenceObject>(), packetSize))
			{
				foreach (DesktopObject item in items)
				{
					item.OnDesktopOperation(operation, null);
				}
			}
		}

		/// <summary>
		/// The root values are copied into a list first, so the linked-object walk works on a fixed
		/// snapshot while new roots may be added to _rootItems.
		/// </summary>
		public void AddNewLinkedObjects()
		{
			ICollection<DesktopOperationItem> values = _rootItems.Values;
			var items = new List<DesktopOperationItem>(values.Count);
			items.AddRange(values);
			AddNewLinkedObjects(items);
			// Linked objects can queue further objects by key, which are fetched and attached
			// here.
			ProcessAddedItems();
		}

		public async ValueTask AddNewLinkedObjectsAsync(CancellationToken token = default)
		{
			ICollection<DesktopOperationItem> values = _rootItems.Values;
			var items = new List<DesktopOperationItem>(values.Count);
			items.AddRange(values);
			await AddNewLinkedObjectsAsync(items, token).ConfigureAwait(false);
			await ProcessAddedItemsAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// For CheckIn, has-children values are loaded first. Each item then fills two maps per
		/// reference with objects whose parents or children must be loaded, and each map is loaded
		/// with one recursive call per reference.
		/// </summary>
		private void OnLoad(IEnumerable<DesktopObject> items)
		{
			if (Type == DesktopOperationType.CheckIn)
			{
				LoadHasChildrenValue(items);
			}
			var loadingParents = new Dictionary<Reference, List<ReferenceObject>>();
			var loadingChildren = new Dictionary<Reference, List<ReferenceObject>>();
			foreach (DesktopObject item in items)
			{
				item.OnDesktopOperationLoad(loadingParents, loadingChildren, this);
			}
			foreach (KeyValuePair<Reference, List<ReferenceObject>> objects in loadingParents)
			{
				Reference reference = objects.Key;
				var loadDeleted = reference.LoadSettings.LoadDeleted;
				try
				{
					// Deleted parents are loaded too; the previous LoadDeleted value is put back
					// in finally, even when RecursiveLoad throws.
					reference.LoadSettings.LoadDeleted = true;
					reference.RecursiveLoad(objects.Value, RelationLoadSettings.RecursiveLoadDirection.Parents);
				}
				finally
				{
					reference.LoadSettings.LoadDeleted = loadDeleted;
				}
			}
			foreach (KeyValuePair<Reference, List<ReferenceObject>> objects in loadingChildren)
			{
				// Children are loaded with the reference's own LoadDeleted setting, unchanged.
				objects.Key.RecursiveLoad(objects.Value, RelationLoadSettings.RecursiveLoadDirection.Children);
			}
		}

		/// <summary>
		/// Mirrors OnLoad, with each load awaited and given the token.
		/// </summary>
		private async ValueTask OnLoadAsync(IEnumerable<DesktopObject> items, CancellationToken token)
		{
			if (Type == DesktopOperationType.CheckIn)
			{
				await LoadHasChildrenValueAsync(items, token).ConfigureAwait(false);
			}

			var loadingParents = new Dictionary<Reference, List<ReferenceObject>>();
			var loadingChildren = new Dictionary<Reference, List<ReferenceObject>>();
			foreach (DesktopObject item in items)
			{
				item.OnDesktopOperationLoad(loadingParents, loadingChildren, this);
			}
			foreach (KeyValuePair<Reference, List<ReferenceObject>> objects in loadingParents)
			{
				Reference reference = objects.Key;
				var loadDeleted = reference.LoadSettings.LoadDeleted;
				try
				{
					reference.LoadSettings.LoadDeleted = true;
					await reference.RecursiveLoadAsync(objects.Value, RelationLoadSettings.RecursiveLoadDirection.Parents, token: token).ConfigureAwait(false);
				}
				finally
				{
					reference.LoadSettings.LoadDeleted = loadDeleted;
				}
			}
			foreach (KeyValuePair<Reference, List<ReferenceObject>> objects in loadingChildren)
			{
				await objects.Key.RecursiveLoadAsync(objects.Value, RelationLoadSettings.RecursiveLoadDirection.Children, token: token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Makes one parameter load per reference, only for the objects chosen by
		/// GetObjectsWithUnloadedHasChildrenValue; it returns at once when none are chosen.
		/// </summary>
		private static void LoadHasChildrenValue(IEnumerable<DesktopObject> items)
		{
			Dictionary<Reference, List<ReferenceObject>> map = GetObjectsWithUnloadedHasChildrenValue(items);

			if (map.Count == 0)
			{
				return;
			}

			foreach (KeyValuePair<Reference, List<ReferenceObject>> pair in map)
			{
				LoadSettings loadSettings = CreateLoadSettingsForHasChildrenValue(pair.Key);
				RelationTree.LoadParameters(pair.Value, loadSettings);
			}
		}

		/// <summary>
		/// Async mirror of LoadHasChildrenValue, with the loads run one after another.
		/// </summary>
		private static async ValueTask LoadHasChildrenValueAsync(IEnumerable<DesktopObject> items, CancellationToken token)
		{
			Dictionary<Reference, List<ReferenceObject>> map = GetObjectsWithUnloadedHasChildrenValue(items);

			if (map.Count == 0)
			{
				return;
			}

			foreach (KeyValuePair<Reference, List<ReferenceObject>> pair in map)
			{
				LoadSettings loadSettings = CreateLoadSettingsForHasChildrenValue(pair.Key);
				await RelationTree.LoadParametersAsync(pair.Value, loadSettings, token).ConfigureAwait(false);
			}
		}

		private static LoadSettings CreateLoadSettingsForHasChildrenValue(Reference reference)
		{
			// OmitHasChildrenCheck is set to false so that the load performs the has-children
			// check.
			return new LoadSettings(reference.ParameterGroup, false) { OmitHasChildrenCheck = false };
		}

		/// <summary>
		/// Only ReferenceObjects whose has-children value is not yet loaded are picked: in a Simple
		/// hierarchy only those checked out for delete, in a Complex hierarchy only those that are
		/// not. Other hierarchy types are skipped.
		/// </summary>
		private static Dictionary<Reference, List<ReferenceObject>> GetObjectsWithUnloadedHasChildrenValue(IEnumerable<DesktopObject> items)
		{
			var map = new Dictionary<Reference, List<ReferenceObject>>();

			foreach (ReferenceObject referenceObject in items.OfType<ReferenceObject>())
			{
				switch (referenceObject.Reference.ParameterGroup.HierarchyType)
				{
					case ReferenceHierarchyType.Simple:
						if (referenceObject.LockState == ReferenceObjectLockState.CheckedOutForDelete && !referenceObject.IsHasChildrenLoaded)
						{
							AppendObjectWithUnloadedHasChildrenValue(referenceObject, map);
						}

						break;

					case ReferenceHierarchyType.Complex:
						if (referenceObject.LockState != ReferenceObjectLockState.CheckedOutForDelete && !referenceObject.IsHasChildrenLoaded)
						{
							AppendObjectWithUnloadedHasChildrenValue(referenceObject, map);
						}

						break;
				}
			}

			return map;
		}

		/// <summary>
		/// Gets or creates the list for the object's reference, then appends the object to it.
		/// </summary>
		private static void AppendObjectWithUnloadedHasChildrenValue(ReferenceObject referenceObject, Dictionary<Reference, List<ReferenceObject>> objectsMap)
		{
			if (!objectsMap.TryGetValue(referenceObject.Reference, out List<ReferenceObject> referenceObjects))
			{
				objectsMap.Add(referenceObject.Reference, referenceObjects = new List<ReferenceObject>());
			}

			referenceObjects.Add(referenceObject);
		}

		/// <summary>
		/// Works in rounds: it loads link relations for objects not checked out for delete,
		/// registers the linked objects that FillLinks finds, and recurses on the items added in
		/// that round. Recursion stops with the first round that adds no item.
		/// </summary>
		private void AddNewLinkedObjects(ICollection<DesktopOperationItem> items)
		{
			var addedItems = new List<DesktopOperationItem>();
			// A deferred query, so it is evaluated once by LoadLinks and again by FillLinks.
			IEnumerable<ReferenceObject> objects = items.Select(item => item.Item).OfType<ReferenceObject>().Where(ro => ro.LockState != ReferenceObjectLockState.CheckedOutForDelete);
			LoadLinks(objects);
			FillLinks(objects, addedItems);
			if (addedItems.Count > 0)
			{
				AddNewLinkedObjects(addedItems);
			}
		}

		private async ValueTask AddNewLinkedObjectsAsync(ICollection<DesktopOperationItem> items, CancellationToken token)
		{
			var addedItems = new List<DesktopOperationItem>();
			IEnumerable<ReferenceObject> objects = items.Select(item => item.Item).OfType<ReferenceObject>().Where(ro => ro.LockState != ReferenceObjectLockState.CheckedOutForDelete);
			await LoadLinksAsync(objects, token).ConfigureAwait(false);
			FillLinks(objects, addedItems);
			if (addedItems.Count > 0)
			{
				await AddNewLinkedObjectsAsync(addedItems, token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Groups the objects by reference and fills link relations with one call per reference;
		/// references whose classes have no matching relation are skipped.
		/// </summary>
		private static void LoadLinks(IEnumerable<ReferenceObject> objects)
		{
			foreach (IGrouping<Reference, ReferenceObject> referenceGrouping in objects.GroupBy(ro => ro.Reference))
			{
				HashSet<ParameterGroup> linkGroups = GetLinkGroups(referenceGrouping);
				if (linkGroups.Count != 0)
				{
					LoadSettings loadSettings = BuildLinksLoadSettings(referenceGrouping, linkGroups);
					RelationTree.Fill(referenceGrouping, loadSettings);
				}
			}
		}

		/// <summary>
		/// Async mirror of LoadLinks.
		/// </summary>
		private static async ValueTask LoadLinksAsync(IEnumerable<ReferenceObject> objects, CancellationToken token)
		{
			IEnumerable<IGrouping<Reference, ReferenceObject>> groupings = objects.GroupBy(ro => ro.Reference);
			foreach (IGrouping<Reference, ReferenceObject> referenceGrouping in groupings)
			{
				HashSet<ParameterGroup> linkGroups = GetLinkGroups(referenceGrouping);
				if (linkGroups.Count != 0)
				{
					LoadSettings loadSettings = BuildLinksLoadSettings(referenceGrouping, linkGroups);
					await RelationTree.FillAsync(referenceGrouping, loadSettings, token: token).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Collects the relations of every distinct non-null class in the group, so objects of the
		/// same class are looked at once.
		/// </summary>
		private static HashSet<ParameterGroup> GetLinkGroups(IGrouping<Reference, ReferenceObject> referenceGrouping)
		{
			var linkGroups = new HashSet<ParameterGroup>();
			IEnumerable<IGrouping<ClassObject, ReferenceObject>> classGroupings = referenceGrouping.GroupBy(ro => ro.Class);
			foreach (IGrouping<ClassObject, ReferenceObject> classGrouping in classGroupings)
			{
				if (classGrouping.Key != null)
				{
					foreach (ParameterGroup relation in classGrouping.Key.GetRelations())
					{
						// A relation is kept if it is an any-reference link, or if it is a link
						// group whose slave group exists and supports the desktop. For example, a
						// link group with a null SlaveGroup is skipped.
						if (!relation.IsAnyReferenceLink && (!relation.IsLinkGroup || !(relation.SlaveGroup?.SupportsDesktop ?? false)))
						{
							continue;
						}
						linkGroups.Add(relation);
					}
				}
			}
			return linkGroups;
		}

		private static LoadSettings BuildLinksLoadSettings(IGrouping<Reference, ReferenceObject> referenceGrouping, HashSet<ParameterGroup> linkGroups)
		{
			// Starts from the reference's parameter group and adds every collected relation to it.
			var loadSettings = new LoadSettings(referenceGrouping.Key.ParameterGroup);
			foreach (ParameterGroup linkGroup in linkGroups)
			{
				loadSettings.AddRelation(linkGroup);
			}

			return loadSettings;
		}

		/// <summary>
		/// Gathers linked objects that are checked out for add from to-one links, one-to-many links
		/// and any-reference links. It preloads them like Create does and registers each with a
		/// null parent; only non-null results are passed back in addedItems.
		/// </summary>
		private void FillLinks(IEnumerable<ReferenceObject> objects, List<DesktopOperationItem> addedItems)
		{
			var referenceObjects = new List<ReferenceObject>();
			foreach (ReferenceObject referenceObject in objects)
			{
				foreach (OneToOneLink link in referenceObject.Links.ToOne)
				{
					if (link.LinkGroup.SlaveGroup?.SupportsDesktop ?? false)
					{
						ReferenceObject linkedObject = link.LinkedObject;
						if (linkedObject != null && linkedObject.LockState == ReferenceObjectLockState.CheckedOutForAdd)
						{
							referenceObjects.Add(linkedObject);
						}
					}
				}
				// Only OneToManyLink instances are walked; other kinds of to-many links are
				// skipped.
				foreach (OneToManyLink link in referenceObject.Links.ToMany.OfType<OneToManyLink>())
				{
					if (link.LinkGroup.SlaveGroup?.SupportsDesktop ?? false)
					{
						foreach (ReferenceObject linkedObject in link)
						{
							if (linkedObject.LockState == ReferenceObjectLockState.CheckedOutForAdd)
							{
								referenceObjects.Add(linkedObject);
							}
						}
					}
				}
				foreach (AnyReferenceLink link in referenceObject.Links.AnyReference)
				{
					// Here desktop support is checked on each linked object's own reference, not
					// on a slave group.
					foreach (ReferenceObject linkedObject in link.Where(obj => obj.Reference.ParameterGroup.SupportsDesktop))
					{
						if (linkedObject.LockState == ReferenceObjectLockState.CheckedOutForAdd)
						{
							referenceObjects.Add(linkedObject);
						}
					}
				}
			}
			// Preloading runs before registration, as in Create.
			OnLoad(referenceObjects);
			foreach (ReferenceObject referenceObject in referenceObjects)
			{
				DesktopOperationItem item = referenceObject.OnDesktopOperation(this, null);
				if (item != null)
				{
					addedItems.Add(item);
				}
			}
		}

		/// <summary>
		/// packetSize is raised to at least PacketSize (500), so a request for 100 uses 500. Each
		/// pass of the while loop handles the keys queued so far, grouped by reference id.
		/// </summary>
		private void ProcessAddedItems(int packetSize = PacketSize)
		{
			if (packetSize < PacketSize)
			{
				packetSize = PacketSize;
			}

			while (_itemsForAdd != null && _itemsForAdd.Count > 0)
			{
				var map = _itemsForAdd.GroupBy(item => item.Key.ReferenceId);
				// The field is cleared before registration because registration can queue new keys
				// into a fresh dictionary; the next pass picks those up. The grouping query still
				// holds the old dictionary.
				_itemsForAdd = null;
				foreach (var referenceGrouping in map)
				{
					// Maps each object id to its queued parents; Object is filled in by the finds
					// below.
					Dictionary<int, ObjectParents> addedItems = referenceGrouping.ToDictionary(item => item.Key.ObjectId, item => new ObjectParents(item.Value));
					Reference reference = Connection.GetReference(referenceGrouping.Key, _storage, true);
					var loadDeleted = reference.LoadSettings.LoadDeleted;
					// Configuration settings are cleared and held only for the duration of the
					// finds.
					using (reference.ClearAndHoldUseConfigurationSettings())
					{
						try
						{
							// Deleted objects are found only for a Restore operation.
							reference.LoadSettings.LoadDeleted = Type == DesktopOperationType.Restore;
							// Ids are fetched in packets: with 1200 ids and packetSize 500, finds
							// run on 500 and 500 ids inside the loop, and on the last 200 after
							// it.
							var objectIds = new List<int>(packetSize > addedItems.Count ? addedItems.Count : packetSize);
							foreach (KeyValuePair<int, ObjectParents> pair in addedItems)
							{
								objectIds.Add(pair.Key);
								if (objectIds.Count == packetSize)
								{
									foreach (ReferenceObject referenceObject in reference.Find(objectIds))
									{
										// Results are matched back by base object id; an id that
										// is not found leaves Object null.
										addedItems[referenceObject._baseObject.Id].Object = referenceObject;
									}
									objectIds.Clear();
								}
							}
							if (objectIds.Count > 0)
							{
								foreach (ReferenceObject referenceObject in reference.Find(objectIds))
								{
									addedItems[referenceObject._baseObject.Id].Object = referenceObject;
								}
							}
						}
						finally
						{
							reference.LoadSettings.LoadDeleted = loadDeleted;
						}
					}
					// A found object is registered once for each parent queued for it; these calls
					// may queue more keys for the next pass.
					foreach (ObjectParents referenceItems in addedItems.Values)
					{
						if (referenceItems.Object != null)
						{
							foreach (DesktopOperationItem parent in referenceItems.Parents)
							{
								referenceItems.Object.OnDesktopOperation(this, parent);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Async mirror of ProcessAddedItems; packSize only sets the list's initial capacity.
		/// </summary>
		private async ValueTask ProcessAddedItemsAsync(CancellationToken token, int packetSize = PacketSize)
		{
			if (packetSize < PacketSize)
			{
				packetSize = PacketSize;
			}

			while (_itemsForAdd != null && _itemsForAdd.Count > 0)
			{
				var map = _itemsForAdd.GroupBy(item => item.Key.ReferenceId);
				_itemsForAdd = null;
				foreach (System.Linq.IGrouping<int, KeyValuePair<ObjectKey, List<DesktopOperationItem>>> referenceGrouping in map)
				{
					Dictionary<int, ObjectParents> addedItems = referenceGrouping.ToDictionary(item => item.Key.ObjectId, item => new ObjectParents(item.Value));
					Reference reference = Connection.GetReference(referenceGrouping.Key, _storage, true);
					var loadDeleted = reference.LoadSettings.LoadDeleted;
					using (reference.ClearAndHoldUseConfigurationSettings())
					{
						try
						{
							reference.LoadSettings.LoadDeleted = Type == DesktopOperationType.Restore;
							var packSize = packetSize > addedItems.Count ? addedItems.Count : packetSize;
							var objectIds = new List<int>(packSize);
							foreach (KeyValuePair<int, ObjectParents> pair in addedItems)
							{
								objectIds.Add(pair.Key);
								if (objectIds.Count == packetSize)
								{
									foreach (ReferenceObject referenceObject in await reference.FindAsync(objectIds, token: token).ConfigureAwait(false))
									{
										addedItems[referenceObject._baseObject.Id].Object = referenceObject;
									}
									objectIds.Clear();
								}
							}
							if (objectIds.Count > 0)
							{
								foreach (ReferenceObject referenceObject in await reference.FindAsync(objectIds, token: token).ConfigureAwait(false))
								{
									addedItems[referenceObject._baseObject.Id].Object = referenceObject;
								}
							}
						}
						finally
						{
							reference.LoadSettings.LoadDeleted = loadDeleted;
						}
					}
					foreach (ObjectParents referenceItems in addedItems.Values)
					{
						if (referenceItems.Object != null)
						{
							foreach (DesktopOperationItem parent in referenceItems.Parents)
							{
								referenceItems.Object.OnDesktopOperation(this, parent);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns every distinct object in the operation, nested ones included, not just the
		/// roots.
		/// </summary>
		public List<DesktopObject> GetObjects()
		{
			return _items.Values.Select(item => item.Item).ToList();
		}

		/// <summary>
		/// Looks only among root entries; null input or an unknown Guid gives null.
		/// </summary>
		public DesktopOperationItem Find(DesktopObject desktopObject)
		{
			return desktopObject != null && _rootItems.TryGetValue(desktopObject.Guid, out DesktopOperationItem item) ? item : null;
		}

		/// <summary>
		/// Checks root entries only.
		/// </summary>
		public bool Contains(DesktopOperationItem item)
		{
			return item != null && _rootItems.ContainsKey(item.Item.Guid);
		}

		/// <summary>
		/// Only root entries can be removed here; the removal then cascades through the item's
		/// children.
		/// </summary>
		public bool Remove(DesktopOperationItem item)
		{
			if (item == null)
			{
				return false;
			}
			bool removed = _rootItems.Remove(item.Item.Guid);
			if (removed)
			{
				RemoveItem(item);
			}
			return removed;
		}

		/// <summary>
		/// The code treats an OnRemove result of -1 as a reason to stop, and 0 as the point where
		/// the object leaves _items. Any other result keeps the object in _items, but the walk
		/// still goes on into the children, with this item passed as their parent.
		/// </summary>
		private void RemoveItem(DesktopOperationItem item, DesktopOperationItem parent = null)
		{
			int removed = item.OnRemove(parent);
			if (removed != -1)
			{
				if (removed == 0)
				{
					// The cast holds because AddItem only stores ReferenceObjects.
					var objectKey = ((ReferenceObject)item.Item).GetObjectKey();
					_items.Remove(objectKey);
				}
				foreach (DesktopOperationItem child in item.Items.Values)
				{
					RemoveItem(child, item);
				}
			}
		}

		/// <summary>
		/// Preloads the single object as Create does, then registers it as a root with true as the
		/// third argument; queued keys are not processed here.
		/// </summary>
		public DesktopOperationItem Add(DesktopObject desktopObject)
		{
			if (desktopObject == null)
			{
				throw new ArgumentNullException(nameof(desktopObject));
			}

			OnLoad(new[] { desktopObject });
			return desktopObject.OnDesktopOperation(this, null, true);
		}

		/// <summary>
		/// Сделать проверку, можно или нельзя добавлять объект в операцию.
		/// </summary>
		private bool CanAdd(DesktopObject desktopObject)
		{
			// CheckOut also rejects ReferenceObjects whose MasterServerId is not 0; operation
			// types not listed accept any object.
			switch (Type)
			{
				case DesktopOperationType.CheckOut:
					return desktopObject.CanCheckOut && (desktopObject is not ReferenceObject ro || ro.SystemFields.MasterServerId == 0);
				case DesktopOperationType.CheckOutForDelete:
					return desktopObject.CanCheckOut;
				case DesktopOperationType.CheckIn:
					return desktopObject.CanCheckIn;
				case DesktopOperationType.UndoCheckOut:
					return desktopObject.CanUndoCheckOut;
			}
			return true;
		}

		/// <summary>
		/// Objects refused by CanAdd and objects that are not ReferenceObjects give null. An object
		/// already known by its ObjectKey reuses its existing item, so it can sit under several
		/// parents, and it gives null if it is already under this parent.
		/// </summary>
		internal DesktopOperationItem AddItem(DesktopObject item, DesktopOperationItem parent, bool ignoreMultipleEntry)
		{
			if (!CanAdd(item) || item is not ReferenceObject referenceObject)
			{
				return null;
			}
			Dictionary<Guid, DesktopOperationItem> rootItems = parent == null ? _rootItems : parent.Items;
			var objectKey = referenceObject.GetObjectKey();
			if (!_items.TryGetValue(objectKey, out DesktopOperationItem desktopOperationItem))
			{
				desktopOperationItem = new DesktopOperationItem(item);
				_items.Add(objectKey, desktopOperationItem);
			}
			else if (rootItems.ContainsKey(item.Guid))
			{
				return null;
			}
			rootItems.Add(desktopOperationItem.Item.Guid, desktopOperationItem);
			var entryCount = desktopOperationItem.OnAdd(parent);
			// Unless ignoreMultipleEntry is set, the item is returned only when OnAdd reports 1.
			// Any other count gives null after the item has already been linked under the parent.
			if (!ignoreMultipleEntry && entryCount != 1)
			{
				return null;
			}
			return desktopOperationItem;
		}

		/// <summary>
		/// Добавление объекта ключом в операцию.
		/// </summary>
		internal void AddItem(int referenceId, int objectId, DesktopOperationItem parent)
		{
			// A known key is linked at once under the parent, or under the roots when the parent
			// is null. An unknown key queues the parent, which may be null, for ProcessAddedItems.
			var objectKey = new ObjectKey(referenceId, objectId);
			if (_items.TryGetValue(objectKey, out DesktopOperationItem desktopOperationItem))
			{
				Dictionary<Guid, DesktopOperationItem> rootItems = parent == null ? _rootItems : parent.Items;
				if (!rootItems.ContainsKey(desktopOperationItem.Item.Guid))
				{
					rootItems.Add(desktopOperationItem.Item.Guid, desktopOperationItem);
					desktopOperationItem.OnAdd(parent);
				}
			}
			else
			{
				_itemsForAdd ??= new Dictionary<ObjectKey, List<DesktopOperationItem>>();
				if (!_itemsForAdd.TryGetValue(objectKey, out List<DesktopOperationItem> referencePair))
				{
					_itemsForAdd.Add(objectKey, referencePair = new List<DesktopOperationItem>());
				}
				referencePair.Add(parent);
			}
		}

		/// <summary>
		/// Adds every distinct ReferenceObject to the packet and records, per reference id, the
		/// union of the ids of the parameters loaded on those objects.
		/// </summary>
		internal PacketOperationInfo CreatePacketOperation()
		{
			var packetOperation = new PacketOperationInfo();
			Dictionary<int, HashSet<int>> parametersMap = packetOperation.LoadParametersMap = new Dictionary<int, HashSet<int>>();
			foreach (DesktopObject item in GetObjects())
			{
				if (item is ReferenceObject referenceObject)
				{
					int referenceId = referenceObject.Reference.Id;
					// isFile is true for objects that are in the operation only as children, not
					// as roots.
					var isFile = !_rootItems.ContainsKey(referenceObject.Guid);
					packetOperation.AddObject(referenceId, referenceObject.Id, isFile, _restoreChildrenForGroups);
					if (!parametersMap.TryGetValue(referenceId, out HashSet<int> loadParameters))
					{
						parametersMap.Add(referenceId, loadParameters = new HashSet<int>());
					}
					foreach (Parameter parameter in referenceObject.ParameterValues.Container.GetLoaded())
					{
						if (parameter != null)
						{
							loadParameters.Add(parameter.ParameterInfo.Id);
						}
					}
				}
			}
			return packetOperation;
		}

		public override string ToString()
		{
			return Type.ToString();
		}

		/// <summary>
		/// A context replaces any earlier one of the same Type; null throws.
		/// </summary>
		public void AddContext(DesktopOperationInfoContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}
			(_contexts ??= new Dictionary<DesktopOperationInfoContextType, DesktopOperationInfoContext>())[context.Type] = context;
		}

		/// <summary>
		/// Returns null when no context of that type was added.
		/// </summary>
		public DesktopOperationInfoContext FindContext(DesktopOperationInfoContextType type)
		{
			return _contexts != null && _contexts.TryGetValue(type, out DesktopOperationInfoContext context) ? context : null;
		}

		#endregion Методы

		#region Свойства

		public ServerConnection Connection { get; }

		public DesktopOperationType Type { get; }

		/// <summary>
		/// Counts root entries only.
		/// </summary>
		public int Count => _rootItems.Count;

		/// <summary>
		/// Builds a new read-only copy on each call.
		/// </summary>
		public ReadOnlyCollection<DesktopOperationItem> Items => _rootItems.Values.ToList().AsReadOnly();

		public string Comment
		{
			get => _comment;
			// Null is stored as an empty string.
			set => _comment = value ?? string.Empty;
		}

		public bool KeepCheckedOut { get; set; }

		#endregion Свойства

		#region Поля

		/// <summary>
		/// Top-level entries keyed by the object's Guid.
		/// </summary>
		private readonly Dictionary<Guid, DesktopOperationItem> _rootItems =
			new Dictionary<Guid, DesktopOperationItem>();

		/// <summary>
		/// Keys still to be fetched, each with the parents waiting for it; null when nothing is
		/// queued.
		/// </summary>
		private Dictionary<ObjectKey, List<DesktopOperationItem>> _itemsForAdd;

		/// <summary>
		/// Every distinct object in the operation, roots and nested, keyed by ObjectKey.
		/// </summary>
		private readonly Dictionary<ObjectKey, DesktopOperationItem> _items =
			new Dictionary<ObjectKey, DesktopOperationItem>();

		private string _comment = string.Empty;

		private Dictionary<DesktopOperationInfoContextType, DesktopOperationInfoContext> _contexts;

		/// <summary>
		/// Storage passed to GetReference when queued keys are fetched.
		/// </summary>
		private readonly ReferencesStorage _storage;

		/// <summary>
		/// Default and lower bound for the number of ids per find.
		/// </summary>
		internal const int PacketSize = 500;

		/// <summary>
		/// Passed through to each AddObject call in CreatePacketOperation.
		/// </summary>
		private Dictionary<int, bool> _restoreChildrenForGroups;

		#endregion Поля

		#region Вложенные типы

		/// <summary>
		/// Pairs the parents queued for one key with the object found for it; Object stays null
		/// when the find does not return it.
		/// </summary>
		private sealed class ObjectParents
		{
			public readonly List<DesktopOperationItem> Parents;
			public ReferenceObject Object;

			public ObjectParents(List<DesktopOperationItem> parents)
			{
				Parents = parents;
			}
		}

		#endregion Вложенные типы
	}
}

/*
 * Commits a batch of edited reference objects in one server request and then runs the follow-up
 * steps. EndChanges and EndChangesAsync dedupe and validate the batch, raise the applying and
 * saving events, check parents, build data objects and check uniqueness. They then send a single
 * ChangeObjects call, apply the returned data back to the objects and unlock the ones the server
 * did not return. After that they save applicability and finish with OnEndChanges, which renumbers
 * sibling order values in place and dispatches design-context events. The synchronous and
 * asynchronous paths follow the same step order, and PreventChange is cleared in a finally block
 * whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Applicability;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.Model.References
{
    using static SelroLia.DOCs.Resources.Strings.Messages;
    using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
    using ParameterGroupType = SelroLia.DOCs.Model.Structure.ParameterGroupType;
    using Strings = SelroLia.DOCs.Resources.Strings;

	internal static class ReferenceObjectStaticSaveSet
	{
		public static bool EndChanges(IEnumerable<ReferenceObject> objects)
		{
			// A null input stays null here, so a null or empty batch returns true without raising
			// any event or contacting the server.
			var references = objects?.TakeCollection() ?? null;

			if (references.IsNullOrEmpty())
			{
				return true;
			}

			// The && short-circuits: Save runs only if no object vetoed in OnBeginChanges, and the
			// applicability and end-of-edit steps run only after a successful save; otherwise
			// false is returned without them.
			if (OnBeginChanges(references, out var objectsMap) && Save(objectsMap))
			{
				// This receives the raw collection, which may still hold nulls and repeated
				// objects, while OnEndChanges gets the Guid-deduplicated map values.
				SaveApplicabilityObjects(references);
				OnEndChanges(objectsMap.Values, objectsMap.Count);

				return true;
			}

			return false;
		}
		public async static ValueTask<bool> EndChangesAsync(IEnumerable<ReferenceObject> objects, CancellationToken token)
		{
			var referenceObjects = objects?.TakeCollection() ?? null;

			if (referenceObjects.IsNullOrEmpty())
			{
				return true;
			}

			if (OnBeginChanges(referenceObjects, out var objectsMap) && await SaveAsync(objectsMap, token).ConfigureAwait(false))
			{
				await SaveApplicabilityObjectsAsync(referenceObjects, token).ConfigureAwait(false);
				OnEndChanges(objectsMap.Values, objectsMap.Count);

				return true;
			}

			return false;
        }


		/// <summary>
		/// Builds the Guid-keyed map the rest of the save works on, skipping null entries; an
		/// object appearing twice under the same Guid keeps only the last instance. Each object is
		/// validated before any event is raised, so one invalid object throws before the others are
		/// touched.
		/// </summary>
		private static bool OnBeginChanges(ICollection<ReferenceObject> referenceObjects, out Dictionary<Guid, ReferenceObject> objectsMap)
		{
			objectsMap = new Dictionary<Guid, ReferenceObject>(referenceObjects.Count);

			foreach (var referenceObject in referenceObjects)
			{
				if (referenceObject == null)
				{
					continue;
				}

				Validate(referenceObject);

				if (referenceObject.IsAdded)
				{
					// Принудительно меняем состояние объекта, чтобы событие OnSaving выполнилось даже если нет других изменений,
					// чтобы новом объекте все равно выполнился код из обработчика OnSaving.
					referenceObject._baseObject.IsModified = true;
				}

				// The indexer overwrites rather than throwing on a repeated Guid, which is what
				// makes duplicates harmless here.
				objectsMap[referenceObject.Guid] = referenceObject;
			}

			return RaiseOnApplyingChanges(objectsMap.Values);
		}


		/// <summary>
		/// Throws ArgumentException naming the object unless it is a master object that is
		/// currently in edit mode (Changing).
		/// </summary>
		public static void Validate(ReferenceObject referenceObject)
		{
			if (!referenceObject.IsMaster)
			{
				throw new ArgumentException(string.Format(Strings.Messages.ObjectIsNotReferenceObjectError, referenceObject), nameof(referenceObject));
			}

			if (!referenceObject.Changing)
			{
				throw new ArgumentException(string.Format(Strings.Messages.ObjectNotInEditModeError, referenceObject), nameof(referenceObject));
			}
		}


		public static void UnsetPreventChange(IEnumerable<ReferenceObject> referenceObjects)
		{
			foreach (var referenceObject in referenceObjects)
			{
				referenceObject.PreventChange = false;
			}
		}


		/// <summary>
		/// Objects without an undo manager are ignored; if the rest use more than one distinct undo
		/// manager the batch is rejected with an InvalidOperationException that carries no message.
		/// </summary>
		public static void CheckUndoManagers(IEnumerable<ReferenceObject> referenceObjects)
		{
			var undoManagers = referenceObjects.Where(ro => ro.HasUndoManager).Select(ro => ro.UndoManager).Distinct().ToArray();

			if (undoManagers.Length > 1)
			{
				throw new InvalidOperationException();
			}
		}


		/// <summary>
		/// Stops at the first object whose handler returns false, so objects after it never get the
		/// event and the whole batch reports failure.
		/// </summary>
		public static bool RaiseOnApplyingChanges(IEnumerable<ReferenceObject> referenceObjects)
		{
			foreach (var referenceObject in referenceObjects)
			{
				if (!referenceObject.RaiseOnApplyingChanges(true))
				{
					return false;
				}
			}

			return true;
		}


		/// <summary>
		/// The undo-manager check comes first, then saving events per object with the first veto
		/// ending the save, and only after every event passed are parent links checked.
		/// </summary>
		private static bool BeginSave(Dictionary<Guid, ReferenceObject> objectsMap)
		{
			CheckUndoManagers(objectsMap.Values);

			foreach (var referenceObjectInfo in objectsMap.Values)
			{
				if (!RaiseSaving(referenceObjectInfo))
				{
					return false;
				}
			}

			CheckParents(objectsMap);

			return true;
		}

		private async static ValueTask<bool> BeginSaveAsync(Dictionary<Guid, ReferenceObject> objectsMap, CancellationToken token)
		{
			CheckUndoManagers(objectsMap.Values);

			foreach (var referenceObjectInfo in objectsMap.Values)
			{
				if (!await RaiseSavingAsync(referenceObjectInfo, token).ConfigureAwait(false))
				{
					return false;
				}
			}

			CheckParents(objectsMap);

			return true;
		}


		/// <summary>
		/// Each data object returned by the server must match a Guid in the batch, otherwise an
		/// InvalidOperationException with that Guid is thrown. Matched objects take the server data
		/// through OnSave and are removed from the set, so what remains are the objects the server
		/// did not return.
		/// </summary>
		private static void FillSavedData(ReferenceDataObjectCollection savedDataObjects, Dictionary<Guid, ReferenceObject> objectsMap, HashSet<Guid> notChangedObjects)
		{
			foreach (var referenceDataObject in savedDataObjects)
			{
				if (!objectsMap.TryGetValue(referenceDataObject.Key.Guid, out var referenceObject))
				{
					throw new InvalidOperationException(referenceDataObject.Key.Guid.ToString());
				}

				referenceObject.OnSave(referenceDataObject, true, false);
				notChangedObjects.Remove(referenceDataObject.Key.Guid);
			}
		}

		private static bool Save(Dictionary<Guid, ReferenceObject> objectsMap)
		{
			try
			{
				if (!BeginSave(objectsMap))
				{
					return false;
				}

				var dataObjects = PrepareObjects(objectsMap);
				// Starts with every Guid in the batch; FillSavedData removes those the server
				// answered for.
				var notChangedObjects = new HashSet<Guid>(objectsMap.Keys);

				// If no object had changes, no request is sent and every object goes straight to
				// the unlock loop below.
				if (dataObjects.Count > 0)
				{
					// The first object's connection is used for the whole batch.
					var connection = objectsMap.Values.First().Reference.Connection;
					var result = SendToServer(connection, dataObjects)?.SaveResult;
					// A missing save result fails the save; the finally block still clears
					// PreventChange on every object.
					if (result == null)
					{
						return false;
					}

					FillSavedData(result, objectsMap, notChangedObjects);
				}

				foreach (var guid in notChangedObjects)
				{
					if (!objectsMap.TryGetValue(guid, out var referenceObject))
					{
						throw new InvalidOperationException(guid.ToString());
					}

					// Objects of references that support desktop are left locked; the others are
					// unlocked after a save that did not return them.
					if (referenceObject.Reference.ParameterGroup.SupportsDesktop)
					{
						continue;
					}

					referenceObject.Unlock();
				}
			}
			finally
			{
				// Runs on the success path, on a false return and on exceptions, so PreventChange
				// never stays set after a save attempt.
				UnsetPreventChange(objectsMap.Values);
			}

			return true;
		}

		/// <summary>
		/// Same steps as Save, awaiting the saving events, the uniqueness check, the server call
		/// and each unlock.
		/// </summary>
		private async static ValueTask<bool> SaveAsync(Dictionary<Guid, ReferenceObject> objectsMap, CancellationToken token)
		{
			try
			{
				if (!await BeginSaveAsync(objectsMap, token).ConfigureAwait(false))
				{
					return false;
				}

				var dataObjects = await PrepareObjectsAsync(objectsMap, token).ConfigureAwait(false);
				var notChangedObjects = new HashSet<Guid>(objectsMap.Keys);

				if (dataObjects.Count > 0)
				{
					var connection = objectsMap.Values.First().Reference.Connection;
					var result = (await SendToServerAsync(connection, dataObjects, token).ConfigureAwait(false))?.SaveResult;
					if (result == null)
					{
						return false;
					}

					FillSavedData(result, objectsMap, notChangedObjects);
				}

				foreach (var guid in notChangedObjects)
				{
					if (!objectsMap.TryGetValue(guid, out var referenceObject))
					{
						throw new InvalidOperationException(guid.ToString());
					}

					if (referenceObject.Reference.ParameterGroup.SupportsDesktop)
					{
						continue;
					}

					await referenceObject.UnlockAsync(token).ConfigureAwait(false);
				}
			}
			finally
			{
				UnsetPreventChange(objectsMap.Values);
			}

			return true;
		}

		/// <summary>
		/// Throws if the object already belongs to a save set or if its ChangesCounter is above 1,
		/// for example 2 for a nested edit. An unchanged object passes without its saving event
		/// being raised.
		/// </summary>
		private static bool RaiseSaving(ReferenceObject referenceObject)
		{
			if (referenceObject.SaveSet != null)
			{
				throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);
			}

			if (referenceObject.ChangesCounter > 1)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.ChangesCounterFormat, referenceObject, referenceObject.ChangesCounter));
			}

			return !referenceObject.IsChanged || referenceObject.RaiseSaving(true);
		}

		/// <summary>
		/// Same checks as RaiseSaving, awaiting the saving event.
		/// </summary>
		private async static ValueTask<bool> RaiseSavingAsync(ReferenceObject referenceObject, CancellationToken token)
		{
			if (referenceObject.SaveSet != null)
			{
				throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);
			}

			if (referenceObject.ChangesCounter > 1)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.ChangesCounterFormat, referenceObject, referenceObject.ChangesCounter));
			}

			return !referenceObject.IsChanged || await referenceObject.RaiseSavingAsync(true, token).ConfigureAwait(false);
		}


		/// <summary>
		/// Order values are renumbered first. Design-context events are collected before any
		/// object's OnEndChanges runs and dispatched only after all of them have run.
		/// </summary>
		public static void OnEndChanges(IEnumerable<ReferenceObject> referenceObjects, int capacity, bool createPatialLinks = false)
		{
			ReorderObjects(referenceObjects, capacity);

			var designContextEvents = CreateDesignContextEvents(referenceObjects);

            foreach (var referenceObject in referenceObjects)
			{
                referenceObject.OnEndChanges(createPatialLinks);
			}

			foreach (var data in designContextEvents)
			{
				if (data.Key is IDesignContextEventDispatcher dispatcher)
				{
					dispatcher.Dispatch(data.Value);
				}
			}
		}


		/// <summary>
		/// Groups events per reference and skips references that are not event dispatchers. A
		/// dispatcher reference gets an entry even when none of its objects qualifies, so Dispatch
		/// can be called with an empty list. An event is added only for a new object with a nonzero
		/// DesignContextId.
		/// </summary>
		private static Dictionary<Reference, List<DesignContextEvent>> CreateDesignContextEvents(IEnumerable<ReferenceObject> objects)
		{
			var result = new Dictionary<Reference, List<DesignContextEvent>>();

			foreach (var referenceObject in objects)
			{
				var reference = referenceObject.Reference;
				if (reference is not IDesignContextEventDispatcher)
				{
					continue;
				}

				if (!result.TryGetValue(reference, out var refObjects))
				{
					refObjects = new List<DesignContextEvent>();
					result[reference] = refObjects;
				}

                if (referenceObject.IsNew && referenceObject.SystemFields.DesignContextId != 0)
				{
					refObjects.Add(new OriginalSubstitutedDesignContextEvent(referenceObject.Id, referenceObject.SystemFields.DesignContextId, referenceObject.SystemFields.OriginalId));
				}
			}

			return result;
		}


		/// <summary>
		/// Deleted and recycle-bin objects are renumbered first, as removals, and then the
		/// remaining objects, as moves or insertions.
		/// </summary>
		internal static void ReorderObjects(IEnumerable<ReferenceObject> changedObjects, int capacity)
		{
			if (changedObjects.IsNullOrEmpty()) return;

			var toDeleteObjects = new List<ReferenceObject>(capacity);
			var toChangingObjects = new List<ReferenceObject>(capacity);

			foreach (var changedObject in changedObjects)
			{
				if (changedObject.IsDeleted || changedObject.IsInRecycleBin)
					toDeleteObjects.Add(changedObject);
				else
					toChangingObjects.Add(changedObject);
			}

			ReorderObjects(toDeleteObjects, isDeleting: true);
			ReorderObjects(toChangingObjects);
		}

		private static void ReorderObjects(List<ReferenceObject> changedObjects, bool isDeleting = false)
		{
			if (changedObjects.IsNullOrEmpty()) return;

			int capacity = changedObjects.Count;

			if (!TryCollectDataForReorderObjects(changedObjects, capacity, isDeleting,
				out var changingData,
				out var referencesInfo,
				out var changedObjectIds)) return;

			ReorderObjectsCore(capacity, isDeleting, changingData, referencesInfo, changedObjectIds);
		}

		/// <summary>
		/// Groups the ObjectInfo of each object by reference Id and then by grouping id, skipping
		/// references without order support. When not deleting, a non-copy whose order equals its
		/// EditableObject's order is skipped, and the Ids of the remaining objects are recorded.
		/// Returns false with default outputs when nothing qualifies.
		/// </summary>
		private static bool TryCollectDataForReorderObjects(
			IEnumerable<ReferenceObject> changedObjects,
			int capacity, bool isDeleting,
			out Dictionary<int, Dictionary<int, List<ReferenceObjectInfo>>> changingData,
			out Dictionary<int, Reference> referencesInfo,
			out HashSet<int> changedObjectIds)
		{
			changedObjectIds = new HashSet<int>(capacity);
			changingData = new Dictionary<int, Dictionary<int, List<ReferenceObjectInfo>>>(capacity);
			referencesInfo = new Dictionary<int, Reference>(capacity);

			// When not deleting, each moved object's order is lowered by one here and raised by
			// one again in the second pass of ReorderObjectsCore.
			var orderMod = isDeleting ? 0 : -1;

			foreach (var referenceObject in changedObjects)
			{
				var reference = referenceObject.Reference;
				var parameterGroup = reference.ParameterGroup;

				if (!parameterGroup.SupportsOrder) continue;

				var objectInfo = referenceObject._baseObject.ObjectInfo;

				if (!isDeleting)
				{
					// Если объект уже был создан и порядок не изменился, то ничего не делаем.
					if (!referenceObject.IsCopy && (objectInfo.Order == referenceObject.EditableObject._baseObject.ObjectInfo.Order)) continue;
					changedObjectIds.Add(referenceObject.Id);
				}

				var groupingObjectId = GetGroupingObjectId(parameterGroup, referenceObject);
				var referenceId = reference.Id;

				if (!changingData.TryGetValue(referenceId, out var changedObjectsInfo))
				{
					changedObjectsInfo = new Dictionary<int, List<ReferenceObjectInfo>>();
					changingData.Add(referenceId, changedObjectsInfo);
					referencesInfo.Add(referenceId, reference);
				}

				if (!changedObjectsInfo.TryGetValue(groupingObjectId, out var objectsInfo))
				{
					objectsInfo = new List<ReferenceObjectInfo>();
					changedObjectsInfo.Add(groupingObjectId, objectsInfo);
				}

				// This changes the object's stored order in place, not a copy.
				objectInfo.Order += orderMod;
				objectsInfo.Add(objectInfo);
			}

			if (changingData.Count == 0)
			{
				changingData = default;
				referencesInfo = default;
				changedObjectIds = default;

				return false;
			}

			return true;
		}

		/// <summary>
		/// Siblings are the children of one parent in a simple hierarchy or the rows of one master
		/// in a one-to-many table; any other reference forms a single group under id 0.
		/// </summary>
		private static int GetGroupingObjectId(ParameterGroup parameterGroup, ReferenceObject referenceObject)
		{
			if (parameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
				return referenceObject._baseObject.ObjectInfo.ParentId;
			else if (parameterGroup.Type == ParameterGroupType.TableOneToMany)
				return referenceObject.MasterObject.Id;

			return 0;
		}

		/// <summary>
		/// Sorts each group by order, ties by Id, so FindMaxLessOrderIndex can binary-search it. It
		/// then shifts the affected objects of each group and, when not deleting, spreads the moved
		/// objects onto consecutive orders.
		/// </summary>
		private static void ReorderObjectsCore(
			int capacity, bool isDeleting,
			Dictionary<int, Dictionary<int, List<ReferenceObjectInfo>>> changingData,
			Dictionary<int, Reference> referencesInfo,
			HashSet<int> changedObjectIds)
		{
			var sign = isDeleting ? -1 : 1;

			changingData.Values.SelectMany(x => x.Values).ForEach(x =>
			{
				x.Sort((a, y) =>
				{
					if (a.Order != y.Order) return a.Order.CompareTo(y.Order);

					return a.Id.CompareTo(y.Id);
				});
			});

			foreach (var (referenceId, reference) in referencesInfo)
			{
				var parameterGroup = reference.ParameterGroup;
				// For one-to-many tables, unsaved rows (Id zero or less) from reference.Objects
				// are added to the cached objects so that they are shifted as well.
				var objects = reference.Cache.GetLoadedObjects();

				if (parameterGroup.Type == ParameterGroupType.TableOneToMany)
				{
					foreach (var newObject in reference.Objects)
					{
						if (newObject.Id <= 0)
							objects.Add(newObject);
					}
				}

				foreach (var groupingObjectId in changingData[referenceId].Keys)
				{
					IEnumerable<ReferenceObject> affectedObjects;

					if (parameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
						affectedObjects = objects.Where(x => x._baseObject.ObjectInfo.ParentId == groupingObjectId);
					else if (parameterGroup.Type == ParameterGroupType.TableOneToMany)
						affectedObjects = objects.Where(x => x.MasterObject.Id == groupingObjectId);
					else
						affectedObjects = objects;

                    var changingObjects = changingData[referenceId][groupingObjectId];

                    // Первый проход, смещаем объекты, находящиеся после перемещаемых объектов на их количество.
                    foreach (var changingObject in affectedObjects)
					{
						var storageObject = changingObject._baseObject.ObjectInfo;

						// Ищем индекс максимального объекта из перемещаемых объектов, который имеет порядок меньший порядка объекта,
						// для которого отбирались данные для сравнения по порядку.
						var foundIndex = FindMaxLessOrderIndex(changingObjects, storageObject.Order);

						// Shifts by foundIndex plus one, which is the number of moved objects with
						// a lower order. Deleting example: deleted orders 2 and 5 turn order 7
						// into 7-1-1=5 and order 3 into 3-0-1=2, while order 1 gets -1 and stays
						// 1. Adding example: a moved object stored at 3 sits at 2 after orderMod,
						// so an unmoved object at 3 goes to 4 while one at 2 stays at 2.
						storageObject.Order += isDeleting ? -foundIndex : foundIndex;
						storageObject.Order += sign;
					}

					// Второй проход, смещаем перемещаемые объекты.
					if (!isDeleting)
					{
						var offsetCount = 0;

						// При добавлении объектов, порядок должен быть индивидуальным для каждого объекта, поэтому нумеруем их
						// всегда по порядку, начиная с нуля, к которому добавляем количество смещений. Новый порядок устанавливаем сразу
						// после старых объектов.

						// Для первого объекта порядок сразу сдвигаем на единицу вниз, т.к. новый порядок должен быть сразу после старого
						// порядка перемещаемого объекта.
						changingObjects[0].Order++;

						// Затем в цикле, начиная со второго объекта.
						for (var i = 1; i < changingObjects.Count; i++)
						{
							var storageObject = changingObjects[i];

							// Определяем не была ли предыдущая смена с увеличением смещения. Если была, то текущую смену увеличиваем
							// на другую единицу. Если ничего не было, то текущую смену повышаем на единицу вниз для размещения объекта
							// после старого порядка перемещаемого объекта. В любом случае, увеличиваем смещение.
							if (changingObjects[i - 1].Order - 1 == storageObject.Order + offsetCount)
							{
								storageObject.Order += ++offsetCount;
							}

							storageObject.Order++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Binary search over the sorted list that returns the index of the last element with Order
		/// below targetOrder, or -1 when there is none or the list is empty. Example: orders [2, 5]
		/// with target 5 return 0, and with target 2 they return -1.
		/// </summary>
		private static int FindMaxLessOrderIndex(List<ReferenceObjectInfo> changingObjects, int targetOrder)
		{
			var left = 0;
			var right = changingObjects.Count - 1;

			while (left <= right)
			{
				var middle = left + ((right - left) >> 1);

				if (changingObjects[middle].Order >= targetOrder)
				{
					right = middle - 1;
				}
				else
				{
					left = middle + 1;
				}
			}

			return right;
		}


		/// <summary>
		/// Only simple hierarchies are checked. A child whose parent is newly added is saved only
		/// if the parent is in the same batch, otherwise an InvalidOperationException naming the
		/// parent is thrown; a child that passes is linked to the parent again with SetParentCore.
		/// </summary>
		private static void CheckParents(Dictionary<Guid, ReferenceObject> objectsMap)
		{
			foreach (var referenceObject in objectsMap.Values)
			{
				if (referenceObject.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Simple)
				{
					continue;
				}

				var parent = referenceObject.Parent;
				if (parent == null || !parent.IsAdded)
				{
					continue;
				}

				if (!objectsMap.ContainsKey(parent.Guid))
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.CreateObjectWithAddedParentError, parent));
				}

				referenceObject.SetParentCore(parent);
			}
		}


		/// <summary>
		/// Builds a data object only for changed or added objects; added ones were already marked
		/// modified in OnBeginChanges. OnSaving also appends to the list the objects whose
		/// uniqueness must be checked.
		/// </summary>
		private static (ReferenceDataObjectCollection dataObjects, List<ReferenceObject> referenceObjectsToCheck) BeginPrepareObjects(Dictionary<Guid, ReferenceObject> objectsMap)
		{
			var dataObjects = new ReferenceDataObjectCollection(objectsMap.Count);
			var referenceObjectsToCheck = new List<ReferenceObject>(objectsMap.Count);

			foreach (var referenceObject in objectsMap.Values)
			{
				if (!referenceObject.IsChanged && !referenceObject.IsAdded)
				{
					continue;
				}

				var dataObject = referenceObject.OnSaving(true, false, true, referenceObject.IsAdded, referenceObjectsToCheck);
				dataObjects.Add(dataObject);
			}

			return (dataObjects, referenceObjectsToCheck);
		}

		private static ReferenceDataObjectCollection PrepareObjects(Dictionary<Guid, ReferenceObject> objectsMap)
		{
			var (dataObjects, referenceObjectsToCheck) = BeginPrepareObjects(objectsMap);

			// Uniqueness is checked on the client after all data objects are built and before
			// anything is sent.
			ReferenceCheckUnique.CheckUnique(referenceObjectsToCheck);

			return dataObjects;
		}

		private async static ValueTask<ReferenceDataObjectCollection> PrepareObjectsAsync(Dictionary<Guid, ReferenceObject> objectsMap, CancellationToken token)
		{
			var (dataObjects, referenceObjectsToCheck) = BeginPrepareObjects(objectsMap);

			await ReferenceCheckUnique.CheckUniqueAsync(referenceObjectsToCheck, token).ConfigureAwait(false);

			return dataObjects;
		}


		/// <summary>
		/// Sends saves and optional delete keys in one ChangeObjects request with the change
		/// timeout, and routes server faults to OnFault.
		/// </summary>
		public static ChangeObjectsResult SendToServer(ServerConnection connection, ReferenceDataObjectCollection dataObjects, List<ObjectKey> deleteList = null)
		{
			var saveData = new ChangeObjectsData
			{
				ToSave = dataObjects,
				ToDelete = deleteList,
			};
			return connection.Server.ChangeObjects(saveData, new ModelCallContext(ConnectionTimeouts.Change, null, (type, e) => OnFault(connection, type, e)));
		}

		public static ValueTask<ChangeObjectsResult> SendToServerAsync(ServerConnection connection, ReferenceDataObjectCollection dataObjects, CancellationToken token, List<ObjectKey> deleteList = null)
		{
			var saveData = new ChangeObjectsData
			{
				ToSave = dataObjects,
				ToDelete = deleteList,
			};

			return connection.Server.ChangeObjectsAsync(saveData, new ModelCallContext(ConnectionTimeouts.Change, token, null, (type, e) => OnFault(connection, type, e)));
		}


		/// <summary>
		/// Only ObjectNotUnique faults are turned into exceptions here; other fault types return
		/// without throwing. An error list yields one exception per entry: an empty list gives one
		/// general exception, a single entry is rethrown as is, and several are wrapped in an
		/// AggregateException.
		/// </summary>
		private static void OnFault(ServerConnection connection, FaultType type, ServiceDetailException e)
		{
			if (type == FaultType.ObjectNotUnique)
			{
				if (e.Error is CustomErrorData customErrorData)
				{
					var errors = customErrorData.Get<ObjectNotUniqueErrorList>();
					if (errors != null)
					{
						var exceptions = errors.Errors.Select(ex => new ObjectNotUniqueException(connection, ex)).ToArray();
                        if (exceptions.IsNullOrEmpty())
						{
							throw new ObjectNotUniqueException(connection, e);
						}

						if (exceptions.Length == 1)
						{
							throw exceptions[0];
						}

						throw new AggregateException(exceptions);
					}
				}

				throw new ObjectNotUniqueException(connection, e);
			}
		}


		internal static void SaveApplicabilityObjects(IEnumerable<ReferenceObject> refObjects)
		{
			if (refObjects.IsNullOrEmpty())
			{
				return;
			}

			// The query is lazy and is enumerated again by the checks below; it drops nulls and
			// objects whose reference lacks applicability support.
			var appRefObjects = refObjects.Where(o => o != null && o.Reference.ParameterGroup.SupportsApplicability);
			if (appRefObjects.IsNullOrEmpty())
			{
				return;
			}

			// Pairs each Guid with its Id, which is read after the save so that saved objects send
			// their server-assigned Id.
			var objIdPairs = appRefObjects.Select(o => new KeyValuePair<Guid, int>(o.Guid, o.Id));
            // The ProductsApplicability reference comes from the first object's connection; if it
            // is null, nothing is saved.
            var productsApplicabilityReference = appRefObjects.FirstOrDefault()?.Reference.Connection.References.ProductsApplicability;
			productsApplicabilityReference?.SaveAddedApplicability(objIdPairs);
		}

		/// <summary>
		/// Same filtering as SaveApplicabilityObjects, awaiting the save when the
		/// ProductsApplicability reference exists.
		/// </summary>
		internal async static ValueTask SaveApplicabilityObjectsAsync(IEnumerable<ReferenceObject> refObjects, CancellationToken token)
		{
			if (refObjects.IsNullOrEmpty())
			{
				return;
			}

			var appRefObjects = refObjects.Where(o => o != null && o.Reference.ParameterGroup.SupportsApplicability);
			if (appRefObjects.IsNullOrEmpty())
			{
				return;
			}

			var objIdPairs = appRefObjects.Select(o => new KeyValuePair<Guid, int>(o.Guid, o.Id));
			var productsApplicabilityReference = appRefObjects.FirstOrDefault()?.Reference.Connection.References.ProductsApplicability;
			if (productsApplicabilityReference != null)
			{
				await productsApplicabilityReference.SaveAddedApplicabilityAsync(objIdPairs, token).ConfigureAwait(false);
			}
		}
	}
}

/*
 * Gathers reference objects under edit into one save set, keyed by reference id plus object id,
 * and manages their shared lifetime: adding members, saving them to the server, cancelling their
 * changes, and queuing other objects for deletion. New objects get their ids from the server in a
 * single batch call before they join the set. An object that already belongs to another set pulls
 * that whole set into this one. EndChanges runs the applying-changes handlers and then Save, which
 * prepares every member, checks uniqueness, sends changed data and deletions in one request,
 * applies the returned data and unlocks members the server did not return. Cancelling first
 * deletes server-side partial objects, children before their ancestors, and then reverts each
 * object. The Changing flag starts true and is cleared when changes are ended or cancelled, after
 * which every call that checks it throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References.PacketSets;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using Strings = SelroLia.DOCs.Resources.Strings;
using RequestHandler = SelroLia.DOCs.RPC.Client.RequestHandler;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Набор объектов справочника для сохранения.
	/// </summary>
	/// <seealso cref="SelroLia.DOCs.Model.References.ReferenceObject" />
    public class ReferenceObjectSaveSet : DesktopObjectPacketSet<ReferenceObject>
    {
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ReferenceObjectSaveSet"/>.
		/// </summary>
		public ReferenceObjectSaveSet()
        {
            // A set is open for editing from construction; ValidateChanging lets Add, AddRange,
            // EndChanges and the CancelChanges overloads proceed only while this stays true.
            Changing = true;
        }

		/// <summary>
		/// Возращает признак, что начато редактирование.
		/// </summary>
		/// <value>
		/// <b>True</b> - начато редактирование, иначе - <b>false</b>.
		/// </value>
		public bool Changing { get; private set; }

		/// <summary>
		/// Добавление объектов в набор для сохранения.
		/// </summary>
		/// <param name="collection">Коллекция объектов.</param>
		/// <exception cref="ArgumentNullException">collection</exception>
		/// <exception cref="InvalidOperationException">Первый объект исключался из другого набора для сохранения, при этом состот в наборе не закончен.</exception>
		/// <exception cref="InvalidOperationException">Количество полученных идентификаторов объектов с сервера не соответствует количество добавляемых объектов.</exception>
		public void AddRange(IEnumerable<ReferenceObject> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            ICollection<ReferenceObject> list = collection.TakeCollection();

            // An empty input returns before PrepareAddRange runs ValidateChanging, so adding
            // nothing to an already ended set does not throw.
            if (list.Count == 0)
                return;

            // Existing objects join the set at once inside PrepareAddRange; only the objects
            // flagged as added come back here, because they have no server id yet and so no final
            // key.
            IReadOnlyCollection<ReferenceObject> addingObjects = PrepareAddRange(list);

            GenerateObjectIds(addingObjects); // Генерируются в том порядке, в котором были добавлены.

            // This must follow id generation, because AddObject recomputes each key from the id
            // the server just assigned.
            CompleteAddRange(addingObjects);
        }

		/// <summary>
		/// Добавление объектов в набор для сохранения в асинхронном режиме.
		/// </summary>
		/// <param name="collection">Коллекция объектов.</param>
		/// <param name="token">Маркер отмены операции.</param>
		/// <exception cref="ArgumentNullException">collection</exception>
		/// <exception cref="InvalidOperationException">Первый объект исключался из другого набора для сохранения, при этом состот в наборе не закончен.</exception>
		/// <exception cref="InvalidOperationException">Количество полученных идентификаторов объектов с сервера не соответствует количество добавляемых объектов.</exception>
		/// <exception cref="OperationCanceledException">Асинхронная операция была отменена.</exception>
		public async ValueTask AddRangeAsync(IEnumerable<ReferenceObject> collection, CancellationToken token = default)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            ICollection<ReferenceObject> list = collection.TakeCollection();

            if (list.Count == 0)
                return;

            // Same sequence as AddRange, with the server round trip for new ids awaited and
            // cancellable through the token.
            IReadOnlyCollection<ReferenceObject> addingObjects = PrepareAddRange(list);

            await GenerateObjectIdsAsync(addingObjects, token).ConfigureAwait(false);

            CompleteAddRange(addingObjects);
        }

        /// <summary>
        /// Validates every element and places objects that are not new directly into the set, while
        /// collecting the new ones for the caller to send for ids. A failure partway leaves the
        /// earlier non-new elements already in the set.
        /// </summary>
        private IReadOnlyCollection<ReferenceObject> PrepareAddRange(ICollection<ReferenceObject> referenceObjects)
        {
            // Checked only after the empty-input shortcut in the callers, so an ended set rejects
            // any non-empty batch here.
            ValidateChanging();

            // Keyed by Guid, so the same new object listed twice is sent to the server only once.
            var addingObjects = new Dictionary<Guid, ReferenceObject>(referenceObjects.Count);

            foreach (ReferenceObject referenceObject in referenceObjects)
            {
                // A null element throws here, after any earlier non-new elements were already
                // added by AddObject.
                if (referenceObject == null)
                    throw new ArgumentNullException(nameof(referenceObject));

                ReferenceObjectStaticSaveSet.Validate(referenceObject);

                ObjectKey key = referenceObject.GetObjectKey();

                // A key already in the set is skipped when it belongs to the very same instance; a
                // different instance with that key is a conflict and throws.
                if (_objects.TryGetValue(key, out ObjectInfo info))
                {
                    if (referenceObject != info.Object)
                        throw new InvalidOperationException(nameof(referenceObject));

                    continue;
                }

                // New objects are deferred until the server assigns their ids; all others join now
                // under their current key.
                if (referenceObject.IsAdded)
                    addingObjects[referenceObject.Guid] = referenceObject;
                else
                    AddObject(key, referenceObject);
            }

            return addingObjects.Values;
        }

        /// <summary>
        /// Runs only after ids are assigned; each new object is marked modified so that
        /// BeginPrepareObjects treats it as changed, and is then added under its fresh key.
        /// </summary>
        private void CompleteAddRange(IReadOnlyCollection<ReferenceObject> addingObjects)
        {
            foreach (ReferenceObject referenceObject in addingObjects)
            {
                referenceObject._baseObject.IsModified = true;
                AddObject(referenceObject);
            }
        }

		/// <summary>
		/// Возвращает признак, что в наборе есть указанный объект.
		/// </summary>
		/// <param name="item">Объект.</param>
		/// <returns>
		/// <b>true</b> - объект есть в наборе, иначе - <b>false</b>.
		/// </returns>
		public sealed override bool Contains(ReferenceObject item)
        {
            // Only master objects can be members, and membership needs both a matching key and the
            // identical instance. For example, a second instance loaded for the same reference and
            // object id returns false.
            if (item == null || !item.IsMaster)
                return false;

            ObjectKey key = item.GetObjectKey();

            return _objects.TryGetValue(key, out ObjectInfo info) && (item == info.Object);
        }

		/// <summary>
		/// Ищет объект с заданным идентификатором среди объектов справочника в сохраняемом объекте по его идентификатору.
		/// </summary>
		/// <param name="referenceId">Идентификатор справочника.</param>
		/// <param name="objectId">Идентификатор объекта.</param>
		/// <returns>Объект справочника или <b>null</b>, если объект не найден.</returns>
		public ReferenceObject Find(Int32 referenceId, Int32 objectId)
        {
            // Matches on the key alone, unlike the internal Find overload, which also requires the
            // stored object's Reference to be the same instance as the one given.
            ObjectKey key = new ObjectKey(referenceId, objectId);

            return _objects.TryGetValue(key, out ObjectInfo info) ? info.Object : null;
        }

		/// <summary>
		/// Завершает внесение изменений в объекты.
		/// </summary>
		/// <returns>
		/// <b>true</b> - изменения объектов были сохранены, иначе - <b>false</b>.
		/// </returns>
		public virtual Boolean EndChanges()
        {
            // A null raised object makes RaiseOnApplyingChanges run the handlers of all members
            // through ReferenceObjectStaticSaveSet.
            return EndChanges(null);
        }

		/// <summary>
		/// Завершает внесение изменений в объекты в асинхронном режиме.
		/// </summary>
		/// <param name="token">Маркер отмены операции.</param>
		/// <returns>
		/// <b>true</b> - изменения объектов были сохранены, иначе - <b>false</b>.
		/// </returns>
		/// <exception cref="OperationCanceledException">Асинхронная операция была отменена.</exception>
		public virtual ValueTask<bool> EndChangesAsync(CancellationToken token = default)
        {
            // Passes no raised object, so the applying-changes handlers run for every member.
            return EndChangesAsync(null, token);
        }

		/// <summary>
		/// Отменяет внесение изменений в объект.
		/// </summary>
		public virtual void CancelChanges()
        {
            // Cancelling everything also needs an open set; a second call after ending or
            // cancelling throws.
            ValidateChanging();

            // Partial members are those whose base info is still marked Partial, such as objects
            // given ids by GenerateObjectIds, which marks them partial. They are deleted on the
            // server before any local revert; ToList takes a snapshot of them.
            CancelChangesInPartialObjects(_objects.Where(item => item.Value.Object._baseObject.ObjectInfo.Partial).ToList());

            // Each member reverts with null collectors, so no revision names or applicability ids
            // are gathered here, unlike in CancelChangesCore.
            foreach (ObjectInfo info in _objects.Values)
                info.Object.CancelChanges(this, null, null);

            // The set is closed, but its members stay in _objects.
            Changing = false;
        }

		/// <summary>
		/// Отменяет внесение изменений в объект в асинхронном режиме.
		/// </summary>
		/// <param name="token">Маркер отмены операции.</param>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		/// <exception cref="OperationCanceledException">Асинхронная операция была отменена.</exception>
		public virtual async ValueTask CancelChangesAsync(CancellationToken token = default)
        {
            ValidateChanging();

            // Same order as CancelChanges: server-side deletion of partial objects first, then the
            // local revert of each member, each step awaited with the token.
            await CancelChangesInPartialObjectsAsync(_objects.Where(item => item.Value.Object._baseObject.ObjectInfo.Partial).ToList(), token).ConfigureAwait(false);

            foreach (ObjectInfo info in _objects.Values)
                await info.Object.CancelChangesAsync(this, null, null, token).ConfigureAwait(false);

            Changing = false;
        }

        /// <summary>
        /// Deletes the given partial objects on the server in one call; an empty list makes no
        /// server call at all.
        /// </summary>
        private static void CancelChangesInPartialObjects(List<KeyValuePair<ObjectKey, ObjectInfo>> partialObjects)
        {
            if (partialObjects.Count == 0)
                return;

            // ParentComparer puts a child ahead of its ancestors within a simple hierarchy, so the
            // keys reach the server child first.
            partialObjects.Sort(new ParentComparer());

            var keys = partialObjects.Select(item => item.Key).ToList();

            // The first object's connection is used for every key in the list.
            partialObjects[0].Value.Object.Reference.Connection.Server.DeleteObjects(keys, null);
        }

        private static async ValueTask CancelChangesInPartialObjectsAsync(List<KeyValuePair<ObjectKey, ObjectInfo>> partialObjects, CancellationToken token)
        {
            if (partialObjects.Count == 0)
                return;

            partialObjects.Sort(new ParentComparer());

            var keys = partialObjects.Select(item => item.Key).ToList();

            await partialObjects[0].Value.Object.Reference.Connection.Server.DeleteObjectsAsync(keys, token).ConfigureAwait(false);
        }

		/// <summary>
		/// Отменяет внесение изменений в объект и изменения в дочерних объектах.
		/// </summary>
		/// <param name="referenceObject">Объект.</param>
		/// <exception cref="ArgumentNullException">referenceObject</exception>
		/// <exception cref="InvalidOperationException">referenceObject</exception>
		/// <exception cref="InvalidOperationException">SaveSet</exception>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		public void CancelChanges(ReferenceObject referenceObject)
        {
            // The object is validated before the set state, so a null or foreign object reports
            // its own error even on an ended set.
            ValidateOnCancelChanges(referenceObject);

            ValidateChanging();

            List<ReferenceObject> objects = new List<ReferenceObject> { referenceObject };

            // The list is handed to the object so it can add dependent objects, whose changes are
            // then cancelled with it by CancelChangesCore.
            referenceObject.OnSaveSetCancelChanges(objects);

            CancelChangesCore(objects);
        }

		/// <summary>
		/// Отменяет внесение изменений в объект и изменения в дочерних объектах в асинхронном режиме.
		/// </summary>
		/// <param name="referenceObject">Объект.</param>
		/// <param name="token">Маркер отмены операции.</param>
		/// <exception cref="ArgumentNullException">referenceObject</exception>
		/// <exception cref="InvalidOperationException">referenceObject</exception>
		/// <exception cref="InvalidOperationException">SaveSet</exception>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		/// <exception cref="OperationCanceledException">Асинхронная операция была отменена.</exception>
		public async ValueTask CancelChangesAsync(ReferenceObject referenceObject, CancellationToken token = default)
        {
            // Same checks and expansion as the synchronous overload; only the core cancellation is
            // awaited.
            ValidateOnCancelChanges(referenceObject);

            ValidateChanging();

            List<ReferenceObject> objects = new List<ReferenceObject> { referenceObject };

            referenceObject.OnSaveSetCancelChanges(objects);

            await CancelChangesCoreAsync(objects, token).ConfigureAwait(false);
        }

		/// <summary>
		/// Отменяет внесение изменений в объекты и изменения в дочерних объектах.
		/// </summary>
		/// <param name="referenceObjects">Коллекция объектов справочника для отмены внесения изменений.</param>
		/// <exception cref="ArgumentNullException">referenceObjects</exception>
		/// <exception cref="InvalidOperationException">referenceObject</exception>
		/// <exception cref="InvalidOperationException">SaveSet</exception>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		public void CancelChanges(IEnumerable<ReferenceObject> referenceObjects)
        {
            if (referenceObjects == null)
                throw new ArgumentNullException(nameof(referenceObjects));

            // The input is materialised once, so a lazy sequence is not enumerated again by the
            // validation and callback loops.
            List<ReferenceObject> objects = referenceObjects.ToList();

            // An empty input returns before ValidateChanging, so it does not throw on an ended
            // set.
            if (objects.Count == 0)
                return;

            // Every object is checked before any is cancelled, so one bad element leaves the whole
            // batch untouched.
            foreach (ReferenceObject referenceObject in objects)
                ValidateOnCancelChanges(referenceObject);

            ValidateChanging();

            // ToArray takes a snapshot, because each callback may append to the objects list, and
            // changing a List while looping over it would throw.
            foreach (ReferenceObject referenceObject in objects.ToArray())
                referenceObject.OnSaveSetCancelChanges(objects);

            CancelChangesCore(objects);
        }

		/// <summary>
		/// Отменяет внесение изменений в объекты и изменения в дочерних объектах в асинхронном режиме.
		/// </summary>
		/// <param name="referenceObjects">Коллекция объектов справочника для отмены внесения изменений.</param>
		/// <param name="token">Маркер отмены операции.</param>
		/// <exception cref="ArgumentNullException">referenceObjects</exception>
		/// <exception cref="InvalidOperationException">referenceObject</exception>
		/// <exception cref="InvalidOperationException">SaveSet</exception>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		/// <exception cref="OperationCanceledException">Асинхронная операция была отменена.</exception>
		public async ValueTask CancelChangesAsync(IEnumerable<ReferenceObject> referenceObjects, CancellationToken token = default)
        {
            if (referenceObjects == null)
                throw new ArgumentNullException(nameof(referenceObjects));

            List<ReferenceObject> objects = referenceObjects.ToList();

            if (objects.Count == 0)
                return;

            foreach (ReferenceObject referenceObject in objects)
                ValidateOnCancelChanges(referenceObject);

            ValidateChanging();

            // The callbacks iterate a copy for the same reason as in the synchronous overload:
            // they may grow the list.
            foreach (ReferenceObject referenceObject in objects.ToArray())
                referenceObject.OnSaveSetCancelChanges(objects);

            await CancelChangesCoreAsync(objects, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Accepts only a non-null object that is a member by key and instance and whose SaveSet
        /// points back at this set; each failure raises its own exception.
        /// </summary>
        private void ValidateOnCancelChanges(ReferenceObject referenceObject)
        {
            if (referenceObject == null)
                throw new ArgumentNullException(nameof(referenceObject));

            if (!Contains(referenceObject))
                throw new InvalidOperationException(nameof(referenceObject));

            if (referenceObject.SaveSet != this)
                throw new InvalidOperationException(nameof(referenceObject.SaveSet));
        }

        /// <summary>
        /// Cancels a chosen subset: deletes the server-side partial ones, reverts every object,
        /// removes it from the set and then handles the collected revision names and applicability
        /// in batch. The set itself stays open.
        /// </summary>
        private void CancelChangesCore(List<ReferenceObject> objects)
        {
            List<KeyValuePair<ObjectKey, ObjectInfo>> partialObjects = new List<KeyValuePair<ObjectKey, ObjectInfo>>(objects.Count);

            // The callbacks may have added the same object twice, so the hash set makes each one
            // cancelled only once.
            HashSet<ReferenceObject> cancelObjects = objects.ToHashSet();

            foreach (ReferenceObject referenceObject in cancelObjects)
            {
                if (!referenceObject.IsPartial)
                    continue;

                // The key is built from the object's current reference id and id, which is also
                // the key it was stored under.
                ObjectKey key = new ObjectKey(referenceObject.Reference.Id, referenceObject.Id);

                // A key match alone is not enough; the stored entry must belong to the same
                // Reference instance before it is scheduled for server deletion.
                if (_objects.TryGetValue(key, out ObjectInfo info) && (referenceObject.Reference == info.Object.Reference))
                    partialObjects.Add(new KeyValuePair<ObjectKey, ObjectInfo>(key, info));
            }

            // Server deletion runs before the local reverts, while the objects still carry their
            // partial ids.
            CancelChangesInPartialObjects(partialObjects);

            // Each object's CancelChanges fills these collectors, so the follow-up work runs once
            // for the whole batch instead of once per object.
            List<ReferenceObject> revisionObjects = new List<ReferenceObject>();
            List<Guid> guidsToDeleteApplicability = new List<Guid>();

            foreach (ReferenceObject obj in cancelObjects)
            {
                obj.CancelChanges(this, revisionObjects, guidsToDeleteApplicability);

                OnCancelChanges(obj);

                ObjectKey key = new ObjectKey(obj.Reference.Id, obj.Id);

                // Removing the entry lets the same key be added again later, because Changing
                // stays true.
                _objects.Remove(key);
            }

            if (revisionObjects.Count > 0)
                Reference.UpdateLastRevisionNames(revisionObjects);

            // Applicability records are deleted through the first object's connection.
            if (guidsToDeleteApplicability.Count > 0)
                objects[0].Reference.Connection.References.ProductsApplicability.DeleteApplicability(guidsToDeleteApplicability);
        }

        private async ValueTask CancelChangesCoreAsync(List<ReferenceObject> objects, CancellationToken token)
        {
            List<KeyValuePair<ObjectKey, ObjectInfo>> partialObjects = new List<KeyValuePair<ObjectKey, ObjectInfo>>(objects.Count);

            HashSet<ReferenceObject> cancelObjects = objects.ToHashSet();

            foreach (ReferenceObject referenceObject in cancelObjects)
            {
                if (!referenceObject.IsPartial)
                    continue;

                ObjectKey key = new ObjectKey(referenceObject.Reference.Id, referenceObject.Id);

                if (_objects.TryGetValue(key, out ObjectInfo info) && (referenceObject.Reference == info.Object.Reference))
                    partialObjects.Add(new KeyValuePair<ObjectKey, ObjectInfo>(key, info));
            }

            // Same order as CancelChangesCore, with the server deletion, each revert, the revision
            // name update and the applicability deletion all awaited.
            await CancelChangesInPartialObjectsAsync(partialObjects, token).ConfigureAwait(false);

            List<ReferenceObject> revisionObjects = new List<ReferenceObject>();
            List<Guid> guidsToDeleteApplicability = new List<Guid>();

            foreach (ReferenceObject obj in cancelObjects)
            {
                await obj.CancelChangesAsync(this, revisionObjects, guidsToDeleteApplicability, token).ConfigureAwait(false);

                OnCancelChanges(obj);

                ObjectKey key = new ObjectKey(obj.Reference.Id, obj.Id);

                _objects.Remove(key);
            }

            if (revisionObjects.Count > 0)
                await Reference.UpdateLastRevisionNamesAsync(revisionObjects, token).ConfigureAwait(false);

            if (guidsToDeleteApplicability.Count > 0)
                await objects[0].Reference.Connection.References.ProductsApplicability.DeleteApplicabilityAsync(guidsToDeleteApplicability, token).ConfigureAwait(false);
        }

		/// <summary>
		/// Добавляет объект для удаления при сохранении.
		/// </summary>
		/// <param name="referenceObject">Объект.</param>
		/// <exception cref="ArgumentNullException">referenceObject</exception>
		public void AddObjectToDelete(ReferenceObject referenceObject)
        {
            // The deletion queue does not check Changing, and nothing here prevents the same
            // object from being queued twice.
            if (referenceObject == null)
                throw new ArgumentNullException(nameof(referenceObject));

            if (referenceObject.Reference.ParameterGroup.SupportsDesktop)
                throw new NotImplementedException();

            (_objectsToDelete ?? (_objectsToDelete = new List<ReferenceObject>())).Add(referenceObject);
        }

		/// <summary>
		/// Добавляет указанные объекты для удаления при сохранении.
		/// </summary>
		/// <param name="referenceObjects">Объекты справочника.</param>
		/// <exception cref="ArgumentNullException">referenceObjects</exception>
		public void AddObjectsToDelete(IEnumerable<ReferenceObject> referenceObjects)
        {
            // Unlike the single-object overload, null elements are filtered out rather than
            // rejected, and the sequence is enumerated twice.
            if (referenceObjects == null)
                throw new ArgumentNullException(nameof(referenceObjects));

            if (referenceObjects.Any(ro => ro != null && ro.Reference.ParameterGroup.SupportsDesktop))
                throw new NotImplementedException();

            (_objectsToDelete ?? (_objectsToDelete = new List<ReferenceObject>())).AddRange(referenceObjects.Where(ro => ro != null));
        }

        /// <summary>
        /// Passed to ReferenceObjectStaticSaveSet.OnEndChanges; it is false here and can be
        /// overridden by derived sets.
        /// </summary>
        internal virtual Boolean CreatePartialLinks => false;

		/// <summary>
		/// Объект-источник редактирования.
		/// </summary>
		/// <value>
		/// Сохраняемый объект справочника.
		/// </value>
		public ReferenceObject Owner { get; internal set; }

		/// <summary>
		/// Объекты, удаляемые при сохранении.
		/// </summary>
		/// <value>
		/// Объекты справочника, удоляемые при сохранении.
		/// </value>
		public ReadOnlyCollection<ReferenceObject> ObjectsToDelete => (_objectsToDelete ?? new List<ReferenceObject>()).AsReadOnly();

        /// <summary>
        /// Created lazily on the first queued deletion; while it is null, PrepareDeleting returns
        /// no packet.
        /// </summary>
        private List<ReferenceObject> _objectsToDelete;
        /// <summary>
        /// Membership of the set, keyed by reference id plus object id; each entry also records
        /// whether the object was partial when the last save was prepared.
        /// </summary>
        private readonly Dictionary<ObjectKey, ObjectInfo> _objects = new Dictionary<ObjectKey, ObjectInfo>();

        /// <summary>
        /// A lazy projection used by enumeration and CopyTo; it reflects the dictionary at the
        /// moment it is enumerated.
        /// </summary>
        private IEnumerable<ReferenceObject> Objects => _objects.Values.Select(info => info.Object);

        /// <summary>
        /// Takes the key from the object itself, which suits new objects whose ids have just been
        /// assigned.
        /// </summary>
        private void AddObject(ReferenceObject referenceObject)
        {
            ObjectKey key = referenceObject.GetObjectKey();
            AddObject(key, referenceObject);
        }

        /// <summary>
        /// Adds one object, or merges the object's entire current set into this one when the object
        /// already belongs to another set.
        /// </summary>
        private void AddObject(ObjectKey key, ReferenceObject referenceObject)
        {
            if (referenceObject.SaveSet != null)
            {
                // Re-adding a member of this same set does nothing.
                if (referenceObject.SaveSet == this)
                    return;

                var otherSaveSet = referenceObject.SaveSet;
                // Every entry of the other set moves here, not only the given object. The given
                // key is not used in this branch, and Dictionary.Add throws if both sets hold the
                // same key.
                foreach (var pair in otherSaveSet._objects)
                {
                    var info = pair.Value;
                    var obj = info.Object;
                    _objects.Add(pair.Key, info);
                    OnAddObject(obj);
                    obj.SaveSet = this;
                }

                // The emptied set is told it was cleared and is closed, so later calls on it that
                // check Changing throw.
                otherSaveSet._objects.Clear();
                otherSaveSet.OnClearObjects();
                otherSaveSet.Changing = false;
            }
            else
            {
                // A fresh entry starts with WasPartial false; PrepareSaveObject sets the flag
                // before each save.
                ObjectInfo info = new ObjectInfo(referenceObject);

                _objects.Add(key, info);
                OnAddObject(referenceObject);
                referenceObject.SaveSet = this;
            }
        }

        /// <summary>
        /// Used internally where the Reference instance matters: the stored object must share the
        /// given Reference, not just its id.
        /// </summary>
        internal ReferenceObject Find(int objectId, Reference reference)
        {
            ObjectKey key = new ObjectKey(reference.Id, objectId);

            return _objects.TryGetValue(key, out ObjectInfo info) && reference == info.Object.Reference ? info.Object : null;
        }

        /// <summary>
        /// Shared gate for editing operations; it throws once EndChanges or CancelChanges has
        /// closed the set.
        /// </summary>
        internal void ValidateChanging()
        {
            if (!Changing)
                throw new InvalidOperationException(Strings.Messages.SaveSetChangesWereEndedOrCanceled);
        }

        /// <summary>
        /// Reports the partial flag recorded by PrepareSaveObject; an object that is not a member
        /// gives false.
        /// </summary>
        internal Boolean CheckWasPartial(ReferenceObject referenceObject)
        {
            var key = new ObjectKey(referenceObject.Reference.Id, referenceObject.Id);
            return _objects.TryGetValue(key, out var info) && info.WasPartial;
        }

        /// <summary>
        /// Runs the applying-changes handlers and stops at the first one that returns false. With
        /// no raised object, all members go through the static helper. Otherwise the raised object
        /// is treated as already handled, and the remaining members are called in rounds until the
        /// raised-object count catches up with the member count, which may grow as handlers add
        /// members.
        /// </summary>
        private bool RaiseOnApplyingChanges(ReferenceObject raisedObject)
        {
            if (raisedObject == null)
                return ReferenceObjectStaticSaveSet.RaiseOnApplyingChanges(_objects.Values.Select(p => p.Object));

            var raisedObjects = new Dictionary<Guid, ReferenceObject>(_objects.Count) { { raisedObject.Guid, raisedObject } };

            // For example, with members A, B and C and A raised, the first round calls B and C; if
            // B's handler adds D, the count becomes 4 against 3 raised, so a second round calls D.
            while (raisedObjects.Count < _objects.Count)
            {
                var callObjects = _objects.Values.Select(r => r.Object).Where(r => !raisedObjects.ContainsKey(r.Guid)).ToList();
                // Ends the loop when nothing is left to call, for example when two members share a
                // Guid and the raised count can never reach the member count.
                if (callObjects.Count == 0)
                    break;

                foreach (var obj in callObjects)
                {
                    if (!obj.RaiseOnApplyingChanges(true))
                        return false;

                    raisedObjects[obj.Guid] = obj;
                }
            }

            return true;
        }

        /// <summary>
        /// Closes the set only after the handlers and the save both succeed; a false result leaves
        /// Changing true, so the caller can correct the objects and retry or cancel.
        /// </summary>
        internal Boolean EndChanges(ReferenceObject raisedObject)
        {
            ValidateChanging();

            if (!RaiseOnApplyingChanges(raisedObject))
                return false;

            if (!Save(true))
                return false;

            // The projection is lazy, so each helper call below enumerates the current members
            // again.
            var items = _objects.Values.Select(p => p.Object);
            ReferenceObjectStaticSaveSet.SaveApplicabilityObjects(items);
            ReferenceObjectStaticSaveSet.OnEndChanges(items, _objects.Count, CreatePartialLinks);
            Changing = false;

            return true;
        }

        /// <summary>
        /// Same sequence as EndChanges: handlers, awaited save, applicability, end notification,
        /// and only then the set is closed.
        /// </summary>
        internal async ValueTask<bool> EndChangesAsync(ReferenceObject raisedObject, CancellationToken token)
        {
            ValidateChanging();

            if (!RaiseOnApplyingChanges(raisedObject))
                return false;

            if (!await SaveAsync(true, token).ConfigureAwait(false))
                return false;

            var objects = _objects.Values.Select(p => p.Object);
            await ReferenceObjectStaticSaveSet.SaveApplicabilityObjectsAsync(objects, token).ConfigureAwait(false);
            ReferenceObjectStaticSaveSet.OnEndChanges(objects, _objects.Count, CreatePartialLinks);
            Changing = false;

            return true;
        }

        /// <summary>
        /// Checks that the object is still a member of this set, records whether it was partial,
        /// and clears the partial mark for the duration of the save. Partial infos are collected so
        /// CompleteSave can restore them if the server does not confirm the save.
        /// </summary>
        private ReferenceObject PrepareSaveObject(List<Internal.ReferenceObjectInfo> partialObjects, ObjectInfo info)
        {
            var saveObject = info.Object;

            if (saveObject.SaveSet == null || saveObject.SaveSet != this)
                throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);

            // An object whose ChangesCounter is above 1 is refused.
            if (saveObject.ChangesCounter > 1)
                throw new InvalidOperationException();

            Internal.ReferenceObjectInfo objectInfo = saveObject._baseObject.ObjectInfo;
            info.WasPartial = objectInfo.Partial;
            if (info.WasPartial)
            {
                // A partial object with no stored ParentId takes the id of its loaded parent, but
                // only when that parent has a positive id.
                if (objectInfo.ParentId == 0 && saveObject.IsParentLoaded)
                {
                    var parent = saveObject.Parent;
                    if (parent != null && parent.Id > 0)
                        objectInfo.ParentId = parent.Id;
                }

                partialObjects.Add(objectInfo);
                // Cleared while saving; CompleteSave sets it back to true unless PostDeleting has
                // dropped the list after a confirmed save.
                objectInfo.Partial = false;
            }

            return saveObject;
        }

        /// <summary>
        /// Runs after every member has its WasPartial flag set. For simple hierarchies it checks
        /// parents whose Version is at most 1: a partial parent in the set is re-applied with
        /// SetParentCore, and a new parent outside the set makes the save throw.
        /// </summary>
        private void PrepareSaveParents()
        {
            foreach (ObjectInfo objectInfo in _objects.Values)
            {
                if (objectInfo.Object.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                {
                    ReferenceObject parent = objectInfo.Object.Parent;

                    if (parent != null && parent._baseObject.ObjectInfo.Version <= 1)
                    {
                        ObjectKey parentKey = parent.GetObjectKey();
                        if (_objects.TryGetValue(parentKey, out ObjectInfo parentInfo))
                        {
                            if (parentInfo.WasPartial)
                                objectInfo.Object.SetParentCore(parent);
                        }
                        else if (parent.IsNew)
                            throw new InvalidOperationException(string.Format(Strings.Messages.CreateObjectWithAddedParentError, parent));
                    }
                }
            }
        }

        /// <summary>
        /// Checks undo managers first, then prepares every member and raises Saving only for
        /// objects that are changed or were partial. A false from any handler stops the save; the
        /// partial marks already cleared are restored by the finally block in Save.
        /// </summary>
        private Boolean PrepareSave(List<Internal.ReferenceObjectInfo> partialObjects, Boolean toServer)
        {
            ReferenceObjectStaticSaveSet.CheckUndoManagers(_objects.Values.Select(p => p.Object));

            foreach (var info in _objects.Values)
            {
                var saveObject = PrepareSaveObject(partialObjects, info);
                var raiseOnSaving = saveObject.IsChanged || info.WasPartial;

                if (raiseOnSaving)
                {
                    if (!saveObject.RaiseSaving(toServer))
                        return false;
                }
            }

            PrepareSaveParents();
            return true;
        }

        /// <summary>
        /// Same steps as PrepareSave, with each Saving handler awaited.
        /// </summary>
        private async ValueTask<bool> PrepareSaveAsync(List<Internal.ReferenceObjectInfo> partialObjects, Boolean toServer, CancellationToken token)
        {
            ReferenceObjectStaticSaveSet.CheckUndoManagers(_objects.Values.Select(p => p.Object));

            foreach (var info in _objects.Values)
            {
                var saveObject = PrepareSaveObject(partialObjects, info);
                var raiseOnSaving = saveObject.IsChanged || info.WasPartial;

                if (raiseOnSaving)
                {
                    if (!await saveObject.RaiseSavingAsync(toServer, token).ConfigureAwait(false))
                        return false;
                }
            }

            PrepareSaveParents();
            return true;
        }

		/// <summary>
		/// Builds one delete packet from every queued object, or returns null when nothing was
		/// queued.
		/// </summary>
		private DeletePacketData PrepareDeleting()
        {
            if (_objectsToDelete == null)
                return null;

            DeletePacketData deletePacket = new DeletePacketData(_objectsToDelete.Count);

            foreach (ReferenceObject referenceObject in _objectsToDelete)
                deletePacket.PrepareDeleting(referenceObject);

            return deletePacket;
        }

        /// <summary>
        /// Applies the deletion result first, then the returned save data. When the server returned
        /// saved objects, partialObjects is set to null so that CompleteSave does not mark them
        /// partial again. Each returned key must be a member, otherwise it throws, and each one is
        /// removed from the not-changed set.
        /// </summary>
        private void PostDeleting(DeletePacketData deletePacket, ChangeObjectsResult result, bool toServer, ReferenceDataObjectCollection dataObjects, HashSet<ObjectKey> notChangedObjects, ref List<ReferenceObjectInfo> partialObjects)
        {
			deletePacket?.OnDeleting(result?.DeleteResult);
            if (dataObjects.Count > 0)
            {
                // When there was data to save but no SaveResult came back, partialObjects is kept,
                // so the objects return to the partial state.
                if (result?.SaveResult is not null)
                {
                    partialObjects = null;

                    foreach (ReferenceDataObject savedObject in result.SaveResult)
                    {
                        ObjectKey key = new ObjectKey(savedObject);

                        if (!_objects.TryGetValue(key, out ObjectInfo info))
                            throw new InvalidOperationException(key.ToString());

                        info.Object.OnSave(savedObject, toServer, info.WasPartial);
                        notChangedObjects.Remove(key);
                    }
                }
            }
        }

		/// <summary>
		/// With toServer false, every member only applies its local save state. With toServer true,
		/// changed data and deletions go to the server in one request. For example, if three
		/// members are present and the server returns two, the third is unlocked afterwards, unless
		/// its reference group supports desktop.
		/// </summary>
		internal Boolean Save(Boolean toServer)
        {
            List<ReferenceObjectInfo> partialObjects = new List<ReferenceObjectInfo>(_objects.Count);

            try
            {
                if (!PrepareSave(partialObjects, toServer))
                    return false;

                ReferenceDataObjectCollection dataObjects = PrepareObjects(toServer);
                if (toServer)
                {
                    // Starts with every key; keys the server returns are removed in PostDeleting,
                    // and the rest are unlocked below.
                    var notChangedObjects = new HashSet<ObjectKey>(_objects.Keys);

                    using (var deletePacket = PrepareDeleting())
                    {
                        ChangeObjectsResult result = null;
                        // The connection comes from the first member or, in an empty set, from the
                        // first queued deletion; with neither, no request is sent and the result
                        // stays null.
                        var obj = _objects.Values.FirstOrDefault()?.Object ?? _objectsToDelete?.FirstOrDefault();
                        var connection = obj?.Reference.Connection;

                        if (connection is not null)
                            result = ReferenceObjectStaticSaveSet.SendToServer(connection, dataObjects, deletePacket?.Keys);

                        PostDeleting(deletePacket, result, toServer, dataObjects, notChangedObjects, ref partialObjects);
                        foreach (var key in notChangedObjects)
                        {
                            if (!_objects.TryGetValue(key, out var info))
                                throw new InvalidOperationException(key.ToString());

                            if (!info.Object.Reference.ParameterGroup.SupportsDesktop)
                                info.Object.Unlock();
                        }
                    }
                }
                else
                {
                    foreach (var info in _objects.Values)
                        info.Object.OnSave(null, false, info.WasPartial);
                }
            }
            finally
            {
                // Runs even on a false return or an exception, so partial marks and prevent-change
                // flags never stay in their saving state.
                CompleteSave(partialObjects);
            }

            return true;
        }

        /// <summary>
        /// Same flow as Save, with uniqueness checks, the server request and the unlocks awaited
        /// with the token.
        /// </summary>
        internal async ValueTask<Boolean> SaveAsync(Boolean toServer, CancellationToken token)
        {
            List<ReferenceObjectInfo> partialObjects = new List<ReferenceObjectInfo>(_objects.Count);

            try
            {
                if (!await PrepareSaveAsync(partialObjects, toServer, token).ConfigureAwait(false))
                    return false;

                ReferenceDataObjectCollection dataObjects = await PrepareObjectsAsync(toServer, token).ConfigureAwait(false);
                if (toServer)
                {
                    var notChangedObjects = new HashSet<ObjectKey>(_objects.Keys);

                    using (var deletePacket = PrepareDeleting())
                    {
                        ChangeObjectsResult result = null;
                        var obj = _objects.Values.FirstOrDefault()?.Object ?? _objectsToDelete?.FirstOrDefault();
                        var connection = obj?.Reference.Connection;

                        if (connection is not null)
                            result = (await ReferenceObjectStaticSaveSet.SendToServerAsync(connection, dataObjects, token, deletePacket?.Keys).ConfigureAwait(false));

                        PostDeleting(deletePacket, result, toServer, dataObjects, notChangedObjects, ref partialObjects);
                        foreach (var key in notChangedObjects)
                        {
                            if (!_objects.TryGetValue(key, out var info))
                                throw new InvalidOperationException(key.ToString());

                            if (!info.Object.Reference.ParameterGroup.SupportsDesktop)
                                await info.Object.UnlockAsync(token).ConfigureAwait(false);
                        }
                    }
                }
                else
                {
                    foreach (var info in _objects.Values)
                        info.Object.OnSave(null, false, info.WasPartial);
                }
            }
            finally
            {
                CompleteSave(partialObjects);
            }

            return true;
        }

        /// <summary>
        /// Restores the Partial mark on each info collected during preparation, unless the list was
        /// set to null, and always clears prevent-change on every member.
        /// </summary>
        private void CompleteSave(List<Internal.ReferenceObjectInfo> partialObjects)
        {
            if (partialObjects != null)
            {
                foreach (var info in partialObjects)
                    info.Partial = true;
            }

            ReferenceObjectStaticSaveSet.UnsetPreventChange(_objects.Values.Select(p => p.Object));
        }

        /// <summary>
        /// Only changed or previously partial members produce data objects; OnSaving also fills
        /// uniqueObjects with the members that need uniqueness checks.
        /// </summary>
        private (ReferenceDataObjectCollection, List<ReferenceObject>) BeginPrepareObjects(Boolean toServer)
        {
            ReferenceDataObjectCollection dataObjects = new ReferenceDataObjectCollection(_objects.Count);
            var uniqueObjects = new List<ReferenceObject>(_objects.Count);
            foreach (var info in _objects.Values)
            {
                if (info.Object.IsChanged || info.WasPartial)
                {
                    ReferenceDataObject dataObject = info.Object.OnSaving(true, false, toServer, info.WasPartial, uniqueObjects);
                    dataObjects.Add(dataObject);
                }
            }

            return (dataObjects, uniqueObjects);
        }

        private ReferenceDataObjectCollection PrepareObjects(Boolean toServer)
        {
            (ReferenceDataObjectCollection dataObjects, var uniqueObjects) = BeginPrepareObjects(toServer);

            // Uniqueness is checked before anything is sent, so a violation stops the save before
            // the server request.
            Internal.ReferenceCheckUnique.CheckUnique(uniqueObjects);

            return dataObjects;
        }

        private async ValueTask<ReferenceDataObjectCollection> PrepareObjectsAsync(Boolean toServer, CancellationToken token)
        {
            (ReferenceDataObjectCollection dataObjects, var uniqueObjects) = BeginPrepareObjects(toServer);

            await Internal.ReferenceCheckUnique.CheckUniqueAsync(uniqueObjects, token).ConfigureAwait(false);

            return dataObjects;
        }

        /// <summary>
        /// Asks the server for ids for all new objects in one CreateObjects call on the first
        /// object's connection, then applies each returned object to its source in order.
        /// </summary>
        private static void GenerateObjectIds(IReadOnlyCollection<ReferenceObject> objects)
        {
            if (objects.Count == 0)
                return;

            var connection = objects.First().Reference.Connection;

            // Чтобы на сервере открыть нужную базу данных, но данные сразу не посылаем
            var _ = connection.ClientView.Id;

            bool canRetryRequestOnDeadlock = false;
            var dataObjects = FillData(objects, ref canRetryRequestOnDeadlock);
            // A RequestHandler is attached only when at least one object's reference allows
            // retries on deadlock; otherwise none is passed.
            var requestHandler = canRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

            // The server's response replaces the sent collection and is matched position by
            // position in CompleteGenerateObjectIds.
            dataObjects = connection.Server.CreateObjects(dataObjects, new ModelCallContext(requestHandler, null));
            CompleteGenerateObjectIds(connection, objects, dataObjects);
        }

        private static async ValueTask GenerateObjectIdsAsync(IReadOnlyCollection<ReferenceObject> objects, CancellationToken token)
        {
            if (objects.Count == 0)
                return;

            var connection = objects.First().Reference.Connection;

            bool canRetryRequestOnDeadlock = false;
            var dataObjects = FillData(objects, ref canRetryRequestOnDeadlock);
            var requestHandler = canRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

            // Unlike the synchronous path, ClientView.Id is first read after this call, in
            // CompleteGenerateObjectIds.
            dataObjects = await connection.Server.CreateObjectsAsync(dataObjects, new ModelCallContext(token, requestHandler, null)).ConfigureAwait(false);

            CompleteGenerateObjectIds(connection, objects, dataObjects);
        }

        /// <summary>
        /// Builds one data object per new object and sets the retry flag if any object's reference
        /// allows retries on deadlock. An object that is not master, or whose base is not marked
        /// added, throws before any request is made.
        /// </summary>
        private static ReferenceDataObjectCollection FillData(IReadOnlyCollection<ReferenceObject> objects, ref bool canRetryRequestOnDeadlock)
        {
            var dataObjects = new ReferenceDataObjectCollection(objects.Count);
            foreach (var referenceObject in objects)
            {
                if (!referenceObject.IsMaster || !referenceObject._baseObject.IsAdded)
                    throw new InvalidOperationException(string.Format(Strings.Messages.ObjectIsNotReferenceObjectError, referenceObject));

                // Для более правильного компонента CheckUnique, чтобы тот знал частичный ли это объект.
                referenceObject._baseObject.ObjectInfo.Partial = true;
                ReferenceDataObject dataObject = new ReferenceDataObject();
                referenceObject._baseObject.Fill(dataObject);
                // The reference id travels as GroupId, and the class id is added only when a class
                // is set.
                dataObject.GroupId = referenceObject.Reference.Id;

                if (referenceObject.Class != null)
                    dataObject.ClassId = referenceObject.Class.GetServerId();

                if (!canRetryRequestOnDeadlock && referenceObject.Reference.CanRetryRequestOnDeadlock)
                    canRetryRequestOnDeadlock = true;

                dataObjects.Add(dataObject);
            }

            return dataObjects;
        }

        /// <summary>
        /// The response must have the same count as the request, and the Guid of each entry must
        /// match the object at the same position. For example, sending A and B and getting back B
        /// and A throws at the first position.
        /// </summary>
        private static void CompleteGenerateObjectIds(ServerConnection connection, IReadOnlyCollection<ReferenceObject> objects, ReferenceDataObjectCollection dataObjects)
        {
            if (dataObjects.Count != objects.Count)
                throw new InvalidOperationException(string.Format(Strings.Messages.CountObjectDoesNotMatchErrorFormat, dataObjects.Count, objects.Count));

            int clientViewId = connection.ClientView.Id;

            int index = 0;
            foreach (var obj in objects)
            {
                ReferenceDataObject dataObject = dataObjects[index++];
                if (dataObject.Key.Guid != obj._baseObject.Guid)
                    throw new InvalidOperationException(string.Format(Strings.Messages.IdDoesNotMatchErrorFormat, dataObject.Key.Guid, obj._baseObject.Guid));

				// Each returned object is stamped with the current client view id before OnSave
				// applies it with toServer and wasPartial both false.
				dataObject.ClientViewId = clientViewId;
				obj.OnSave(dataObject, false, false);
            }
        }

        /// <summary>
        /// One membership entry: the object, plus whether it was partial when the last save was
        /// prepared.
        /// </summary>
        private sealed class ObjectInfo
        {
            public ObjectInfo(ReferenceObject @object)
            {
                Object = @object;
            }

            public ReferenceObject Object { get; }

            public Boolean WasPartial { get; set; }

            public override string ToString() { return $"{Object} Partial:{WasPartial}"; }
        }

        /// <summary>
        /// Orders partial objects for deletion so that, within one simple-hierarchy reference, a
        /// descendant comes before its ancestors.
        /// </summary>
        private sealed class ParentComparer : IComparer<KeyValuePair<ObjectKey, ObjectInfo>>
        {
            public int Compare(KeyValuePair<ObjectKey, ObjectInfo> x, KeyValuePair<ObjectKey, ObjectInfo> y)
            {
                // Objects from different references, or from references without a simple
                // hierarchy, are ordered by key alone.
                if (x.Key.ReferenceId != y.Key.ReferenceId || x.Value.Object.Reference.ParameterGroup.HierarchyType != SelroLia.DOCs.Model.Structure.ReferenceHierarchyType.Simple)
                    return x.Key.CompareTo(y.Key);

                // If y is an ancestor of x, x is the child and sorts first.
                for (var parent = x.Value.Object.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.GetObjectKey().Equals(y.Key))
                        return -1;
                }

                // The mirror check: if x is an ancestor of y, y sorts first.
                for (var parent = y.Value.Object.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.GetObjectKey().Equals(x.Key))
                        return 1;
                }

                // Two objects with no ancestor link between them are ordered by depth, deeper
                // first, and then by key.
                int result = GetDepth(y.Value.Object).CompareTo(GetDepth(x.Value.Object));
                return result != 0 ? result : x.Key.CompareTo(y.Key);
            }

            /// <summary>
            /// Counts the ancestors by walking the Parent chain; a root object has depth 0.
            /// </summary>
            private static int GetDepth(ReferenceObject referenceObject)
            {
                int depth = 0;
                for (var parent = referenceObject.Parent; parent != null; parent = parent.Parent)
                    depth++;
                return depth;
            }
        }

		/// <summary>Вызывается при добавлении объекта в набор.</summary>
		protected virtual void OnAddObject(ReferenceObject referenceObject) { }

		/// <summary>Вызывается при отмене изменений объекта набора.</summary>
		protected virtual void OnCancelChanges(ReferenceObject referenceObject) { }

		/// <summary>Вызывается при очистке объектов набора.</summary>
		protected virtual void OnClearObjects() { }

		/// <summary>Отладочное представление набора данных для сохранения в формате текста.</summary>
		public override string ToString()
        {
            // Shows only the member count, for debugging.
            return $"Count: {Count}";
        }

        #region Реализация ICollection

		/// <summary>Добавляет объект в коллекцию.</summary>
		/// <param name="item">Добавляемый объект.</param>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		/// <exception cref="System.ArgumentNullException"><exception cref="T:System.ArgumentNullException"><paramref name="item"/> is null.</exception></exception>
		/// <exception cref="System.ArgumentException"><para><exception cref="T:System.ArgumentException"><paramref name="item"/> is not master.</exception></para> <para>-or-</para> <para><exception cref="T:System.ArgumentException"><paramref name="item"/> is not in edit mode.</exception></para></exception>
		/// <exception cref="System.InvalidOperationException">Объект с тем же ключом (идентификатор + идентификатор справочника) уже находится в наборе (другой объект).</exception>
		public sealed override void Add(ReferenceObject item)
        {
            // Unlike AddRange, the set state is checked before anything else, so even a null item
            // on an ended set reports the closed set.
            ValidateChanging();

            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (!item.IsMaster)
                throw new ArgumentException(string.Format(Strings.Messages.ObjectIsNotReferenceObjectError, item), nameof(item));

            // Only objects already in edit mode can join.
            if (!item.Changing)
                throw new ArgumentException(string.Format(Strings.Messages.ObjectNotInEditModeError, item), nameof(item));

            ObjectKey key = item.GetObjectKey();

            // Re-adding the same instance is a no-op; a different instance with the same key
            // throws.
            if (_objects.TryGetValue(key, out ObjectInfo info))
            {
                if (item != info.Object)
                    throw new InvalidOperationException(nameof(item));
            }
            else
            {
                // A new object gets its id one at a time, and the key is updated to that id before
                // insertion, so the entry is stored under the server-assigned id.
                if (item.IsAdded)
                {
                    item.GenerateObjectId();
                    item._baseObject.IsModified = true;
                    key.ObjectId = item._baseObject.Id;
                }

                AddObject(key, item);
            }
        }

		/// <summary>Добавляет объект в коллекцию в асинхронном режиме.</summary>
		/// <param name="item">Добавляемый объект.</param>
		/// <param name="token">Маркер отмены операции.</param>
		/// <exception cref="InvalidOperationException">Изменения уже окончены или отменены.</exception>
		/// <exception cref="System.ArgumentNullException"><exception cref="T:System.ArgumentNullException"><paramref name="item"/> is null.</exception></exception>
		/// <exception cref="System.ArgumentException"><para><exception cref="T:System.ArgumentException"><paramref name="item"/> is not master.</exception></para> <para>-or-</para> <para><exception cref="T:System.ArgumentException"><paramref name="item"/> is not in edit mode.</exception></para></exception>
		/// <exception cref="System.InvalidOperationException">Объект с тем же ключом (идентификатор + идентификатор справочника) уже находится в наборе (другой объект).</exception>
		public sealed override async ValueTask AddAsync(ReferenceObject item, CancellationToken token = default)
        {
            // Same rules as Add; only the id request for a new object is awaited.
            ValidateChanging();

            if (item == null)
                throw new ArgumentNullException(nameof(item));

            if (!item.IsMaster)
                throw new ArgumentException(string.Format(Strings.Messages.ObjectIsNotReferenceObjectError, item), nameof(item));

            if (!item.Changing)
                throw new ArgumentException(string.Format(Strings.Messages.ObjectNotInEditModeError, item), nameof(item));

            ObjectKey key = item.GetObjectKey();

            if (_objects.TryGetValue(key, out ObjectInfo info))
            {
                if (item != info.Object)
                    throw new InvalidOperationException(nameof(item));
            }
            else
            {
                if (item.IsAdded)
                {
                    await item.GenerateObjectIdAsync(token).ConfigureAwait(false);
                    item._baseObject.IsModified = true;
                    key.ObjectId = item._baseObject.Id;
                }

                AddObject(key, item);
            }
        }

		/// <summary>Копирует объекты набора в массив объектов, начиная с указанного индекса.</summary>
		/// <param name="array">Целевой массив.</param>
		/// <param name="arrayIndex">Индекс, начиная с которого будет производиться запись в массив.</param>
		public sealed override void CopyTo(ReferenceObject[] array, int arrayIndex)
        {
            // ToArray takes a snapshot first; Array.CopyTo throws if the target has too little
            // room after arrayIndex.
            Objects.ToArray().CopyTo(array, arrayIndex);
        }

		/// <summary>Возвращает кол-во объектов, которые содержаться в наборе.</summary>
		public sealed override int Count => _objects.Count;

		/// <summary>Возращает признак, что коллекция является коллекцией только для чтения.</summary>
		public sealed override Boolean IsReadOnly => false;

		/// <summary>Возвращает перечислитель, выполняющий итерацию по объектам, оценка которых выполняется лениво, как правило, запросом LINQ.</summary>
		public sealed override IEnumerator<ReferenceObject> GetEnumerator()
        {
            // Enumerates the dictionary lazily, so adding or removing members during the
            // enumeration makes the dictionary enumerator throw.
            return Objects.GetEnumerator();
        }

        #endregion

        #region Реализация Dispose

		/// <summary>Вызывает событие <see cref="DesktopObjectPacketSet&lt;T&gt;.Dispose"/>.</summary>
		protected override void OnDispose()
        {
            // Disposing a set that is still open cancels it, which also deletes its partial
            // objects on the server.
            if (Changing)
                CancelChanges();
        }

        #endregion
    }
}

/*
 * Models the one-to-many relations of an owner object. The abstract base lazily builds a link
 * reference whose object collection holds the linked objects. The manager creates one relation per
 * to-many link group and picks a table, desktop or plain kind for it. The table kind keeps its
 * rows in a list loader, an empty flag and a set of ids of deleted stored rows. For saving, it
 * writes added, modified and deleted rows into a data object, and UpdateModified then folds the
 * saved ids back into the rows. CopyTo moves rows into another table, either reusing that table's
 * unsaved objects matched by guid or creating new instances.
 */
#pragma warning disable CS1591
#pragma warning disable CS3008
#pragma warning disable CS3019

using System.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.References.Links
{
    #region SelroLia.DOCs.Model.References.Links.OneToManyLinkKey
    internal sealed class OneToManyLinkKey
    {
        public System.Collections.Generic.List<SelroLia.DOCs.Model.References.VersionKey> SourceObjectKeys;
        public bool IsPartialLoadObjectKeys;
    }
    #endregion
    #region SelroLia.DOCs.Model.References.Links.OneToManyRelation
    /// <summary>
    /// Base for relations where one master owns many linked objects; enumeration goes through the
    /// lazily created link reference, and subclasses supply saving updates, state reset and typed
    /// retrieval.
    /// </summary>
    public abstract class OneToManyRelation : SelroLia.DOCs.Model.References.Links.LinkInfo, System.Collections.Generic.IEnumerable<SelroLia.DOCs.Model.References.ReferenceObject>
    {
        /// <summary>
        /// Stays null until LinkReference is first read; null is what IsLinkedReferenceInitialized,
        /// State and IsLoaded test, and ClearObjects(true) sets it back to null.
        /// </summary>
        private SelroLia.DOCs.Model.References.Reference _linkReference;

        internal abstract void UpdateModified(SelroLia.DOCs.Data.ReferenceDataObject data);
        internal abstract void ResetState();
        public abstract System.Collections.Generic.IEnumerable<TReferenceObject> GetLinkedObjects<TReferenceObject>() where TReferenceObject: SelroLia.DOCs.Model.References.ReferenceObject;
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.IEnumerable<TReferenceObject>> GetLinkedObjectsAsync<TReferenceObject>(System.Threading.CancellationToken token= default) where TReferenceObject: SelroLia.DOCs.Model.References.ReferenceObject;

        protected OneToManyRelation(SelroLia.DOCs.Model.Structure.ParameterGroup linkGroup, SelroLia.DOCs.Model.References.Links.OneToManyRelationManager manager) : base(linkGroup, manager.OwnerDesktopObject)
        {
            // The manager's Swapped flag is kept here so CreateLinkReference can hand it to a
            // LinkLoader.
            Swapped = manager.Swapped;
        }

        public override SelroLia.DOCs.Model.References.Reference LinkReference
        {
            get
            {
                // Created once and cached; every later read returns the same instance until
                // ClearObjects(true) drops it.
                return _linkReference ?? (_linkReference = CreateLinkReference());
            }
        }
        public SelroLia.DOCs.Model.References.ReferenceObjectCollection Objects
        {
            // Reading Objects forces the link reference to be created.
            get { return LinkReference.Objects; } 
        }
        public sealed override bool IsLinkedReferenceInitialized
        {
            get { return _linkReference != null; } 
        }
        public sealed override bool IsEmptyLinkedObjects
        {
            // Empty either by the subclass's id check or by a created, fully loaded reference
            // holding no objects.
            get { return IsEmptyLinkedObjectsId || IsEmptyLinkedReference; } 
        }
        public sealed override bool IsLoaded
        {
            // A modified relation counts as loaded even with no reference; otherwise any
            // collection state except NotLoaded, including partial loads, counts.
            get { return IsModified || (_linkReference != null && _linkReference.Objects.State != SelroLia.DOCs.Model.References.LoadState.NotLoaded); } 
        }
        public sealed override SelroLia.DOCs.Model.References.LoadState State
        {
            get
            {
                // Tests the field, not LinkReference, so reading State never builds a reference.
                if (IsLinkedReferenceInitialized == false)
                {
                    return SelroLia.DOCs.Model.References.LoadState.NotLoaded;
                }
                
                return LinkReference.Objects.State;
            } 
        }
        public override int CountLoaded
        {
            // When empty this returns 0 without building the reference; otherwise LinkReference is
            // created to read the count.
            get { return IsEmptyLinkedObjects ? 0 : LinkReference.Objects.CountLoaded; }
        }
        /// <summary>
        /// Проверяет, что менеджер загружен и у текущего объекта нет связей из загруженной ссылки
        /// </summary>
        protected bool IsEmptyLinkedReference
        {
            get
            {
                // The "is var" pattern always matches, so the null test does the work; a NotLoaded
                // or partly loaded reference gives false even if it has no objects yet.
                return _linkReference is var linkReference
                    && linkReference != null
                    && linkReference.Objects.State == SelroLia.DOCs.Model.References.LoadState.Loaded
                    && linkReference.Objects.CountLoaded == 0;
            }
        }
        private SelroLia.DOCs.Model.References.Reference CreateLinkReference()
        {
            var linkReference = SelroLia.DOCs.Model.References.Reference.GetLinkReference(this, null);

            // A LinkLoader gets the relation's Swapped flag so its loading follows the manager's
            // setting.
            if (linkReference.Objects._loader is SelroLia.DOCs.Model.Internal.Loaders.LinkLoader linkLoader)
            {
                linkLoader.Swapped = Swapped;
            }

            // During this call the field is still null, so a table's IsEmptyLinkedObjectsId
            // answers from its empty flag alone; when set, the loader is seeded with an empty
            // list.
            if (IsEmptyLinkedObjectsId)
            {
                if (linkReference.Objects._loader is SelroLia.DOCs.Model.Internal.Loaders.ObjectLoader loader)
                {
                    loader.SetObjects(new System.Collections.Generic.List<SelroLia.DOCs.Model.References.ReferenceObject>(0));
                }
            }

            return linkReference;
        }
        internal override void ClearObjects(bool full = true)
        {
            // A modified relation is never cleared, so unsaved changes stay in the collection;
            // full=false empties the collection but keeps the reference, full=true also drops it
            // so the next read recreates it.
            if (_linkReference == null || IsModified)
            {
                return;
            }

            _linkReference.Objects.Clear();

            if (full)
            {
                _linkReference = null;
            }
        }

        public System.Collections.Generic.IEnumerator<SelroLia.DOCs.Model.References.ReferenceObject> GetEnumerator()
        {
            // Goes through Objects, so enumerating creates the link reference.
            return Objects.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion
    #region SelroLia.DOCs.Model.References.Links.OneToManyRelationManager
    /// <summary>
    /// Creates and holds the one-to-many relations of one owner, one per to-many link group.
    /// </summary>
    public sealed class OneToManyRelationManager : SelroLia.DOCs.Model.References.Links.RelationManager<SelroLia.DOCs.Model.References.Links.OneToManyRelation>
    {
        internal OneToManyRelationManager(SelroLia.DOCs.Model.References.DesktopObject owner, bool swapped = false) : base(owner)
        {
            Swapped = swapped;
        }

        /// <summary>
        /// Получает значение, указывающее, изменена ли связь заданной группы
        /// </summary>
        /// <returns>Значение, указывающее, изменена ли связь. Значение <see langword="true"/> - изменена, <see langword="false"/> - нет.</returns>
        public bool IsRelationModified(System.Guid linkGroupGuid)
        {
            // The relation at the group's index in Links is checked; a group not found (-1) or a
            // relation not yet created (null) both give false.
            int index = LinkGroups.IndexOf(linkGroupGuid);
            return index >= 0 && Links[index]?.IsModified == true;
        }

        internal void UpdateModified(SelroLia.DOCs.Data.ReferenceDataObject data)
        {
            // Only created, modified relations receive the saved data.
            foreach (var obj in Links)
            {
                if (obj != null && obj.IsModified)
                {
                    obj.UpdateModified(data);
                }
            }
        }

        public bool Swapped { get; private set; }

        public override SelroLia.DOCs.Model.Structure.ParameterGroupCollection LinkGroups
        {
            // Recomputed on every read from the owner's reference structure, filtered by Swapped.
            get { return OwnerDesktopObject.Reference.ParameterGroup.Links.GetToManyLinks(OwnerDesktopObject, Swapped); }
        }

        protected override SelroLia.DOCs.Model.References.Links.OneToManyRelation CreateLinkInstance(SelroLia.DOCs.Model.Structure.ParameterGroup linkGroup, SelroLia.DOCs.Model.References.Links.RelationManager<SelroLia.DOCs.Model.References.Links.OneToManyRelation> relationManager)
        {
            // The table kind is tested first, so a table group that also supports desktop still
            // gets a OneToManyTable.
            if (linkGroup.IsTableOneToMany)
            {
                return new OneToManyTable(linkGroup, this);
            }

            return linkGroup.SupportsDesktop 
                ? new OneToManyDesktopLink(linkGroup, this)
                : new OneToManyLink(linkGroup, this);
        }
    }
    #endregion
    #region SelroLia.DOCs.Model.References.Links.OneToManyTable
    /// <summary>
    /// Relation whose rows belong to the master; rows live in an ObjectListLoader, with an empty
    /// flag and a set of deleted stored row ids kept beside it.
    /// </summary>
    public class OneToManyTable : SelroLia.DOCs.Model.References.Links.OneToManyRelation
    {
        /// <summary>
        /// Устанавливает признак того, что объекты пустые
        /// </summary>
        internal void SetEmptyObjects()
        {
            // ClearObjects(true) keeps the reference when the relation is modified; the empty flag
            // is set either way.
            ClearObjects(true);
            _isEmptyLinkedObjects = true;
        }

        /// <summary>
        /// Устанавливает загруженные объекты
        /// </summary>
        /// <param name="objects">Объекты</param>
        internal void SetObjects(System.Collections.Generic.List<SelroLia.DOCs.Model.References.ReferenceObject> objects)
        {
            // The flag follows the count: an empty list sets it, any row clears it; this reaches
            // the loader through Objects, creating the reference.
            _isEmptyLinkedObjects = objects.Count == 0;
            Loader.SetObjects(objects);
        }

        public sealed override System.Collections.Generic.IEnumerable<TReferenceObject> GetLinkedObjects<TReferenceObject>()
        {
            // A known-empty table answers without touching or loading the reference.
            if (IsEmptyLinkedObjects)
            {
                return System.Array.Empty<TReferenceObject>();
            }

            // OfType skips objects that are not TReferenceObject.
            return System.Linq.Enumerable.OfType<TReferenceObject>(LinkReference.Objects);
        }

        public override async System.Threading.Tasks.ValueTask<System.Collections.Generic.IEnumerable<TReferenceObject>> GetLinkedObjectsAsync<TReferenceObject>(
            System.Threading.CancellationToken token = default)
        {
            if (IsEmptyLinkedObjects)
            {
                return System.Array.Empty<TReferenceObject>();
            }

            var objects = LinkReference.Objects;
            // Unlike the sync variant, the collection is explicitly loaded before filtering.
            await objects.LoadAsync(token).ConfigureAwait(false);

            return System.Linq.Enumerable.OfType<TReferenceObject>(objects);
        }

        internal override void OnObjectAdded(SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            // Any added row clears the empty flag so IsEmptyLinkedObjectsId stops reporting empty.
            _isEmptyLinkedObjects = false;
        }
        internal override void OnObjectDeleted(SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            // Only an existing reference is touched, so a deletion never creates one just to
            // remove from its cache.
            if (IsLinkedReferenceInitialized)
            {
                LinkReference.Cache.Remove(referenceObject);
            }
        }
        internal override void CopyTo(SelroLia.DOCs.Model.References.Links.LinkInfo relation, SelroLia.DOCs.Model.References.CopyReferenceObjectsContext context)
        {
            // The target must be a OneToManyTable; any other LinkInfo fails the cast.
            var table = (OneToManyTable)relation;
            // Without a context, rows go into the target reusing its unsaved objects; with a
            // context, each loaded source row is copied into a brand-new instance.
            if (context == null)
            {
                // Для последующего обновления id новых объектов
                System.Collections.Generic.Dictionary<System.Guid, SelroLia.DOCs.Model.References.ReferenceObject> newAdddedObjects = null;
                var newObjects = table.GetAddedObjects();
                if (newObjects != null)
                {
                    // Keyed by base-object guid; ToDictionary throws if two added objects share a
                    // guid.
                    newAdddedObjects = newObjects.ToDictionary(ro => ro._baseObject.Guid, ro => ro);
                }

                // An unloaded source copies only its added rows and its modified cached rows, so
                // no load is forced.
                if (State == SelroLia.DOCs.Model.References.LoadState.NotLoaded)
                {
                    if (table.IsLinkedReferenceInitialized)
                    {
                        // The target's loaded rows are discarded before the copy: the loader list
                        // is reset and its cache forgets loaded objects.
                        table.Loader.SetObjects(null);
                        table.LinkReference.Cache.ResetLoadedObjects();
                    }
                    newObjects = GetAddedObjects();
                    if (newObjects?.Count > 0)
                    {
                        foreach (var source in newObjects)
                        {
                            table.Loader.AddObject(CreateCopy(table, newAdddedObjects, source));
                        }
                    }

                    if (IsLinkedReferenceInitialized)
                    {
                        foreach (var item in LinkReference.Cache.GetLoadedObjects())
                        {
                            if (item.IsModified)
                            {
                                // Modified cached source rows are copied into the target
                                // reference.
                                item.CopyTo(table.LinkReference, false);
                            }
                        }
                    }
                }
                else
                {
                    // A loaded or partly loaded source is fully loaded first, then every row is
                    // copied.
                    var linkedReference = Objects;
                    linkedReference.Load();
                    var objects = new System.Collections.Generic.List<SelroLia.DOCs.Model.References.ReferenceObject>(linkedReference.CountLoaded);
                    foreach (var source in linkedReference)
                    {
                        objects.Add(CreateCopy(table, newAdddedObjects, source));
                    }

                    if (table.IsLinkedReferenceInitialized || objects.Count > 0)
                    {
                        table.LinkReference.Cache.Replace(objects);
                    }

                    table.SetObjects(objects);
                }

                // Rows the target had marked as deleted are restored in its cache before its
                // deleted set is replaced below.
                if (table._deletedObjects != null)
                {
                    foreach (var i in table._deletedObjects)
                    {
                        if (table.LinkReference.Cache.TryGetObjectUnsafe(i, out SelroLia.DOCs.Model.References.ReferenceObject ro))
                        {
                            ro.IsDeleted = false;
                        }
                    }
                }

                // after objects created!!!
                if (State == SelroLia.DOCs.Model.References.LoadState.Loaded)
                {
                    // Renumbering runs only for a fully loaded source and needs the copied rows
                    // already in the target.
                    table.OrderObjects();
                }

                // The target gets its own copy of the set, so later deletions on one table do not
                // show in the other.
                table._deletedObjects = _deletedObjects == null ? null : new System.Collections.Generic.HashSet<int>(_deletedObjects);

                // Локальное пересоздание объектов, помечаем старые объекты как удаленные
                if (newAdddedObjects != null)
                {
                    // CreateCopy removes each reused object, so only the target's unmatched added
                    // objects are left here. Example: target added A and B, source has A, so A is
                    // reused and B is marked deleted.
                    foreach (var item in newAdddedObjects.Values)
                    {
                        item._baseObject.IsDeleted = true;
                    }
                }
            }
            else
            {
                var linkedReference = Objects;
                linkedReference.Load();
                // A positive design-context id on the target's root master makes each copy end its
                // changes; otherwise the copy is added to the loader directly.
                var sourceRootGuid = table.LinkReference.LinkInfo.RootMasterObject.SystemFields.DesignContextId;
                foreach (var source in linkedReference)
                {
                    var referenceObject = table.LinkReference.CreateInstanceOfReferenceObject(source.Class);
                    // Fields are copied first, then links, then the object is initialized against
                    // the target root.
                    source.CopyToNew(referenceObject, context, null, false);
                    source.CopyLinks(referenceObject, context, false);
                    referenceObject.AfterInitialize(table.LinkReference.Root, source, false, false, null);
                    if (sourceRootGuid > 0)
                    {
                        referenceObject.EndChanges();
                    }
                    else
                    {
                        table.Loader.AddObject(referenceObject); 
                    }
                }
            }
        }

        private static SelroLia.DOCs.Model.References.ReferenceObject CreateCopy(
            OneToManyTable table,
            System.Collections.Generic.Dictionary<System.Guid, SelroLia.DOCs.Model.References.ReferenceObject> newAdddedObjects,
            SelroLia.DOCs.Model.References.ReferenceObject source)
        {
            SelroLia.DOCs.Model.References.ReferenceObject referenceObject;
            // A target object with the source's guid is reused and removed from the dictionary so
            // the final pass in CopyTo does not mark it deleted.
            if (newAdddedObjects == null || newAdddedObjects.TryGetValue(source._baseObject.Guid, out referenceObject) == false)
            {
                referenceObject = source.CopyTo(table.LinkReference, false);
            }
            else
            {
                source.CopyTo(referenceObject);
                newAdddedObjects.Remove(source._baseObject.Guid);
            }
            return referenceObject;
        }
        internal override void UpdateModified(SelroLia.DOCs.Data.ReferenceDataObject data)
        {
            var tableData = data.GetLinkedObjects(LinkGroup.Id);
            // Nothing happens when the saved data has no rows for this group or no rows are
            // loaded.
            if (tableData == null || Loader.CountLoaded == 0)
            {
                return;
            }

            var cache = LinkReference.Cache;
            // A snapshot is taken because Loader.RemoveObject below can change the loader's list
            // during the loop.
            var cachedObjects = Loader.GetObjects(false).ToArray();
            for (var i = 0; i < cachedObjects.Length; i++)
            {
                var ro = cachedObjects[i];

                // Rows are matched by guid because new rows have Id 0 until saved; the parameter
                // data is reused for the row's data, which the nested calls below receive.
                data = tableData.FirstOrDefault(obj => obj.Key.Guid.Equals(ro._baseObject.Guid));
                if (data != null)
                {
                    // Read before Update: Id 0 before and a positive Id after means the save
                    // assigned the row its id.
                    var newObject = ro._baseObject.Id == 0;

                    // Обновляем только системные поля, т.к. параметры могут быть перезагружены
                    ro._baseObject.Update(data, false);
                    if (newObject && ro._baseObject.Id > 0)
                    {
                        // The row enters the cache under its new id.
                        cache.Add(ro);

                        // Outside a full load the loader holds only new rows, so a saved row
                        // leaves it; in a fully loaded list it stays.
                        if (Loader.State != SelroLia.DOCs.Model.References.LoadState.Loaded)
                        {// удаляем из списка новых
                            Loader.RemoveObject(ro);
                        }

                        // A row with a ChangingObject also completes its save and ends its change
                        // mode.
                        if (ro.ChangingObject != null)
                        {
                            ro.OnSave(data, true, false);
                            ro.OnEndChanges(false);
                        }
                    }

                    if (ro.StandAloneChanging)
                    {
                        // A standalone editable copy receives the same system fields.
                        ro.EditableObject._baseObject.Update(data, false);
                    }

                    // The row's own relations take their part of the row's saved data.
                    ro.Links.UpdateModified(data);
                }
            }
        }
        internal override void FillReferenceDataObject(SelroLia.DOCs.Data.ReferenceDataObject data)
        {
            // GetAddedObjects returns null with no reference or no rows, which IsNullOrEmpty
            // treats as nothing added.
            var addedObjects = GetAddedObjects();
            var valid = addedObjects.IsNullOrEmpty() == false;
            if (valid)
            {
                // Добавляем все новые объекты, только после этого обновляем id
                foreach (var ro in addedObjects)
                {
                    data.AddLinkedObject(LinkGroup.Id, ro._baseObject.ToReferenceDataObject());
                }
            }

            if (IsLinkedReferenceInitialized)
            {
                var loadedObjects = LinkReference.Cache.GetLoadedObjects();
                // Added rows all have Id 0, so IDs is {0}; the test below then skips modified rows
                // with Id 0, which were already sent as added.
                var IDs = valid ? new System.Collections.Generic.HashSet<int>(addedObjects.Select(ro => ro._baseObject.Id)) : null;
                var valid2 = _deletedObjects.IsNullOrEmpty() == false;
                foreach (var ro in loadedObjects)
                {
                    if (ro.IsModified)
                    {
                        if (valid == false || IDs.Contains(ro._baseObject.Id) == false)
                        {
                            // Modified rows whose id is pending deletion are not sent as updates;
                            // they go out only as deletions below.
                            if (valid2 == false || _deletedObjects.Contains(ro._baseObject.Id) == false)
                            {
                                data.AddLinkedObject(LinkGroup.Id, ro._baseObject.ToReferenceDataObject());
                            }
                        }
                    }
                }
            }

            if (_deletedObjects != null)
            {
                foreach (var i in _deletedObjects)
                {
                    // Every pending deleted id is recorded, whether or not the row is loaded.
                    data.AddDeletedLink(LinkGroup.Id, i);
                }
            }
        }
        /// <summary>
        /// A hierarchy link's data carries link ids only, not rows: the table's rows travel with the
        /// object's data (FillReferenceDataObject); here only the deleted rows are recorded.
        /// </summary>
        internal override void FillComplexHierarchyLinkData(SelroLia.DOCs.Data.HierarchyLinkData dataObject)
        {
            if (_deletedObjects != null)
            {
                foreach (var i in _deletedObjects)
                {
                    dataObject.AddDeletedLink(LinkGroup.Id, i);
                }
            }
        }
        internal void DeleteObject(SelroLia.DOCs.Model.References.ReferenceObject @object)
        {
            // Rows never stored (Id 0) are not recorded; the set also ignores a second deletion of
            // the same id.
            if (@object._baseObject.Id == 0)
            {
                return;
            }

            if (_deletedObjects == null)
            {
                _deletedObjects = new System.Collections.Generic.HashSet<int>();
            }

            _deletedObjects.Add(@object._baseObject.Id);
        }
        internal void OrderObjects()
        {
            // Renumbering needs a group that supports order and a root master in change mode; a
            // null root master skips it.
            if (LinkReference.ParameterGroup.SupportsOrder == false || RootMasterObject?.Changing != true)
            {
                return;
            }

            // Rows are renumbered 1..n by current order, and only changed ones are marked
            // modified. Example: orders 5,7,7 become 1,2,3 with all three modified; 1,2,3 stay and
            // none is modified.
            int order = 1;
            foreach (var ro in LinkReference.Objects.OrderBy(o => o._baseObject.ObjectInfo.Order))
            {
                if (ro._baseObject.ObjectInfo.Order != order)
                {
                    ro._baseObject.ObjectInfo.Order = order;
                    ro._baseObject.IsModified = true;
                }
                order++;
            }
        }
        internal override void ResetState()
        {
            // Changed and deleted rows leave the cache, other changed rows reset their state, and
            // the deleted set is cleared even with no reference.
            if (IsLinkedReferenceInitialized)
            {
                var cache = LinkReference.Cache;
                foreach (var ro in cache.GetLoadedObjects())
                {
                    if (ro.IsChanged)
                    {
                        if (ro.IsDeleted)
                        {// remove new created objects
                            cache.Remove(ro);
                        }
                        else
                        {
                            ro._baseObject.ResetState();
                        }
                    }
                }
            }
            _deletedObjects = null;
        }

        internal override void OnLinkedObjectLoaded(SelroLia.DOCs.Model.References.ReferenceObject linkedObject)
        {
            // Tables do not support this notification and always throw.
            throw new System.InvalidOperationException();
        }


        /// <summary>
        /// True when the table is known to have no rows without loading them.
        /// </summary>
        private bool _isEmptyLinkedObjects;
        private System.Collections.Generic.HashSet<int> _deletedObjects; // Ids of deleted objects from database
        internal OneToManyTable(SelroLia.DOCs.Model.Structure.ParameterGroup linkGroup, SelroLia.DOCs.Model.References.Links.OneToManyRelationManager manager) : base(linkGroup, manager)
        {
            // A new master starts empty, so empty checks answer without loading anything.
            if (Master.IsNew)
            {
                SetEmptyObjects();
            }
        }
        public override bool IsModified
        {
            get 
            {
                // Pending deletions alone make the table modified, even with no reference.
                if (_deletedObjects != null && _deletedObjects.Count > 0)
                {
                    return true;
                }

                if (IsLinkedReferenceInitialized == false)
                {
                    return false;
                }

                var loader = Loader;
                // Otherwise modified means at least one loaded row is changed.
                return loader.CountLoaded > 0 && loader.GetObjects(false).Any(ro => ro.IsChanged);
            }
        }
        public override bool IsTableOneToMany
        {
            get { return true; }
        }
        internal SelroLia.DOCs.Model.Internal.Loaders.ObjectListLoader Loader
        {
            // The cast throws for any other loader type, and reading Objects creates the
            // reference.
            get { return (SelroLia.DOCs.Model.Internal.Loaders.ObjectListLoader)Objects._loader; }
        }

        public override bool IsLinkedObjectIdsLoaded
        {
            // Reports the empty flag: true only when the table is known to have no rows.
            get { return _isEmptyLinkedObjects; }
        }
        public sealed override bool IsEmptyLinkedObjectsId
        {
            get 
            {
                // Loaded rows override the flag, so a table flagged empty that still holds rows,
                // for instance after ClearObjects skipped a modified relation, reads as not empty.
                if (IsLinkedReferenceInitialized)
                {
                    var loader = Loader;
                    if (loader.State != SelroLia.DOCs.Model.References.LoadState.NotLoaded && loader.CountLoaded > 0)
                    {
                        return false;
                    }
                }

                return _isEmptyLinkedObjects; 
            } 
        }
        public sealed override int CountLoaded
        {
            // Only the id check is used, so a created but empty reference still reads its own
            // count.
            get { return IsEmptyLinkedObjectsId ? 0 : LinkReference.Objects.CountLoaded; }
        }

        public void DeleteAll()
        {
            // The master is validated before the empty shortcut, so this runs even when nothing is
            // to be deleted.
            MasterObject.ValidateChanging();
            
            if (IsEmptyLinkedObjects)
            {
                return;
            }

            Objects.Load();
            // A snapshot is used because deleting rows can change the collection during the loop.
            foreach (var ro in Objects.ToArray())
            {
                ro.Delete();
            }
            // The table is then flagged empty; the reference is kept if the deletions left it
            // modified.
            SetEmptyObjects();
        }

        public async System.Threading.Tasks.ValueTask DeleteAllAsync(System.Threading.CancellationToken token = default)
        {
            MasterObject.ValidateChanging();

            if (IsEmptyLinkedObjects)
            {
                return;
            }

            // The same order as DeleteAll: load, delete each row from a snapshot, then flag empty.
            await Objects
                .LoadAsync(token)
                .ConfigureAwait(false);

            foreach (var ro in Objects.ToArray())
            {
                await ro
                    .DeleteAsync(token)
                    .ConfigureAwait(false);
            }
            SetEmptyObjects();
        }

        internal override void ClearKeys()
        {
            // Clearing the flag makes later empty checks depend on the reference and its loaded
            // rows.
            _isEmptyLinkedObjects = false;
        }

        public override bool IsObjectAdded(SelroLia.DOCs.Model.References.ReferenceObject @object)
        {
            // Added means unsaved (Id 0), belonging to this group's reference, not deleted and
            // present in the collection.
            return @object._baseObject.Id == 0 && @object.Reference.Id == LinkGroup.Id && @object.IsDeleted == false && Objects.Contains(@object);
        }
        public override bool IsObjectRemoved(SelroLia.DOCs.Model.References.ReferenceObject @object)
        {
            // Removed means the id is pending deletion and the object belongs to this group; Id 0
            // is never in the set.
            return _deletedObjects != null && _deletedObjects.Contains(@object._baseObject.Id) && @object.Reference.Id == LinkGroup.Id;
        }

        internal override System.Collections.Generic.List<SelroLia.DOCs.Model.References.ReferenceObject> GetAddedObjects()
        {
            if (IsLinkedReferenceInitialized && Loader.CountLoaded != 0)
            {
                // New rows are those with Id 0; null rather than an empty list is returned when
                // there is no reference or no row.
                return Loader.GetObjects(false).Where(ro => ro._baseObject.Id == 0).ToList();
            }
            return null;
        }
        internal override SelroLia.DOCs.Model.References.Reference GetReference(SelroLia.DOCs.Data.ReferenceDataObject dataObject)
        {
            // Tables do not resolve a reference from data and always throw.
            throw new System.InvalidOperationException();
        }
    }
    #endregion
}
#pragma warning restore CS1591

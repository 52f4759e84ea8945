/*
 * Holds the single object linked to a master object through a one-to-one link, keeping the stored
 * (source) side and any pending replacement apart. The source side is read lazily through a link
 * reference built on first use. It is filled by copying from a static reference, the master's own
 * reference or a storage, or else by loading one object from the server. A key record can carry
 * the source id without loading the object. Changes come in two forms: the SetLinkedObject
 * variants store a copy of the new object and drop the key, while SetLinkedObjectWithNoCopy
 * records only the new key. IsAdded, IsDeleted and IsModified classify a change against the
 * source, and FillReferenceDataObject and FillComplexHierarchyLinkData turn it into add and delete
 * link entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Query;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.Model.References.Files;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;

namespace SelroLia.DOCs.Model.References.Links
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    /// <summary>
    /// The setters and OnObjectAdded derive the three change flags from one comparison of source
    /// and new value, so they set at most one of IsAdded, IsDeleted and IsModified at a time;
    /// IsChanged is their union and switches most readers from the source side to the pending side.
    /// </summary>
    public class OneToOneLink: LinkInfo
    {
        /// <summary>
        /// Created on first access by LinkReference and dropped by ClearObjects(true); its object
        /// collection holds the source-side object, and the CopyTo/SetObjects paths write into its
        /// loader directly.
        /// </summary>
        private Reference _linkReference;
        /// <summary>
        /// The copy of the new linked object held in LinkReference after a copy-based change; it
        /// stays null after a deletion and for key-based changes.
        /// </summary>
        private ReferenceObject _linkedObject;
        /// <summary>
        /// Null means no key is known: SourceObjectKey and LinkedObjectKey then read null, and the
        /// state is taken from loaded objects instead. Many methods reset it to null so that a
        /// stale key cannot disagree with the objects they have just set.
        /// </summary>
        private OneToOneLinkKey _linkKey;
        /// <summary>
        /// Backing value for IsModified; it is assigned together with IsAdded and IsDeleted and
        /// cleared by ResetState.
        /// </summary>
        private bool _isModified;

        /// <summary>
        /// The swap direction comes from the manager and is later passed to the link loader and
        /// used to negate ids in the written link data. A new master gets an empty, non-partial
        /// source key, so IsLinkedObjectIdsLoaded is true from the start and its link is not looked
        /// up on the server.
        /// </summary>
        internal OneToOneLink(ParameterGroup linkGroup, OneToOneLinkManager manager) : base(linkGroup, manager.OwnerDesktopObject)
        {
            Swapped = manager.Swapped;

            if (Master.IsNew)
                SetEmptyObjectKey();
        }

        /// <summary>
        /// Lazy creation; the fields are read directly by IsLoaded, IsLinkedReferenceInitialized,
        /// State and ClearObjects so that those checks do not create the reference.
        /// </summary>
        public override Reference LinkReference => _linkReference ?? (_linkReference = CreateLinkReference());

        /// <summary>
        /// The current value of the link, which depends on how it was changed: the stored source
        /// when unchanged, a lookup by the new key after a key-based change, or the pending copy
        /// after a copy-based change or a deletion.
        /// </summary>
        public ReferenceObject LinkedObject
        {
            get
            {
                if (!IsChanged)
                    return SourceObject;

                // A key-based change keeps no object, so the new key is looked up in the root
                // master's storage for the slave group when there is one, and otherwise in the
                // link reference.
                if (IsLinkedObjectIdChanged)
                    return (RootMasterReference.Storage?.Get(LinkGroup.SlaveGroupId) ?? LinkReference)
                        .CheckActualAndFind(_linkKey.LinkedObjectKey);

                return _linkedObject;
            }
        }

        /// <summary>
        /// The object the link had before any pending change. The first read loads the link
        /// collection; later reads take its first element.
        /// </summary>
        internal ReferenceObject SourceObject
        {
            get
            {
                // A known empty key answers without creating or loading anything.
                if(IsEmptyLinkedObjectsId)
                    return null;

                var objects = LinkReference.Objects;

                // Only a collection that was never loaded triggers a load; a loaded but empty
                // collection gives null.
                if(objects.State == LoadState.NotLoaded)
                    LoadLinkedObject(objects);

                return objects.CountLoaded == 0 ? null : objects[0];
            }
        }

        public bool IsAdded { get; private set; }

        public override bool IsModified => _isModified;

        public bool IsDeleted { get; private set; }

        public override bool IsChanged => IsAdded || IsModified || IsDeleted;

        /// <summary>
        /// A changed link counts as loaded because its value comes from the pending state;
        /// otherwise the link reference must exist and its collection must have left NotLoaded.
        /// </summary>
        public sealed override bool IsLoaded => IsChanged || (_linkReference != null && _linkReference.Objects.State != LoadState.NotLoaded);

        public override bool IsOneToOne => true;

        /// <summary>
        /// Null when the collection's loader is not a LinkLoader, in which case SetObjectsInLoader
        /// stores nothing.
        /// </summary>
        internal LinkLoader Loader => LinkReference.Objects._loader as LinkLoader;

        /// <summary>
        /// Creates the key record on demand; only the setters use it, and readers go through
        /// _linkKey so that reading creates nothing.
        /// </summary>
        private OneToOneLinkKey LinkKey => _linkKey ?? (_linkKey = new OneToOneLinkKey());

        /// <summary>
        /// After a change this is the new key, which is null after a copy-based change (the key
        /// record is dropped) and after a key-based deletion; without a change it is the source
        /// key.
        /// </summary>
        internal VersionKey LinkedObjectKey => IsChanged
            ? _linkKey?.LinkedObjectKey
            : _linkKey?.SourceObjectKey;

        internal VersionKey SourceObjectKey
        {
            get => _linkKey?.SourceObjectKey;
            private set => LinkKey.SourceObjectKey = value;
        }

        /// <summary>
        /// Set only by SetObjectKey, and only when a partial load produced an empty key, so it
        /// marks an empty key whose real value is still unknown; such a key does not count as
        /// loaded ids.
        /// </summary>
        internal bool IsPartialLoadObjectKey
        {
            get => _linkKey?.IsPartialLoadObjectKey ?? false;
            private set => LinkKey.IsPartialLoadObjectKey = value;
        }

        /// <summary>
        /// Определяет, загружены ли идентификаторы связанного объекта
        /// </summary>
        public sealed override bool IsLinkedObjectIdsLoaded => _linkKey?.SourceObjectKey != null && !_linkKey.IsPartialLoadObjectKey;

        private bool IsLinkedObjectIdChanged => _linkKey?.IsChanged == true;

        /// <summary>
        /// A null new key also counts as empty. Example: after SetLinkedObjectWithNoCopy(null) on a
        /// link with source id 5, SourceObjectKey is 5, LinkedObjectKey is null, and the result is
        /// true.
        /// </summary>
        public sealed override bool IsEmptyLinkedObjectsId => IsLinkedObjectIdsLoaded && (LinkedObjectKey?.IsEmpty ?? true);

        /// <summary>
        /// Beyond an empty key, a loaded link whose current value resolves to null also has no
        /// objects.
        /// </summary>
        public sealed override bool IsEmptyLinkedObjects => IsEmptyLinkedObjectsId || (IsLoaded && LinkedObject == null);

        /// <inheritdoc />
        public sealed override bool IsLinkedReferenceInitialized => _linkReference != null;

        /// <inheritdoc />
        public sealed override LoadState State => !IsLinkedReferenceInitialized ? LoadState.NotLoaded : LinkReference.Objects.State;

        /// <inheritdoc />
        public sealed override int CountLoaded => IsEmptyLinkedObjects ? 0 : LinkReference.Objects.CountLoaded;

        /// <summary>
        /// Async form of LinkedObject with the same three cases.
        /// </summary>
        public async ValueTask<ReferenceObject> GetLinkedObjectAsync(CancellationToken token = default)
        {
            if (!IsChanged)
                return await GetSourceObjectAsync(token).ConfigureAwait(false);

            if (IsLinkedObjectIdChanged)
            {
                // A missing storage is replaced by a completed null task, so the lookup falls back
                // to LinkReference just as in the synchronous getter.
                var reference = await (RootMasterReference.Storage?.GetAsync(LinkGroup.SlaveGroupId, false, token).AsTask()
                    ?? Task.FromResult<Reference>(null)).ConfigureAwait(false) ?? LinkReference;

                return await reference.CheckActualAndFindAsync(_linkKey.LinkedObjectKey, token).ConfigureAwait(false);
            }

            return _linkedObject;
        }

        /// <summary>
        /// Async form of SourceObject; it loads the link collection only when it was never loaded.
        /// </summary>
        internal async ValueTask<ReferenceObject> GetSourceObjectAsync(CancellationToken token)
        {
            if (IsEmptyLinkedObjectsId)
                return null;

            var objects = LinkReference.Objects;

            if (objects.State == LoadState.NotLoaded)
                await LoadLinkedObjectAsync(objects, token).ConfigureAwait(false);

            return objects.CountLoaded == 0 ? null : objects[0];
        }

        /// <summary>
        /// Goes through GetLinkedObjectKey, which may ask the server for the id only; a missing or
        /// empty key gives null.
        /// </summary>
        public int? GetLinkedObjectId()
        {
            var key = GetLinkedObjectKey();

            if (key != null && !key.IsEmpty)
                return key.Id;

            return null;
        }

        public async ValueTask<int?> GetLinkedObjectIdAsync(CancellationToken token = default)
        {
            var key = await GetLinkedObjectKeyAsync(token).ConfigureAwait(false);

            if (key != null && !key.IsEmpty)
                return key.Id;

            return null;
        }

        /// <summary>
        /// Passes the swap direction to a LinkLoader before any load. When the key already says the
        /// link is empty, the loader is given an empty list up front instead of loading.
        /// </summary>
        private Reference CreateLinkReference()
        {
            var linkReference = Reference.GetLinkReference(this, null);

            if (linkReference.Objects._loader is LinkLoader linkLoader)
                linkLoader.Swapped = Swapped;

            if (IsEmptyLinkedObjectsId
                && linkReference.Objects._loader is ObjectLoader objectLoader)
            {
                objectLoader.SetObjects(new List<ReferenceObject>());
            }

            return linkReference;
        }

        /// <summary>
        /// Возвращает связанный объект указанных типов или null.
        /// </summary>
        /// <typeparam name="TReferenceObject">Тип связанного объекта.</typeparam>
        /// <returns>Связанный объект.</returns>
        public TReferenceObject GetLinkedObject<TReferenceObject>()
            where TReferenceObject : ReferenceObject
        {
            return LinkedObject as TReferenceObject;
        }

        public async ValueTask<TReferenceObject> GetLinkedObjectAsync<TReferenceObject>(CancellationToken token = default)
            where TReferenceObject : ReferenceObject
        {
            return await GetLinkedObjectAsync(token).ConfigureAwait(false) as TReferenceObject;
        }

        /// <summary>
        /// Does nothing when the link is changed or already loaded, so a pending change is not
        /// overwritten.
        /// </summary>
        public void Load()
        {
            if (IsLoaded)
                return;

            LoadLinkedObject(LinkReference.Objects);
        }

        public async ValueTask LoadAsync(CancellationToken token = default)
        {
            if (IsLoaded)
                return;

            await LoadLinkedObjectAsync(LinkReference.Objects, token).ConfigureAwait(false);
        }

        /// <summary>
        /// With a fully known source key, the object is first copied from memory: from a freshly
        /// created static reference, from the master's own reference when the link points into the
        /// master's group, or from the root master's storage for the slave group. Without such a
        /// key, or when none of these sources applies, one object is loaded from the server.
        /// </summary>
        private void LoadLinkedObject(ReferenceObjectCollection objects)
        {
            if (IsLinkedObjectIdsLoaded)
            {
                var linkedReference = LinkGroup.SlaveGroup?.ReferenceInfo;

                if (linkedReference != null)
                {
                    if (linkedReference.IsStatic)
                    {
                        var reference = linkedReference.CreateReference();

                        CopyObjectToLink(objects, reference);
                        return;
                    }

                    // A link back into the master's own group finds its object in the master's
                    // reference.
                    if (linkedReference.Id == LinkGroup.MasterGroup.Id)
                    {
                        CopyObjectToLink(objects, Master.Reference);
                        return;
                    }

                    // The storage search starts at the root master's reference.
                    var linkStorage = RootMasterReference
                        .FindStorageInReference()?
                        .Get(LinkGroup.SlaveGroupId);

                    if (linkStorage != null)
                    {
                        CopyObjectToLink(objects, linkStorage);
                        return;
                    }
                }
            }

            //иначе загружаем объекты по ключу с сервера
            objects.Load(1);
        }

        /// <summary>
        /// Async form of LoadLinkedObject with the same order of sources before the server load.
        /// </summary>
        private async ValueTask LoadLinkedObjectAsync(ReferenceObjectCollection objects, CancellationToken token)
        {
            if (IsLinkedObjectIdsLoaded)
            {
                var linkedReference = LinkGroup.SlaveGroup?.ReferenceInfo;

                if (linkedReference != null)
                {
                    if (linkedReference.IsStatic)
                    {
                        var reference = linkedReference.CreateReference();

                        await CopyObjectToLinkAsync(objects, reference, token).ConfigureAwait(false);
                        return;
                    }

                    if (linkedReference.Id == LinkGroup.MasterGroup.Id)
                    {
                        await CopyObjectToLinkAsync(objects, Master.Reference, token).ConfigureAwait(false);
                        return;
                    }

                    var linkStorage = RootMasterReference.FindStorageInReference()?
                        .Get(LinkGroup.SlaveGroupId);

                    if (linkStorage != null)
                    {
                        await CopyObjectToLinkAsync(objects, linkStorage, token).ConfigureAwait(false);
                        return;
                    }
                }
            }

            //иначе загружаем объекты по ключу с сервера
            await objects.LoadAsync(1, 0, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Копирование объекта из хранилища в коллекцию объектов ссылки 
        /// </summary>
        internal void CopyObjectToLink()
        {
            // Fills the link collection from the root master's storage; when no storage is found
            // the collection is left as it is.
            var reference = RootMasterReference
                .FindStorageInReference()?.Get(LinkGroup.SlaveGroupId, true);
            
            if (reference != null)
                CopyObjectToLink(LinkReference.Objects, reference);
        }

        /// <summary>
        /// Копирование объекта из другого источника
        /// </summary>
        private void CopyObjectToLink(ReferenceObjectCollection objects, Reference reference)
        {
            // Looks up the source key in the given reference and puts a copy with hierarchy and
            // links into the link reference. The loader receives the list even when it is empty,
            // so a missing object leaves the link with no object.
            var referenceObject = reference.CheckActualAndFind(SourceObjectKey);
            var loadedObjects = new List<ReferenceObject>(1);

            if (referenceObject != null)
            {
                referenceObject = referenceObject.CopyTo(objects.Reference,
                    ReferenceObject.CopyToOptions.CopyHierarchy | ReferenceObject.CopyToOptions.CopyLinks);

                if (referenceObject != null)
                    loadedObjects.Add(referenceObject);
            }

            objects._loader.SetObjects(loadedObjects);
        }

        /// <summary>
        /// Async form of the copy from another reference.
        /// </summary>
        private async ValueTask CopyObjectToLinkAsync(ReferenceObjectCollection objects,
            Reference reference, CancellationToken token)
        {
            var referenceObject = await reference.CheckActualAndFindAsync(SourceObjectKey, token).ConfigureAwait(false);
            var loadedObjects = new List<ReferenceObject>(1);

            if (referenceObject != null)
            {
                referenceObject = referenceObject.CopyTo(objects.Reference,
                    ReferenceObject.CopyToOptions.CopyHierarchy | ReferenceObject.CopyToOptions.CopyLinks);

                if (referenceObject != null)
                    loadedObjects.Add(referenceObject);
            }

            objects._loader.SetObjects(loadedObjects);
        }

        /// <summary>
        /// A null key is rejected. A non-partial empty key also drops the link reference, since
        /// there is nothing to hold (ClearObjects does nothing on a changed link). The partial flag
        /// survives only for empty keys. Example: SetObjectKey(Empty, true) keeps the reference and
        /// sets the flag, so IsLinkedObjectIdsLoaded turns false and later reads ask the server.
        /// </summary>
        internal void SetObjectKey(VersionKey linkedObjectKey, bool isPartialLoad = false)
        {
            if (linkedObjectKey == null)
                throw new ArgumentNullException(nameof(linkedObjectKey));

            if (!isPartialLoad && linkedObjectKey.IsEmpty)
                ClearObjects(true);

            SourceObjectKey = linkedObjectKey;
            IsPartialLoadObjectKey = isPartialLoad && linkedObjectKey.IsEmpty;
        }

        internal void SetEmptyObjectKey(bool isPartialLoad = false)
        {
            SetObjectKey(VersionKey.Empty, isPartialLoad);
        }

        /// <summary>
        /// A null object becomes an empty key; any other object goes into the loader.
        /// </summary>
        internal void SetObjects(ReferenceObject @object)
        {
            if(@object == null)
            {
                SetEmptyObjectKey();
                return;
            }

            SetObjectsInLoader(@object);
        }

        /// <summary>
        /// Drops the key so that a stale id cannot disagree with the object just placed in the
        /// loader.
        /// </summary>
        internal void SetObjectsInLoader(ReferenceObject @object)
        {
            var objects = new List<ReferenceObject>(1);

            if (@object != null)
                objects.Add(@object);

            _linkKey = null;
            Loader?.SetObjects(objects);
        }

        /// <summary>
        /// Метод используется для загрузки объекта в <see cref="LinkReference"/>, при ленивой загрузке из полной ссылки.
        /// Объекты при загрузке берутся из <paramref name="reference"/>. Если объект не был найден, то запрос будет
        /// выполнен к серверу.
        /// </summary>
        /// <param name="reference">Полная ссылка, которая является родительской для объекта</param>
        internal void FillObjectFromKey(Reference reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // The lookup below needs a known source id, so a link without a key is an error.
            if (SourceObjectKey == null)
                throw new InvalidOperationException(nameof(SourceObjectKey));

            // An empty key means there is nothing to fill.
            if (SourceObjectKey.IsEmpty)
                return;

            var objectLoader = LinkReference.Objects._loader;

            // A collection that is already loaded keeps its contents.
            if (objectLoader.State == LoadState.Loaded)
                return;

            var objects = new List<ReferenceObject>(1);
            // Searches only the parent reference's cache by id; a hit is copied into LinkReference
            // and becomes its single loaded object.
            var obj = reference.Cache.GetObject(SourceObjectKey.Id);

            if (obj == null)
            {
                if (IsPartialLoadObjectKey)
                    return;
            }
            else
            {
                obj = obj.CopyTo(LinkReference, false);
            
                objects.Add(obj);
            }

            objectLoader.SetObjects(objects);
        }

        /// <summary>
        /// Возвращает ключ связанного объекта. Для изменённой связи без ключа ключ берётся из <see cref="_linkedObject"/>,
        /// для нового объекта устанавливается пустой <see cref="SourceObjectKey"/>.
        /// </summary>
        private VersionKey GetSourceObjectKey()
        {
            // With no key record, a changed link takes its key from the pending copy, which is
            // null for key-based changes and deletions. For a new master this stores an empty
            // source key as a side effect, which the IsEmptyLinkedObjectsId checks that follow
            // depend on.
            if (_linkKey == null)
            {
                if (IsChanged)
                    return VersionKey.Get(_linkedObject);

                if (Master.IsNew)
                    SourceObjectKey = VersionKey.Empty;
            }

            return LinkedObjectKey;
        }

        /// <summary>
        /// Получает объект из хранилища. Если объект не найден, то он будет загружен из базы данных.
        /// </summary>
        /// <param name="reference">Хранилище из которого следует найти объект.</param>
        /// <param name="onlyLoadedData">Режим, когда ссылка возвращает только имеющиеся в памяти данные объекта</param>
        /// <returns>Связанный объект или null.</returns>
        public ReferenceObject GetObjectFromReference(
            Reference reference = null,
            StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None,
            bool onlyLoadedData = false)
        {
            // The source key is resolved first because for a new master it sets the empty key that
            // the next check reads.
            ValidateReference(ref reference);

            var objKey = GetSourceObjectKey();

            if (IsEmptyLinkedObjectsId)
                return null;

            // Fast path: a usable key is looked up directly in the given reference. With
            // onlyLoadedData even a partial key is used, so no server call is made.
            if (objKey != null && (onlyLoadedData || !IsPartialLoadObjectKey))
                return reference.CheckActualAndFind(objKey);

            // A changed or loaded link already has its object; it is brought into the reference's
            // cache and its key is recorded so that later calls take the fast path.
            if (IsLinkReferenceLoaded())
            {
                var obj = GetLoadedObjectFromCache(reference);
                
                SetObjectKey(VersionKey.Get(obj));
                
                return obj;
            }

            // Otherwise only the key is requested from the server, and the object is then looked
            // up in the reference by that key.
            LoadLinkedObjectKeyFromServer(reference, loadSettings);

            return reference.CheckActualAndFind(LinkedObjectKey);
        }

        /// <summary>
        /// Async form of GetObjectFromReference with the same order of checks.
        /// </summary>
        public async ValueTask<ReferenceObject> GetObjectFromReferenceAsync(
            Reference reference = null,
            StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None,
            bool onlyLoadedData = false,
            CancellationToken token = default)
        {
            ValidateReference(ref reference);

            var objKey = GetSourceObjectKey();

            if (IsEmptyLinkedObjectsId)
                return null;

            if (objKey != null && (onlyLoadedData || !IsPartialLoadObjectKey))
                return await reference.CheckActualAndFindAsync(objKey, token).ConfigureAwait(false);

            if (IsLinkReferenceLoaded())
            {
                var obj = GetLoadedObjectFromCache(reference);

                SetObjectKey(VersionKey.Get(obj), false);
                
                return obj;
            }

            await LoadLinkedObjectKeyFromServerAsync(reference, loadSettings, token).ConfigureAwait(false);

            return await reference.CheckActualAndFindAsync(LinkedObjectKey, token).ConfigureAwait(false);
        }

        private bool IsLinkReferenceLoaded()
        {
            // A changed link counts as loaded because its value comes from pending state, not from
            // the collection.
            return IsChanged || (IsLinkedReferenceInitialized && LinkReference.Objects.State == LoadState.Loaded);
        }

        /// <summary>
        /// Resolves the key in three steps: a known non-partial key, then the key of an already
        /// available object, then a server query for the id only.
        /// </summary>
        private VersionKey GetLinkedObjectKey()
        {
            var key = GetSourceObjectKey();

            if (key != null && !IsPartialLoadObjectKey)
                return key;

            if (IsLinkReferenceLoaded())
                return VersionKey.Get(LinkedObject);

            // The key query needs a reference for the slave group: the root master's storage, else
            // a new reference from the slave group's reference info; without either an exception
            // names the group id.
            var reference = RootMasterReference.Storage?.Get(LinkGroup.SlaveGroupId, false)
                            ?? LinkGroup.SlaveGroup?.ReferenceInfo.CreateReference()
                            ?? throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, LinkGroup.SlaveGroupId));

            //Если объекты были загружены партиально и нужен только Ид, а не объект, то не догружаем объект.
            LoadLinkedObjectKeyFromServer(reference, StaticReferenceLoadSettings.ForbidFullLoading);

            return LinkedObjectKey;
        }

        private async ValueTask<VersionKey> GetLinkedObjectKeyAsync(CancellationToken token)
        {
            var key = GetSourceObjectKey();

            if (key != null && !IsPartialLoadObjectKey)
                return key;

            if (IsLinkReferenceLoaded())
                return VersionKey.Get(LinkedObject);

            var reference = RootMasterReference.Storage?.Get(LinkGroup.SlaveGroupId, false)
                            ?? LinkGroup.SlaveGroup?.ReferenceInfo.CreateReference()
                            ?? throw new InvalidOperationException(string.Format(Messages.ReferenceNotFoundFormat, LinkGroup.SlaveGroupId));

            //Если объекты были загружены партиально и нужен только Ид, а не объект, то не догружаем объект.
            await LoadLinkedObjectKeyFromServerAsync(reference, StaticReferenceLoadSettings.ForbidFullLoading, token).ConfigureAwait(false);

            return LinkedObjectKey;
        }

        /// <summary>
        /// Gives the reference's own instance of the current linked object: the instance already in
        /// its cache when the id is there, otherwise a copy without links or hierarchy.
        /// </summary>
        private ReferenceObject GetLoadedObjectFromCache(Reference reference)
        {
            var obj = LinkedObject;

            if (obj == null)
                return null;

            // An object that is being edited cannot be handed to another reference.
            if (obj.Changing)
                throw new InvalidOperationException(string.Format(Messages.EditingNotSupportedForLoadingObjectInStaticReferenceError, obj));

            var id = obj._baseObject.Id;

            if (!reference.Cache.ContainsObject(id))
                    return obj.CopyTo(reference, ReferenceObject.CopyToOptions.None);

            return reference.Find(id);
        }
        
        /// <summary>
        /// Builds load settings for the master's group with a single relation for this link,
        /// pointing its static reference at the given reference, and fills a relation tree for the
        /// master. Only when the fill left no source key is the key read from that relation's id
        /// map. If the map is not an IdLinkMap, SetObjectKey receives null and throws.
        /// </summary>
        private void LoadLinkedObjectKeyFromServer(Reference reference, StaticReferenceLoadSettings loadSettings)
        {
            var settings = new LoadSettings(Master.Reference.ParameterGroup);
            var linkSettings = settings.AddRelation(LinkGroup);

            linkSettings.StaticReferenceSettings = loadSettings;
            linkSettings.StaticReference = reference;

            var relationTree = new RelationTree(Master);

            relationTree.Fill(settings);

            if (SourceObjectKey == null)
            {
                // The relation is matched by its settings instance, so it must be the one added
                // above; if none matches, the exception carries the link group's name.
                var relation = relationTree.Relations.FirstOrDefault(r => r.LoadSettings == linkSettings)
                    ?? throw new InvalidOperationException(LinkGroup.Name);
                var link = relation.IdMap as RelationTree.IdLinkMap;
                var linkKey = link?.GetKey(Master.Id);

                SetObjectKey(linkKey);
            }
        }

        /// <summary>
        /// Async form of the key request; the fill runs through FillAsync with the token.
        /// </summary>
        private async ValueTask LoadLinkedObjectKeyFromServerAsync(Reference reference,
            StaticReferenceLoadSettings loadSettings, CancellationToken token)
        {
            var settings = new LoadSettings(Master.Reference.ParameterGroup);
            var linkSettings = settings.AddRelation(LinkGroup);

            linkSettings.StaticReferenceSettings = loadSettings;
            linkSettings.StaticReference = reference;

            var relationTree = new RelationTree(Master);

            await relationTree.FillAsync(settings, token).ConfigureAwait(false);

            if (SourceObjectKey == null)
            {
                var relation = relationTree.Relations.FirstOrDefault(r => r.LoadSettings == linkSettings)
                    ?? throw new InvalidOperationException(LinkGroup.Name);
                var link = relation.IdMap as RelationTree.IdLinkMap;
                var linkKey = link?.GetKey(Master.Id);

                SetObjectKey(linkKey);
            }
        }

        /// <summary>
        /// Отменяет все изменения, сделанные в связи
        /// </summary>
        internal void ResetState()
        {
            // Turns the pending value into the source value and clears every change flag. Example:
            // source key 5 changed by key to 7 gives SourceObjectKey 7 and IsChanged false; a
            // key-based deletion gives an empty source key.
            if (!IsChanged)
                return;

            if (IsLinkedObjectIdChanged)
            {
                SourceObjectKey = _linkKey.LinkedObjectKey ?? VersionKey.Empty;

                _linkKey.IsChanged = false;
                _linkKey.LinkedObjectKey = null;
            }
            else if (_linkReference != null)
            {
                if (_linkedObject == null)
                    SetEmptyObjectKey();
                else
                {
                    var loader = LinkReference.Objects._loader as LinkLoader;

                    if (loader != null)
                    {
                        var list = new List<ReferenceObject>() { _linkedObject };

                        loader.SetObjects(list);
                        _linkKey = null;
                    }
                }
            }

            // The flags are cleared on every path, including when no link reference exists.
            _linkedObject = null;
            IsAdded = false;
            IsDeleted = false;
            _isModified = false;
        }

        /// <summary>
        /// Ignored while changed so that a pending change is kept; otherwise the key is dropped and
        /// one object is loaded again.
        /// </summary>
        public void Reload()
        {
            if (IsChanged)
                return;

            _linkKey = null;
            LinkReference.Objects.Clear();
            LinkReference.Objects.Load(1);
        }

        public async ValueTask ReloadAsync(CancellationToken token = default)
        {
            if (IsChanged)
                return;

            _linkKey = null;
            LinkReference.Objects.Clear();
            await LinkReference.Objects.LoadAsync(1, token: token).ConfigureAwait(false);
        }

        /// <summary>
        /// Only the master check applies to null, which is how a link is cleared; any other object
        /// must belong to the slave group's reference, be already stored (id not 0), share the root
        /// master when its reference is a one-to-many table, and have an allowed class.
        /// </summary>
        private void ValidateChange(ReferenceObject linkedObject)
        {
            //проверки
            Master.ValidateChanging();

            if (linkedObject != null)
            {
                if (linkedObject.Reference.Id != LinkGroup.SlaveGroupId)
                    throw new ArgumentException(
                        string.Format(Messages.AddingLinkedObjectIsNotInRequiredReferenceError,
                            linkedObject, LinkGroup, LinkGroup.SlaveGroup), nameof(linkedObject));

                if (linkedObject._baseObject.Id == 0) //НУЛЬ - потому что вдруг добавляем объект еще не вставленный в базу? Или например из Чужого хранилища?
                    throw new ArgumentException(string.Format(Messages.CanNotCreateLinkToNewObjectError, linkedObject), nameof(linkedObject));

                if (linkedObject.Reference.ParameterGroup.IsTableOneToMany &&
                    RootMasterObject != linkedObject.Reference.LinkInfo.RootMasterObject)
                    throw new ArgumentException(string.Format(Messages.LinkedListObjectMustHaveSameReferenceObjectError, RootMasterObject), nameof(linkedObject));

                //проверка класса
                var allowedClasses = GetAllowedClassesToLink();

                // An empty list of allowed classes allows every class.
                if (allowedClasses.Count > 0 && !allowedClasses.Contains(linkedObject.Class))
                    throw new ArgumentException(string.Format(Messages.CanNotAddLinkedObjectWithClass, linkedObject.Class, this));
            }
        }

        /// <summary>
        /// Устанавливает связанный объект
        /// </summary>
        /// <param name="linkedObject">Связанный объект, который будет установлен</param>
        /// <returns>Установленный объект, null если вызов объекта променен.</returns>
        public ReferenceObject SetLinkedObject(ReferenceObject linkedObject)
        {
            // Flow: validate, return early when nothing changes, let the changing event cancel
            // (result null), classify against the source, store a copy, drop the key, record undo
            // and raise the changed event.
            ValidateChange(linkedObject);

            var oldLinkedObject = LinkedObject;

            if (oldLinkedObject == linkedObject)
                return LinkedObject;

            if (!Master.RaiseChangingLink(this, linkedObject, oldLinkedObject))
                return null;

            // The source is read here, which may load it. Example: source A and new B is modified;
            // no source and new B is added; source A and null is deleted.
            var source = SourceObject;

            IsAdded = source == null && linkedObject != null;
            IsDeleted = source != null && linkedObject == null;
            _isModified = !IsAdded && !IsDeleted && source != linkedObject;
            // The caller's instance is not kept: a copy with hierarchy and links is made in
            // LinkReference, and that copy is what LinkedObject returns.
            _linkedObject = linkedObject == null ? null : linkedObject.CopyTo(LinkReference,
                ReferenceObject.CopyToOptions.CopyHierarchy | ReferenceObject.CopyToOptions.CopyLinks);
            // With the key gone, LinkedObjectKey is null and GetSourceObjectKey derives the key
            // from the pending copy.
            _linkKey = null;

            // Undo is recorded only when the master has an undo manager that is not saving and the
            // master is not itself newly added.
            if (MasterObject?.HasUndoManager == true && !MasterObject.UndoManager.Saving && !MasterObject.IsAdded)
            {
                MasterObject.AddUndoAction(new ToOneLinkUndoAction(MasterObject, this, linkedObject, oldLinkedObject));
            }

            Master.RaiseLinkChanged(this, _linkedObject, oldLinkedObject);

            return LinkedObject;
        }

        /// <summary>
        /// Устанавливает связанный объект
        /// </summary>
        /// <param name="linkedObject">Связанный объект, который будет установлен</param>
        /// <returns>Установленный объект, null если вызов объекта променен.</returns>
        public ReferenceObject SetLinkedObjectWithShallowCopy(ReferenceObject linkedObject)
        {
            // Same flow as SetLinkedObject, except that the stored copy takes only the light
            // links.
            ValidateChange(linkedObject);

            var oldLinkedObject = LinkedObject;

            if (oldLinkedObject == linkedObject)
                return LinkedObject;

            if (!Master.RaiseChangingLink(this, linkedObject, oldLinkedObject))
                return null;

            var source = SourceObject;

            IsAdded = source == null && linkedObject != null;
            IsDeleted = source != null && linkedObject == null;
            _isModified = !IsAdded && !IsDeleted && source != linkedObject;
            // The CopyLightLinks option is the only difference from SetLinkedObject.
            _linkedObject = linkedObject == null ? null : linkedObject.CopyTo(LinkReference, ReferenceObject.CopyToOptions.CopyLightLinks);
            _linkKey = null;

            if (MasterObject?.HasUndoManager == true && !MasterObject.UndoManager.Saving && !MasterObject.IsAdded)
            {
                MasterObject.AddUndoAction(new ToOneLinkUndoAction(MasterObject, this, linkedObject, oldLinkedObject));
            }

            Master.RaiseLinkChanged(this, _linkedObject, oldLinkedObject);

            return LinkedObject;
        }

        /// <summary>
        /// Устанавливает связанный объект
        /// </summary>
        /// <param name="linkedObject">Связанный объект, который будет установлен</param>
        /// <returns>Установленный объект, null если вызов объекта променен.</returns>
        public async ValueTask<ReferenceObject> SetLinkedObjectAsync(ReferenceObject linkedObject, CancellationToken token = default)
        {
            // Async form of SetLinkedObject; the old and source objects are read through the async
            // getters, which may load them.
            ValidateChange(linkedObject);

            var oldLinkedObject = await GetLinkedObjectAsync(token).ConfigureAwait(false);

            if (oldLinkedObject == linkedObject)
                return LinkedObject;

            if (!Master.RaiseChangingLink(this, linkedObject, oldLinkedObject))
                return null;

            var source = await GetSourceObjectAsync(token).ConfigureAwait(false);

            IsAdded = source == null && linkedObject != null;
            IsDeleted = source != null && linkedObject == null;
            _isModified = !IsAdded && !IsDeleted && source != linkedObject;
            _linkedObject = linkedObject?.CopyTo(LinkReference,
                ReferenceObject.CopyToOptions.CopyHierarchy | ReferenceObject.CopyToOptions.CopyLinks);
            _linkKey = null;

            if (MasterObject?.HasUndoManager == true && !MasterObject.UndoManager.Saving && !MasterObject.IsAdded)
            {
                MasterObject.AddUndoAction(new ToOneLinkUndoAction(MasterObject, this, linkedObject, oldLinkedObject));
            }

            Master.RaiseLinkChanged(this, _linkedObject, oldLinkedObject);

            return LinkedObject;
        }

        /// <summary>
        /// Устанавливает объект ссылки без его копирования
        /// </summary>
        /// <param name="linkedObject">Объект из той же Reference</param>
        public ReferenceObject SetLinkedObjectWithNoCopy(ReferenceObject linkedObject, Reference reference = null)
        {
            // Without a reference the object's own one is used; a given reference must be exactly
            // the object's reference.
            if (reference == null)
                reference = linkedObject?.Reference;
            else if (linkedObject != null && linkedObject.Reference != reference)
                throw new ArgumentException(
                    string.Format(Messages.AddingLinkedObjectIsNotInRequiredReferenceError,
                        linkedObject, LinkGroup, LinkGroup.SlaveGroup), nameof(linkedObject));

            ValidateReference(ref reference);
            ValidateChange(linkedObject);

            // The old value is resolved in the same reference, allowing only a key query and not a
            // full load.
            var oldLinkedObject = GetObjectFromReference(reference, StaticReferenceLoadSettings.ForbidFullLoading);
            var versionKey = VersionKey.Get(linkedObject);

            if (oldLinkedObject == linkedObject)
                return linkedObject;

            if (!(Master.RaiseChangingLink(this, linkedObject, oldLinkedObject)))
                return null;

            // When no source key exists yet, it is taken from the old object so that the
            // classification below has a base.
            var sourceKey = SourceObjectKey;

            if (sourceKey == null)
                sourceKey = SourceObjectKey = VersionKey.Get(oldLinkedObject);

            // Classification uses keys only, and IsModified compares ids, so a different version
            // of the same id does not count as modified. Example: source id 5, new id 7 gives
            // modified; an empty source and a new object gives added.
            IsAdded = sourceKey.IsEmpty && linkedObject != null;
            IsDeleted = !sourceKey.IsEmpty && linkedObject == null;
            _isModified = !IsAdded && !IsDeleted && sourceKey.Id != versionKey.Id;

            // The new key replaces any object: LinkedObject is now looked up by this key, and an
            // empty key is stored as null so that the link reads as empty.
            LinkKey.IsChanged = true;
            LinkKey.LinkedObjectKey = versionKey.IsEmpty ? null : versionKey;

            if (MasterObject?.HasUndoManager == true && !MasterObject.UndoManager.Saving && !MasterObject.IsAdded)
            {
                MasterObject.AddUndoAction(new ToOneLinkUndoAction(MasterObject, this, linkedObject, oldLinkedObject));
            }

            // The caller's own instance is passed to the event and returned, since no copy is
            // made.
            Master.RaiseLinkChanged(this, linkedObject, oldLinkedObject);

            return linkedObject;
        }

        /// <summary>
        /// Async form of SetLinkedObjectWithNoCopy; the old value is resolved through
        /// GetObjectFromReferenceAsync.
        /// </summary>
        public async ValueTask<ReferenceObject> SetLinkedObjectWithNoCopyAsync(ReferenceObject linkedObject,
            Reference reference = null, CancellationToken token = default)
        {
            if (reference == null)
                reference = linkedObject?.Reference;
            else if (linkedObject != null && linkedObject.Reference != reference)
                throw new ArgumentException(
                    string.Format(Messages.AddingLinkedObjectIsNotInRequiredReferenceError,
                        linkedObject, LinkGroup, LinkGroup.SlaveGroup), nameof(linkedObject));

            ValidateReference(ref reference);
            ValidateChange(linkedObject);

            var oldLinkedObject = await GetObjectFromReferenceAsync(reference,
                StaticReferenceLoadSettings.ForbidFullLoading, token: token).ConfigureAwait(false);
            var versionKey = VersionKey.Get(linkedObject);

            if (oldLinkedObject == linkedObject)
                return linkedObject;

            if (!(Master.RaiseChangingLink(this, linkedObject, oldLinkedObject)))
                return null;

            var sourceKey = SourceObjectKey;

            if (sourceKey == null)
                sourceKey = SourceObjectKey = VersionKey.Get(oldLinkedObject);

            IsAdded = sourceKey.IsEmpty && linkedObject != null;
            IsDeleted = !sourceKey.IsEmpty && linkedObject == null;
            _isModified = !IsAdded && !IsDeleted && sourceKey.Id != versionKey.Id;

            LinkKey.IsChanged = true;
            LinkKey.LinkedObjectKey = versionKey.IsEmpty ? null : versionKey;

            if (MasterObject?.HasUndoManager == true && !MasterObject.UndoManager.Saving && !MasterObject.IsAdded)
            {
                MasterObject.AddUndoAction(new ToOneLinkUndoAction(MasterObject, this, linkedObject, oldLinkedObject));
            }

            Master.RaiseLinkChanged(this, linkedObject, oldLinkedObject);

            return linkedObject;
        }

        /// <summary>
        /// Ignored until the link is loaded. A deleted pending copy empties the key; a deleted
        /// source object is removed from its loader and the key is dropped. Both events are raised
        /// for any deletion that reaches this point, even one that matched neither side, and the
        /// result of the changing event is not used.
        /// </summary>
        internal override void OnObjectDeleted(ReferenceObject referenceObject)
        {
            if (!IsLoaded)
                return;

            if (_linkedObject == referenceObject)
            {
                _linkedObject = null;
                SetEmptyObjectKey();
            }
            else
            {
                var source = SourceObject;

                if (source == referenceObject)
                {
                    source.Reference.Objects._loader.RemoveObject(referenceObject);
                    _linkKey = null;
                }
            }

            Master.RaiseChangingLink(this, null, referenceObject);
            Master.RaiseLinkChanged(this, null, referenceObject);
        }

        /// <summary>
        /// The object goes into the loader before the classification, so when the key still marks
        /// the link empty SourceObject gives null and the object counts as added; otherwise it
        /// reads back as the source itself and no flag is set.
        /// </summary>
        internal override void OnObjectAdded(ReferenceObject referenceObject)
        {
            LinkReference.Objects._loader.SetObjects(
                new List<ReferenceObject>(1) { referenceObject });

            var source = SourceObject;

            IsAdded = source == null && referenceObject != null;
            IsDeleted = source != null && referenceObject == null;
            _isModified = !IsAdded && !IsDeleted && source != referenceObject;

            // The events report the previous pending copy as the old value, so _linkedObject is
            // updated only after them.
            Master.RaiseChangingLink(this, referenceObject, _linkedObject);
            Master.RaiseLinkChanged(this, referenceObject, _linkedObject);

            _linkedObject = referenceObject;
            _linkKey = null;
        }

        [Obsolete("Use ReferenceObject.Links.SwappedToOne or ReferenceObject.Links.SwappedToMany", true)]
        public List<ReferenceObject> GetSwappedLinkedObjects()
        {
            throw new NotSupportedException();
        }

        [Obsolete("Use ReferenceObject.Links.SwappedToOne or ReferenceObject.Links.SwappedToMany", true)]
        internal List<ReferenceObject> GetSwappedLinkedObjects(LoadSettings settings)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only another one-to-one link is a valid target. With a copy context, only the current
        /// value is copied, as an added link, in a way chosen by kind. Without a context, the
        /// change flags, keys and objects are copied as they are.
        /// </summary>
        internal override void CopyTo(LinkInfo link, CopyReferenceObjectsContext context)
        {
            // Check if passed link is the same to current, otherwise don't copy.
            if (!(link is OneToOneLink other))
                return;

            if (context != null)
            {
                var obj = LinkedObject;
                if (obj == null)
                    return;

                ReferenceObject copy;

                // A prototype linked from a non-prototype master is copied only when the context
                // allows linked prototypes and has a copy set.
                if (obj._baseObject.ObjectInfo.Prototype && !(other.MasterObject?.IsPrototype == true))
                {
                    if (!context.CopyLinkedPrototypes || context.CopySet == null)
                        return;

                    copy = context.CopyLinkedPrototype(other.LinkReference, obj);
                }
                else if (link.LinkReference.ParameterGroup.Guid == SystemParameterGroups.Coordinate &&
                         LinkGroup.LinkType != LinkType.ManyToMany && !LinkGroup.IsAsymmetricLink)
                {
                    // A symmetric coordinate link that is not many-to-many gets a standalone copy
                    // of the object, with its changes ended, rather than a copy into the target
                    // reference.
                    copy = obj.CreateCopy();
                    copy.EndChanges();
                }
                else if (LinkGroup.LinkType == LinkType.ManyToOne || LinkGroup.IsAsymmetricLink)
                {
                    // Many-to-one and asymmetric links copy the object into the target's link
                    // reference.
                    copy = obj.CopyTo(other.LinkReference, false);
                }
                else
                    return;

                // The target is marked added only when a copy was produced.
                other.IsAdded = copy != null;

                if (other.IsAdded)
                {
                    other._linkedObject = copy;
                    other._linkKey = null;
                }

                return;
            }

            other.IsAdded = IsAdded;
            other._isModified = IsModified;
            other.IsDeleted = IsDeleted;

            // Without a source key the state lives in objects: the pending copy and, when loaded,
            // the source object are copied into the target's link reference; an unloaded source
            // leaves the target cleared.
            if (SourceObjectKey == null)
            {
                other._linkedObject = _linkedObject?.CopyTo(other.LinkReference, false);
                other._linkKey = null;

                if (IsLoaded)
                {
                    var list = new List<ReferenceObject>(1);
                    var obj = SourceObject;

                    if (obj != null)
                        list.Add(obj.CopyTo(other.LinkReference, false));

                    (other.LinkReference.Objects._loader as ObjectLoader)?.SetObjects(list);
                }
                else
                    other._linkReference?.Objects.Clear();
            }
            else
            {
                // With a key, cloned keys are copied so that the two links do not share key
                // objects, including the new key of a key-based change.
                other.SetObjectKey(SourceObjectKey.Clone(), IsPartialLoadObjectKey);

                if (IsLinkedObjectIdChanged)
                {
                    other.LinkKey.IsChanged = true;
                    other.LinkKey.LinkedObjectKey = _linkKey.LinkedObjectKey?.Clone();
                }
            }
        }

        /// <summary>
        /// The target's key is dropped and its source side becomes a light copy of this link's
        /// current value (pending or source), skipping light links; an unloaded link only clears
        /// the target.
        /// </summary>
        internal void LightCopyTo(OneToOneLink link)
        {
            link._linkKey = null;

            if (!IsLoaded)
            {
                link._linkReference?.Objects.Clear();
                return;
            }

            var list = new List<ReferenceObject>(1);

            if (LinkedObject != null)
                list.Add(LinkedObject.LightCopyTo(link.LinkReference, skipLightLinks: true));

            (link.LinkReference.Objects._loader as ObjectLoader)?.SetObjects(list);
        }

        internal override void OnLinkedObjectLoaded(ReferenceObject linkedObject)
        {
        }

        internal override List<ReferenceObject> GetAddedObjects()
        {
            return null;
        }

        internal override Reference GetReference(ReferenceDataObject dataObject)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// A modified link writes both entries: an add for the new object and a delete for the
        /// source. Ids are written as they are, without the negation used for swapped links in
        /// FillReferenceDataObject.
        /// </summary>
        internal override void FillComplexHierarchyLinkData(HierarchyLinkData dataObject)
        {
            if (!IsChanged)
                return;

            if (IsAdded || IsModified)
            {
                if (LinkedObject != null)
                    dataObject.AddLink(LinkGroup.Id, LinkedObject.Id, false);
            }

            if (IsDeleted || IsModified)
            {
                var source = SourceObject;

                if (source != null)
                    dataObject.AddDeletedLink(LinkGroup.Id, source.Id);
            }
        }

        /// <summary>
        /// True only for the pending value of an added or modified link.
        /// </summary>
        public override bool IsObjectAdded(ReferenceObject @object) => IsChanged && LinkedObject == @object && (IsAdded || IsModified);

        /// <summary>
        /// True only for the source value of a deleted or modified link.
        /// </summary>
        public override bool IsObjectRemoved(ReferenceObject @object) => IsChanged && SourceObject == @object && (IsDeleted || IsModified);

        /// <summary>
        /// The key is kept while changed or for a new master, because it then carries the pending
        /// key or the known empty state.
        /// </summary>
        internal override void ClearKeys()
        {
            if (IsChanged || Master.IsNew)
                return;

            _linkKey = null;
        }

        /// <summary>
        /// Ignored while changed so that the pending state stays readable. A full clear also drops
        /// the reference, so the next access creates a new one.
        /// </summary>
        internal override void ClearObjects(bool full = true)
        {
            if (_linkReference == null || IsChanged)
                return;

            _linkReference.Objects?.Clear();

            if (full)
                _linkReference = null;
        }

        /// <summary>
        /// Key-based changes are written from the keys and copy-based ones from the objects' base
        /// ids and versions; a modified link writes an add and a delete. Example: a swapped link
        /// changed from id 5 to 7 writes add -7 and delete -5.
        /// </summary>
        internal override void FillReferenceDataObject(ReferenceDataObject data)
        {
            if (!IsChanged)
                return;

            if (IsAdded || IsModified)
            {
                if (IsLinkedObjectIdChanged)
                {
                    var key = LinkedObjectKey;

                    if (key != null)
                        DataAddLink(data, key.Id, key.Version);
                }
                else
                {
                    var linkedObject = LinkedObject;

                    if (linkedObject != null)
                        DataAddLink(data, linkedObject._baseObject.Id, linkedObject._baseObject.ObjectInfo.Version);
                }
            }

            if (IsDeleted || IsModified)
            {
                if (IsLinkedObjectIdChanged)
                {
                    var key = SourceObjectKey;

                    // An empty source key has no stored link to delete.
                    if (!key.IsEmpty)
                        DataDeleteLink(data, key.Id, key.Version);
                }
                else
                {
                    var source = SourceObject;

                    if (source != null)
                        DataDeleteLink(data, source._baseObject.Id, source._baseObject.ObjectInfo.Version);
                }
            }
        }

        private void DataAddLink(ReferenceDataObject data, int objectId, int version)
        {
            // Swapped links store the object id negated, e.g. id 12 is written as -12; the version
            // is passed only when the group supports desktop.
            var id = Swapped ? -objectId : objectId;

            if (LinkGroup.SupportsDesktop)
                data.AddLink(LinkGroup.Id, id, version, false);
            else
                data.AddLink(LinkGroup.Id, id, false);
        }

        private void DataDeleteLink(ReferenceDataObject data, int objectId, int version)
        {
            // Same negation and version rule as DataAddLink, for deleted links.
            var id = Swapped ? -objectId : objectId;

            if (LinkGroup.SupportsDesktop)
                data.AddDeletedLink(LinkGroup.Id, id, version);
            else
                data.AddDeletedLink(LinkGroup.Id, id);
        }
    }
}

/*
 * Builds the flat result of a recursive hierarchy load from batches of converted links, then
 * optionally spreads those links into the Parents and Children loaders of every object it met.
 * Each batch passes through OnLoadCore. Objects without a link, or with a self-link, become root
 * objects. Other links are accepted, parked as skipped when their child cannot be resolved, or
 * accepted but also marked corrupted when their parent cannot be found. One id-to-object map is
 * shared with the converter and used throughout to resolve link ends. A small key-deduplicating
 * collection keeps the root objects and each link list in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    /// <summary>
    /// Загрузчик рекурсивно загруженных объектов.
    /// </summary>
    internal class ObjectComplexHierarchyRecursiveLoader : ObjectComplexHierarchyLoaderBase
    {
        #region Поля

        /// <summary>
        /// Accepted links, unique by link Id and kept in arrival order. Their child objects follow
        /// the root objects in GetObject and IndexOf.
        /// </summary>
        private LinkCollection _links;
        /// <summary>
        /// Links whose child object could not be resolved yet. UpdateSkippedLinks retries them at
        /// the start of each batch and promotes them to _links once both ends are found.
        /// </summary>
        private LinkCollection _skippedLinks;
        /// <summary>
        /// Links that are already in _links but whose parent was found neither in the map nor in
        /// the reference cache. GetPartialLoadedObjects exposes their parent ids, and
        /// UpdatePartialLoadedLinks resolves or demotes them.
        /// </summary>
        private LinkCollection _corruptedLinks;
        /// <summary>
        /// Objects that came without a link, or whose link has equal child and parent ids. They
        /// occupy the first indexes of the combined result.
        /// </summary>
        private ObjectCollection _rootObjects;
        /// <summary>
        /// Object id to object, filled by the first object seen for each id. It is handed to the
        /// converter and used to resolve link ends and to drive hierarchy updates.
        /// </summary>
        private Dictionary<int, ReferenceObject> _objectMap;

        /// <summary>
        /// Chooses what UpdateHierarchy does after loading: None skips it, Parents-type values fill
        /// Parents loaders, Children-type values fill Children loaders, and ChildrenParents does
        /// both.
        /// </summary>
        private readonly RelationLoadSettings.RecursiveLoadDirection _loadDirection;
        /// <summary>
        /// Copied onto every ObjectLoadSettings this loader creates.
        /// </summary>
        private readonly bool _iteratorMode;
        /// <summary>
        /// Copied onto every ObjectLoadSettings as HierarchyLinksOnly.
        /// </summary>
        private readonly bool _hierarchyLinksOnly;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор загрузчика рекурсивно загруженных объектов.
        /// </summary>
        /// <param name="object">Объект, которому принадлежит данная коллекция.</param>
        /// <param name="filter">Фильтр связей, используемый при загрузке данной коллекции.</param>
        /// <param name="loadDirection">Направление рекурсивной загрузки.</param>
        /// <param name="iteratorMode">Загружать объекты с признаком IteratorMode.</param>
        internal ObjectComplexHierarchyRecursiveLoader(ReferenceObject @object, LoadSettingsFilter filter, RelationLoadSettings.RecursiveLoadDirection loadDirection, bool iteratorMode, bool hierarchyLinksOnly = false)
            : base(@object, filter)
        {
            // The collections are created empty here and later replaced wholesale only by CopyTo
            // on a target loader.
            _links = new LinkCollection();
            _skippedLinks = new LinkCollection();
            _corruptedLinks = new LinkCollection();
            _rootObjects = new ObjectCollection();
            _objectMap = new Dictionary<int, ReferenceObject>();

            _loadDirection = loadDirection;
            _iteratorMode = iteratorMode;
            _hierarchyLinksOnly = hierarchyLinksOnly;
            // A non-root owner is registered under its base id up front, so links whose parent or
            // child id points at it resolve to this same instance. A root owner is not mapped.
            if (!IsRoot)
            {
                _objectMap.Add(Object._baseObject.Id, Object);
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Количество загруженных объектов.
        /// </summary>
        public override int CountLoaded => _rootObjects.Count + _links.Count;

        /// <summary>
        /// Fixed at zero for this loader.
        /// </summary>
        protected internal override int InheritanceLevel => 0;

        protected override bool IsRoot => Object.IsRoot;

        #endregion

        /// <summary>
        /// The converter receives this loader's own _objectMap instance, not a copy.
        /// </summary>
        protected override ComplexHierarchyConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
        {
            return new ComplexHierarchyConverter(Object.Reference, loadSettings, _objectMap, token);
        }

        /// <summary>
        /// Takes the base settings for this page and adds the two flags fixed at construction. The
        /// async overload below must stay identical.
        /// </summary>
        protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
        {
            var settings = base.CreateLoadSettings(loadSettings, count, offset);
            settings.IteratorMode = _iteratorMode;
            settings.HierarchyLinksOnly = _hierarchyLinksOnly;
            return settings;
        }

        /// <summary>
        /// Async twin of CreateLoadSettings, applying the same two flags after awaiting the base
        /// settings.
        /// </summary>
        protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset, CancellationToken token)
        {
            var settings = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);
            settings.IteratorMode = _iteratorMode;
            settings.HierarchyLinksOnly = _hierarchyLinksOnly;
            return settings;
        }

        #region Методы

        /// <summary>
        /// Выполняет рекурсивную загрузку ссылок на объекты указанной ссылки.
        /// </summary>
        /// <param name="maxCount">Максимальное количество объектов, загружаемых за один раз.</param>
        /// <param name="loadSettings">Параметры формирования запроса данных.</param>
        /// <returns>Возвращает список загруженных ссылок на объекты.</returns>
        public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
        {
            // Clear runs before the paging loop with maxCount as batch size. The result is
            // GetObjects(true), built from the roots and links gathered while loading.
            Clear();
            LoadNext(loadSettings, maxCount);

            return GetObjects(true);
        }

        /// <summary>
        /// Выполняет рекурсивную загрузку ссылок на объекты указанной ссылки.
        /// </summary>
        /// <param name="maxCount">Максимальное количество объектов, загружаемых за один раз.</param>
        /// <param name="loadSettings">Параметры формирования запроса данных.</param>
        /// <returns>Возвращает список загруженных ссылок на объекты.</returns>
        public override async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default)
        {
            // Same sequence as RecursiveLoad, starting the async loop at offset 0 and passing the
            // cancellation token through.
            Clear();
            await LoadNextAsync(loadSettings, maxCount, 0, token).ConfigureAwait(false);

            return GetObjects(true);
        }

        /// <summary>
        /// Sorts one batch into roots, accepted, skipped and corrupted links. masterId and
        /// linkedToProductStructure come from OnLoad; excludedLinks is null unless deleted links
        /// were requested for a product-structure nomenclature.
        /// </summary>
        private void OnLoadCore(List<ConvertedLinkDataObject> links, int masterId, List<Guid> excludedLinks, bool linkedToProductStructure)
        {
            // Skipped links from earlier batches are retried first, against the objects mapped so
            // far, before this batch adds its own objects.
            UpdateSkippedLinks();

            for (int i = 0; i < links.Count; i++)
            {
                var convertedLink = links[i];
                
                var obj = convertedLink.Object;
                // Entries without an object contribute nothing, not even their link.
                if (obj == null) continue;

                // The first object registered for an id wins; a later batch carrying the same id
                // does not replace it.
                if (!_objectMap.TryGetValue(convertedLink.ObjectId, out var _))
                    _objectMap.Add(convertedLink.ObjectId, obj);

                var link = convertedLink.Link;
                if (link != null)
                {
                    link.ChildObject = obj;
                }

                // No link, or a link from an object to itself, means the object is listed as a
                // root. Example: a link with ChildObjectId 7 and ParentObjectId 7 adds object 7 to
                // _rootObjects.
                if (link is null || link.ChildObjectId == link.ParentObjectId)
                {
                    _rootObjects.Add(obj);
                    continue;
                }

                // A link Id already accepted or parked as skipped is ignored, so repeated links
                // across batches do not duplicate entries.
                if (_links.Contains(link.Id) || _skippedLinks.Contains(link.Id))
                    continue;

                // Links whose Guid the server reported as excluded are flagged as in the recycle
                // bin. If the same batch holds a nomenclature link whose OriginalLinkId equals
                // this link's Id, this link is dropped in favour of that one; otherwise it is tied
                // to masterId as its product structure.
                if (excludedLinks != null && excludedLinks.Contains(link.Guid))
                {
                    link.IsInRecycleBin = true;

                    if (links.Select(l => l.Link).OfType<NomenclatureHierarchyLink>().FirstOrDefault(l => l.OriginalLinkId == link.Id) != null)
                        continue;

                    ((NomenclatureHierarchyLink)link).ProductStructure = masterId;
                }

                // For product-structure nomenclature, the object takes its product-structure ids
                // from the link. A link ProductStructure of 0 falls back to masterId, and
                // InsertedProductStructureId is copied only when it has a value.
                if (linkedToProductStructure && convertedLink.Object is NomenclatureReferenceObject auxNomReference)
                {
                    var nomenclatureLink = link as NomenclatureHierarchyLink;
                    if (nomenclatureLink != null)
                    {
                        if (nomenclatureLink.InsertedProductStructureId is not null)
                            auxNomReference.InsertedProductStructureId = (int)nomenclatureLink.InsertedProductStructureId;
                        auxNomReference.ProductStructureId = nomenclatureLink.ProductStructure == 0 ? masterId : nomenclatureLink.ProductStructure;
                    }
                }

                // либо возвращается ошибка о недоступности дочерней ссылки.
                // либо мы оставляем элемент в структуре (объект будет заменен изображением «не найдено»),
                // либо элемент скипается с целью того, чтобы дерево не зависало при полной дозагрузке данного объекта
                // при отображении изображения "не найдено".

                bool b = false;

                // A missing child is first looked up in the map. If it is not there, the link is
                // parked in _skippedLinks and left out of _links for now.
                if (link.ChildObject == null)
                {
                    if (_objectMap.TryGetValue(link.ChildObjectId, out var childObject))
                    {
                        link.ChildObject = childObject;
                    }
                    else
                    {
                        _skippedLinks.Add(convertedLink.Link);
                        b = true;
                    }
                }

                if (b)
                    continue;

                // The parent is taken from the map, then from the reference cache. If both miss,
                // the link is recorded as corrupted but still falls through and is added to _links
                // below.
                if (link.ParentObject == null)
                {
                    if (_objectMap.TryGetValue(link.ParentObjectId, out var parentObject))
                    {
                        link.ParentObject = parentObject;
                    }
                    else 
                    {
                        var existingParentObject = Object?.Reference.Cache.GetObject(link.ParentObjectId);
                        if (existingParentObject != null)
                        {
                            link.ParentObject = existingParentObject;
                        }
                        else
                        {
                            _corruptedLinks.Add(convertedLink.Link);
                        }
                    }
                }

                _links.Add(link);
            }
        }

        /// <summary>
        /// Works out the nomenclature context for the batch. masterId is the link master object's
        /// id, or 0 when the reference is not nomenclature or has no link info. Excluded links are
        /// fetched from the server only when deleted objects are requested and the reference is
        /// linked to a product structure.
        /// </summary>
        protected override void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links)
        {
            List<Guid> excludedLinks = null;
            var reference = Object.Reference as NomenclatureReference;
            var linkedToProductStructure = reference != null && reference.LinkedToProductStructure;
            int masterId = reference?.LinkInfo?.MasterObject.Id ?? 0;

            if (loadSettings.LoadDeleted && linkedToProductStructure)
                excludedLinks = Object.Reference.Connection.Server.GetExcludedLinks(masterId);

            OnLoadCore(links, masterId, excludedLinks, linkedToProductStructure);
        }

        /// <summary>
        /// Async twin of OnLoad. Only the excluded-links request is awaited; the sorting in
        /// OnLoadCore is synchronous.
        /// </summary>
        protected override async ValueTask OnLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, CancellationToken token)
        {
            List<Guid> excludedLinks = null;
            var reference = Object.Reference as NomenclatureReference;
            var linkedToProductStructure = reference != null && reference.LinkedToProductStructure;
            int masterId = reference?.LinkInfo?.MasterObject.Id ?? 0;

            if (loadSettings.LoadDeleted && linkedToProductStructure)
                excludedLinks = await Object.Reference.Connection.Server.GetExcludedLinksAsync(masterId, token).ConfigureAwait(false);

            OnLoadCore(links, masterId, excludedLinks, linkedToProductStructure);
        }

        /// <summary>
        /// With direction None nothing is updated. A fully loaded, unfiltered result is distributed
        /// from memory. Any other state asks the reference for a recursive load over every mapped
        /// object.
        /// </summary>
        protected override void UpdateHierarchy(List<ConvertedLinkDataObject> loadedLinks)
        {
            // доп. рекурсивная загрузка родителей - нужна когда грузятся родители текущего объекта - все его без фильтрации
            // доп. рекурсивная загрузка детей - нужна когда грузятся дети текущего объекта - - все их без фильтрации

            // доп. рекурсивная загрузка родителей - нужна когда грузятся дети текущего объекта
            // доп. рекурсивная загрузка детей - нужна когда грузятся родители текущего объекта

            if (_loadDirection == RelationLoadSettings.RecursiveLoadDirection.None)
            {
                return;
            }

            if (State == LoadState.Loaded && Filter == null)
            {
                UpdateLoadedHierarchy(loadedLinks);
            }
            else
            {
                UpdateUnloadedHierarchy();
            }
        }

        /// <summary>
        /// Same decision as UpdateHierarchy; only the reference-level recursive load is awaited.
        /// </summary>
        protected override async ValueTask UpdateHierarchyAsync(List<ConvertedLinkDataObject> loadedLinks, CancellationToken token)
        {
            if (_loadDirection == RelationLoadSettings.RecursiveLoadDirection.None)
            {
                return;
            }

            if (State == LoadState.Loaded && Filter == null)
            {
                UpdateLoadedHierarchy(loadedLinks);
            }
            else
            {
                await UpdateUnloadedHierarchyAsync(token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Обновление загруженной иерархии списков ссылок.
        /// На данный момент обновление иерархии списков возможно исключительно в том случае, если у объекта не были установлены фильтры. 
        /// </summary>
        /// <param name="loadedLinks">Список загруженных ссылок.</param>
        private void UpdateLoadedHierarchy(List<ConvertedLinkDataObject> loadedLinks)
        {
            // The two switches are independent, so ChildrenParents runs both blocks. Example: a
            // link with parent A and child B goes into B's Parents loader in the first block and
            // into A's Children loader in the second.
            switch (_loadDirection)
            {
                case RelationLoadSettings.RecursiveLoadDirection.Parents:
                case RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel:
                case RelationLoadSettings.RecursiveLoadDirection.ChildrenParents:
                    {
                        // Groups this load's links by child id, so each object receives exactly
                        // the links in which it is the child.
                        var links = new Dictionary<int, List<ComplexHierarchyLink>>(_objectMap.Count);
                        foreach (var loadedLink in loadedLinks)
                        {
                            if (loadedLink.Link != null)
                            {
                                if (!links.TryGetValue(loadedLink.Link.ChildObjectId, out var objLinks))
                                {
                                    objLinks = new List<ComplexHierarchyLink>();
                                    links.Add(loadedLink.Link.ChildObjectId, objLinks);
                                }

                                objLinks.Add(loadedLink.Link);
                            }
                        }

                        foreach (var obj in _objectMap.Values)
                        {
                            // Only Parents loaders of the ObjectComplexHierarchyLoader type are
                            // filled. A mapped object with no matching links gets an empty list
                            // rather than being skipped.
                            if (obj.Parents._loader is ObjectComplexHierarchyLoader parentsLoader)
                            {
                                links.TryGetValue(obj.Id, out var objLinks);
                                parentsLoader.SetLinks(objLinks ?? new List<ComplexHierarchyLink>());
                            }
                        }
                        break;
                    }
            }

            switch (_loadDirection)
            {
                case RelationLoadSettings.RecursiveLoadDirection.Children:
                case RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel:
                case RelationLoadSettings.RecursiveLoadDirection.ChildrenParents:
                    {
                        // Groups the links by parent id, so each object receives the links in
                        // which it is the parent.
                        var links = new Dictionary<int, List<ComplexHierarchyLink>>(_objectMap.Count);
                        foreach (var loadedLink in loadedLinks)
                        {
                            if (loadedLink.Link != null)
                            {
                                if (!links.TryGetValue(loadedLink.Link.ParentObjectId, out var objLinks))
                                {
                                    objLinks = new List<ComplexHierarchyLink>();
                                    links.Add(loadedLink.Link.ParentObjectId, objLinks);
                                }

                                objLinks.Add(loadedLink.Link);
                            }
                        }

                        foreach (var obj in _objectMap.Values)
                        {
                            // Same rule as the Parents pass: only ObjectComplexHierarchyLoader
                            // Children loaders are set, with an empty list when the object is a
                            // parent of no link.
                            if (obj.Children._loader is ObjectComplexHierarchyLoader childrenLoader)
                            {
                                links.TryGetValue(obj.Id, out var objLinks);
                                childrenLoader.SetLinks(objLinks ?? new List<ComplexHierarchyLink>());
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Выполняет рекурсивную загрузку ссылок на объекты указанной ссылки.
        /// </summary>
        private void UpdateUnloadedHierarchy()
        {
            // Hands every mapped object, including the owner when it is not a root, to the
            // reference with the same direction.
            Object.Reference.RecursiveLoad(_objectMap.Values, _loadDirection);
        }

        /// <summary>
        /// Async twin of UpdateUnloadedHierarchy; the token is passed as a named argument.
        /// </summary>
        private async ValueTask UpdateUnloadedHierarchyAsync(CancellationToken token)
        {
            await Object.Reference.RecursiveLoadAsync(_objectMap.Values, _loadDirection, token: token).ConfigureAwait(false);
        }

        /// <summary>
        /// Loading stops when there is no page size, or when the batch came back short. Example:
        /// count 100 with 40 links loaded gives true; exactly 100 loaded gives false, so another
        /// page is requested.
        /// </summary>
        protected override bool IsLoaded(ComplexHierarchyConverter converter, int count, List<ConvertedLinkDataObject> loadedLinks)
        {
            // при рекурсивной загрузке не следим за количеством загружаемых объектов - гоним до упора
            return count <= 0 || count > loadedLinks.Count;
        }

        /// <summary>
        /// Promotes a skipped link once both its parent and child are in the map. An end that does
        /// resolve is stored on the link even when the other end is still missing.
        /// </summary>
        private void UpdateSkippedLinks()
        {
            if (_skippedLinks.Count == 0)
                return;

            // Iterates a snapshot, because GetItems returns the live list that Remove below
            // changes.
            foreach (var link in _skippedLinks.GetItems().ToArray())
            {
                if (link.ParentObject == null)
                {
                    if (!_objectMap.TryGetValue(link.ParentObjectId, out var parentObject))
                    {
                        continue;
                    }

                    link.ParentObject = parentObject;
                }

                if (link.ChildObject == null)
                {
                    if (!_objectMap.TryGetValue(link.ChildObjectId, out var childObject))
                    {
                        continue;
                    }

                    link.ChildObject = childObject;
                }

                // Removal goes by link Id before the link joins _links. A link already in _links
                // under that Id is not added twice.
                _skippedLinks.Remove(link);
                _links.Add(link);
            }
        }

        /// <summary>
        /// Возвращает коллекцию всех связанных объектов.
        /// </summary>
        /// <param name="notNull">Признак, что возвращать нужно только не нулевые ссылки.</param>
        /// <returns>Возвращает коллекцию связанных объектов.</returns>
        public override List<ReferenceObject> GetObjects(bool notNull = false)
        {
            // Roots come first, then the child object of each accepted link. ObjectCollection
            // drops null children and any object whose base id is already present, so an object
            // reached through several links appears once.
            var objects = new ObjectCollection();
            objects.AddRange(_rootObjects.GetItems());
            objects.AddRange(_links.GetItems().Select(l => l.ChildObject));
            
            return objects.GetItems();
        }

        /// <summary>
        /// Возвращает коллекцию связей между объектами.
        /// </summary>
        /// <returns></returns>
        public override List<ComplexHierarchyLink> GetLinks()
        {
            // Returns the live internal list, not a copy.
            return _links.GetItems();
        }

        /// <summary>
        /// Returns the live list of root objects.
        /// </summary>
        internal List<ReferenceObject> GetRootObjects()
        {
            return _rootObjects.GetItems();
        }

        /// <summary>
        /// Child objects of still-skipped links, with nulls filtered out. The sequence is lazy and
        /// reflects the skipped list at the time it is enumerated.
        /// </summary>
        internal IEnumerable<ReferenceObject> GetChildrenSkippedObjects()
        {
            return _skippedLinks.GetItems().Select(l => l.ChildObject).Where(ro => ro != null);
        }

        /// <summary>
        /// Parent ids of corrupted links, one entry per link, so a parent shared by two such links
        /// appears twice.
        /// </summary>
        internal List<int> GetPartialLoadedObjects()
        {
            return _corruptedLinks.GetItems().Select(l => l.ParentObjectId).ToList();
        }

        /// <summary>
        /// The given objects are added to the map, with existing ids kept. Each corrupted link then
        /// either gets its parent from the map or is moved from _links to _skippedLinks. Either way
        /// it leaves _corruptedLinks.
        /// </summary>
        internal void UpdatePartialLoadedLinks(List<ReferenceObject> objects)
        {
            if (_corruptedLinks.Count == 0 || objects.Count == 0)
                return;

            foreach (var @object in objects)
            {
                // Objects are keyed by their base object id, the same key ObjectCollection uses.
                var objectId = @object._baseObject.Id;
                if (!_objectMap.ContainsKey(objectId))
                {
                    _objectMap.Add(objectId, @object);
                }
            }

            // Iterates a snapshot, because the loop removes from _corruptedLinks.
            foreach (var link in _corruptedLinks.GetItems().ToArray())
            {
                if (link.ParentObject == null)
                {
                    if (!_objectMap.TryGetValue(link.ParentObjectId, out var parentObject))
                    {
                        _links.Remove(link);
                        _skippedLinks.Add(link);
                    }
                    else
                    {
                        link.ParentObject = parentObject;
                    }
                }

                _corruptedLinks.Remove(link);
            }
        }

        /// <summary>
        /// Возвращает ссылку на объект, расположенный по указанному индексу.
        /// </summary>
        /// <param name="index">Индекс объекта.</param>
        /// <returns>Возвращает ссылку на объект, расположенный по указанному индексу.</returns>
        public override ReferenceObject GetObject(int index)
        {
            // Indexes run across roots first and then the children of accepted links. Example:
            // with 2 roots and 3 links, index 3 becomes 1 and returns _links[1].ChildObject; index
            // 5 returns null.
            if (index < 0) return null;

            if (index < _rootObjects.Count)
                return _rootObjects.GetItems()[index];

            index -= _rootObjects.Count;

            if (index < _links.Count)
                return _links.GetItems()[index].ChildObject;

            return null;
        }

        /// <summary>
        /// Возвращает индекс указанного объекта.
        /// </summary>
        /// <param name="item">Объект, индекс которого необходимо получить.</param>
        /// <returns>Возвращает индекс указанного объекта.</returns>
        public override int IndexOf(ReferenceObject item)
        {
            // Mirrors GetObject's numbering: a root's own index, else the position among link
            // children shifted by the root count, else -1.
            int index = _rootObjects.GetItems().IndexOf(item);
            if (index > -1)
                return index;

            index = _links.GetItems().FindIndex(l => Equals(l.ChildObject, item));
            if (index > -1)
                index += _rootObjects.Count;

            return index;
        }

        /// <summary>
        /// Производит копирование загрузчика объектов в другой загрузчик.
        /// </summary>
        /// <param name="targetLoader">Целевой загрузчик.</param>
        public override void CopyTo(ObjectLoaderBase targetLoader)
        {
            // Does nothing unless this loader is Loaded and the target is also a recursive loader.
            if (State != LoadState.Loaded || !(targetLoader is ObjectComplexHierarchyRecursiveLoader recursiveTargetLoader))
                return;

            var targetReference = recursiveTargetLoader.Object.Reference;

            // Every collection and the map are rebuilt by calling CopyTo against the target's
            // reference. The target's own collections are replaced outright.
            recursiveTargetLoader._links = CopyLinks(_links, targetReference);
            recursiveTargetLoader._skippedLinks = CopyLinks(_skippedLinks, targetReference);
            recursiveTargetLoader._corruptedLinks = CopyLinks(_corruptedLinks, targetReference);
            recursiveTargetLoader._rootObjects = CopyObjects(_rootObjects, targetReference);
            recursiveTargetLoader._objectMap = _objectMap
                .ToDictionary(x => x.Key, x => x.Value.CopyTo(targetReference));

            // The target is marked Loaded, so it will not fetch again for the copied state.
            recursiveTargetLoader.State = LoadState.Loaded;
        }

        /// <summary>
        /// Copies keep source order, and the target collection deduplicates by the copies' Ids.
        /// </summary>
        private static LinkCollection CopyLinks(LinkCollection source, Reference reference)
        {
            var target = new LinkCollection();
            target.AddRange(source.GetItems().Select(x => x.CopyTo(reference)));
            return target;
        }

        private static ObjectCollection CopyObjects(ObjectCollection source, Reference reference)
        {
            var target = new ObjectCollection();
            target.AddRange(source.GetItems().Select(x => x.CopyTo(reference)));
            return target;
        }

        #endregion

        #region Недоступные функции коллекции

        /// <summary>
        /// Определяет содержит ли данная коллекция элемент с указанным значением.
        /// </summary>
        /// <param name="item">Объект, значение которого нужно определить.</param>
        /// <returns>Возвращает true, если значение присутствует в коллекции, в противном случае - false.</returns>
        /// <exception cref="NotImplementedException"></exception>
        public override bool Contains(ReferenceObject item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Копирует элементы данной коллекции в указанный одномерный массив, начиная с определенного индекса.
        /// </summary>
        /// <param name="array">Одномерный массив, в который производится копирование.</param>
        /// <param name="arrayIndex">Индекс с которого начнется копирование.</param>
        /// <exception cref="NotImplementedException"></exception>
        public override void CopyTo(Array array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Возвращает объект на место старого объекта, если данный объект находился в коллекции.
        /// </summary>
        /// <param name="oldObject">Старый объект, который необходимо заменить указанным объектом.</param>
        /// <param name="newObject">Новый объект.</param>
        /// <exception cref="NotImplementedException"></exception>
        public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Добавляет объект в загрузчик.
        /// </summary>
        /// <param name="object">Объект, который будет добавлен в загрузчик.</param>
        public override void AddObject(ReferenceObject @object)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Удаляет указанный элемент данной коллекции.
        /// </summary>
        /// <param name="object">Элемент, который необходимо удалить из коллекции.</param>
        public override bool RemoveObject(ReferenceObject @object)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Устанавливает список объектов загрузчика.
        /// </summary>
        /// <param name="objects">Список устанавливаемых объектов.</param>
        public override void SetObjects(List<ReferenceObject> objects)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Вложенные типы

        /// <summary>
        /// HashSet&lt;int&gt; holds the keys for duplicate checks, and _items keeps the values in
        /// insertion order. GetItems exposes that live list, so callers that modify while
        /// enumerating must copy it first.
        /// </summary>
        private abstract class DataCollection<TObject> : HashSet<int>
        {
            private readonly List<TObject> _items = new List<TObject>();

            protected abstract int GetKey(TObject item);

            // возвращает признак, был ли объект добавлен в коллекцию
            public bool Add(TObject item)
            {
                // Null is rejected and a key already present is rejected; only a new key appends
                // to _items.
                if (item == null)
                    return false;

                var key = GetKey(item);

                if (!base.Add(key))
                    return false;

                _items.Add(item);

                return true;
            }

            /// <summary>
            /// Removal is keyed: a missing key returns false without touching _items.
            /// </summary>
            public bool Remove(TObject item)
            {
                if (item == null)
                    return false;

                var key = GetKey(item);

                if (!base.Remove(key))
                    return false;

                _items.Remove(item);

                return true;
            }

            /// <summary>
            /// Duplicates and nulls in the input are silently skipped by Add.
            /// </summary>
            public void AddRange(IEnumerable<TObject> items)
            {
                foreach (var item in items)
                    Add(item);
            }

            public List<TObject> GetItems()
            {
                return _items;
            }
        }

        /// <summary>
        /// Links are unique by their Id.
        /// </summary>
        private sealed class LinkCollection : DataCollection<ComplexHierarchyLink>
        {
            protected override int GetKey(ComplexHierarchyLink item)
            {
                return item.Id;
            }
        }

        /// <summary>
        /// Objects are unique by their base object's Id.
        /// </summary>
        private sealed class ObjectCollection : DataCollection<ReferenceObject>
        {
            protected override int GetKey(ReferenceObject item)
            {
                return item._baseObject.Id;
            }
        }

        #endregion
    }
}

namespace SelroLia.DOCs.Model.References
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

    using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Model.Classes;
	using SelroLia.DOCs.Model.Internal;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.References.Events;
	using SelroLia.DOCs.Model.References.ObjectsInstances;
	using SelroLia.DOCs.Model.References.Users;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.Signatures;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.References.StructureTypes;
    using SelroLia.DOCs.Resources.Strings;
    using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
    using SignatureCollection = SelroLia.DOCs.Model.Signatures.SignatureCollection;
    using SignatureType = SelroLia.DOCs.Model.Signatures.SignatureType;
    using Strings = SelroLia.DOCs.Resources.Strings;
    using ParameterGroupEvent = SelroLia.DOCs.Model.References.Events.ParameterGroupEvent;

    #endregion

    public partial class ReferenceObject : DesktopObject
    {
        #region Методы

        /// <summary>
        /// Проверяет редактируемый объект на соответствие указанному фильтру.
        /// Возможно два варианта выполнения:
        /// <para>1. Если полный объект уже загружен, то условия фильтра сравниваются в памяти.
        /// Такой вариант применяется для объекта, находящегося в режиме просмотра или редактирования.</para>
        /// <para>2. Если полный объект не загружен (<see cref="ReferenceObject.IsPartial"/> равно <see langword="true"/>),
        /// выполняется запрос на сервер.</para>
        /// <para>Первый вариант отрабатывает быстрее, так как не приводит к обращению к серверу. 
        /// Однако, он может дать ошибочный результат, поэтому далеко не всегда его применимость рравуильна.</para>
        /// </summary>
        /// <param name="filter">Фильтр, который необходимо проверить на соответствие данному объекту.</param>
        /// <returns>Возвращает <b>истину</b> в случае соответствия.</returns>
        public bool Match(Filter filter)
        {
            // A null filter or one with no terms matches every object.
            if (filter == null || filter.Terms.Count == 0)
            {
                return true;
            }
            
            // The in-memory check is used when the object is loaded for this filter or being edited.
            // A partial object that is not being edited is checked on the server.
            if (IsLoaded(filter, null) || Changing)
            {
                // Объект полностью загружен или факт нахождения его в режиме изменения
                // означает, что данные в памяти актуальные. В таком случае 
                // выполняем проверку в памяти.
                return filter.IsValid(new MacroContext(this)) && filter.Match(this, new MacroContext(this));
            }

            // The server check loads this one object by Id with the caller's terms appended, so
            // any non-empty result means the object matches the filter.
            using (Filter objFilter = new Filter(Reference.ParameterGroup))
            {
                // Фильтруем по Id
                objFilter.Terms.AddTerm(Reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, _baseObject.Id);
                // Добавляем к нему исходный фильтр
                filter.Terms.Clone(objFilter.Terms);

                ReferenceObjectCollection matchCollection = Reference.CreateLoader(objFilter, null, null, new MacroContext(this), Reference.LinkInfo != null && Reference.LinkInfo.IsAnyReference);

                // LoadDeleted follows IsDeleted, so a deleted object can still match its own
                // filter and is not dropped just for being deleted.
                matchCollection.LoadSettings = new LoadSettings(filter) { LoadBinaryParameters = true, LoadDeleted = IsDeleted };
                // Пробуем загрузить объект согласно условиям фильтра.
                return matchCollection.RecursiveLoad(1).Count > 0;
            }
        }

        /// <summary>
        /// Возвращает коллекцию родительских объектов от корневого до данного.
        /// </summary>
        /// <returns>Коллекция объектов справочника, образующих путь до данного объекта.</returns>
        public Stack<ReferenceObject> GetPath()
        {
            Stack<ReferenceObject> path = new Stack<ReferenceObject>();

            BuildPath(path, this, null);

            return path;
        }

        /// <summary>
        /// Возвращает коллекцию родительских объектов от указанного родительского до данного.
        /// </summary>
        /// <param name="rootObject">Родительский объект, относительно которого нужно определить путь. Путь будет считан только до этого объекта.</param>
        /// <returns>Коллекция объектов справочника, образующих путь до данного объекта.</returns>
        public Stack<ReferenceObject> GetPath(ReferenceObject rootObject)
        {
            Stack<ReferenceObject> path = new Stack<ReferenceObject>();

            BuildPath(path, this, rootObject);

            return path;
        }

        /// <summary>
        /// Pushes from this object up to the root, so the root ends on top of the stack and pops
        /// first. If rootObject is not an ancestor, the walk runs to the top of the tree. The
        /// recursion depth equals the depth of the tree.
        /// </summary>
        private static void BuildPath(Stack<ReferenceObject> path, ReferenceObject parent, ReferenceObject rootObject)
        {
            if (parent == null)
            {
                return;
            }

            path.Push(parent);

            // rootObject itself is pushed before the walk stops, so it is included in the path.
            if (parent != rootObject)
            {
                BuildPath(path, parent.Parent, rootObject);
            }
        }

        /// <summary>
        /// Возвращает коллекцию родительских объектов от корневого до данного.
        /// </summary>
        /// <returns>Коллекция объектов справочника, образующих путь до данного объекта.</returns>
        public ValueTask<Stack<ReferenceObject>> GetPathAsync(CancellationToken token = default)
        {
            return GetPathAsync(null, token);
        }

        /// <summary>
        /// Возвращает коллекцию родительских объектов от указанного родительского до данного.
        /// </summary>
        /// <param name="rootObject">Родительский объект, относительно которого нужно определить путь. Путь будет считан только до этого объекта.</param>
        /// <returns>Коллекция объектов справочника, образующих путь до данного объекта.</returns>
        public async ValueTask<Stack<ReferenceObject>> GetPathAsync(ReferenceObject rootObject, CancellationToken token = default)
        {
            var path = new Stack<ReferenceObject>();

            var parent = this;
            while (parent != null)
            {
                path.Push(parent);

                // Same rule as BuildPath: the root object is pushed, then the loop stops. If
                // rootObject is null, the loop runs until GetParentAsync returns null.
                if (parent == rootObject)
                    break;

                parent = await parent.GetParentAsync(token).ConfigureAwait(false);
            }

            return path;
        }

        /// <summary>
        /// Перезагружает объект. Получает данные из хранилища информации.
        /// </summary>
        /// <remarks>Используйте перегрузки для уменьшения этой коллекции.
        /// При этом в случае, если в этой коллекции отсутствует подколлекция, принадлежащая параметру типа «Ссылка» данного объекта,
        /// то и в памяти она тоже уничтожается (проверви свойства <see cref="ReferencePropertyValue.IsLoaded"/> и <see cref="ReferenceObjectProperty{TReferenceObject}.State"/>).</remarks>
        /// <seealso cref="Reference" />
        /// <seealso cref="ReferenceCollection.Load"/>
        /// <seealso cref="ReferenceCollection.LoadParameters"/>
        /// <seealso cref="ReferenceObject.IsPartial"/>
        /// <seealso cref="ReferenceObject.Load"/>
        /// <seealso cref="ReferenceObject.LoadParameters"/>
        /// <seealso cref="ReferenceCollection.Load"/>
        /// <seealso cref="ReferenceCollection.LoadParameters"/>
        public void Reload()
        {
            Reload(null);
        }

        /// <summary>
        /// Перезагружает объект. Получает данные из хранилища информации.
        /// </summary>
        /// <remarks>Используйте перегрузки для уменьшения этой коллекции.
        /// При этом в случае, если в этой коллекции отсутствует подколлекция, принадлежащая параметру типа «Ссылка» данного объекта,
        /// то и в памяти она тоже уничтожается (проверви свойства <see cref="ReferencePropertyValue.IsLoaded"/> и <see cref="ReferenceObjectProperty{TReferenceObject}.State"/>).</remarks>
        public ValueTask ReloadAsync(CancellationToken token = default)
        {
            return ReloadAsync(null, token);
        }

        /// <summary>
        /// Перезагружает объект и его дочерние зависимые элементы. Получает данные из хранилища информации.
        /// </summary>
        /// <param name="loadSettings">Настройки, которые будут использованы для загрузки.</param>
        /// <remarks>Используйте перегрузки для уменьшения этой коллекции.
        /// При этом в случае, если в этой коллекции отсутствует подколлекция, принадлежащая параметру типа «Ссылка» данного объекта,
        /// то и в памяти она тоже уничтожается (проверви свойства <see cref="ReferencePropertyValue.IsLoaded"/> и <see cref="ReferenceObjectProperty{TReferenceObject}.State"/>).</remarks>
        /// <seealso cref="LoadSettings"/>
        /// <seealso cref="Reload()"/>
        /// <seealso cref="Reference" />
        /// <seealso cref="ReferenceCollection.Load"/>
        /// <seealso cref="ReferenceCollection.LoadParameters"/>
        /// <seealso cref="ReferenceObject.IsPartial"/>
        /// <seealso cref="ReferenceObject.Load"/>
        /// <seealso cref="ReferenceObject.LoadParameters"/>
        /// <seealso cref="ReferenceCollection.Load"/>
        /// <seealso cref="ReferenceCollection.LoadParameters"/>
        public void Reload(LoadSettings loadSettings)
        {
            // An object being edited is never reloaded, so unsaved changes in memory are not
            // overwritten by server data.
            if (Changing)
                return;

            ReloadObject(true, false, out _, loadSettings);
        }

        /// <summary>
        /// Перезагружает объект и его дочерние зависимые элементы. Получает данные из хранилища информации.
        /// </summary>
        /// <param name="loadSettings">Настройки, которые будут использованы для загрузки.</param>
        /// <remarks>Используйте перегрузки для уменьшения этой коллекции.
        /// При этом в случае, если в этой коллекции отсутствует подколлекция, принадлежащая параметру типа «Ссылка» данного объекта,
        /// то и в памяти она тоже уничтожается (проверви свойства <see cref="ReferencePropertyValue.IsLoaded"/> и <see cref="ReferenceObjectProperty{TReferenceObject}.State"/>).</remarks>
        /// <seealso cref="LoadSettings"/>
        /// <seealso cref="Reload()"/>
        /// <seealso cref="Reference" />
        /// <seealso cref="ReferenceCollection.Load"/>
        /// <seealso cref="ReferenceCollection.LoadParameters"/>
        /// <seealso cref="ReferenceObject.IsPartial"/>
        /// <seealso cref="ReferenceObject.Load"/>
        /// <seealso cref="ReferenceObject.LoadParameters"/>
        /// <seealso cref="ReferenceCollection.Load"/>
        /// <seealso cref="ReferenceCollection.LoadParameters"/>
        public async ValueTask ReloadAsync(LoadSettings loadSettings, CancellationToken token = default)
        {
            if (Changing)
                return;

            await ReloadObjectAsync(true, false, loadSettings, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Перезагружает объект. Получает данные из хранилища информации.
        /// </summary>
        /// <returns>Значение <b>false</b>, если такой объект уже не существует.</returns>
        /// <remarks>Если объект не существует, его нельзя будет <see cref="Save()">сохранить</see>, так как для этого есть отдельный метод, к которому нужно вручную обернуть вызов для перезагружаемго объекта.
        /// <para>Если требуется определить объект, необходимо использоваться перегрузку <see cref="Reload(out ReferenceObject)"/>.</para></remarks>
        public bool TryReload()
        {
            // While the object is being edited this returns false, which is the same value as for
            // an object that no longer exists.
            return !Changing && ReloadObject(false, false, out _);
        }

        /// <summary>
        /// Перезагружает объект. Получает данные из хранилища информации.
        /// </summary>
        /// <returns>Значение <b>false</b>, если такой объект уже не существует.</returns>
        /// <remarks>Если объект не существует, его нельзя будет <see cref="Save()">сохранить</see>, так как для этого есть отдельный метод, к которому нужно вручную обернуть вызов для перезагружаемго объекта.
        /// <para>Если требуется определить объект, необходимо использоваться перегрузку <see cref="Reload(out ReferenceObject)"/>.</para></remarks>
        public async ValueTask<bool> TryReloadAsync(CancellationToken token = default)
        {
            if (Changing)
                return false;

            var result = await ReloadObjectAsync(false, false, null, token).ConfigureAwait(false);
            return result.Item1;
        }

        /// <summary>
        /// Перезагружает объект. Получает данные из хранилища информации.
        /// </summary>
        /// <param name="actualObject">В связи с тем, что объект мог быть удален, перезагрузка выполняется по его <see cref="Id"/>. В того может вдруг не оказаться объекта ссылки перезагружаемого объекта.
        /// <para>Используя этот параметр, можно получить альтернативный объект. Он возвращается в случае, когда перезагружаемый объект не существует,
        /// что определяется возвращаемым результатом в <see langword="false" />.</para></param>
        /// <returns>Значение <b>false</b>, если такой объект уже не существует.</returns>
        /// <inheritdoc cref="TryReload()"/>
        public bool Reload(out ReferenceObject actualObject)
        {
            // While the object is being edited this returns true with a null actualObject: no
            // reload is done, and the object counts as existing.
            if (Changing)
            {
                actualObject = null;
                return true;
            }

            return ReloadObject(false, false, out actualObject);
        }

        /// <see cref="Reload(out ReferenceObject)"/>
        public async ValueTask<(bool, ReferenceObject)> ReloadWithActualAsync(CancellationToken token = default)
        {
            if (Changing)
                return (true, null);

            return await ReloadObjectAsync(false, false, null, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Проверяет доступен ли объект справочника в хранилище информации.
        /// </summary>
        /// <returns>В случае, доступности объекта, возвращается true.</returns>
        public bool IsAvailable()
        {
            return _baseObject.CheckExistence(true);
        }

        /// <inheritdoc cref="IsAvailable()"/>
        public ValueTask<bool> IsAvaliableAsync(CancellationToken token = default)
        {
            return _baseObject.CheckExistenceAsync(true, token);
        }

        /// <summary>
        /// Вызывает метод <see cref="OnLoaded"/>.
        /// </summary>
        internal bool AfterLoad()
        {
            return OnLoaded();
        }

        /// <summary> 
        /// Обрабатывает дополнительные свойства объекта справочника после загрузки его из хранилища информации. 
        /// </summary> 
        /// <returns>Возвращает истину, если нужно выполнить сохранение объекта.</returns> 
        protected virtual bool OnLoaded()
        {
            return true;
        }

        /// <summary>
        /// Возвращает связь между объектом справочника и родительским объектом справочника.
        /// </summary>
        /// <param name="parentObject">Родительский объект справочника.</param>
        /// <returns>Объект связи (комплексной иерархии), связывающей два объекта.</returns>
        public ComplexHierarchyLink GetParentLink(ReferenceObject parentObject)
        {
            if (parentObject == null)
            {
                throw new ArgumentNullException(nameof(parentObject));
            }

            // Links exist only in complex hierarchies and only within one reference; in any other
            // case the result is null, not an exception.
            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || parentObject.Reference.Id != Reference.Id)
            {
                return null;
            }

            Guid parentObjectGuid = parentObject.Guid;
            // Links changed in edit mode take priority over loaded links, so pending additions and
            // deletions are seen before server data.
            if (ChangedHierarchyLinks != null)
            {
                ComplexHierarchyLink link = ChangedHierarchyLinks.FirstOrDefault(hl => hl.ParentObject?.Guid.Equals(parentObjectGuid) == true);
                if (link != null)
                {
                    return link;
                }
            }

            // A new object whose only parent is missing or the root has no stored links to search,
            // so null is returned.
            if (IsNew)
            {
                if (_baseObject.Parent == null || _baseObject.Parent.IsRoot)
                {
                    return null;
                }
            }

            // If this object's parents are not loaded but the other side's children are, the
            // lookup is done from the parent's side to avoid loading Parents. The reverse call in
            // GetChildLink only comes back here when Parents is loaded, so the two calls cannot
            // recurse forever.
            if (Parents.State != LoadState.Loaded && parentObject.Children.State == LoadState.Loaded)
                return parentObject.GetChildLink(this);

            return Parents.GetHierarchyLinks().FirstOrDefault(hl => hl.ParentObject?.Guid.Equals(parentObjectGuid) == true);
        }

        /// <summary>
        /// Возвращает связь между объектом справочника и родительским объектом справочника.
        /// </summary>
        /// <param name="parentObject">Родительский объект справочника.</param>
        /// <returns>Объект связи (комплексной иерархии), связывающей два объекта.</returns>
        public async System.Threading.Tasks.Task<ComplexHierarchyLink> GetParentLinkAsync(ReferenceObject parentObject, CancellationToken token = default)
        {
            if (parentObject == null)
            {
                throw new ArgumentNullException(nameof(parentObject));
            }

            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || parentObject.Reference.Id != Reference.Id)
            {
                return null;
            }

            Guid parentObjectGuid = parentObject.Guid;
            if (ChangedHierarchyLinks != null)
            {
                ComplexHierarchyLink link = ChangedHierarchyLinks.FirstOrDefault(hl => hl.ParentObject?.Guid.Equals(parentObjectGuid) == true);
                if (link != null)
                {
                    return link;
                }
            }

            if (IsNew)
            {
                if (_baseObject.Parent == null || _baseObject.Parent.IsRoot)
                {
                    return null;
                }
            }

            if (Parents.State != LoadState.Loaded && parentObject.Children.State == LoadState.Loaded)
                return await parentObject.GetChildLinkAsync(this, token).ConfigureAwait(false);

            return (await Parents.GetHierarchyLinksAsync(token).ConfigureAwait(false)).FirstOrDefault(hl => hl.ParentObject?.Guid.Equals(parentObjectGuid) == true);
        }

        /// <summary>
        /// Возвращает связи между объектом справочника и родительским объектом справочника.
        /// </summary>
        /// <param name="parentObject">Родительский объект справочника.</param>
        /// <returns>Объекты связей (комплексной иерархии), связывающие два объекта.</returns>
        public ICollection<ComplexHierarchyLink> GetParentLinks(ReferenceObject parentObject)
        {
            if (parentObject == null)
            {
                throw new ArgumentNullException(nameof(parentObject));
            }

            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || parentObject.Reference.Id != Reference.Id)
            {
                return null;
            }

            Guid parentObjectGuid = parentObject.Guid;
            // result stays null while there are no changed links. This decides below whether a
            // list or a set is returned.
            HashSet<ComplexHierarchyLink> result = null;
            List<ComplexHierarchyLink> changedHierarchyLinks = ChangedHierarchyLinks;
            if (changedHierarchyLinks != null)
            {
                result = new HashSet<ComplexHierarchyLink>();
                foreach (ComplexHierarchyLink link in changedHierarchyLinks)
                {
                    if (link.ParentObject?.Guid.Equals(parentObjectGuid) == true)
                    {
                        result.Add(link);
                    }
                }
            }

            if (IsNew)
            {
                if (_baseObject.Parent == null || _baseObject.Parent.IsRoot)
                {
                    return result;
                }
            }

            // Links from the parent's side are merged with any changed links already gathered in result.
            if (Parents.State != LoadState.Loaded && parentObject.Children.State == LoadState.Loaded)
            {
                var childLinks = parentObject.GetChildLinks(this);
                if (result == null)
                    return childLinks;
                result.UnionWith(childLinks);
                return result;
            }

            var loadedLinks = Parents.GetHierarchyLinks();

            // An empty set, not null, is returned when nothing was loaded and nothing was changed.
            if (loadedLinks.Count == 0)
                return result ?? new HashSet<ComplexHierarchyLink>();

            // With no changed links a List is returned and duplicates are kept. Otherwise the
            // HashSet merges changed and loaded links and removes the same link found in both.
            if (result == null)
            {
                var list = new List<ComplexHierarchyLink>();
                list.AddRange(loadedLinks.Where(hl => hl.ParentObject?.Guid.Equals(parentObjectGuid) == true));
                return list;
            }
            else
            {
                foreach (var link in loadedLinks)
                {
                    if (link.ParentObject?.Guid.Equals(parentObjectGuid) == true)
                    {
                        result.Add(link);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Возвращает связь между объектом справочника и дочерним объектом справочника.
        /// </summary>
        /// <param name="childObject">Дочерний объект справочника.</param>
        /// <returns>Объект связи (комплексной иерархии), связывающей два объекта.</returns>
        public ComplexHierarchyLink GetChildLink(ReferenceObject childObject)
        {
            if (childObject == null)
            {
                throw new ArgumentNullException(nameof(childObject));
            }

            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || childObject.Reference.Id != Reference.Id)
            {
                return null;
            }

            // Mirror of the shortcut in GetParentLink. That method only calls back here when
            // Parents is not loaded, while this branch requires it to be loaded, so the two do not
            // loop.
            if (Children.State != LoadState.Loaded && childObject.Parents.State == LoadState.Loaded)
                return childObject.GetParentLink(this);

            // The child is matched by reference here, while parent lookups match by Guid, so a
            // different instance of the same child will not be found.
            return Children.GetHierarchyLinks().FirstOrDefault(hl => hl.ChildObject == childObject);
        }

        /// <summary>
        /// Возвращает связь между объектом справочника и дочерним объектом справочника.
        /// </summary>
        /// <param name="childObject">Дочерний объект справочника.</param>
        /// <returns>Объект связи (комплексной иерархии), связывающей два объекта.</returns>
        public async ValueTask<ComplexHierarchyLink> GetChildLinkAsync(ReferenceObject childObject, CancellationToken token = default)
        {
            if (childObject == null)
            {
                throw new ArgumentNullException(nameof(childObject));
            }

            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || childObject.Reference.Id != Reference.Id)
            {
                return null;
            }

            if (Children.State != LoadState.Loaded && childObject.Parents.State == LoadState.Loaded)
                return await childObject.GetParentLinkAsync(this, token).ConfigureAwait(false);

            return (await Children.GetHierarchyLinksAsync(token).ConfigureAwait(false)).FirstOrDefault(hl => hl.ChildObject == childObject);
        }

        /// <summary>
        /// Возвращает связи между объектом справочника и дочерним объектом справочника.
        /// </summary>
        /// <param name="childObject">Дочерний объект справочника.</param>
        /// <returns>Объекты связей (комплексной иерархии), связывающие два объекта.</returns>
        public ICollection<ComplexHierarchyLink> GetChildLinks(ReferenceObject childObject)
        {
            if (childObject == null)
            {
                throw new ArgumentNullException(nameof(childObject));
            }

            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || childObject.Reference.Id != Reference.Id)
            {
                return null;
            }

            if (Children.State != LoadState.Loaded && childObject.Parents.State == LoadState.Loaded)
                return childObject.GetParentLinks(this);

            var list = new List<ComplexHierarchyLink>();
            list.AddRange(Children.GetHierarchyLinks().Where(hl => hl.ChildObject == childObject));
            return list;
        }

        /// <summary>
        /// Создает новую связь указанного объекта справочника с родительским объектом справочника.
        /// </summary>
        /// <param name="parentObject">Объект справочника, который будет родительским по отношению к связываемому объекту.</param>
        /// <returns>Объект новой связи.</returns>
        public virtual ComplexHierarchyLink CreateParentLink(ReferenceObject parentObject)
        {
            ValidateLinkObject(parentObject, nameof(parentObject));

            // ValidateLinkObject already requires the same reference Id, so this copy only happens
            // for a different Reference instance with that Id.
            if (parentObject.Reference != Reference)
            {
                parentObject = parentObject.CopyTo(Reference, true);
            }

            return CreateHierarchyLink(parentObject, this);
        }

        /// <summary>
        /// Создает новую связь указанного объекта справочника с дочерним объектом справочника.
        /// </summary>
        /// <param name="childObject">Объект справочника, который будет дочерним по отношению к связываемому объекту.</param>
        /// <returns>Объект новой связи.</returns>
        public virtual ComplexHierarchyLink CreateChildLink(ReferenceObject childObject)
        {
            ValidateLinkObject(childObject, nameof(childObject));

            if (childObject.Reference != Reference)
            {
                childObject = childObject.CopyTo(Reference, true);
            }

            return CreateHierarchyLink(this, childObject);
        }

        /// <summary>
        /// Создает новую связь указанного объекта справочника с дочерним объектом справочника.
        /// </summary>
        /// <param name="childObject">Объект справочника, который будет дочерним по отношению к связываемому объекту.</param>
        /// <param name="sourceStructureObjectInstance">Экземпляр объекта в структуре, представленный классом <see cref="ReferenceObjectInstance"/>, в котором выполняется создание связи. Должен быть из текущей <see cref="Reference"/> справочника.</param>
        /// <param name="parentObjectInstance">Экземпляр объекта в структуре, представленный классом <see cref="ReferenceObjectInstance"/>, к которому привязывается дочерний объект в связи. Должен быть из той же структуры, что и <paramref name="sourceStructureObjectInstance"/>, и из текущей <see cref="Reference"/> справочника</param>
        /// <returns>Объект новой связи вместе с информацией об объектах структуры.</returns>
        /// <exception cref="InvalidOperationException">Справочник не поддерживает структуры и способен содержать только одну структуру по умолчанию.</exception>
        public virtual ComplexHierarchyLinkInstanceData CreateChildLinkWithInstancesData(ReferenceObject childObject, ReferenceObjectInstance sourceStructureObjectInstance, ReferenceObjectInstance parentObjectInstance = null)
        {
            ValidateLinkObject(childObject, nameof(childObject));
            ValidateLinkInstanceData(sourceStructureObjectInstance, parentObjectInstance);

            if (childObject.Reference != Reference)
            {
                childObject = childObject.CopyTo(Reference, true);
            }

            return new ComplexHierarchyLinkInstanceData(CreateHierarchyLink(this, childObject), sourceStructureObjectInstance, parentObjectInstance);
        }

        /// <summary>
        /// Удаляет связь с другим объектом справочника.
        /// </summary>
        /// <param name="link">Удаляемая связь.</param>
        /// <returns>Возвращает истину, если объект связи справочника был успешно удален, иначе - ложь.</returns>
        public bool DeleteLink(ComplexHierarchyLink link)
        {
            if (link == null)
                throw new ArgumentNullException(nameof(link));

            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
                throw new NotSupportedException(Reference.ParameterGroup.HierarchyType.EnumToString());
            if (link.Reference != Reference)
                throw new ArgumentException(String.Format(Strings.Messages.ReferenceNotContainsLinkError, Reference), nameof(link));
            // The link must have this object on one of its ends. Otherwise an ArgumentException is
            // thrown with no message.
            if (link.ParentObject != this && link.ChildObject != this)
                throw new ArgumentException();

            // Deleting a link that is already deleted succeeds without raising the event again.
            if (link.IsDeleted)
                return true;

            // Handlers run before the delete, so a cancelled event leaves the link in place.
            return RaiseDeleteEvent(link) && link.DeleteInternal();
        }

        internal bool RaiseDeleteEvent(ComplexHierarchyLink link)
        {
            // The previous SaveWith is kept so it can be restored if a handler cancels the delete.
            ReferenceObject saveWith = link.SaveWith;
            if (Changing)
            {
                link.SaveWith = this;
                _baseObject.IsModified = true;
            }

            if (Reference.ParameterGroup.EventHandlers != null)
            {
                try
                {
                    Reference.ParameterGroup.EventHandlers.RaiseEvent(
                        ParameterGroupEvent.HierarchyLinkDeleting,
                        new MacroContext(this, link),
                        Reference);
                }
                catch (MacroException ex)
                {
                    // A cancel with ShowMessage false returns false quietly. A cancel with
                    // ShowMessage true, or any other macro error, is rethrown so the caller can
                    // show it.
                    if (ex.Cancel)
                    {
                        if (Changing)
                        {
                            link.SaveWith = saveWith;
                        }
                        if (!ex.ShowMessage)
                        {
                            return false;
                        }
                    }
                    throw;
                }
            }
            return true;
        }

        /// <summary>
        /// Возвращает истину, если для указанного класса можно создать дочерний объект для данного объекта.
        /// </summary>
        /// <param name="childClass">Класс объекта, предполагаемого для создания в качестве дочернего для данного модельного объекта.</param>
        public virtual bool CanCreateChildObject(ClassObject childClass)
        {
            return Class.CanCreateChildObject(childClass);
        }

        /// <summary>
        /// Возвращает истину, если можно создать связь данного объекта с указанным.
        /// </summary>
        /// <param name="childReferenceObject">Дочерний объект.</param>
        public bool CanCreateChildLink(ReferenceObject childReferenceObject)
        {
            return Reference.CanCreateHierarchyLink(this, childReferenceObject);
        }

        /// <summary>
        /// Возвращает истину, если можно создать связь указанного с данным объектом.
        /// </summary>
        /// <param name="parentReferenceObject">Родительский объект.</param>
        public bool CanCreateParentLink(ReferenceObject parentReferenceObject)
        {
            return Reference.CanCreateHierarchyLink(parentReferenceObject, this);
        }

        /// <summary>
        /// Возвращает истину, если объект может содержать дочерние объекты.
        /// </summary>
        public virtual bool CanContainChildren
        {
            get
            {
                return Class.CanContainChildren;
            }
        }

        /// <summary>
        /// Возвращает истину, если можно создах объекты с множественной привязкой.
        /// </summary>
        public virtual bool SupportMultiAttachment
        {
            get
            {
                return Class.SupportMultiAttachment;
            }
        }
        
        /// <summary>
        /// These checks run in this order: hierarchy type, null, same reference, then saved state.
        /// A linked object must already be saved (not IsAdded).
        /// </summary>
        private void ValidateLinkObject(ReferenceObject ro, string paramName)
        {
            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                throw new NotSupportedException(Reference.ParameterGroup.HierarchyType.EnumToString());
            }
            if (ro == null)
            {
                throw new ArgumentNullException(paramName);
            }
            if (ro.Reference.Id != Reference.Id)
            {
                throw new ArgumentException(String.Format(Strings.Messages.ReferenceNotContainsObjectError, Reference), paramName);
            }
            if (ro._baseObject.IsAdded)
            {
                throw new ArgumentException(Strings.Messages.ObjectNotSavedMessage, paramName);
            }
        }

        private void ValidateLinkInstanceData(ReferenceObjectInstance sourceStructureObjectInstance, ReferenceObjectInstance parentObjectInstance = null)
        {
            if (sourceStructureObjectInstance == null)
            {
                throw new ArgumentNullException(nameof(sourceStructureObjectInstance));
            }
            if (sourceStructureObjectInstance.ReferenceObject == null)
            {
                throw new ArgumentNullException(nameof(sourceStructureObjectInstance.ReferenceObject));
            }
            if (!Reference.ParameterGroup.SupportsObjectsInstances)
            {
                throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceNotSupportsObjectInstances, Reference));
            }
            if (!Reference.ParameterGroup.SupportsStructureTypes)
            {
                throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceNotSupportsStructureTypes, Reference));
            }
            if (sourceStructureObjectInstance.ReferenceObject.Reference.Id != Reference.Id)
            {
                throw new ArgumentException(String.Format(Strings.Messages.ReferenceNotContainsObjectError, Reference), nameof(sourceStructureObjectInstance));
            }
            var targetStructure = Reference.ConfigurationSettings.ActiveStructure;
            if (targetStructure == null)
            {
                throw new ArgumentNullException(nameof(targetStructure));
            }
            var sourceStructure = sourceStructureObjectInstance.SystemFields.StructureType;
            if (sourceStructure == null)
            {
                throw new ArgumentNullException(nameof(sourceStructure));
            }
            // The active structure must be a direct child of the source instance's structure. If
            // the active structure has no parent, this always throws.
            if (targetStructure.ParentStructure?.Id != sourceStructure.Id) // исключается возможность создавать связи между разными структурами
            {
                throw new InvalidOperationException(String.Format(Strings.Messages.SourceInstanceAndTargetHierarchyLinkParentStructuresMismatch, sourceStructure.Name, targetStructure.Name));
            }
            if (parentObjectInstance != null)
            {
                if (parentObjectInstance.ReferenceObject == null)
                {
                    throw new ArgumentNullException(nameof(parentObjectInstance.ReferenceObject));
                }
                // The parent instance must refer to this object, compared by Id.
                if (parentObjectInstance.ReferenceObject.Id != Id)
                {
                    throw new ArgumentException(String.Format(Strings.Messages.ReferenceNotContainsObjectError, Reference), nameof(parentObjectInstance));
                }
            }
        }

        private ComplexHierarchyLink CreateHierarchyLink(ReferenceObject parentObject, ReferenceObject childObject)
        {
            // Self-links are refused by reference equality. A different instance of the same
            // object gets through this check.
            if (parentObject == childObject)
            {
                throw new InvalidOperationException(String.Format(Strings.Messages.LinkToItselfNotSupportedError, parentObject));
            }

            // In standalone editing the link is delegated to the editable object, which skips the
            // license check and the duplicate handling below.
            if (StandAloneChanging)
                return EditableObject.CreateHierarchyLink(parentObject, childObject);

            Reference.CheckLicense(parentObject.Class, true);

            // In edit mode an identical parent–child pair already in ChangedHierarchyLinks is
            // reused: a deleted one is restored and returned as is, while a live duplicate is
            // refused unless the child's class supports multiple attachment. Nomenclature objects
            // skip this check and always get a new link.
            if (Changing && !(this is SelroLia.DOCs.Model.References.Nomenclature.NomenclatureReferenceObject))
            {
                ComplexHierarchyLink link = ChangedHierarchyLinks.FirstOrDefault(l => l.ParentObject == parentObject && l.ChildObject == childObject);
                if (link != null)
                {
                    if (link.IsDeleted)
                    {
                        link.Restore();
                        return link;
                    }
                    else if (!childObject.Class.SupportMultiAttachment)
                    {
                        throw new InvalidOperationException(string.Format(Strings.Messages.ObjectAlreadyExistsInParentError, childObject, parentObject));
                    }
                }
            }

            // Validation runs before generation, so a rejected link never touches HasChildren or
            // the modified flag.
            Reference.ValidateNewComplexHierarchyLink(parentObject, childObject, true);
            ComplexHierarchyLink result = Reference.GenerateNewComplexHierarchyLink(parentObject, childObject);

            // HasChildren is set before the creating event, and it is not reset if a handler
            // cancels the creation.
            RefreshHasChildren(parentObject, childObject);

            if (Changing)
            {
                result.SaveWith = this;
                _baseObject.SetModified();
            }

            // A cancelled creation returns null instead of throwing, so callers must check the
            // result for null.
            if (!RaiseHierarchyLinkCreating(result))
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// No creating event is raised while the object is initializing, so links built during
        /// initialization bypass the handlers.
        /// </summary>
        internal bool RaiseHierarchyLinkCreating(ComplexHierarchyLink link)
        {
            if (Reference.ParameterGroup.EventHandlers != null && !Initializing)
            {
                try
                {
                    Reference.ParameterGroup.EventHandlers.RaiseEvent(
                    ParameterGroupEvent.HierarchyLinkCreating,
                    new MacroContext(this, link),
                    Reference);
                }
                catch (MacroException ex)
                {
                    if (ex.Cancel)
                    {
                        // On cancel the new link's changes are reverted before returning false or
                        // rethrowing.
                        link.CancelChanges();
                        if (!ex.ShowMessage)
                        {
                            return false;
                        }
                    }
                    throw;
                }
            }
            return true;
        }

        internal static void RefreshHasChildren(ReferenceObject parentObject, ReferenceObject childObject)
        {
            // The root's info is never marked. Flags are only ever raised here, never cleared;
            // HasSubfolders is ORed, so one folder-capable child keeps it true.
            if (!parentObject.IsRoot)
            {
                parentObject._baseObject.ObjectInfo.HasChildren = true;

                if (childObject.Class != null)
                {
                    parentObject._baseObject.ObjectInfo.HasSubfolders |= childObject.Class.CanContainChildren;
                }
            }
        }

        internal virtual CheckLinkResult CheckNewComplexLink(ReferenceObject parentObject, ReferenceObject childObject)
        {
            StructureTypesReferenceObject structure = Reference.ConfigurationSettings?.ActiveStructure;
            // A structure type of 0 is sent when the reference does not support structure types or
            // has no active structure.
            int structureTypeId = Reference.ParameterGroup.SupportsStructureTypes && structure != null ? structure.Id : 0;

            var linkInfo = Reference.Connection.Server.CheckComplexHierarchyLinks(
                Reference.Id,
                new []{parentObject.Id },
                new[] { childObject.Id },
                structureTypeId,
                parentObject.IsPrototype && childObject.IsPrototype);

            // The first non-success result returned by the server wins. A null or empty answer
            // counts as Success.
            return linkInfo?.Any(x => x.CheckLinkResult != CheckLinkResult.NoError) == true ? linkInfo.First(x => x.CheckLinkResult != CheckLinkResult.NoError).CheckLinkResult : CheckLinkResult.NoError;
        }
        #endregion
        #region ЭЦП
        public SignatureCollection Signatures
        {
            get
            {
                return SystemFields.Signatures;
            }
        }
        /// <summary>
        /// Добавление подписи с неопределенным сертификатом к текущему объекту справочника
        /// </summary>
        /// <param name="user">Пользователь</param>
        /// <param name="signatureType">Тип подписи</param>
        /// <param name="resolution">Резолюция</param>
        /// <param name="throwOnError">Возникает ли исключение в случае ошибки</param>
        public bool SetSignature(User user, SignatureType signatureType, string resolution, bool throwOnError = false)
        {
            // Passes a null certificate to the full overload, so the signature is added with its
            // certificate left undetermined.
            return SetSignature(user, signatureType, resolution, throwOnError, null);
        }
        #endregion
    }
}

/*
 * Wraps a list of reference objects as a list of accessor objects and adds filtering and top-level
 * selection on top of ordinary list operations. Initialize turns source objects into accessors
 * through the subclass's CreateAccessor, attaching hierarchy links when a parent is given. The
 * static factory and the two Core methods build or change lists of the concrete subclass type
 * TList. The backing list is created lazily, so a list that was never initialized behaves as
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Представление списка ссылочных объектов.
    /// Базовый класс.
    /// </summary>
    /// <typeparam name="T">Тип адаптера.</typeparam>
    public abstract class ObjectAccessorList<T> : MarshalByRefObject, IList<T>
        where T : ObjectAccessor
    {
        /// <summary>
        /// Backing storage. Initialize replaces it outright, while every other member reaches it
        /// through Objects.
        /// </summary>
        private List<T> _objects;

        /// <summary>
        /// Конструктор.
        /// </summary>
        protected ObjectAccessorList()
        {
        }

        /// <summary>
        /// Получает список объектов с доступами.
        /// </summary>
        private List<T> Objects
        {
            // Creates the list on first access, so a list built by the parameterless constructor
            // is empty rather than null.
            get { return _objects ?? (_objects = new List<T>()); }
        }

        /// <summary>
        /// Возвращает адаптер для объекта.
        /// </summary>
        /// <param name="source">Ссылочный объект.</param>
        /// <param name="hierarchyLink">Связь ссылочного объекта с родителем.</param>
        /// <param name="context">Адаптер контекста.</param>
        /// <returns>Адаптер.</returns>
        internal abstract T CreateAccessor(ReferenceObject source, ComplexHierarchyLink hierarchyLink, MacroContext context);

        /// <summary>
        /// Создает экземпляр ссылочного объекта с заполнением его свойств на основании источника информации.
        /// </summary>
        /// <param name="sourceObjects">Ссылочные объекты.</param>
        /// <param name="context">Адаптер контекста.</param>
        /// <param name="parentObject">Родительский ссылочный объект, если он есть.</param>
        internal void Initialize(IEnumerable<ReferenceObject> sourceObjects, MacroContext context, ReferenceObject parentObject = null)
        {
            if (sourceObjects == null)
                throw new ArgumentNullException(nameof(sourceObjects));

            // Nulls are dropped and the sequence is materialized once, because the complex branch
            // calls Contains on it for every hierarchy link.
            sourceObjects = sourceObjects.Where(obj => obj != null).ToArray();

            // Hierarchy links are attached only when a parent is given and its reference is
            // hierarchical; otherwise the flat path below runs.
            if (parentObject != null && parentObject.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.None)
            {
                switch (parentObject.Reference.ParameterGroup.HierarchyType)
                {
                    case ReferenceHierarchyType.Simple:
                        // For a simple hierarchy, each object's link comes from its own parent, or
                        // is null when it has none.
                        _objects = sourceObjects.Select(ro => CreateAccessor(ro, ro.Parent?.GetChildLink(ro), context)).ToList();
                        return;
                    case ReferenceHierarchyType.Complex:
                        // For a complex hierarchy, the list is rebuilt from the parent's
                        // recursively loaded links, keeping those whose child is among the
                        // sources. The result follows link order, and an object reached by two
                        // links appears twice.
                        _objects = parentObject.Children.RecursiveLoadHierarchyLinks().Where(hLink => sourceObjects.Contains(hLink.ChildObject)).Select(hLink => CreateAccessor(hLink.ChildObject, hLink, context)).ToList();
                        return;
                }
            }

            _objects = sourceObjects.Select(ro => CreateAccessor(ro, null, context)).ToList();

            // Only the flat path reaches this; both hierarchical branches return before
            // registration.
            context.Register(this);
        }

        /// <inheritdoc />
        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// Преобразовать к указанному типу.
        /// </summary>
        /// <typeparam name="TObject">Тип объекта.</typeparam>
        /// <returns>Результат.</returns>
        public List<TObject> To<TObject>() where TObject : ReferenceObject => Objects.Select(o => o.Object).OfType<TObject>().ToList();

        #region IList<T> Members

        /// <inheritdoc />
        public int IndexOf(T item) => Objects.IndexOf(item);

        /// <inheritdoc />
        public void Insert(int index, T item) => Objects.Insert(index, item);

        /// <inheritdoc />
        public void RemoveAt(int index) => Objects.RemoveAt(index);

        /// <inheritdoc />
        public T this[int index] { get => Objects[index]; set => Objects[index] = value; }

        #endregion
        #region ICollection<T> Members

        /// <inheritdoc />
        public void Add(T item) => Objects.Add(item);

        /// <inheritdoc />
        public void Clear() => Objects.Clear();

        /// <inheritdoc />
        public bool Contains(T item) => Objects.Contains(item);

        /// <inheritdoc />
        public void CopyTo(T[] array, int arrayIndex) => Objects.CopyTo(array, arrayIndex);

        /// <inheritdoc />
        public int Count => Objects.Count;

        /// <summary>
        /// Список только для чтения или нет.
        /// </summary>
        bool ICollection<T>.IsReadOnly => false;

        /// <inheritdoc />
        public bool Remove(T item)
        {
            // Tries reference equality first, then falls back to comparing by Guid.
            if (Objects.Remove(item))
                return true;

            if (item != null)
            {
                // Both sides are cast through ObjectAccessor to ReferenceObject and compared by
                // Guid, so a different accessor with the same Guid is removed. Only the first
                // match is removed.
                var guid = ((ReferenceObject)(ObjectAccessor)item).Guid;
                var index = Objects.FindIndex(obj => obj != null && ((ReferenceObject)(ObjectAccessor)obj).Guid == guid);
                if (index > -1)
                {
                    Objects.RemoveAt(index);
                    return true;
                }
            }

            return false;
        }

        #endregion
        #region IEnumerable<T> Members

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator() { return Objects.GetEnumerator(); }

        #endregion
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        #endregion

        #region Internal

        /// <summary>
        /// Возвращает экземпляр внутреннего класса.
        /// </summary>
        /// <param name="objects">Ссылочные объекты.</param>
        /// <typeparam name="TList">Тип списка.</typeparam>
        protected static TList GetObjectAccessorList<TList>(ICollection<T> objects)
            where TList : ObjectAccessorList<T>, new()
        {
            TList result = new TList();

            // A null or all-null input yields an empty list that has not been initialized or
            // registered.
            if (objects == null)
                return result;

            var objects2 = objects.Where(obj => obj != null).ToList();
            if (objects2.Count == 0)
                return result;

            // Builds fresh accessors from each item's Object, using the first item's context for
            // all of them. Hierarchy links on the given accessors are not carried over.
            result.Initialize(objects2.Select(obj => obj.Object), objects2.First().Context);

            return result;
        }

        /// <summary>
        /// Возвращает список отфильтрованных объектов.
        /// </summary>
        protected TList MatchCore<TList>(string filter)
            where TList : ObjectAccessorList<T>, new()
        {
            // With no items or an empty filter, the list is returned unchanged.
            if (this.IsNullOrEmpty() || String.IsNullOrEmpty(filter))
                return (TList)this;

            // The filter is parsed against the first object's parameter group, so it assumes every
            // item shares that reference.
            var parameterGroup = this[0].Object.Reference.ParameterGroup;

            using (var compiledFilter = Filter.Parse(filter, parameterGroup))
            {
                // This filters the current instance in place rather than building a copy.
                var result = (TList)this;

                // Iterates backwards so that RemoveAt does not shift items that have not been
                // checked yet.
                for (int i = result.Count - 1; i >= 0; --i)
                {
                    if (!compiledFilter.Match(Objects[i].Object))
                        result.RemoveAt(i);
                }

                return result;
            }
        }

        /// <summary>
        /// Removes objects whose ancestors are also in the list and returns the survivors as a new
        /// TList. For example, if A is the parent of B and B is the parent of C, the list {A, C}
        /// yields {A}, because C's parent chain reaches A.
        /// </summary>
        protected TList SelectTopLevelObjectsFromListCore<TList>()
            where TList : ObjectAccessorList<T>, new()
        {
            if (this.IsNullOrEmpty())
                return (TList)this;

            var result = new List<ReferenceObject>();

            // Groups objects by the Id of their reference, since hierarchy type is read per
            // reference.
            var objectsByType = new Dictionary<int, List<ReferenceObject>>();
            foreach (var obj in this)
            {
                var objType = obj.Object.Reference.Id;
                if (!objectsByType.TryGetValue(objType, out var group))
                    objectsByType.Add(objType, group = new List<ReferenceObject>());
                group.Add(obj.Object);
            }

            foreach (var group in objectsByType.Values)
            {
                var hierarchyType = group[0].Reference.ParameterGroup.HierarchyType;
                // A group with one object, or one from a non-hierarchical reference, is kept
                // whole.
                if (group.Count == 1 || hierarchyType == ReferenceHierarchyType.None)
                {
                    result.AddRange(group);
                    continue;
                }

                var objectsMap = new Dictionary<int, ReferenceObject>(group.Count);
                var result2 = new Dictionary<int, ReferenceObject>(group.Count);
                foreach (var obj in group)
                {
                    var objectId = obj.Id;
                    // Objects with an Id of zero or less never enter result2, so they are absent
                    // from a hierarchical group's output.
                    if (objectId > 0)
                    {
                        objectsMap[objectId] = obj;
                        result2[objectId] = obj;
                    }
                }

                if (hierarchyType == ReferenceHierarchyType.Simple)
                {
                    foreach (var obj in group)
                    {
                        // Walks the full parent chain, not just the direct parent, so an ancestor
                        // anywhere above in the list drops the object.
                        for (var pobj = obj.Parent; pobj != null; pobj = pobj.Parent)
                        {
                            if (objectsMap.ContainsKey(pobj.Id))
                            {
                                result2.Remove(obj.Id);
                                break;
                            }
                        }
                    }
                }
                else if (hierarchyType == ReferenceHierarchyType.Complex)
                {
                    foreach (var obj in group)
                    {
                        // For complex hierarchies an object can have several parents; CheckParents
                        // searches all of them recursively.
                        if (CheckParents(obj, objectsMap))
                            result2.Remove(obj.Id);
                    }
                }

                result.AddRange(result2.Values);
            }

            var result3 = new TList();
            // The new list has no parent object, so its accessors get null hierarchy links. It
            // takes the first item's context.
            result3.Initialize(result, this[0].Context);

            return result3;
        }

        /// <summary>
        /// Returns true if any parent, at any depth through Parents, has an Id in objectsMap.
        /// Recursion depth equals the height of the hierarchy.
        /// </summary>
        private static bool CheckParents(ReferenceObject obj, Dictionary<int, ReferenceObject> objectsMap)
        {
            foreach (var pobj in obj.Parents)
            {
                if (objectsMap.ContainsKey(pobj.Id) || CheckParents(pobj, objectsMap))
                    return true;
            }

            return false;
        }
        #endregion
    }
}

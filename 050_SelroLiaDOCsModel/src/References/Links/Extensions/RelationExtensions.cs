/*
 * Renders relation trees, load settings and an object's loaded links as indented text, and adjusts
 * the recursive-load direction of relation load settings. Each visualization passes a root, a
 * child getter and a name getter to TreeToTextConversionHelper.TreeToText. The child getters
 * choose which nodes appear and keep a HashSet of already expanded objects, so an object's
 * children are listed once and cycles through links end. For relation trees, a first pass flattens
 * the tree to index every loaded DesktopObject by parameter group Guid and Id. The second pass
 * uses that index to show the loaded object in place of a bare link key. For loaded links, an
 * optional ReferencesStorage switches between resolving link ids through reference caches and
 * reading objects already loaded into the links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links.Containers.Variable;
using SelroLia.DOCs.Model.References.SavedQueries;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.DeepFilters;
using SelroLia.DOCs.Model.Search.ObjectsFilters;
using SelroLia.DOCs.Model.Search.TrusteesFilters;
using SelroLia.DOCs.Model.References.Links.Containers;
using SelroLia.DOCs.Model.Security;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Links.Extensions
{
    public static class RelationExtensions
    {
        #region RelationTree

        /// <summary>
        /// Выводит загруженные объекты дерева отношений, а так же значения параметров типа объект
        /// </summary>
        public static string GetRelationObjectsVisualization(this RelationTree relationTree, params Guid[] objectParameters)
        {
            // A set gives constant-time Guid lookups in the child getter; an empty params array
            // gives an empty set, and then no parameter values or links under objects are
            // expanded.
            var pars = objectParameters.ToHashSet();

            // First pass: the tree is walked with an empty object index, so link keys are not
            // resolved yet. DesktopObjects are deduplicated by Guid and other nodes by themselves,
            // then grouped by their reference's parameter group Guid and indexed by Id.
            var allObjects = relationTree
                .FlattenManyUnique<object, object>(x => RelationObjectsNextLevelGetter(x, pars, new()) , x => x is DesktopObject d ? (object)d.Guid : x) // загружаем все объекты
                .OfType<DesktopObject>()
                .GroupBy(x => x.Reference.ParameterGroup.Guid)
                .ToDictionary(x => x.Key, x => x.ToDictionary(y => y.Id));

            // Shared across the whole second pass, so an object keeps its children only at its
            // first appearance and becomes a leaf wherever it appears again.
            HashSet<Guid> expandedObjects = new();
            return
                TreeToTextConversionHelper<object>.TreeToText(relationTree,
                x =>
                {
                    // HashSet.Add returns false for a Guid already present, which marks a repeated
                    // object.
                    if (x is DesktopObject d && !expandedObjects.Add(d.Guid))
                        return Array.Empty<object>();
                    return RelationObjectsNextLevelGetter(x, pars, allObjects);
                },
                GetRelationObjectsNameGetter,
                true);
        }

        /// <summary>
        /// Выводит загруженные объекты дерева отношений, а так же значения параметров типа объект
        /// </summary>
        public static string GetRelationObjectsVisualization(this IEnumerable<RelationTree.Relation> relations, params Guid[] objectParameters)
        {
            // Same role as in the single-tree overload: an empty argument list disables expansion
            // of parameters and links.
            var pars = objectParameters.ToHashSet();

            // Each relation is flattened on its own, so one object can come from several
            // relations. Grouping by Id and taking First keeps a single object per Id within each
            // parameter group.
            var allObjects = relations.OfType<object>().SelectMany(r => r.FlattenManyUnique(x => RelationObjectsNextLevelGetter(x, pars, new()), x => x is DesktopObject d ? (object)d.Guid : x)) // загружаем все объекты
                .OfType<DesktopObject>()
                .GroupBy(x => x.Reference.ParameterGroup.Guid)
                .ToDictionary(x => x.Key, x => x.GroupBy(y => y.Id).ToDictionary(g => g.Key, g => g.First()));

            // Shared by all relations, so an object expanded under one relation is a leaf under
            // the next.
            HashSet<Guid> expandedObjects = new();
            return
                TreeToTextConversionHelper<object>.TreeToText(relations,
                x =>
                {
                    if (x is DesktopObject d && !expandedObjects.Add(d.Guid))
                        return Array.Empty<object>();
                    return RelationObjectsNextLevelGetter(x, pars, allObjects);
                },
                GetRelationObjectsNameGetter,
                true);
        }

        /// <summary>
        /// Labels one node per line by its runtime type; null prints as the text null and any
        /// unmatched type falls back to ToString.
        /// </summary>
        private static string GetRelationObjectsNameGetter(object obj)
        {
            if (obj == null)
                return "null";
            if (obj is RelationTree)
                return "root";
            // A relation without a master group is labelled AnyReference.
            if (obj is RelationTree.Relation relation)
                return $"Relation {relation.LoadSettings.Relation} - {relation.LoadSettings.MasterGroup?.Name ?? "AnyReference"}";
            if (obj is DesktopObject t)
                return $"{t.Id} {t} from {t.Reference.Name}";
            if (obj is Parameter parameter)
                return $"{parameter.ParameterInfo.Name} = {parameter}";
            if (obj is OneToOneLink oneLinkContainer)
                return $"ToOne {oneLinkContainer}";
            if (obj is OneToManyRelation toManyContainer)
                return $"ToMany {toManyContainer}";
            if (obj is AnyReferenceLink anyReferenceLink)
                return $"AnyReferenceLink {anyReferenceLink}";
            if (obj is VersionKey key)
                return $"ID = {key.Id} Version = {key.Version}";
            return obj.ToString();
        }

        /// <summary>
        /// Returns the children of one node. knowedObjects maps slave group Guid, then object Id,
        /// to a loaded object and is used only to swap link keys for objects. In the first pass it
        /// is empty, so keys stay as keys.
        /// </summary>
        private static List<object> RelationObjectsNextLevelGetter(object x, HashSet<Guid> pars, Dictionary<Guid, Dictionary<int, DesktopObject>> knowedObjects)
        {
            List<object> list = new();
            if (x is RelationTree tree)
            {
                // The root's children are its relations followed by its root objects.
                list.AddRange(tree.Relations);
                list.AddRange(tree.GetRoots());
            }
            else if (x is RelationTree.Relation relation)
            {
                // Slave relations come first, then raw objects and hierarchy links. The raw
                // getters can return null, and the null checks keep such a relation with only its
                // slave relations.
                list.AddRange(relation.SlaveRelations);
                var objs = relation.GetObjectsRaw();
                if (objs != null)
                    list.AddRange(objs);
                var links = relation.GetHierarchyLinksRaw();
                if (links != null)
                    list.AddRange(links);
            }
            else if (x is ReferenceObject referenceObject)
            {
                if (pars.Count > 0)
                {
                    // The object's class parameters are used when it has a class, otherwise its
                    // parameter group's; a requested Guid matching no one-to-one parameter is
                    // skipped.
                    var pInfos = referenceObject.Class?.OneToOneParameters ?? referenceObject.Reference.ParameterGroup.OneToOneParameters;
                    foreach (var guid in pars)
                    {
                        var info = pInfos.Find(guid);
                        if (info != null)
                            list.Add(referenceObject.ParameterValues[info]);
                    }

                    // Link collections are read only when their loaded flag is set, and only links
                    // whose group Guid was requested are added.
                    if (referenceObject.Links.IsOneToManyLoaded)
                        list.AddRange(referenceObject.Links.ToMany.Where(y => pars.Contains(y.LinkGroup.Guid)));
                    if (referenceObject.Links.IsOneToOneLoaded)
                        list.AddRange(referenceObject.Links.ToOne.Where(y => pars.Contains(y.LinkGroup.Guid)));
                }
            }
            else if (x is ComplexHierarchyLink complexHierarchyLink)
            {
                if (pars.Count > 0)
                {
                    // For hierarchy links, parameters come from the hierarchy group of the
                    // reference's parameter group.
                    var pInfos = complexHierarchyLink.Reference.ParameterGroup.HierarchyGroup.OneToOneParameters;
                    foreach (var guid in pars)
                    {
                        var info = pInfos.Find(guid);
                        if (info != null)
                            list.Add(complexHierarchyLink.ParameterValues[info]);
                    }

                    if (complexHierarchyLink.Links.IsOneToManyLoaded)
                        list.AddRange(complexHierarchyLink.Links.ToMany.Where(y => pars.Contains(y.LinkGroup.Guid)));
                    if (complexHierarchyLink.Links.IsOneToOneLoaded)
                        list.AddRange(complexHierarchyLink.Links.ToOne.Where(y => pars.Contains(y.LinkGroup.Guid)));
                }
            }
            else if (x is OneToOneLink oneToOne)
            {
                // A loaded, non-null linked object is shown directly. If only ids are loaded, the
                // key is looked up in the index. Example: slave group G and key Id 5 show
                // allObjects[G][5] when present, otherwise the key itself as a leaf.
                if (oneToOne.IsLoaded && oneToOne.LinkedObject != null)
                {
                    list.Add(oneToOne.LinkedObject);
                }
                else if (oneToOne.IsLinkedObjectIdsLoaded)
                {
                    var slaveGroupGuid = oneToOne.LinkGroup.SlaveGroup.Guid;
                    if (knowedObjects.TryGetValue(slaveGroupGuid, out var d) && d.TryGetValue(oneToOne.SourceObjectKey.Id, out var link))
                        list.Add(link);
                    else
                        list.Add(oneToOne.SourceObjectKey);
                }
            }
            else if (x is OneToManyRelation oneToMany)
            {
                // A fully loaded relation shows all its objects. Otherwise only a OneToManyLink
                // exposes keys, and each key is resolved through the index the same way as a
                // one-to-one link.
                if (oneToMany.State == LoadState.Loaded)
                    list.AddRange(oneToMany.Objects);
                else if (oneToMany is OneToManyLink oneToManyLink && oneToManyLink.IsLinkedObjectIdsLoaded)
                {
                    var slaveGroupGuid = oneToMany.LinkGroup.SlaveGroup.Guid;
                    foreach (var link in oneToManyLink.SourceObjectKeys)
                    {
                        if (knowedObjects.TryGetValue(slaveGroupGuid, out var d) && d.TryGetValue(link.Id, out var l))
                            list.Add(l);
                        else
                            list.Add(link);
                    }
                }
            }
            else if (x is AnyReferenceLink anyReferenceLink)
            {
                // An initialized and loaded link shows its objects. With only ids loaded, all keys
                // collapse into one text leaf of the form Reference:key - id/id, with references
                // joined by " | ".
                if (anyReferenceLink.IsLinkedReferenceInitialized && anyReferenceLink.State == LoadState.Loaded)
                {
                    list.AddRange(anyReferenceLink);
                }
                else if (anyReferenceLink.IsLinkedObjectIdsLoaded)
                {
                    list.Add(string.Join(" | ", anyReferenceLink.SourceObjectKeys.Select(k => $"Reference:{k.Key} - {string.Join("/", k.Value.Select(vk=>vk.Id))}")));
                }
            }

            // A node type not matched above gets an empty list and renders as a leaf.
            return list;
        }
        #endregion

        #region Relations

        /// <summary>
        /// Приводит настройку построения одноуровнего дерева объекта к построению его с родителями
        /// </summary>
        public static void AddParentsRecursiveLoad(this RelationLoadSettings loadSettings)
        {
            // Merges parents into the current direction: NotLoad becomes Parents and Children
            // becomes ChildrenParents. Every other value, including one-level values and values
            // that already load parents, is left unchanged.
            switch (loadSettings.RecursiveLoadHierarchy)
            {
                case RelationLoadSettings.RecursiveLoadDirection.NotLoad:
                    loadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.Parents; break;
                case RelationLoadSettings.RecursiveLoadDirection.Children:
                    loadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.ChildrenParents; break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Приводит настройку построения одноуровнего дерева объекта к построению его с детьми
        /// </summary>
        public static void AddChildrenRecursiveLoad(this RelationLoadSettings loadSettings)
        {
            // Mirror of the parents case: NotLoad becomes Children and Parents becomes
            // ChildrenParents; all other values stay as they are.
            switch (loadSettings.RecursiveLoadHierarchy)
            {
                case RelationLoadSettings.RecursiveLoadDirection.NotLoad:
                    loadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.Children; break;
                case RelationLoadSettings.RecursiveLoadDirection.Parents:
                    loadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.ChildrenParents; break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Приводит настройку построения дерева объекта без родителей к построению его с родителями
        /// </summary>
        public static void AddParentOneLevelLoad(this RelationLoadSettings loadSettings)
        {
            // A swap rather than a merge: only ChildrenOneLevel is replaced by ParentsOneLevel,
            // and NotLoad or any recursive value is left unchanged.
            switch (loadSettings.RecursiveLoadHierarchy)
            {
                case RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel:
                    loadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel; break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Приводит настройку построения дерева объекта без детей к построению его с детьми
        /// </summary>
        public static void AddChildrenOneLevelLoad(this RelationLoadSettings loadSettings)
        {
            // Only ParentsOneLevel is replaced by ChildrenOneLevel; every other value stays.
            switch (loadSettings.RecursiveLoadHierarchy)
            {
                case RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel:
                    loadSettings.RecursiveLoadHierarchy = RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel; break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Добавляет выбранный вариант рекурсивной загрузки дерева
        /// </summary>
        public static void AddRecursiveLoad(this RelationLoadSettings loadSettings, RelationLoadSettings.RecursiveLoadDirection loadDirection)
        {
            // Children and Parents are merged through the helpers, while any other direction
            // overwrites the setting. Example: current Parents plus Children gives
            // ChildrenParents, but current ChildrenOneLevel plus Parents stays ChildrenOneLevel,
            // because the helper's default branch leaves it.
            switch (loadDirection)
            {
                case RelationLoadSettings.RecursiveLoadDirection.Children: AddChildrenRecursiveLoad(loadSettings); break;
                case RelationLoadSettings.RecursiveLoadDirection.Parents: AddParentsRecursiveLoad(loadSettings); break;
                default: loadSettings.RecursiveLoadHierarchy = loadDirection; break;
            }
        }

        /// <summary>
        /// Добавляет выбранный вариант нерекурсивной загрузки дерева
        /// </summary>
        public static void AddNonRecursiveLoad(this RelationLoadSettings loadSettings, RelationLoadSettings.RecursiveLoadDirection loadDirection)
        {
            // One-level directions go through the swap helpers and others overwrite. Example: with
            // NotLoad current, passing ChildrenOneLevel leaves NotLoad, because that helper only
            // swaps ParentsOneLevel.
            switch (loadDirection)
            {
                case RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel: AddChildrenOneLevelLoad(loadSettings); break;
                case RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel: AddParentOneLevelLoad(loadSettings); break;
                default: loadSettings.RecursiveLoadHierarchy = loadDirection; break;
            }
        }

        /// <summary>
        /// Выводит визуализацию загруженных объектов
        /// </summary>
        public static string GetVisualization(this LoadSettings loadSettings)
        {
            // Children are the nested Relations. Each label is the master group name or
            // AnyReference, followed for relation settings by the relation name, a static marker
            // when a static reference is set, and the filter's text.
            return
                TreeToTextConversionHelper<LoadSettings>.TreeToText(loadSettings,
                s => s.Relations,
                s =>
                {
                    string name = s.MasterGroup?.Name ?? "AnyReference";
                    if (s is RelationLoadSettings r)
                    {
                        name += " -> " + r.Relation.Name;
                        if (r.StaticReference != null)
                            name += " [static]";
                        if (r.Filter != null)
                            name += " " + r.Filter.ToString();
                    }

                    return name;
                },
                true,
                true);
        }
        #endregion

        #region ReferenceObject
        #region LINQ like GetObjects
        /// <summary>
        /// Асинхронно возвращает коллекцию связаных объектов
        /// </summary>
        public static async ValueTask<IEnumerable<ReferenceObject>> GetAllObjectsAsync(this ReferenceObject mainReferenceObject, ParameterGroup linkGroup)
        {
            // Single-valued link types are wrapped as an empty array or a one-item collection, so
            // callers always get a sequence; other types delegate to GetObjectsAsync.
            // ConfigureAwait(false) avoids resuming on a captured context.
            if (linkGroup.LinkType == LinkType.OneToOne || linkGroup.LinkType == LinkType.ManyToOne)
            {
                var o = await mainReferenceObject.GetObjectAsync(linkGroup).ConfigureAwait(false);
                return o == null ? Array.Empty<ReferenceObject>() : new SingleItemCollection<ReferenceObject>(o);
            }
            else
            {
                return await mainReferenceObject.GetObjectsAsync(linkGroup).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Возвращает коллекцию связаных объектов
        /// </summary>
        public static IEnumerable<ReferenceObject> GetAllObjects(this ReferenceObject mainReferenceObject, ParameterGroup linkGroup)
        {
            // Synchronous twin of GetAllObjectsAsync with the same single-versus-many split.
            if (linkGroup.LinkType == LinkType.OneToOne || linkGroup.LinkType == LinkType.ManyToOne)
            {
                var o = mainReferenceObject.GetObject(linkGroup);
                return o == null ? Array.Empty<ReferenceObject>() : new SingleItemCollection<ReferenceObject>(o);
            }
            else
            {
                return mainReferenceObject.GetObjects(linkGroup);
            }
        }
        #endregion

        /// <summary>
        /// Выводит загруженные связи объектов
        /// </summary>
        public static string GetLoadedObjectLinksVisualization(this ReferenceObject referenceObject, ReferencesStorage storage = null)
        {
            // One visited set for the whole rendering, keyed by ExpandedLink, so an object reached
            // again through the same master and link group is not listed twice.
            HashSet<ExpandedLink> expandedObjects = new();
            return TreeToTextConversionHelper<object>.TreeToText(referenceObject,
                (obj) => LoadedObjectLinksNextLevelGetter(obj, storage, expandedObjects),
                LoadedObjectLinksNameGetter,
                true);
        }

        /// <summary>
        /// Выводит загруженные связи объектов
        /// </summary>
        public static string GetLoadedObjectLinksVisualization(this IEnumerable<ReferenceObject> referenceObjects, ReferencesStorage storage = null)
        {
            // The set is shared by all given objects, so a linked object shown under one is
            // omitted under the others.
            HashSet<ExpandedLink> expandedObjects = new();
            return TreeToTextConversionHelper<object>.TreeToText(referenceObjects,
                (obj) => LoadedObjectLinksNextLevelGetter(obj, storage, expandedObjects),
                LoadedObjectLinksNameGetter,
                true);
        }

        /// <summary>
        /// Identity of a visited linked object: the Guids of the link's master and link group plus
        /// the object's own Guid, with Guid.Empty when the reference has no LinkInfo. Default
        /// struct equality compares all three fields by value, which the HashSet relies on.
        /// </summary>
        readonly struct ExpandedLink
        {
            public readonly Guid MasterObject;
            public readonly Guid Link;
            public readonly Guid LinkObject;
            public ExpandedLink(ReferenceObject linkObject)
            {
                MasterObject = linkObject.Reference.LinkInfo?.Master.Guid ?? Guid.Empty;
                Link = linkObject.Reference.LinkInfo?.LinkGroup.Guid ?? Guid.Empty;
                LinkObject = linkObject.Guid;
            }
        }

        /// <summary>
        /// Text leaf shown for a link that has no linked objects, named by its link group.
        /// </summary>
        private static IEnumerable<object> EmptyLink(LinkInfo link) => new SingleItemCollection<object>($"[{link.LinkGroup}] Empty");
        private static List<object> LoadedObjectLinksNextLevelGetter(object obj, ReferencesStorage storage, HashSet<ExpandedLink> expandedObjects)
        {
            IEnumerable<object> linkedObjects;
            // An object contributes its links, plus its loaded hierarchy links when its hierarchy
            // is complex and parents are loaded. A hierarchy link contributes its own links, and
            // any other node is a leaf.
            if (obj is ReferenceObject refObject)
            {
                linkedObjects = GetLinkedObjects(refObject.Links, storage);
                if (refObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex && refObject.IsParentsLoaded)
                    linkedObjects = linkedObjects.Union(refObject.Parents.GetLoadedHierarchyLinks());
            }
            else if (obj is ComplexHierarchyLink hierarchyLink)
                linkedObjects = GetLinkedObjects(hierarchyLink.Links, storage);
            else
                return new List<object>();
            List<object> list = new List<object>();
            foreach (var link in linkedObjects)
            {
                // Only ReferenceObjects are checked against the visited set; text leaves and
                // hierarchy links always pass through.
                if (link is ReferenceObject refObj)
                {
                    if (expandedObjects.Add(new ExpandedLink(refObj)))
                        list.Add(refObj);
                }
                else
                    list.Add(link);
            }
            return list;
        }
        /// <summary>
        /// Union joins the one-to-one, one-to-many and any-reference results and drops items equal
        /// under default equality.
        /// </summary>
        private static IEnumerable<object> GetLinkedObjects(ReferenceObjectLinks links, ReferencesStorage storage)
            => GetLinkedObjects(links.ToOne, storage)
                .Union(GetLinkedObjects(links.ToMany, storage))
                .Union(GetLinkedObjects(links.AnyReference, storage));

        private static IEnumerable<object> GetLinkedObjects(OneToOneLinkManager manager, ReferencesStorage storage)
        {
            return manager.SelectMany(l =>
            {
                // With storage, linked ids are resolved from the slave reference's cache; without
                // it, the link's objects are used only when fully loaded. With storage but no
                // loaded ids, the link contributes nothing.
                if (l.IsEmptyLinkedObjects) return EmptyLink(l);
                if (storage != null)
                {
                    if (l.IsLinkedObjectIdsLoaded)
                    {
                        var id = l.GetLinkedObjectId();
                        var reference = storage.Get(l.LinkGroup.SlaveGroupId, true);
                        // A null id or a cache miss also yields nothing for this link, so unloaded
                        // objects never appear.
                        if (id == null || !reference.Cache.TryGetObject(id.Value, out var o))
                            return Array.Empty<object>();
                        return new SingleItemCollection<object>(o);
                    }
                }
                else
                {
                    if (l.State == LoadState.Loaded)
                        return l.LinkReference.Objects;
                }

                return Enumerable.Empty<ReferenceObject>();
            });
        }
        private static IEnumerable<object> GetLinkedObjects(OneToManyRelationManager manager, ReferencesStorage storage)
        {
            return manager.SelectMany(l =>
            {
                if (l.IsEmptyLinkedObjects) return EmptyLink(l);
                // Only a OneToManyLink takes the storage path; any other one-to-many relation
                // falls to the else branch and is read from its loaded objects even when storage
                // is given.
                if (storage != null && l is OneToManyLink link)
                {
                    if (link.IsLinkedObjectIdsLoaded)
                    {
                        var objectsId = link.GetLinkedObjectsKeys();
                        // Capacity is the key count when the keys are an ICollection, otherwise
                        // the count of loaded objects; it only sizes the list.
                        var list = new List<ReferenceObject>(objectsId is ICollection col ? col.Count : link.Objects.CountLoaded);
                        var reference = storage.Get(l.LinkGroup.SlaveGroupId, true);
                        foreach (var id in objectsId)
                        {
                            // Keys missing from the cache are skipped, so the result can be
                            // shorter than the key list.
                            if (reference.Cache.TryGetObject(id.Id, out var o))
                                list.Add(o);
                        }

                        return list;
                    }
                }
                else
                {
                    if (l.State == LoadState.Loaded)
                        return l.Objects;
                }

                return Enumerable.Empty<ReferenceObject>();
            });
        }
        private static IEnumerable<object> GetLinkedObjects(AnyReferenceLinkManager manager, ReferencesStorage storage)
        {
            return manager.SelectMany(l =>
            {
                if (l.IsEmptyLinkedObjects) return EmptyLink(l);
                if (storage != null)
                {
                    if (l.IsLinkedObjectIdsLoaded)
                    {
                        var objectsIdDict = l.GetLinkedObjectsId();
                        // Ids are grouped by reference key, so capacity is the total id count, and
                        // each group is resolved in that reference's cache.
                        var list = new List<ReferenceObject>(objectsIdDict.Sum(r => r.Value.Count));
                        foreach (var pair in objectsIdDict)
                        {
                            var reference2 = storage.Get(pair.Key, true);
                            foreach (var id in pair.Value)
                            {
                                if (reference2.Cache.TryGetObject(id, out var o))
                                    list.Add(o);
                            }
                        }

                        return list;
                    }
                }
                else
                {
                    // Without storage, linked objects are read only from a loaded link.
                    if (l.State == LoadState.Loaded)
                        return l.GetLinkedObjects<ReferenceObject>();
                }

                return Enumerable.Empty<ReferenceObject>();
            });
        }
        /// <summary>
        /// Objects are labelled with their reference; other nodes, such as empty-link text or
        /// hierarchy links, use ToString.
        /// </summary>
        private static string LoadedObjectLinksNameGetter(object obj)
        {
            if (obj is ReferenceObject refObj)
                return $"{refObj} [{refObj.Reference}]";
            return obj.ToString();
        }
        #endregion
    }
}

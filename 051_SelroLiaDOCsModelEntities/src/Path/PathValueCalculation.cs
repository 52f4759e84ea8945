/*
 * Evaluates a reference path against a starting entity and, optionally, the hierarchy link it was
 * reached through, producing an ObjectValue. Get inspects the path item at the given index and
 * dispatches to a matching GetCore overload. That overload moves to the related entities:
 * parameter value, links, parents, children, master, root, remarks, applicability, or start and
 * end products. It then calls Get again for the next index, or wraps the entities as leaf values
 * once the path ends. Multi-entity steps build list collections and flatten nested collections
 * into them. A missing entity or link yields ObjectValue.Null.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path
{
    internal static class PathValueCalculation
    {
        #region Get(Core)

        public static ObjectValue Get(PathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            if (item is ParameterPathItem parameterPath)
                return GetCore(parameterPath, entity, hierarchyEntity);

            if (item is LinkPathItem linkPath)
                return GetCore(linkPath, index, settings, entity, hierarchyEntity);

            // Linked-object items have no value of their own at this point, so the evaluation
            // stops here with Null instead of continuing along the path.
            if (item is LinkedObjectPathItem or
                AnyLinkedObjectItem)
                return ObjectValue.Null;

            if (item is AllParentObjectsPathItem allParentsPath)
                return GetCore(allParentsPath, index, settings, entity);

            if (item is AllChildObjectsPathItem allChildrenPath)
                return GetCore(allChildrenPath, index, settings, entity);

            if (item is ChildHierarchyLinksPathItem childHierarchyPath)
                return GetCore(childHierarchyPath, index, settings, entity, hierarchyEntity);

            if (item is ChildObjectsPathItem childrenPath)
                return GetCore(childrenPath, index, settings, entity, hierarchyEntity);

            if (item is MasterObjectPathItem masterPath)
                return GetCore(masterPath, index, settings, entity, hierarchyEntity);

            if (item is ParentHierarchyLinksPathItem parentHierarchyPath)
                return GetCore(parentHierarchyPath, index, settings, entity, hierarchyEntity);

            if (item is ParentObjectPathItem parentPath)
                return GetCore(parentPath, index, settings, entity, hierarchyEntity);

            if (item is RootObjectPathItem rootPath)
                return GetCore(rootPath, index, settings, entity);

            if (item is ObjectRemarksPathItem remarkPath)
                return GetCore(remarkPath, index, settings, entity);

            if (item is ApplicabilityPathItem applicabilityPath)
                return GetCore(applicabilityPath, index, settings, entity, hierarchyEntity);

            if (item is StartProductPathItem startProductPath)
                return GetCore(startProductPath, index, settings, entity);

            if (item is EndProductPathItem endProductPath)
                return GetCore(endProductPath, index, settings, entity);

            if (item is FilePreviewImagePathItem or
                SignatureParameterItem or
                SignaturePathItem)
                throw new NotImplementedException();

            if (item is GroupPathItem groupPath)
                return GetCore(groupPath, index, settings, entity, hierarchyEntity);

            // Any item type not matched above is treated as a pass-through step that only forwards
            // evaluation to the next item.
            return GetBaseCore(item, index, settings, entity, hierarchyEntity);
        }

        #region Get (Core helpers)

        private static ObjectValue GetBaseCore(PathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            // Skips the current item and evaluates the next one with the same entity and link. For
            // a path [Group, Parameter] at index 0, this evaluates path[1] at index 1; at the last
            // index there is nothing left, so the result is Null.
            return item.Path.Count > index + 1
                ? Get(item.Path[index + 1], index + 1, settings, entity, hierarchyEntity)
                : ObjectValue.Null;
        }

        private static ObjectValue GetCore(ParameterPathItem item, Entity entity, HierarchyEntity hierarchyEntity)
        {
            var parameter = item.Parameter;

            // Parameters of a hierarchy-table group are stored on the hierarchy link, so they are
            // read from hierarchyEntity; all others are read from the entity itself.
            return parameter.Group.IsHierarchyTable
                ? GetCore(parameter, hierarchyEntity)
                : GetCore(parameter, entity);
        }

        private static ObjectValue GetCore(ObjectRemarksPathItem item, int index, PathCalculationSettings settings, Entity entity)
        {
            // Finds the remarks reference in the catalog of the connection that owns the path. Its
            // dependency table links a referenced object's Guid to a remark, and this code looks
            // up the field holding that Guid.
            var remarksGroup = item.Path.MasterGroup.Connection.ReferenceCatalog
                .Find(Model.References.Remarks.RemarksReference.ReferenceId)!.Description!;
            var remarksObjectParameter = remarksGroup.Parameters.Find(
                Model.References.Remarks.DependeciesOfRemarks.DependencyOfRemarkReferenceObject.FieldKeys
                    .ReferenceObjectGuid);
            
            // The filter is disposed only after the query results have been turned into remark
            // entities, because that work happens inside the using block.
            using (var filter = new Filter(remarksGroup))
            {
                // Selects the dependency rows that point at the current entity's Guid.
                filter.Terms.AddTerm(remarksObjectParameter, ComparisonOperator.Equal, entity.Guid);

                var entityLoadSettings = EntityLoadSettings.Create(remarksGroup, false);
                // Adds the link to the remark to the load settings, so each dependency row comes
                // back with its remark already loaded, and keeps that link group's id for the
                // lookup below.
                var remarksLinkGroupId = entityLoadSettings.AddLink(
                        Model.References.Remarks.DependeciesOfRemarks.DependencyOfRemarkReferenceObject.RelationKeys.LinkToRemark)
                    .LinkGroup.Id;

                var queryResult = EntitySet.Find(entityLoadSettings, filter);
                var remarkEntities = new List<Entity>();

                // Rows whose remark link is missing or null are dropped, so only real remarks
                // continue along the path.
                foreach (var entityInDependency in queryResult.GetEntitiesCore())
                    if (entityInDependency.TryGetLinkEntity(remarksLinkGroupId, out var remark) && remark != null)
                        remarkEntities.Add(remark);

                // If no remarks are found, the result is Null rather than an empty collection.
                return GetObjectValueCollectionWithNull(item.Path, index, settings, remarkEntities);
            }
        }

        private static ObjectValue GetCore(ApplicabilityPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            var applicability = PathCalculation.GetApplicability(entity, hierarchyEntity);

            return GetObjectValueCollectionWithNull(item.Path, index, settings, applicability);
        }

        private static ObjectValue GetCore(StartProductPathItem item, int index, PathCalculationSettings settings, Entity entity)
        {
            var startProduct = PathCalculation.GetStartProduct(entity);

            return GetObjectValue(item.Path, index, settings, startProduct);
        }

        private static ObjectValue GetCore(EndProductPathItem item, int index, PathCalculationSettings settings, Entity entity)
        {
            var endProduct = PathCalculation.GetEndProduct(entity);
            
            return GetObjectValue(item.Path, index, settings, endProduct);
        }

        /// <summary>
        /// Resolves the storage id of the parameter through EntityParameterManager. A null entity
        /// or an absent value gives Null, not an empty parameter value.
        /// </summary>
        private static ObjectValue GetCore(ParameterInfo parameter, BaseEntity entity)
        {
            return entity is not null &&
                   entity.TryGetParameter(EntityParameterManager.GetParameterId(parameter), out var value)
                ? new ParameterEntityValue(parameter, value)
                : ObjectValue.Null;
        }

        private static ObjectValue GetCore(GroupPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            var group = item.Group;
            // A one-to-many table group at index 0 is the starting group of the path and is just
            // passed through. Further along the path, it means "the rows of this table", which are
            // read as link entities of the current entity.
            if (group.IsTableOneToMany && index > 0)
            {
                if (!entity.TryGetLinkEntities(group.Id, out var entities))
                    return ObjectValue.Null;

                return GetObjectValueCollection(item.Path, index, settings, entities);
            }

            return GetBaseCore(item, index, settings, entity, hierarchyEntity);
        }

        private static ObjectValue GetCore(LinkPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            var group = item.Group;
            // When the link belongs to a hierarchy table, it hangs off the hierarchy link rather
            // than the entity. Both are handled through their common BaseEntity type.
            var baseEntity = (BaseEntity) (group.MasterGroup.IsHierarchyTable ? hierarchyEntity : entity);

            // A single link continues along the path with one entity. To-many links and
            // one-to-many tables continue with every linked entity and produce a collection.
            if (group.IsLinkToOne)
            {
                if (!baseEntity.TryGetLinkEntity(group.Id, out var linkedEntity) || linkedEntity is null)
                    return ObjectValue.Null;

                return GetObjectValue(item.Path, index, settings, linkedEntity);
            }

            if (group.IsLinkToMany || group.IsTableOneToMany)
            {
                if (!baseEntity.TryGetLinkEntities(group.Id, out var entities))
                    return ObjectValue.Null;

                return GetObjectValueCollection(item.Path, index, settings, entities);
            }

            return GetBaseCore(item, index, settings, entity, hierarchyEntity);
        }

        private static ObjectValue GetCore(AllParentObjectsPathItem item, int index, PathCalculationSettings settings, Entity entity)
        {
            var path = item.Path;

            // When the group's hierarchy type is Simple, ancestors are gathered through
            // Parents.Hierarchy links, together with each link. Otherwise they are gathered by
            // following the single Parent chain.
            var parentValues = item.Group.HierarchyType == ReferenceHierarchyType.Simple
                ? GetComplexParents(path, index, settings, entity)
                : GetSimpleParents(path, index, settings, entity);

            // Only the Parent-chain branch can return null, when there is no parent; that case
            // becomes Null, while the other branch can give an empty collection.
            return parentValues is not null
                ? new ListObjectValueCollection(parentValues)
                : ObjectValue.Null;
        }

        private static List<ObjectValue> GetSimpleParents(ReferencePath path, int index, PathCalculationSettings settings, Entity entity)
        {
            var parent = entity.Parent;
            if (parent is null)
                return null;

            // Capacity is the number of ancestors. For C → B → A, starting from C, it is 2.
            var capacity = 0;
            FillParentCapacity(entity, ref capacity);

            var result = new List<ObjectValue>(capacity);
            // AddParent adds the direct parent first and then climbs upward, so the list runs from
            // nearest to farthest: [B, A] for the example above.
            AddParent(path, index, settings, result, parent);

            return result;
        }

        private static List<ObjectValue> GetComplexParents(ReferencePath path, int index, PathCalculationSettings settings, Entity entity)
        {
            var capacity = 0;
            // Capacity counts links level by level. If the entity has 2 parent links and each of
            // those parents has 1 more, the capacity is 2 + 1 + 1 = 4.
            FillParentHierarchyCapacity(entity, ref capacity);

            var result = new List<ObjectValue>(capacity);

            foreach (var hierarchy in entity.Parents.Hierarchy)
                AddParent(path, index, settings, result, hierarchy.Parent, hierarchy);

            return result;
        }

        private static ListObjectValueCollection GetCore(AllChildObjectsPathItem item, int index, PathCalculationSettings settings, Entity entity)
        {
            var path = item.Path;

            // Mirrors the parent case: a Simple hierarchy walks Children.Hierarchy links, and
            // otherwise the plain Children tree is walked. An entity with no children gives an
            // empty collection, not Null.
            var childValues = item.Group.HierarchyType == ReferenceHierarchyType.Simple
                ? GetComplexChildren(path, index, settings, entity)
                : GetSimpleChildren(path, index, settings, entity);

            return new ListObjectValueCollection(childValues);
        }

        private static List<ObjectValue> GetSimpleChildren(ReferencePath path, int index, PathCalculationSettings settings, Entity entity)
        {
            var capacity = 0;
            FillChildCapacity(entity, ref capacity);

            var result = new List<ObjectValue>(capacity);

            foreach (var child in entity.Children)
                AddChild(path, index, settings, result, child);

            return result;
        }

        private static List<ObjectValue> GetComplexChildren(ReferencePath path, int index, PathCalculationSettings settings, Entity entity)
        {
            var capacity = 0;

            // With the Distinct setting, link ids are recorded so that a link reached along
            // several routes is expanded only once. Without it, the set is null and nothing is
            // tracked.
            HashSet<int> checkedHierarchy = settings?.Distinct == true
                ? new HashSet<int>()
                : null;

            FillChildHierarchyCapacity(entity, ref capacity, checkedHierarchy);

            // The capacity pass has already recorded every link it descended into. Without this
            // Clear, AddChild would find all those ids present and add nothing.
            checkedHierarchy?.Clear();

            var result = new List<ObjectValue>(capacity);

            foreach (var hierarchy in entity.Children.Hierarchy)
                AddChild(path, index, settings, result, hierarchy.Child, hierarchy, checkedHierarchy);

            return result;
        }

        private static ListObjectValueCollection GetCore(ChildHierarchyLinksPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            // When only a hierarchy link is current, its Child entity is used as the entity whose
            // child links are listed.
            if (entity is null)
                entity = hierarchyEntity.Child;

            var result = new List<ObjectValue>(entity.Children.Hierarchy.Count);

            foreach (var hierarchy in entity.Children.Hierarchy)
                AddObjectValues(item.Path, index, settings, result, null, hierarchy);

            return new ListObjectValueCollection(result);
        }

        private static ObjectValue GetCore(ChildObjectsPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            // The current position is itself a hierarchy link, so its child is simply the link's
            // Child. Evaluation continues with that child, or the child is returned together with
            // the link.
            if (entity is null && hierarchyEntity is not null)
            {
                return item.Path.Count > index + 1
                    ? Get(item.Path[index + 1], index + 1, settings, hierarchyEntity.Child, hierarchyEntity)
                    : new EntityValue(hierarchyEntity.Child, hierarchyEntity);
            }

            // With neither an entity nor a link, the result is an empty collection rather than
            // Null.
            if (entity is null)
                return new ListObjectValueCollection(new List<ObjectValue>());

            // Preallocates for the direct children only; nested collections from deeper path steps
            // may grow the list.
            var result = new List<ObjectValue>(entity.Children.Count);

            // In a Simple hierarchy, each child is paired with the link leading to it, so values
            // further along the path can use link data. Otherwise only the child entities are
            // passed.
            if (item.Group.HierarchyType == ReferenceHierarchyType.Simple)
            {
                foreach (var children in entity.Children.Hierarchy)
                    AddObjectValues(item.Path, index, settings, result, children.Child, children);
            }
            else
            {
                foreach (var children in entity.Children)
                    AddObjectValues(item.Path, index, settings, result, children);
            }

            return new ListObjectValueCollection(result);
        }

        private static ObjectValue GetCore(MasterObjectPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            // The master can be either a plain entity or a hierarchy link. For a link, evaluation
            // continues with its Child and keeps the link, so hierarchy-table parameters remain
            // readable.
            if (entity.Master is Entity masterEntityValue)
            {
                return item.Path.Count > index + 1
                    ? Get(item.Path[index + 1], index + 1, settings, masterEntityValue, null)
                    : new EntityValue(masterEntityValue, null);
            }

            if (entity.Master is HierarchyEntity masterHierarchyEntityValue)
            {
                return item.Path.Count > index + 1
                    ? Get(item.Path[index + 1], index + 1, settings, masterHierarchyEntityValue.Child, masterHierarchyEntityValue)
                    : new HierarchyEntityValue(masterHierarchyEntityValue);
            }

            return ObjectValue.Null;
        }

        private static ListObjectValueCollection GetCore(ParentHierarchyLinksPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            // When only a hierarchy link is current, the link's Child is taken as the entity whose
            // parent links are listed.
            if (entity is null)
                entity = hierarchyEntity.Child;

            var result = new List<ObjectValue>(entity.Parents.Hierarchy.Count);
           
            foreach (var hierarchy in entity.Parents.Hierarchy)
                AddObjectValues(item.Path, index, settings, result, null, hierarchy);

            return new ListObjectValueCollection(result);
        }

        private static ObjectValue GetCore(ParentObjectPathItem item, int index, PathCalculationSettings settings, Entity entity, HierarchyEntity hierarchyEntity)
        {
            // With a hierarchy link as the current position, the parent is the link's Parent, and
            // the link is kept alongside it.
            if (entity is null && hierarchyEntity is not null)
            {
                return item.Path.Count > index + 1
                    ? Get(item.Path[index + 1], index + 1, settings, hierarchyEntity.Parent, hierarchyEntity)
                    : new EntityValue(hierarchyEntity.Parent, hierarchyEntity);
            }

            // On the plain path, the hierarchy link is dropped, because the parent is not reached
            // through it.
            var parent = entity?.Parent;

            if (parent is null)
                return ObjectValue.Null;

            return item.Path.Count > index + 1
                ? Get(item.Path[index + 1], index + 1, settings, parent, null)
                : new EntityValue(parent, null);
        }

        private static ObjectValue GetCore(RootObjectPathItem item, int index, PathCalculationSettings settings, Entity entity)
        {
            var root = entity;

            // Climbs Parent until none is left. For C → B → A, the root is A. The entity must not
            // be null here.
            while (true)
            {
                var parent = root.Parent;
                if (parent is null)
                    break;

                root = parent;
            }

            var nextIndex = index + 1;

            return item.Path.Count > nextIndex
                ? Get(item.Path[nextIndex], nextIndex, settings, root, null)
                : new EntityValue(root, null);
        }

        #region GetSimpleParents/Children

        /// <summary>
        /// Counts every ancestor recursively, one per level; this count is used only to size the
        /// result list.
        /// </summary>
        private static void FillParentCapacity(Entity entity, ref int capacity)
        {
            var parent = entity.Parent;
            if (parent is null)
                return;

            ++capacity;

            FillParentCapacity(parent, ref capacity);
        }

        private static void FillParentHierarchyCapacity(Entity entity, ref int capacity)
        {
            var hierarchy = entity.Parents.Hierarchy;

            if (hierarchy.Count == 0)
                return;

            // Adds all links at this level, then recurses into each parent. A parent reached
            // through several links is therefore counted once for each of those links.
            capacity += hierarchy.Count;

            foreach (var rowLink in hierarchy)
                FillParentHierarchyCapacity(rowLink.Parent, ref capacity);
        }

        /// <summary>
        /// Adds the given parent, then recurses to its own parent, so the whole ancestor chain is
        /// appended in upward order.
        /// </summary>
        private static void AddParent(ReferencePath path, int index, PathCalculationSettings settings, List<ObjectValue> result, Entity parentEntity)
        {
            AddObjectValues(path, index, settings, result, parentEntity);

            if (parentEntity.Parent is not null)
                AddParent(path, index, settings, result, parentEntity.Parent);
        }

        /// <summary>
        /// Appends the parent paired with the link that led to it, then repeats this for each of
        /// that parent's parent links. Every route upward is listed.
        /// </summary>
        private static void AddParent(ReferencePath path, int index, PathCalculationSettings settings, List<ObjectValue> result, Entity parentEntity, HierarchyEntity hierarchyEntity)
        {
            AddObjectValues(path, index, settings, result, parentEntity, hierarchyEntity);

            foreach (var hierarchy in parentEntity.Parents.Hierarchy)
                AddParent(path, index, settings, result, hierarchy.Parent, hierarchy);
        }

        /// <summary>
        /// Counts descendants in the whole subtree. If the entity has 2 children and one of them
        /// has 3, the capacity is 2 + 3 = 5.
        /// </summary>
        private static void FillChildCapacity(Entity entity, ref int capacity)
        {
            var children = entity.Children;

            if (children.Count == 0)
                return;

            capacity += children.Count;

            foreach (var child in children)
                FillChildCapacity(child, ref capacity);
        }

        private static void FillChildHierarchyCapacity(Entity entity, ref int capacity, HashSet<int> checkedHierarchy)
        {
            var hierarchy = entity.Children.Hierarchy;

            if (hierarchy.Count == 0)
                return;

            // All links at this level are counted. With Distinct, only links not seen before are
            // descended into, so the total is an estimate used for preallocation.
            capacity += hierarchy.Count;

            foreach (var rowLink in hierarchy)
            {
                if (checkedHierarchy is null || checkedHierarchy.Add(rowLink.Id))
                    FillChildHierarchyCapacity(rowLink.Child, ref capacity, checkedHierarchy);
            }
        }

        /// <summary>
        /// Appends the entity depth-first, before its children, so each subtree follows its root in
        /// the list.
        /// </summary>
        private static void AddChild(ReferencePath path, int index, PathCalculationSettings settings, List<ObjectValue> result, Entity parentEntity)
        {
            AddObjectValues(path, index, settings, result, parentEntity);

            foreach (var child in parentEntity.Children)
                AddChild(path, index, settings, result, child);
        }

        private static void AddChild(ReferencePath path, int index, PathCalculationSettings settings, List<ObjectValue> result, Entity parentEntity, HierarchyEntity hierarchyEntity, HashSet<int> checkedHierarchy)
        {
            // Add returns false for a link id already recorded, so that link and its whole subtree
            // are skipped. When the set is null, every link is taken.
            if (checkedHierarchy?.Add(hierarchyEntity.Id) == false)
                return;

            AddObjectValues(path, index, settings, result, parentEntity, hierarchyEntity);

            foreach (var hierarchy in parentEntity.Children.Hierarchy)
                AddChild(path, index, settings, result, hierarchy.Child, hierarchy, checkedHierarchy);
        }

        #endregion

        #region GetObjectValue

        /// <summary>
        /// The next step starts from the linked entity with no hierarchy link, because the link
        /// context does not carry over to a different entity.
        /// </summary>
        private static ObjectValue GetObjectValue(ReferencePath path, int index, PathCalculationSettings settings, Entity linkedEntity)
        {
            if (linkedEntity is null)
                return ObjectValue.Null;

            return path.Count > index + 1
                ? Get(path[index + 1], index + 1, settings, linkedEntity, null)
                : new EntityValue(linkedEntity, null);
        }

        private static ObjectValue GetObjectValueCollectionWithNull(ReferencePath path, int index, PathCalculationSettings settings, IReadOnlyList<Entity> entities)
        {
            // Same as GetObjectValueCollection, except that a null or empty entity list gives Null
            // instead of an empty collection.
            return entities.IsNullOrEmptyReadOnlyCollection()
                ? ObjectValue.Null
                : GetObjectValueCollection(path, index, settings, entities);
        }

        private static ListObjectValueCollection GetObjectValueCollection(ReferencePath path, int index, PathCalculationSettings settings, IReadOnlyList<Entity> entities)
        {
            var result = new List<ObjectValue>(entities.Count);

            foreach (var linkedEntity in entities)
                AddObjectValues(path, index, settings, result, linkedEntity);

            return new ListObjectValueCollection(result);
        }

        private static void AddObjectValues(ReferencePath path, int index, PathCalculationSettings settings, List<ObjectValue> result, Entity entity, HierarchyEntity hierarchyEntity = null)
        {
            // Unless this is the last item, each entity is evaluated along the rest of the path. A
            // collection result is flattened into this list instead of being nested.
            if (path.Count > index + 1)
            {
                var objectValue = Get(path[index + 1], index + 1, settings, entity, hierarchyEntity);
                if (objectValue.IsCollection)
                    result.AddRange((IEnumerable<ObjectValue>) objectValue);
                else
                    result.Add(objectValue);
            }
            else if (entity != null)
            {
                result.Add(new EntityValue(entity, hierarchyEntity));
            }
            else if (hierarchyEntity != null)
            {
                result.Add(new HierarchyEntityValue(hierarchyEntity));
            }
        }

        #endregion

        #endregion
        #endregion
    }
}

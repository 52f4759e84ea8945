/*
 * Builds the tree of ResourceObject nodes for the resources used by a project element. At the root
 * it separates "group used" objects and their non-expendable children from the plain used
 * resources, and assigns each group-used object a class taken from its children's classes. With
 * GroupByClass it makes one node per selected class holding both kinds; otherwise it fills
 * resource groups first and then adds the group-used objects per class. GetChildren picks how to
 * expand a node from the type of its reference object. The create, edit and delete checks also
 * treat class nodes specially.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.References.Documents;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// GroupByClass and ResourceClasses must be set before GetRootObjects runs; ResourceClasses is
    /// enumerated without a null check.
    /// </summary>
    public class UsedResourcesListProvider : ResourceObjectProviderBase, IResourceObjectsProvider
    {
        public bool GroupByClass { get; set; }
        public List<ClassObject> ResourceClasses { get; set; }
        
        public List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectElement projectElement, System.Threading.CancellationToken cancellationToken)
        {
            var result = new List<ResourceObject>();
            if (projectElement == null)
            {
                return new List<ResourceObject>();
            }

            var resourcesUsed = resourcesManager.GetRUbyProject(projectElement);
            var resourcesUsedWithChildren = GetGroupsUsedWithChildren(resourcesUsed);
            var groupsUsedAndChildrenByResourceClass = GetGroupsUsedAndChildrenByResourceClass(resourcesUsedWithChildren);

            // Holds every used resource not in resourcesUsedWithChildren; Except also drops
            // duplicates.
            var groupsUsed = resourcesUsed.Except(resourcesUsedWithChildren);
            if (GroupByClass)
            {
                // Создание объектов с группировкой по классу
                foreach (var resourceClass in ResourceClasses)
                {
                    // On cancellation the nodes built so far are returned, not an empty list.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return result;
                    }

                    // Group-used objects whose children resolve to this class come after the plain
                    // resources of that class; a class with neither gets no node.
                    var groupUsedNoList = groupsUsedAndChildrenByResourceClass.GetDictValueOrDefault(resourceClass, new List<ResourcesUsedReferenceObject>());
                    var resourcesUsedList = groupsUsed
                        .Where(ru => ru.Resource.Class == resourceClass)
                        .Concat(groupUsedNoList)
                        .ToList();

                    if (resourcesUsedList.Count != 0)
                    {
                        var resourceObject = CreateClassResourceObject(resourcesManager, resourcesUsedList, projectElement, resourceClass);
                        result.Add(resourceObject);
                    }
                }
            }
            else
            {
                // Создание объектов без группировки по классу
                var resourcesUsedOrGroup = groupsUsed.ToList();
                // Only groups whose class is among ResourceClasses become nodes.
                var groups = GetGroups(resourcesManager, resourcesUsedOrGroup)
                    .Where(g => ResourceClasses.Contains(g.Class))
                    .ToHashSet();

                FillGroups(result, resourcesManager, groups, projectElement, parent: null, resourcesUsedOrGroup, RuNotLoadingFromCache, cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    return result;
                }

                // Проставление группировки
                foreach (var resourceClass in ResourceClasses)
                {
                    // Group-used objects mapped to a class outside ResourceClasses are not shown
                    // in this mode.
                    if (groupsUsedAndChildrenByResourceClass.TryGetValue(resourceClass, out var groupsUsedAndChildren))
                    {
                        GroupUsedResourceHelper.FillGroupsUsed(result, resourcesManager, groupsUsedAndChildren, projectElement, null);
                    }
                }
            }

            // Создание групп без внутреннего содержимого
            if (ResourceClasses.Any(c => c.Guid == ProjectResourcesTypes.Keys.NonExpendableResourcesReference))
            {
                // Group-used objects with no children get no class from
                // GetGroupsUsedAndChildrenByResourceClass, so they are added here, and only when
                // the non-expendable root class is selected.
                var emptyGroupsUsed = GetEmptyGroupsUsed(resourcesUsed).OfType<ResourcesUsedReferenceObject>().ToList();
                GroupUsedResourceHelper.FillGroupsUsed(result, resourcesManager, emptyGroupsUsed, projectElement, null);
            }

            return result;
        }

        public static ResourceObject CreateClassResourceObject(ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed, ProjectElement projectElement, ClassObject resourceClass)
        {
            // Tag holds the ClassObject; IsClassObject and GetReferenceObjectCore use it to
            // recognise class nodes.
            var resourceObject = new ResourceObject(resourcesManager, resourcesUsed, projectElement, null)
            {
                Name = resourceClass.Name,
                Tag = resourceClass,
                IconKey = resourceClass.Guid.ToString(),
                Icon = resourceClass?.Icon,
                HasChildren = resourcesUsed.Count > 0
            };

            return resourceObject;
        }

        public List<ResourceObject> GetChildren(ResourceObject parent, System.Threading.CancellationToken cancellationToken)
        {
            var result = new List<ResourceObject>();
            var resourcesManager = parent.ResourcesManager;
            var projectObject = parent.Project;
            var resourcesUsed = parent.ResourcesUsed.ToList();
            // For class nodes under GroupByClass this is null, so they reach the last branch,
            // which lays out the class's own resource list.
            var referenceObject = GetReferenceObjectCore(parent);
            
            // Создание объектов для деталей 
            if (referenceObject is GroupUsedResourcesUsedReferenceObject)
            {
                // A group-used node expands into its details.
                GroupUsedResourceHelper.FillGroupUsedChildren(result, resourcesManager, resourcesUsed, projectObject, parent, cancellationToken);
            }
            // Создание объекта для группы деталей
            else if (referenceObject is ProjectResourcesReferenceObject groupObject)
            {
                // A group node expands into its contents.
                FillGroupChildren(result, resourcesManager, projectObject, groupObject, resourcesUsed, parent, cancellationToken);
            }
            // Создание объектов для групп и деталей
            else
            {
                // Guid.Empty is passed here, unlike the root calls, which pass null.
                GroupUsedResourceHelper.FillGroupsUsed(result, resourcesManager, resourcesUsed, projectObject, parent, Guid.Empty);
                var groups = GetGroups(resourcesManager, resourcesUsed);
                FillGroups(result, resourcesManager, groups, projectObject, parent, resourcesUsed, RuNotLoadingFromCache, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// Возвращает ОИ проявлений, вместе с их дочерними объектами. 
        /// </summary>
        private static List<ResourcesUsedReferenceObject> GetGroupsUsedWithChildren(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // Order: planned group-used objects, then unplanned ones, then non-expendable objects
            // that carry a GroupUsed value.
            return GetGroupsUsed(resourcesUsed)
                .Concat(GetGroupsUsedAdditionalObjects(resourcesUsed))
                .OfType<ResourcesUsedReferenceObject>()
                .Concat(GetGroupsUsedChildren(resourcesUsed))
                .ToList();
        }

        /// <summary>
        /// Возвращает ОИ проявлений.
        /// </summary>
        private static IEnumerable<GroupUsedResourcesUsedReferenceObject> GetGroupsUsed(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // Only planned objects with a non-empty GroupUsed count as group-used objects.
            return resourcesUsed
                .OfType<GroupUsedResourcesUsedReferenceObject>()
                .Where(x => x.GroupUsed.Value != Guid.Empty && x.IsPlanned);
        }

        private static IEnumerable<GroupUsedResourcesUsedReferenceObject> GetGroupsUsedAdditionalObjects(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            return resourcesUsed
                .OfType<GroupUsedResourcesUsedReferenceObject>()
                .Where(x => x.GroupUsed.Value != Guid.Empty && !x.IsPlanned);
        }

        /// <summary>
        /// Возвращает вложенные ОИ проявлений.
        /// </summary>
        private static IEnumerable<NonExpendableResourcesUsedReferenceObject> GetGroupsUsedChildren(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // Any non-expendable object with a non-empty GroupUsed counts as a child, whether or
            // not its group-used object is in the list.
            return resourcesUsed.OfType<NonExpendableResourcesUsedReferenceObject>().Where(x => x.GroupUsed.Value != Guid.Empty);
        }

        /// <summary>
        /// Возвращает проявления ресурсов, которых нет в корневом объекте используемых ресурсов. 
        /// </summary>
        private static IEnumerable<GroupUsedResourcesUsedReferenceObject> GetEmptyGroupsUsed(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // The iterator is lazy, so these lists are built on first enumeration.
            var groupsUsed = GetGroupsUsed(resourcesUsed).ToList();
            var groupsUsedAdditional = GetGroupsUsedAdditionalObjects(resourcesUsed).ToList();
            var groupsUsedChildren = GetGroupsUsedChildren(resourcesUsed).ToList();

            foreach (var groupUsed in groupsUsed)
            {
                // A group-used object with at least one child is skipped, because
                // GetGroupsUsedAndChildrenByResourceClass handles it.
                if (groupsUsedChildren.Any(c => IsGroupUsed(c, groupUsed)))
                {
                    continue;
                }

                // Example: planned G with GroupUsed X, unplanned A with X and no children yields G
                // then A.
                yield return groupUsed;

                foreach (var a in groupsUsedAdditional.Where(a => IsGroupUsed(a, groupUsed)))
                {
                    yield return a;
                }
            }
        }

        private static bool IsGroupUsed(ResourcesUsedReferenceObject resourceUsed, GroupUsedResourcesUsedReferenceObject groupUsed)
        {
            // Matching uses only the GroupUsed value, so objects of either type sharing that Guid
            // belong to the same group-used object.
            return resourceUsed is NonExpendableResourcesUsedReferenceObject nonExpendable && nonExpendable.GroupUsed.Value == groupUsed.GroupUsed.Value
                || resourceUsed is GroupUsedResourcesUsedReferenceObject group && group.GroupUsed.Value == groupUsed.GroupUsed.Value;
        }

        /// <summary>
        /// Возвращает все проявления ресурсов и группы с их вложенностью.
        /// </summary>
        public static Dictionary<ClassObject, List<ResourcesUsedReferenceObject>> GetGroupsUsedAndChildrenByResourceClass(List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            var groupsUsed = GetGroupsUsed(resourcesUsed).ToList();
            var groupsUsedAdditional = GetGroupsUsedAdditionalObjects(resourcesUsed).ToList();
            var groupsUsedChildren = GetGroupsUsedChildren(resourcesUsed).ToList();
            var resourceByClass = new Dictionary<ClassObject, List<ResourcesUsedReferenceObject>>();

            foreach (var groupUsed in groupsUsed)
            {
                // Children whose Resource is null add no class.
                var children = groupsUsedChildren.Where(c => IsGroupUsed(c, groupUsed)).ToList();
                var childrenClasses = children
                    .OfType<NonExpendableResourcesUsedReferenceObject>()
                    .Where(c => c.Resource != null)
                    .Select(c => c.Resource.Class)
                    .OfType<ClassObject>()
                    .Distinct()
                    .ToList();

                ClassObject resouceClass = null;
                // Example: classes {Drill} gives Drill, and {root class, Drill} gives Drill. No
                // classes leaves the object unassigned, so it does not appear here.
                if (childrenClasses.Count == 1)
                {
                    resouceClass = childrenClasses[0];
                }
                else if (childrenClasses.Count > 1)
                {
                    // Исключаем корневой класс
                    resouceClass = childrenClasses.FirstOrDefault(c => c.Guid != ProjectResourcesTypes.Keys.NonExpendableResourcesReference);
                }

                if (resouceClass != null)
                {
                    var resourceUsedAdd = groupsUsedAdditional.Where(c => IsGroupUsed(c, groupUsed));

                    // Several group-used objects of the same class collect in one list, each
                    // adding itself, then its unplanned objects, then its children.
                    var resourceByClassList = resourceByClass.GetOrAdd(resouceClass, () => new List<ResourcesUsedReferenceObject>());
                    resourceByClassList.Add(groupUsed);
                    resourceByClassList.AddRange(resourceUsedAdd);
                    resourceByClassList.AddRange(children);
                }
            }
            
            return resourceByClass;
        }

        //--- Do not use there ---//
        public List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectResourcesReferenceObject resource, System.Threading.CancellationToken cancellationToken)
        {
            // This overload always returns an empty list.
            return new List<ResourceObject>();
        }

        protected override ReferenceObject GetReferenceObjectCore(ResourceObject resourceObject)
        {
            // Class nodes stand for no reference object.
            if (GroupByClass && resourceObject?.Tag is ClassObject)
            {
                return null;
            }

            var resourceUsedRO = base.GetReferenceObjectCore(resourceObject);
            if (resourceUsedRO != null)
            {
                return resourceUsedRO;
            }

            // Falls back to the node's resource when the base class finds no used-resource object.
            return resourceObject?.Resource;
        }
        
        private protected override bool GetHasChildren(ProjectResourcesReferenceObject group, ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // Example: if the group's id is 5 and the used resources map to ids 5 and 8, the
            // result is true; with only 5 it is false, so a group whose only used resource is
            // itself shows no expander.
            return resourcesUsed.Any(ru => resourcesManager.GetResourceIdByRU(ru) != group.SystemFields.Id);
        }

        //--- ToolBar `+` and Context Menu ---//
        protected override bool CanCreateCore(ResourceObject resourceObject, ResourceType resourceType)
        {
            if (resourceObject == null)
            {
                // A null node means the root, where creating is allowed before the base checks.
                return true;
            }
            
            if (!base.CanCreateCore(resourceObject, resourceType))
            {
                return false;
            }

            if (resourceObject.Parent?.ResourceType == ResourceType.GroupUsed)
            {
                // Nothing can be created directly under a group-used node's child.
                return false;
            }
            
            return true;
        }

        protected override bool CanEditCore(ResourceObject resourceObject)
        {
            if (!base.CanEditCore(resourceObject))
            {
                return false;
            }

            // Class nodes only group other nodes, so they cannot be edited or deleted.
            return !IsClassObject(resourceObject);
        }

        protected override bool CanDeleteCore(ResourceObject resourceObject)
        {
            if (!base.CanDeleteCore(resourceObject))
            {
                return false;
            }

            return !IsClassObject(resourceObject);
        }

        public static bool IsClassObject(ResourceObject resourceObject)
        {
            return resourceObject?.Tag is ClassObject;
        }
        
        public static ClassObject GetClassObject(ResourceObject resourceObject)
        {
            return resourceObject?.Tag as ClassObject;
        }
    }
}

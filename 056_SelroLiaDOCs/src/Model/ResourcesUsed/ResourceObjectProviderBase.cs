using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.PlanningCategories;
using SelroLia.DOCs.Model.Projects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.Users;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public abstract class ResourceObjectProviderBase
    {
        /// <summary>
        /// Id ресурса, который не следует загружать из кеша. (В случае загрузки конкретной ресурсоединицы).
        /// </summary>
        public Guid RuNotLoadingFromCache { get; set; }

        /// <summary>
        /// Получение групп, по необходимым RU's.
        /// </summary>
        /// <param name="resourcesManager">Менеджер ресурсов</param>
        /// <param name="resourcesUsed">RU's</param>
        protected static HashSet<ProjectResourcesReferenceObject> GetGroups(
            ResourcesManager resourcesManager,
            List<ResourcesUsedReferenceObject> resourcesUsed = null
        )
        {
            // Если resourcesUsed == null, то получим все группы
            List<ProjectResourcesReferenceObject> groups;
            if (resourcesUsed == null)
                groups = resourcesManager.GetResourcesGroupUsed().ToList();
            else
                groups = resourcesManager.GetResourcesByRU(resourcesUsed);

            // Only root groups are kept, so a nested group is reached through its parent by
            // FillGroupChildren rather than appearing as a separate top-level entry.
            List<ProjectResourcesReferenceObject> roots = RootsHelper.GetRoots(groups);

            // The set removes duplicate roots, so each group is filled once.
            return roots.ToHashSet();
        }

        protected void FillGroups(
            List<ResourceObject> rootObjects,
            ResourcesManager resourcesManager,
            HashSet<ProjectResourcesReferenceObject> groups,
            ProjectElement project,
            ResourceObject parent,
            List<ResourcesUsedReferenceObject> unprocessedRUs,
            Guid ruNotLoadingFromCache,
            CancellationToken cancellationToken)
        {
            // Results are appended to rootObjects, and unprocessedRUs is shrunk in place. Which
            // group claims a shared allocation depends on the set's iteration order.
            foreach (ProjectResourcesReferenceObject group in groups)
            {
                // Если запрошена отмена загрузки корневых элементов, то прерываемся
                if (cancellationToken.IsCancellationRequested)
                    return;

                // Ресурсоединицы, относящиеся к данному ресурсу, вместе с дочерними
                List<ResourcesUsedReferenceObject> resourcesUsedList =
                    resourcesManager.GetRUWithChildrenForResource(group, unprocessedRUs);

                // Убираем RU's, использующие GroupUsed, и связанные с ними ресурсоединицы,
                // т.е. эти RU's будут отображены, как дочерние к родителю GroupUsed
                if (unprocessedRUs.OfType<GroupUsedResourcesUsedReferenceObject>().ToList().Any() ||
                    this is ProjectTreeByResourceProvider)
                {
                    // This filtering runs when the unprocessed list holds any group-used
                    // allocation, or always for ProjectTreeByResourceProvider. Without it those
                    // allocations would be shown twice: once here and once under their group-used
                    // parent.
                    RemoveGroupsUsedAndItsResourceUsages(resourcesUsedList);
                }

                // В текущей группе нет ресурсоединиц, следовательно и она сама,
                // не будет отображаться
                if (resourcesUsedList.Count == 0)
                    continue;

                // Группа текущих ресурсоединиц
                ProjectResourcesReferenceObject groupForThisResources;
                {
                    // Если среди ресурсоединиц есть относящиеся к самой группе, то используется она,
                    // иначе - ресурс первой ресурсоединицы
                    groupForThisResources = resourcesUsedList.Any(x => (Model.References.ReferenceObject)x.Resource == group)
                        ? group
                        : resourcesManager.GetResourceByRU(resourcesUsedList.First());
                }

                // The icon comes from the resource actually shown, which may differ from the group
                // being iterated.
                resourcesManager.GetIconForResource(
                    resource: groupForThisResources,
                    icon: out IconImage icon,
                    iconKey: out string iconKey
                );

                // The skip id is handed on only if it belongs to the allocations still unprocessed
                // at this point.
                var groupObject = new ResourceObject(
                    resourcesManager: resourcesManager,
                    resourcesUsedList: resourcesUsedList,
                    project: project,
                    resource: groupForThisResources,
                    parent: parent,
                    ruNotLoadingFromCache: GetResourceUsedNotLoadingFromCache(
                        resourcesUsed: unprocessedRUs,
                        resourceUsedToSkip: ruNotLoadingFromCache
                    )
                )
                {
                    Name = groupForThisResources.ToString(),
                    Icon = icon,
                    IconKey = iconKey,
                    HasChildren = GetHasChildren(groupForThisResources, resourcesManager, resourcesUsedList)
                };

                // The entry is only shown when ResourceObject ended up with a resource, even
                // though one was passed in.
                if (groupObject.Resource != null)
                    rootObjects.Add(groupObject);

                HashSet<int> ruHashSet = resourcesUsedList.Select(ru => ru.SystemFields.Id).ToHashSet();

                // Marking these allocations as processed stops a later group in the same pass from
                // claiming them again, so each allocation appears under at most one top-level
                // entry. Ids are compared, not object references.
                unprocessedRUs.RemoveAll(ru => ruHashSet.Contains(ru.SystemFields.Id));
            }
        }

        /// <summary>
        /// Убирает RU's, использующих GroupUsed и связанные с ними Ресурсоединицы.
        /// Необходимо для отображения дочерних RU's к GroupUsed
        /// </summary>
        /// <param name="resourcesUsedList">Список ресурсоединиц</param>
        protected static void RemoveGroupsUsedAndItsResourceUsages(
            List<ResourcesUsedReferenceObject> resourcesUsedList)
        {
            // An allocation counts as tied to a group-used entry only when its GroupUsed value is
            // not Guid.Empty. Both the non-expendable and the group-used allocation kinds are
            // checked.
            HashSet<int> groupUsedHashSet = resourcesUsedList
                .Where(x => x is NonExpendableResourcesUsedReferenceObject nonExpendableRu && nonExpendableRu.GroupUsed.Value != Guid.Empty
                            || x is GroupUsedResourcesUsedReferenceObject groupUsedRu && groupUsedRu.GroupUsed.Value != Guid.Empty)
                .Select(ru => ru.SystemFields.Id)
                .ToHashSet();

            // Removal goes by SystemFields.Id, so every list entry with a matching id is dropped,
            // including duplicate instances of the same record.
            resourcesUsedList.RemoveAll(x => groupUsedHashSet.Contains(x.SystemFields.Id));
        }

        protected static Guid GetResourceUsedNotLoadingFromCache(
            List<ResourcesUsedReferenceObject> resourcesUsed,
            Guid resourceUsedToSkip
        )
        {
            // Returns the id only when it is set and one of the given allocations has that Guid.
            // Otherwise Guid.Empty is returned, so nothing is excluded from cache loading.
            if (resourceUsedToSkip == Guid.Empty || !resourcesUsed.Any(x => x.Guid == resourceUsedToSkip))
                return Guid.Empty;

            return resourceUsedToSkip;
        }

        protected void FillGroupChildren(
            List<ResourceObject> children,
            ResourcesManager resourcesManager,
            ProjectElement projectElement,
            ProjectResourcesReferenceObject group,
            List<ResourcesUsedReferenceObject> unprocessedRUs,
            ResourceObject parent,
            CancellationToken cancellationToken)
        {
            // A null group, a group with no children or a cancelled load gives no entries. The
            // children list is left as it was.
            if (group == null ||
                group.HasChildren == false ||
                cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Выходим, если не осталось ресурсоединиц, относящихся к ресурсам, отличным от данной группы
            if (resourcesManager.GetResourcesByRU(unprocessedRUs.Where(ru => resourcesManager.GetResourceByRU(ru) != group)).Count <= 0)
            {
                return;
            }

            // Загружаем
            group.Children.RecursiveLoad(
                reload: false,
                loadSettings: null
            );

            // Получение дочерних групп, которые относятся к текущей
            // !!! По каким то причинам для Project::Children не обновлялись системные поля при изменениях,
            // !!! например при переносе группы, удалении! Поэтому перезагрузка и конвертация в список
            var groupChildren = group.Children.OfType<ProjectResourcesReferenceObject>().ToList();

            foreach (ProjectResourcesReferenceObject child in groupChildren)
            {
                // Если запрошена отмена загрузки корневых элементов, то прерываемся
                if (cancellationToken.IsCancellationRequested)
                    return;

                // A fresh queue is used per top-level child, so each subtree is walked separately
                // with this group as the starting parent group.
                var queue = new Queue<Tuple<ProjectResourcesReferenceObject, ProjectResourcesReferenceObject>>();
                queue.Enqueue(Tuple.Create(child, group));

                // Breadth-first walk down from this child. Each queue entry pairs a resource with
                // the group it sits under, and allocations are matched against that pair. A
                // resource that has no allocations passes its own children down with itself as
                // their group.
                while (queue.Count > 0)
                {
                    Tuple<ProjectResourcesReferenceObject, ProjectResourcesReferenceObject> element = queue.Dequeue();

                    ProjectResourcesReferenceObject currentResource = element.Item1;
                    ProjectResourcesReferenceObject currentGroup = element.Item2;

                    // Для данного ресурса ищем все ресурсоединицы, относящиеся к текущей группе
                    // или не имеющие группы
                    List<ResourcesUsedReferenceObject> resourcesUsedList = unprocessedRUs.Where(ru =>
                            resourcesManager.GetResourceByRU(ru) == currentResource &&
                            (resourcesManager.GetGroupByRU(ru) == currentGroup ||
                             resourcesManager.GetGroupByRU(ru) == null)
                        )
                        .ToList();

                    // The matched allocations are taken out of the unprocessed list before the
                    // entry is built, so a deeper level of the walk cannot pick them up again.
                    HashSet<int> ruHashSet = resourcesUsedList.Select(ru => ru.SystemFields.Id).ToHashSet();
                    // Убираем добавленные RU из списка невыгруженных RU
                    unprocessedRUs.RemoveAll(ru => ruHashSet.Contains(ru.SystemFields.Id));

                    // Если что-то нашлось, то добавляем дочернюю группу
                    if (resourcesUsedList.Count > 0)
                    {
                        // Allocations for descendants of this resource are attached to its entry.
                        // They are not removed from the unprocessed list, so a later sibling walk
                        // can still see them.
                        resourcesUsedList.AddRange(
                            unprocessedRUs.Where(ru => resourcesManager.IsChild(currentResource, ru))
                        );

                        resourcesManager.GetIconForResource(
                            resource: currentResource,
                            icon: out IconImage icon,
                            iconKey: out string iconKey
                        );

                        var childResourcesObject = new ResourceObject(
                            resourcesManager: resourcesManager,
                            resourcesUsedList: resourcesUsedList,
                            project: projectElement,
                            resource: currentResource,
                            parent: parent,
                            ruNotLoadingFromCache: RuNotLoadingFromCache
                        )
                        {
                            Name = currentResource.ToString(),
                            Icon = icon,
                            IconKey = iconKey,
                            HasChildren = GetHasChildren(currentResource, resourcesManager, resourcesUsedList)
                        };

                        if (childResourcesObject.Resource != null)
                            children.Add(childResourcesObject);
                    }
                    else if (currentResource.HasChildren)
                    {
                        // Если ресурсоединиц по данному ресурсу нет,
                        // то его дочерние ресурсы добавляем в очередь
                        foreach (ReferenceObject ch in currentResource.Children)
                        {
                            // Only project resource children are queued. Other reference object
                            // kinds found under the resource are skipped.
                            if (ch is ProjectResourcesReferenceObject prrch)
                                queue.Enqueue(Tuple.Create(prrch, currentResource));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base behaviour reports no children. Derived providers override this to allow expansion.
        /// </summary>
        private protected virtual bool GetHasChildren(
            ProjectResourcesReferenceObject group,
            ResourcesManager resourcesManager,
            List<ResourcesUsedReferenceObject> resourcesUsed
        )
        {
            return false;
        }

        /// <summary>
        /// Вернуть значение, которое должно быть в поле.
        /// Например, возвращает элемент справочника.
        /// </summary>
        /// <param name="resourceObject">Ресурс для получения связанного объекта</param>
        /// <returns>Связанный объект</returns>
        public ReferenceObject GetReferenceObject(ResourceObject resourceObject)
        {
            return GetReferenceObjectCore(resourceObject);
        }

        protected virtual ReferenceObject GetReferenceObjectCore(ResourceObject resourceObject)
        {
            if (resourceObject is null)
            {
                return null;
            }

            // A group-used entry maps to its first group-used allocation, or null if there is
            // none. An entry directly under a group-used entry maps to its own resource. Anything
            // else gives null.
            if (resourceObject.ResourceType == ResourceType.GroupUsed)
            {
                return resourceObject.GetGroupUsedResourcesUsed().FirstOrDefault();
            }
            else if (resourceObject.Parent?.ResourceType == ResourceType.GroupUsed)
            {
                // Ресурсоединица группы
                return resourceObject.Resource;
            }

            return null;
        }

        /// <summary>
        /// Вернуть true, если можно создать ресурс-потомок для ресурса resourceObject, используя планирования.
        /// </summary>
        /// <param name="resourceObject">Ресурс, для которого проверяется возможность создания потомка</param>
        /// <param name="resourceType">Тип, который проверяется на возможность создания</param>
        /// <returns>true, если можно создать</returns>
        public bool CanCreate(ResourceObject resourceObject, ResourceType resourceType)
        {
            return CanCreateCore(resourceObject, resourceType);
        }

        protected virtual bool CanCreateCore(ResourceObject resourceObject, ResourceType resourceType)
        {
            if (!HasEditAccess(resourceObject))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Вернуть true, если можно редактировать значение ресурса resourceObject для категории планирования.
        /// </summary>
        /// <param name="resourceObject">Ресурс для проверки возможности редактирования</param>
        /// <param name="category">Категория планирования, для которой проверяется возможность редактирования</param>
        /// <returns>true, если можно редактировать</returns>
        public bool CanEditValue(ResourceObject resourceObject, PlanningCategory category)
        {
            return CanEditValueCore(resourceObject, category);
        }

        protected virtual bool CanEditValueCore(ResourceObject resourceObject, PlanningCategory category)
        {
            if (!CanEdit(resourceObject))
            {
                return false;
            }

            // Only manual planning categories are editable. A null category is refused.
            if (category == null || !category.IsManual.Value)
            {
                return false;
            }

            // Plan values of allocations inside a group-used entry cannot be edited, though other
            // manual categories can.
            if (resourceObject.IsGroupUsedChild && category.IsPlan())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Вернуть true, если можно редактировать ресурс resourceObject.
        /// </summary>
        /// <param name="resourceObject">Ресурс для проверки возможности редактирования</param>
        /// <returns>true, если можно редактировать</returns>
        public bool CanEdit(ResourceObject resourceObject)
        {
            return CanEditCore(resourceObject);
        }

        protected virtual bool CanEditCore(ResourceObject resourceObject)
        {
            if (resourceObject == null)
            {
                return false;
            }

            if (!HasEditAccess(resourceObject))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The licence check dereferences resourceObject before the null-conditional below, so
        /// callers must pass a non-null object. CanCreate gets no null guard of its own.
        /// </summary>
        private static bool HasEditAccess(ResourceObject resourceObject)
        {
            // Проверяем наличие лицензии на планирование ресурсов
            if (!resourceObject.ResourcesManager.Connection.HasLicense(LicenseFunction.EditProjects))
            {
                return false;
            }

            // Проверяем есть ли у текущего пользователя права на редактирование ресурсов
            if (resourceObject?.Project is not { } project)
            {
                return true;
            }

            return project.HasAccess(ProjectAccesses.Resources);
        }

        /// <summary>
        /// Вернуть true, если можно удалить ресурс resourceObject.
        /// </summary>
        /// <param name="resourceObject">Ресурс для проверки возможности удаления</param>
        /// <returns>true, если можно удалить</returns>
        public bool CanDelete(ResourceObject resourceObject)
        {
            return CanDeleteCore(resourceObject);
        }

        protected virtual bool CanDeleteCore(ResourceObject resourceObject)
        {
            if (resourceObject is null)
            {
                return false;
            }

            if (!HasEditAccess(resourceObject))
            {
                return false;
            }

            return true;
        }
    }
}

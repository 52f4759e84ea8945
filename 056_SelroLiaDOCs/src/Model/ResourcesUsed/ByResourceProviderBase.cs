using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.ResourcesUsage;
using SelroLia.DOCs.Model.References.Tasks;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Resources;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Provider строящий иерархию объектов ресурсов. Общий класс для ProjectTreeByResourceProvider и ResourceByResourceProvider
    /// </summary>
    public abstract partial class ByResourceProviderBase : ResourceObjectProviderBase, IResourceObjectsProvider
    {
        /// <summary>
        /// Создает список корневых объектов провайдера иерархии ресурсов по базовому ресурсу
        /// </summary>
        /// <param name="resourcesManager">Менеджер ресурсов</param>
        /// <param name="resource">Базовый ресурс</param>
        /// <param name="cancellationToken">Токен отмены операции</param>
        public List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectResourcesReferenceObject resource, CancellationToken cancellationToken)
        {
            // ru is the usage of this resource alone; GetRUWithChildrenForResource then receives
            // it and supplies the usage list for the root.
            var ru = resourcesManager.GetRUforResourceOnly(resource);
            IconImage icon;
            string iconKey;

            resourcesManager.GetIconForResource(resource, out icon, out iconKey);
            //поля заполняются в классах ProjectTreeByResourceProvider и ResourceByResourceProvider так как расходятся!
            var ro = new ResourceObject(resourcesManager, resourcesManager.GetRUWithChildrenForResource(resource, ru), null, resource, null, RuNotLoadingFromCache)
            {
                Name = resource.ToString(),
                Icon = icon,
                IconKey = iconKey,
                HasChildren = resourcesManager.ResourcesUsed.Count > 0,
            };

            // Если ресурс был удален
            if (ro.Resource == null)
            {
                // An empty list, not null, is returned when the resource was deleted, so callers
                // can iterate the result without a null check.
                return new List<ResourceObject>();
            }
            return new List<ResourceObject>(1) { ro };
        }

        /// <summary>
        /// Создает список корневых объектов провайдера иерархии списка ресурсов по базовой задаче 
        /// </summary>
        /// <param name="resourcesManager">Менеджер ресурсов</param>
        /// <param name="projectElement">Базовая задача</param>
        /// <param name="cancellationToken">Токен отмены операции</param>
        public List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ProjectElement projectElement, CancellationToken cancellationToken)
        {
            // The order of the steps matters: each step takes its matches out of tmpResUsed, and
            // the next step sees only what is left. Moving a step changes which root a usage
            // record ends up under.
            var rootObjects = new List<ResourceObject>();            
            // The list is copied so the steps can remove entries without changing
            // resourcesManager.ResourcesUsed.
            var tmpResUsed = resourcesManager.ResourcesUsed.ToList();

            // The same groups set is passed to FillGroups and then to FillResourcesNotInGroup, so
            // resources already taken by a group are excluded from the second step.
            var groups = GetGroups(resourcesManager, null);

            // A cancelled build returns the roots collected so far, not an empty list, so the
            // caller may receive a partial top level.
            if (cancellationToken.IsCancellationRequested)
                return rootObjects;

            //Ищем группы и ресурсы, входящие в них
            FillGroups(rootObjects, resourcesManager, groups, projectElement, null, tmpResUsed, RuNotLoadingFromCache, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
                return rootObjects;

            //Ищем ресурсы, которые не входят в группы
            FillResourcesNotInGroup(rootObjects, resourcesManager, groups, projectElement, tmpResUsed, RuNotLoadingFromCache, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
                return rootObjects;

            //В оставшихся ищем группы 4 уровня иерархии и ресурсы, входящие в них
            GroupUsedResourceHelper.FillGroupsUsed(rootObjects, resourcesManager, tmpResUsed, projectElement, null, RuNotLoadingFromCache);
            
            if (cancellationToken.IsCancellationRequested)
                return rootObjects;

            // Остальные объекты
            FillOtherObjects(rootObjects, resourcesManager, tmpResUsed, projectElement, RuNotLoadingFromCache, cancellationToken);

            return rootObjects;
        }

        /// <summary>
        /// Метод ищет ресурсы не входящие в группы и заполняет rootObjects
        /// </summary>
        /// <param name="rootObjects">Заполняемый список</param>
        /// <param name="resourcesManager">Менеджер ресурсов</param>
        /// <param name="groups">Множество групп</param>
        /// <param name="projectElement">Задача, по которой надо искать</param>
        /// <param name="tmpResUsed">Список кандидатов в искомые ресурсы</param>
        /// <param name="ruNotLoadingFromCache">Ресурсы, загружаемые не из кеша</param>
        /// <param name="cancellationToken">Токен отмены операции</param>
        private void FillResourcesNotInGroup(List<ResourceObject> rootObjects,
            ResourcesManager resourcesManager,
            HashSet<ProjectResourcesReferenceObject> groups,
            ProjectElement projectElement,
            List<ResourcesUsedReferenceObject> tmpResUsed,
            Guid ruNotLoadingFromCache,
            CancellationToken cancellationToken)
        {
            foreach (var res in resourcesManager.GetResourcesNotInGroups(groups))
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                var resList = resourcesManager.FiltrateRUByResource(tmpResUsed, res);

                // Group-used usages are always stripped for ProjectTreeByResourceProvider, and for
                // other providers only when the working list still contains
                // GroupUsedResourcesUsedReferenceObject entries.
                if (tmpResUsed.OfType<GroupUsedResourcesUsedReferenceObject>().ToList().Any() || (this is ProjectTreeByResourceProvider))
                {
                    RemoveGroupsUsedAndItsResourceUsages(resList);
                }

                if (resList.Count == 0)
                    continue;

                // Matching is by SystemFields.Id rather than by reference, so entries equal by
                // identifier are also removed from the working list.
                var ruHashSet = resList.Select(ru => ru.SystemFields.Id).ToHashSet();
                // Claimed usages leave tmpResUsed so that the later steps, FillGroupsUsed and
                // FillOtherObjects, do not show them a second time under another root.
                tmpResUsed.RemoveAll(ru => ruHashSet.Contains(ru.SystemFields.Id));

                IconImage icon;
                string iconKey;

                resourcesManager.GetIconForResource(res, out icon, out iconKey);
                //поля заполняются в классах ProjectTreeByResourceProvider и ResourceByResourceProvider так как расходятся!
                var ro = new ResourceObject(resourcesManager, resList, projectElement, null, null, GetResourceUsedNotLoadingFromCache(resList, ruNotLoadingFromCache))
                {
                    Name = res.ToString(),
                    Icon = icon,
                    IconKey = iconKey,
                    HasChildren = resList.Count > 0,
                };

                // Если ресурс был удален
                if (ro.Resource != null)
                {
                    rootObjects.Add(ro);
                }
            }
        }

        /// <summary>
        /// Заполняет Rootobjects Элементами
        /// </summary>
        /// <param name="rootObjects">Rootobjects для заполнения</param>
        /// <param name="resourcesManager">Менеджер ресурсов</param>
        /// <param name="tmpResUsed">Список, с которым производится работа</param>
        /// <param name="projectElement">Связанный ProjectElement</param>
        /// <param name="ruNotLoadingFromCache">Ресурсы, загружаемые не из кеша</param>
        /// <param name="cancellationToken">Токен отмены операции</param>
        private static void FillOtherObjects(List<ResourceObject> rootObjects,
            ResourcesManager resourcesManager,
            List<ResourcesUsedReferenceObject> tmpResUsed,
            ProjectElement projectElement,
            Guid ruNotLoadingFromCache,
            CancellationToken cancellationToken)
        {
            // Group-used entries are dropped before grouping, because FillGroupsUsed has already
            // placed the remaining ones.
            RemoveGroupsUsedAndItsResourceUsages(tmpResUsed);

            // With nothing left after removal, no roots are added and the list stays as the
            // earlier steps built it.
            if (tmpResUsed.Count == 0)
            {
                return;
            }

            // Leftover usages are grouped by Name, so usages of different resources that share a
            // name end up under one root.
            foreach (var group in tmpResUsed.GroupBy(x => x.Name))
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                var resList = group.ToList();

                // The first entry of a group supplies the resource and icon for the whole group;
                // GroupBy never yields an empty group, so index 0 exists.
                var resource = resList[0].Resource;

                IconImage icon;
                string iconKey;

                resourcesManager.GetIconForResource(resource, out icon, out iconKey);

                var ro = new ResourceObject(resourcesManager, resList, projectElement, null, null, GetResourceUsedNotLoadingFromCache(resList, ruNotLoadingFromCache))
                {
                    Name = resource?.ToString(),
                    Icon = icon,
                    IconKey = iconKey,
                    HasChildren = true,
                };

                if (ro.Resource != null)
                {
                    rootObjects.Add(ro);
                }
            }
        }

        /// <summary>
        /// Получение корневых объектов (для IResourceObjectsProvider)
        /// </summary>
        /// <param name="resourcesManager">Менеджер ресурсов</param>
        /// <param name="resource">Базовый ресурс</param>
        /// <param name="cancellationToken">Токен отмены операции</param>
        public virtual List<ResourceObject> GetRootObjects(ResourcesManager resourcesManager, ResourceReferenceObject resource, CancellationToken cancellationToken)
        {
            // This overload returns no roots in the base class; derived providers override it.
            return new List<ResourceObject>();
        }

        /// <summary>
        /// Получает потомков для ResourceObject
        /// </summary>
        /// <param name="parent">Родительский объект, для которого необходимо получить список потомков</param>
        /// <param name="cancellationToken">Токен отмены операции</param>
        public virtual List<ResourceObject> GetChildren(ResourceObject parent, CancellationToken cancellationToken)
        {
            // The base class produces no children; derived providers supply them by overriding
            // this method.
            return new List<ResourceObject>();
        }

        private protected override bool GetHasChildren(ProjectResourcesReferenceObject group, ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsed)
        {
            // Every group is reported as having children without checking resourcesUsed, so
            // expansion in the tree always happens lazily.
            return true;
        }

        protected override bool CanEditCore(ResourceObject resourceObject)
        {
            if (!base.CanEditCore(resourceObject))
            {
                return false;
            }

            // Beyond the base rule, only group-used rows, their children and leaf rows that have a
            // parent are editable; root rows and rows with children are read-only.
            return resourceObject.ResourceType == ResourceType.GroupUsed || resourceObject.IsGroupUsedChild || (resourceObject.Parent != null && !resourceObject.HasChildren);
        }
    }
}

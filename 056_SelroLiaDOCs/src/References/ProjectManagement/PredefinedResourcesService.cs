/*
 * Works out which project resources may be used on a project element and keeps the answers in
 * caches until something changes. For an element, FillCache walks up its parents to the nearest
 * element that has PredefinedResources links, or up to the root if none has them. It then records
 * that owner for every element on the way. The owner's resource ids are loaded once and shared by
 * all elements that map to it, and an owner with no links at all stands for every resource. Any
 * resource or project element change, or a change to a PredefinedResources link, empties all
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Utils;
using ReferenceCache = SelroLia.DOCs.Utils.ReferenceCache;

namespace SelroLia.DOCs.References.ProjectManagement
{
    /// <summary>
    /// Keeps three caches filled together: element guid to owner guid, owner guid to ids, and the
    /// set of expendable ids. Clear must reset all of them at once, because the filter in
    /// GetPredefinedResourcesIDs relies on the expendable set covering every cached id.
    /// </summary>
    public class PredefinedResourcesService
    {
        // пока не устраним проблемы предопределенными ресурсами будет заниматься этот класс

        #region Services

        private List<int> _allResourcesId; // кэш

        /// <summary>
        /// Maps each visited element guid to the guid of the element whose resource list applies to
        /// it.
        /// </summary>
        private Dictionary<Guid, Guid> _peHierarhyMap = new Dictionary<Guid, Guid>(); // кэш
        /// <summary>
        /// A null value marks the root with no links and means "all resources". An empty list means
        /// links exist but resolve to no resources.
        /// </summary>
        private Dictionary<Guid, List<int>> _peToResourcesIdMap = new Dictionary<Guid, List<int>>(); // кэш

        /// <summary>
        /// Filled as a side effect of FillResourcesTypeCache and read by the expendable filter.
        /// </summary>
        private HashSet<int> _expendableResourcesId = new HashSet<int>();

        public PredefinedResourcesService(ProjectManager owner)
        {
            var projectManagementReference = owner.Project.Reference;

            // загружаем ресурсы без учета подключения к ДПБ
            var id = ProjectResourcesReference.ReferenceId;
            // Uses the storage the project reference already belongs to when there is one, and
            // otherwise a new ReferenceCache on the same connection.
            ReferencesStorage storage = projectManagementReference.FindStorageInReference();
            if (storage == null)
            {
                storage = ReferenceCache.Create(projectManagementReference.Connection);
            }
            ResourcesReference = storage.Get(id, true) as ProjectResourcesReference;

            ResourcesReference.ResourceChanged += ResourcesReference_ResourceChanged;
            projectManagementReference.ProjectElementChanged += ProjectManagementReference_ProjectElementChanged;
            projectManagementReference.ProjectElementLinkChanged += ProjectManagementReference_ProjectElementLinkChanged;
        }

        #endregion

        #region EventHandlers

        private void ResourcesReference_ResourceChanged(ProjectResourcesReferenceObjectChangedArgs obj)
        {
            Clear();
        }

        private void ProjectManagementReference_ProjectElementLinkChanged(Model.Types.ProjectElementLinkChangedArgs obj)
        {
            if (obj.Link.LinkGroup.Guid == ProjectManagementReferenceObject.RelationKeys.PredefinedResources)
                Clear();
        }

        private void ProjectManagementReference_ProjectElementChanged(Model.Types.ProjectElementChangedArgs obj)
        {
            Clear();
        }

        #endregion

        #region Properties

        public ProjectResourcesReference ResourcesReference { get; }

        #endregion

        #region Methods

        public void Clear()
        {
            _allResourcesId = null;
            _peHierarhyMap.Clear();
            _peToResourcesIdMap.Clear();
            _expendableResourcesId.Clear();
        }

        /// <summary>
        /// Example: with cached ids {5, 7} where only 7 is expendable, an expendable ru gets [7]
        /// and any other ru gets [5].
        /// </summary>
        public List<int> GetPredefinedResourcesIDs(ProjectElement element, ResourcesUsedReferenceObject ru)
        {
            var ids = GetPredefinedResourcesIDsImpl(element);
            if (ids.Count == 0) return ids;

            bool isExpendable = ru is ExpendableResourcesUsedReferenceObject;

            return ids.Where(x => _expendableResourcesId.Contains(x) == isExpendable).ToList();
        }

        private List<int> GetPredefinedResourcesIDsImpl(ProjectElement element)
        {
            List<int> ids = GetFromCache(element);
            if (ids != null)
            {
                return ids;
            }

            // After FillCache the element is always in _peHierarhyMap, so the second lookup
            // normally succeeds. The empty list covers a miss.
            FillCache(element);

            return GetFromCache(element) ?? new List<int>();
        }

        private void FillCache(ProjectElement element)
        {
            // 1) Поиск родителя, который хранит использованные ресурсы
            {
                var (project, found) = GetProjectWithPredefinedResources(element);

                // 2) Не нашли ни родителя, ни себя => верхний родитель - ВСЯ, и он не хранит использованные ресурсы
                if (project is null)
                {
                    // No element up the chain has links, so the root owns a null entry, which
                    // GetFromCache turns into all resources.
                    project = element.Flatten(x => x.Parent).Last();
                    _peToResourcesIdMap[project.SystemFields.Guid] = null;
                    found = true;
                }

                // 3) Если не пришли к No-варианту, то грузи ids и запихай во все подчиненные
                if (!found)
                {
                    // found is false only when the owner was reached by its own links and has no
                    // cached list yet, so each owner's list is loaded once per cache lifetime.
                    _peToResourcesIdMap[project.SystemFields.Guid] = LoadPredefinedResourcesIDs(project);
                }

                // Example: element C under B under root A, where B has links. The owner is B, so
                // both C and B are mapped to B. A sibling D of C later stops at B through the
                // owner-map check and needs no reload.
                element.Flatten(x => x.Parent, x => x != null && x != project)
                    .Concat(project) // для найдено-того
                    .ToArray() // для вычисления ленивыми вычислениями отдельного свойства элемента делать такое нельзя!!!
                    .ForEach(x => _peHierarhyMap[x.SystemFields.Guid] = project.SystemFields.Guid); // сохраняем у себя в кэш
            }
        }

        private List<int> GetFromCache(ProjectElement element)
        {
            if (!_peHierarhyMap.TryGetValue(element.SystemFields.Guid, out var peId))
                return null;

            if (!_peToResourcesIdMap.TryGetValue(peId, out var ids))
                return null;

            // A null entry is resolved lazily to the full resource list, which is shared through
            // _allResourcesId.
            return ids ?? GetAllResources();
        }

        private List<int> GetAllResources()
        {
            if (_allResourcesId != null)
            {
                return _allResourcesId;
            }

            _allResourcesId = FillResourcesTypeCache(ResourcesReference.Objects.RecursiveLoad());

            return _allResourcesId;
        }

        private List<int> LoadPredefinedResourcesIDs(ProjectElement project)
        {
            var predefinedRes = project.GetStorageLinkedObjects(ProjectManagementReferenceObject.RelationKeys.PredefinedResources);

            if (predefinedRes.Any())
            {
                // Loads the children of the linked objects and then adds the linked objects
                // themselves, so both the groups and the resources under them are classified.
                var list = predefinedRes.First().Reference.RecursiveLoad(predefinedRes, RelationLoadSettings.RecursiveLoadDirection.Children);
                list.AddRange(predefinedRes);
                return FillResourcesTypeCache(list);
            }

            return new List<int>();
        }

        /// <summary>
        /// Keeps only expendable and non-expendable resource objects and skips any other type. The
        /// HashSet removes duplicate ids that come from overlapping subtrees.
        /// </summary>
        private List<int> FillResourcesTypeCache(IEnumerable<ReferenceObject> ro)
        {
            HashSet<int> utilizeResources = new HashSet<int>();

            foreach (var x in ro)
            {
                int id = x.SystemFields.Id;

                switch (x)
                {
                    case ExpendableResourcesReferenceObject _:
                        _expendableResourcesId.Add(id);
                        utilizeResources.Add(id);
                        break;
                    case NonExpendableResourcesReferenceObject _:
                        utilizeResources.Add(id);
                        break;
                }
            }

            return utilizeResources.ToList();
        }

        /// <summary>
        /// Returns (owner, true) when the owner is already cached, (owner, false) when the owner
        /// still needs loading, and (null, false) when the root was passed without finding links.
        /// </summary>
        private (ProjectElement project, bool found) GetProjectWithPredefinedResources(ProjectElement project)
        {
            while (project != null)
            {
                if (_peToResourcesIdMap.ContainsKey(project.SystemFields.Guid))
                {
                    break;
                }

                if (_peHierarhyMap.TryGetValue(project.SystemFields.Guid, out var targetId))
                {
                    // The element was already mapped, so this jumps straight to its recorded owner
                    // among its ancestors instead of checking links again.
                    project = project.Flatten(x => x.Parent).First(x => x.SystemFields.Guid == targetId);
                    break;
                }


                if (project.GetStorageLinkedObjects(ProjectManagementReferenceObject.RelationKeys.PredefinedResources).Any())
                {
                    return (project, false);
                }

                project = project.Parent;
            }

            return (project, project != null);
        }
        #endregion

    }

}

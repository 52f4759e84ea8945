/*
 * Groups resource-usage collisions of one kind into a single entry that can hold several
 * resource-used objects. It is seeded from one ResourceCollision, copying its type, its master and
 * the Ids of its main and additional resource-used objects. The seed is classified either as a
 * group usage, recorded by GroupUsedGuid, or as a plain usage, recorded by the resolved resource's
 * Id. Further usages are appended through AddRU, and ResourcesUsed, Text and GetSolutions
 * re-resolve the stored Ids through ResourcesManager whenever they are read. The message names the
 * resource or the first usage and adds a count when more than one usage is held.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.ResourcesUsed;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    using System.Collections.Generic;
    using SelroLia.DOCs.References.ResourcesUsed;
    using SelroLia.DOCs.References.ProjectManagement;
    using SelroLia.DOCs.References.ProjectResources;

    /// <summary>
    /// Коллекция коллизий в плане использования ресурса
    /// </summary>
    public class ResourcesCollectionCollision : Collision
    {
        /// <summary>
        /// Тип колизии в плане ресурсов
        /// </summary>
        public ResourceCollisionType ResourceCollisionType { get; }

        /// <summary>
        /// Менеджер ресурсов
        /// </summary>
        public ResourcesManager ResourceManager { get; }

        /// <summary>
        /// Id ресурса иди -1
        /// </summary>
        public int ResourceId { get; }

        /// <summary>
        /// Guid использования группы ресурсов или пустой
        /// </summary>
        public Guid GroupUsedGuid { get; }

        /// <summary>
        /// Id проекта ил -1 
        /// </summary>
        public int ProjectId { get; }

        /// <summary>
        /// Ids of the grouped resource-used objects in the order added; duplicates are kept, since
        /// neither the constructor nor AddRU checks for them.
        /// </summary>
        private readonly List<int> _ru = new List<int>();

        /// <summary>
        /// Stays 0 when the seed collision has no additional resource-used object.
        /// </summary>
        private readonly int _additionalRu;

        /// <summary>
        /// The base receives the seed's Master and null. Only Ids and derived keys are copied, so
        /// the seed collision is not referenced afterwards.
        /// </summary>
        public ResourcesCollectionCollision(ResourceCollision collision, ResourcesManager resourceManager) : base(collision.Master, null)
        {
            var ru = collision.ResourceUsed;
            // A null usage adds nothing, leaving _ru empty until AddRU is called.
            if (ru?.SystemFields.Id != null)
            {
                _ru.Add((int)ru.SystemFields.Id);
            }

            // The empty property pattern matches only a non-null Id, so a missing additional usage
            // leaves _additionalRu at 0.
            if (collision.AdditionalResourceUsed?.SystemFields.Id is { } addRu)
            {
                _additionalRu = addRu;
            }

            ResourceCollisionType = collision.ResourceCollisionType;
            ResourceManager = resourceManager;
            // With no usage neither key is set: ResourceId keeps 0 rather than -1, and
            // GroupUsedGuid keeps Guid.Empty. A group usage likewise leaves ResourceId at 0.
            if (ru != null)
            {
                if (ru is GroupUsedResourcesUsedReferenceObject groupUsed)
                {
                    GroupUsedGuid = groupUsed.GroupUsed.GetGuid();
                }
                else
                {
                    // The manager's lookup is preferred and the usage's own Resource is the
                    // fallback; when both are null, ResourceId becomes -1.
                    var resource = ResourceManager.GetResourceByRU(collision.ResourceUsed) ?? collision.ResourceUsed?.Resource;
                    ResourceId = resource?.SystemFields.Id ?? -1;
                }
            }

            var project = collision.Master;
            // A collision without a Master gives ProjectId -1.
            ProjectId = project?.SystemFields.Id ?? -1;
        }

        /// <inheritdoc/>
        public override bool IsCritical => ResourceCollisionType == ResourceCollisionType.ResourceIsNotSet;

        /// <summary>
        /// Rebuilt on each read: every stored Id goes through GetRUById, the results pass through
        /// SkipNulls, and a new read-only list is returned, so a list taken earlier does not see
        /// later AddRU calls.
        /// </summary>
        public ReadOnlyCollection<ResourcesUsedReferenceObject> ResourcesUsed => _ru.Select(x => ResourceManager.GetRUById(x)).SkipNulls().ToList().AsReadOnly();

        /// <summary>
        /// Looked up on each read; with no additional usage it asks the manager for Id 0.
        /// </summary>
        public ResourcesUsedReferenceObject AdditionalResourceUsed => ResourceManager.GetRUById(_additionalRu);

        /// <summary>
        /// Resolved from ResourceId on each read, so it also runs for group usages, where
        /// ResourceId is 0.
        /// </summary>
        public ProjectResourcesReferenceObject Resource => ResourceManager.GetResourceById(ResourceId);

        /// <inheritdoc/>
        public override string Text
        {
            get
            {
                // Suffix showing how many usages are held, counted after lookup: three resolved
                // usages give " (3)", and a single one gives an empty string. ResourcesUsed is
                // rebuilt once for the check and again for the count.
                var ruCount = ResourcesUsed.Count > 1 ? $" ({ResourcesUsed.Count})" : "";
                switch (ResourceCollisionType)
                {
                    case ResourceCollisionType.NeedToRecalc:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageNeedToRecalc,
                            Resource) + ruCount;
                    case ResourceCollisionType.OutOfProjectTime:
                        // For a group usage the first usage's name is shown; otherwise the
                        // resource is shown. The cast to object gives both branches of the
                        // conditional a common type.
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageHasWrongWorkTime,
                            GroupUsedGuid != Guid.Empty ? ResourcesUsed.FirstOrDefault()?.Name.GetString() : (object)Resource, Master) + ruCount;
                    case ResourceCollisionType.WrongPlanningSpace:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageHasWrongPlanningSpace, Resource, Master) + ruCount;
                    case ResourceCollisionType.GroupIsNotSet:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageGroupNotSet, Resource) + ruCount;
                    case ResourceCollisionType.AmbiguousGroup:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageHasAmbiguousGroup, Resource) + ruCount;
                    case ResourceCollisionType.OutOfGroupTimeInclude:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageOutOfGroupTimeInclude, Resource) + ruCount;
                    case ResourceCollisionType.PartialOutOfGroupTimeInclude:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsagePartialOutOfGroupTimeInclude,
                            Resource) + ruCount;
                    case ResourceCollisionType.ChildOutOfGroupTimeInclude:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageChildOutOfGroupTimeInclude,
                            Resource) + ruCount;
                    case ResourceCollisionType.CalendarIsEmpty:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceCalendarIsEmpty, Resource) + ruCount;
                    // ResourceIsNotSet and UnitNoSet name the first resolved usage instead of the
                    // resource.
                    case ResourceCollisionType.ResourceIsNotSet:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageResourceIsNotSet,
                            ResourcesUsed.FirstOrDefault()) + ruCount;
                    case ResourceCollisionType.UnitNoSet:
                        return string.Format(
                            Resources.ProjectManagement.Texts.ResourceUsageUnitNotSet,
                            ResourcesUsed.FirstOrDefault()) + ruCount;
                    // No count suffix is added here, nor for the two cases below; only the first
                    // usage and the additional usage are named.
                    case ResourceCollisionType.ViolatedDatesInSequence:
                        return string.Format(Resources.ProjectManagement.Texts.ViolatedDatesInSequence,
                            ResourcesUsed.FirstOrDefault(), AdditionalResourceUsed);
                    case ResourceCollisionType.MissingNumbersInSequence:
                        return Resources.ProjectManagement.Texts.MissingNumbersInSequence;
                    // Passes the first usage's name, or null when none resolves, which
                    // string.Format renders as empty.
                    case ResourceCollisionType.NonExpendableResourceDifferentTypesInGroupUsed:
                        return string.Format(
                            Resources.ProjectManagement.Texts
                                .NonExpendableResourceDifferentTypesInGroupUsed,
                            ResourcesUsed.FirstOrDefault()?.Name
                                .GetString());
                    default:
                        return string.Empty;
                }
            }
        }

        /// <inheritdoc/>
        public override string CollisionType
        {
            get
            {
                var s = GetString(ResourceCollisionType);
                // Unlike ResourceCollision, this GetString also labels CalendarIsEmpty,
                // ResourceIsNotSet and NonExpendableResourceDifferentTypesInGroupUsed, so those
                // types get a suffixed category too.
                return string.IsNullOrEmpty(s) ? Resources.ProjectManagement.Texts.ResourceUsage : Resources.ProjectManagement.Texts.ResourceUsage + ": " + s;
            }
        }

        /// <summary>
        /// Получить строку типа коллизии
        /// </summary>
        /// <param name="collisionType"></param>
        /// <returns></returns>
        private static string GetString(ResourceCollisionType collisionType)
        {
            switch (collisionType)
            {
                case ResourceCollisionType.NeedToRecalc:
                    return Resources.ProjectManagement.Texts.Workload;
                case ResourceCollisionType.OutOfProjectTime:
                    return Resources.ProjectManagement.Texts.NonWorkingTime;
                case ResourceCollisionType.WrongPlanningSpace:
                    return Resources.ProjectManagement.Texts.PlanningSpace;
                case ResourceCollisionType.GroupIsNotSet:
                    return Resources.ProjectManagement.Texts.GroupIsNotSet;
                case ResourceCollisionType.AmbiguousGroup:
                    return Resources.ProjectManagement.Texts.AmbiguousGroup;
                case ResourceCollisionType.OutOfGroupTimeInclude:
                    return Resources.ProjectManagement.Texts.OutOfGroupTimeInclude;
                case ResourceCollisionType.PartialOutOfGroupTimeInclude:
                    return Resources.ProjectManagement.Texts.PartialOutOfGroupTimeInclude;
                case ResourceCollisionType.ChildOutOfGroupTimeInclude:
                    return Resources.ProjectManagement.Texts.ChildOutOfGroupTimeInclude;
                case ResourceCollisionType.CalendarIsEmpty:
                    return Resources.ProjectManagement.Texts.CalendarIsEmpty;
                case ResourceCollisionType.ResourceIsNotSet:
                    return Resources.ProjectManagement.Texts.ResourceIsNotSet;
                case ResourceCollisionType.UnitNoSet:
                    return Resources.ProjectManagement.Texts.UnitNotSet;
                case ResourceCollisionType.ViolatedDatesInSequence:
                    return Resources.ProjectManagement.Texts.ViolatedDatesInResourcesUsedSequence;
                case ResourceCollisionType.MissingNumbersInSequence:
                    return Resources.ProjectManagement.Texts
                        .MissingNumbersInSequence;
                // Uses the NonExpendableResourceDifferentTypes label, not the longer text that
                // Text formats for this type.
                case ResourceCollisionType.NonExpendableResourceDifferentTypesInGroupUsed:
                    return Resources.ProjectManagement.Texts
                        .NonExpendableResourceDifferentTypes;
                default:
                    return string.Empty;
            }
        }

        /// <inheritdoc/>
        public override CollisionCategories CollisionCategory => CollisionCategories.Resources;

        /// <inheritdoc/>
        public override IEnumerable<SolutionType> GetSolutions()
        {
            // The blocks are checked independently and yield in order, so one type can collect
            // options from several of them. ChildOutOfGroupTimeInclude, for example, yields
            // RecalcResource, then GoToResourceReferenceObject, then EditResourceInPropertyDialog;
            // AmbiguousGroup yields GoToResourceReferenceObject, SelectResourceGroup and the
            // dialog option.
            if (ResourceCollisionType == ResourceCollisionType.NeedToRecalc
                || ResourceCollisionType == ResourceCollisionType.ChildOutOfGroupTimeInclude)
            {
                yield return SolutionType.RecalcResource;
            }

            if (ResourceCollisionType == ResourceCollisionType.OutOfGroupTimeInclude)
            {
                yield return SolutionType.SelectOtherResourceFromSameGroup;
                yield return SolutionType.SelectResourceGroupMatchingTimeUsing;
                yield return SolutionType.DeclarifyResourceUsing;
            }

            // Repeats the three OutOfGroupTimeInclude options and adds the splitting and trimming
            // options.
            if (ResourceCollisionType == ResourceCollisionType.PartialOutOfGroupTimeInclude)
            {
                yield return SolutionType.SelectOtherResourceFromSameGroup;
                yield return SolutionType.SelectResourceGroupMatchingTimeUsing;
                yield return SolutionType.DeclarifyResourceUsing;
                yield return SolutionType.DeclarifyResourceUsingWithSpliting;
                yield return SolutionType.TrimResourceUsedByGroupTimeInclude;
            }

            if (ResourceCollisionType == ResourceCollisionType.OutOfProjectTime)
            {
                yield return SolutionType.MoveRUToProjectStart;
                // Offered when at least one held usage is actual; an empty list yields false.
                if (ResourcesUsed.Any(ru => ru.IsActual))
                {
                    yield return SolutionType.MoveProjectToRUActualStart;
                }
            }
            else if (ResourceCollisionType == ResourceCollisionType.WrongPlanningSpace)
            {
                yield return SolutionType.ChangeResourceUsedPlanningSpace;
            }
            else if (ResourceCollisionType == ResourceCollisionType.GroupIsNotSet)
            {
                // Offered without the ambiguity check that ResourceCollision applies.
                yield return SolutionType.SetDefaultResourceGroup;
            }
            else if (ResourceCollisionType == ResourceCollisionType.AmbiguousGroup
                || ResourceCollisionType == ResourceCollisionType.ChildOutOfGroupTimeInclude
                || ResourceCollisionType == ResourceCollisionType.CalendarIsEmpty)
            {
                yield return SolutionType.GoToResourceReferenceObject;
            }

            if (ResourceCollisionType == ResourceCollisionType.AmbiguousGroup)
            {
                yield return SolutionType.SelectResourceGroup;
            }

            if (ResourceCollisionType == ResourceCollisionType.UnitNoSet)
            {
                yield return SolutionType.SetBaseUnitForResourcesUsed;
            }

            if (ResourceCollisionType == ResourceCollisionType.ViolatedDatesInSequence)
            {
                yield return SolutionType.DisplaceRuEnd;
                yield return SolutionType.DisplaceRuStart;
            }

            if (ResourceCollisionType == ResourceCollisionType.MissingNumbersInSequence)
            {
                yield return SolutionType.CorrectOrderIndexes;
            }

            if (ResourceCollisionType == ResourceCollisionType.NonExpendableResourceDifferentTypesInGroupUsed)
            {
                yield return SolutionType.CutGroupUsedByIncludedTypes;
                yield return SolutionType.RemoveLeastCommonIncludedTypeRu;
                yield return SolutionType.MoveToRootLeastCommonIncludedTypeRu;
                yield return SolutionType.RemoveGroupUsed;
            }

            // Every type except NonExpendableResourceDifferentTypesInGroupUsed ends with the
            // property-dialog option; types with no block above, such as ResourceIsNotSet, yield
            // only that option.
            if (ResourceCollisionType != ResourceCollisionType.NonExpendableResourceDifferentTypesInGroupUsed)
            {
                yield return SolutionType.EditResourceInPropertyDialog;
            }
        }

        /// <summary>
        /// Appends another usage's Id without checking for duplicates, so a repeated Id counts
        /// twice in the suffix of Text. resourceUsed must not be null.
        /// </summary>
        internal void AddRU(ResourcesUsedReferenceObject resourceUsed)
        {
            _ru.Add(resourceUsed.SystemFields.Id);
        }
    }
}

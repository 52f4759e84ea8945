/*
 * Describes one problem found in a resource-usage plan entry and turns it into display text and a
 * list of offered fixes. The constructors keep only the Ids of the involved resource-used objects
 * plus the ResourcesManager. ResourceUsed and AdditionalResourceUsed are therefore fetched again
 * through GetRUById each time they are read, including while Text, CollisionType and GetSolutions
 * run. The collision type chosen at construction drives every switch in the class: the message
 * template, the label appended to the category name, whether the collision is critical and which
 * solutions are yielded.
 */
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Model.ResourcesUsed;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    using System.Collections.Generic;

    using SelroLia.DOCs.Common.Extensions;

    using SelroLia.DOCs.References.ProjectManagement;
    using SelroLia.DOCs.References.ProjectResources;

    /// <summary>
    /// Коллизия в плане использования ресурса
    /// </summary>
    public class ResourceCollision : Collision
    {
        /// <summary>
        /// Менеджер ресурсов
        /// </summary>
        public ResourcesManager ResourceManager { get; }

        /// <summary>
        /// Тип колизии в плане ресурсов
        /// </summary>
        public ResourceCollisionType ResourceCollisionType => _resourceCollisionType;

        /// <summary>
        /// Fixed at construction; IsCritical is true only when it is ResourceIsNotSet.
        /// </summary>
        private readonly ResourceCollisionType _resourceCollisionType;

        private readonly int _ruId;

        private readonly int _additionalRuId;

        /// <summary>
        /// The base constructor receives the task and null. resourceUsed must not be null, because
        /// its Id is read at once; the object itself is not kept, only its Id.
        /// </summary>
        public ResourceCollision(ProjectElement task, ResourcesUsedReferenceObject resourceUsed, ResourcesManager resourceManager, ResourceCollisionType parameter)
            : base(task, null)
        {
            ResourceManager = resourceManager;
            _ruId = resourceUsed.SystemFields.Id;
            _resourceCollisionType = parameter;
        }

        /// <summary>
        /// Runs the four-argument constructor first, then records the second object's Id; with the
        /// shorter constructor _additionalRuId stays 0.
        /// </summary>
        public ResourceCollision(ProjectElement task, ResourcesUsedReferenceObject resourceUsed, ResourcesUsedReferenceObject additionalResourceUsed, ResourcesManager resourceManager, ResourceCollisionType parameter)
            : this(task, resourceUsed, resourceManager, parameter)
        {
            _additionalRuId = additionalResourceUsed.SystemFields.Id;
        }

        /// <inheritdoc/>
        public override bool IsCritical => _resourceCollisionType == ResourceCollisionType.ResourceIsNotSet;

        /// <summary>
        /// Resolved through the manager on every access rather than cached, so each read reflects
        /// whatever the manager returns for the stored Id at that moment.
        /// </summary>
        public ResourcesUsedReferenceObject ResourceUsed => ResourceManager.GetRUById(_ruId);

        public ResourcesUsedReferenceObject AdditionalResourceUsed => ResourceManager.GetRUById(_additionalRuId);

        /// <inheritdoc/>
        public override string Text => _resourceCollisionType switch
        {
            ResourceCollisionType.NeedToRecalc => string.Format(Resources.ProjectManagement.Texts.ResourceUsageNeedToRecalc, ResourceUsed),
            ResourceCollisionType.OutOfProjectTime => string.Format(Resources.ProjectManagement.Texts.ResourceUsageHasWrongWorkTime, ResourceUsed, Master),
            ResourceCollisionType.WrongPlanningSpace => string.Format(Resources.ProjectManagement.Texts.ResourceUsageHasWrongPlanningSpace, ResourceUsed, Master),
            ResourceCollisionType.GroupIsNotSet => string.Format(Resources.ProjectManagement.Texts.ResourceUsageGroupNotSet, ResourceUsed),
            ResourceCollisionType.AmbiguousGroup => string.Format(Resources.ProjectManagement.Texts.ResourceUsageHasAmbiguousGroup, ResourceUsed),
            ResourceCollisionType.UnitNoSet => string.Format(Resources.ProjectManagement.Texts.ResourceUsageUnitNotSet, ResourceUsed),
            ResourceCollisionType.ViolatedDatesInSequence => string.Format(Resources.ProjectManagement.Texts.ViolatedDatesInSequence, ResourceUsed, AdditionalResourceUsed),
            ResourceCollisionType.MissingNumbersInSequence => Resources.ProjectManagement.Texts.MissingNumbersInSequence,
            _ => string.Empty
        };

        /// <inheritdoc/>
        public override string CollisionType
        {
            get
            {
                var s = GetString(_resourceCollisionType);
                // With no label the result is the ResourceUsage text alone; otherwise the label
                // follows a colon, for example OutOfProjectTime gives ResourceUsage, ": " and the
                // NonWorkingTime text. Types that GetString leaves out, such as ResourceIsNotSet,
                // take the first form.
                return string.IsNullOrEmpty(s) ? Resources.ProjectManagement.Texts.ResourceUsage : Resources.ProjectManagement.Texts.ResourceUsage + ": " + s;
            }
        }

        /// <summary>
        /// Получить строку типа коллизии
        /// </summary>
        /// <param name="collisionType"></param>
        /// <returns></returns>
        private static string GetString(ResourceCollisionType collisionType) => collisionType switch
        {
            ResourceCollisionType.NeedToRecalc => Resources.ProjectManagement.Texts.Workload,
            ResourceCollisionType.OutOfProjectTime => Resources.ProjectManagement.Texts.NonWorkingTime,
            ResourceCollisionType.WrongPlanningSpace => Resources.ProjectManagement.Texts.PlanningSpace,
            ResourceCollisionType.GroupIsNotSet => Resources.ProjectManagement.Texts.GroupIsNotSet,
            ResourceCollisionType.AmbiguousGroup => Resources.ProjectManagement.Texts.AmbiguousGroup,
            ResourceCollisionType.OutOfGroupTimeInclude => Resources.ProjectManagement.Texts.OutOfGroupTimeInclude,
            ResourceCollisionType.PartialOutOfGroupTimeInclude => Resources.ProjectManagement.Texts.PartialOutOfGroupTimeInclude,
            ResourceCollisionType.ChildOutOfGroupTimeInclude => Resources.ProjectManagement.Texts.ChildOutOfGroupTimeInclude,
            ResourceCollisionType.UnitNoSet => Resources.ProjectManagement.Texts.UnitNotSet,
            ResourceCollisionType.ViolatedDatesInSequence => Resources.ProjectManagement.Texts.ViolatedDatesInResourcesUsedSequence,
            ResourceCollisionType.MissingNumbersInSequence => Resources.ProjectManagement.Texts.MissingNumbersInSequence,
            _ => string.Empty
        };

        /// <inheritdoc/>
        public override CollisionCategories CollisionCategory => CollisionCategories.Resources;

        /// <summary>
        /// Lazy iterator: nothing runs, and ResourceUsed is not looked up, until a caller
        /// enumerates it. Each case breaks out of the switch, so EditResourceInPropertyDialog is
        /// yielded last for every collision type, and types without a case yield only it.
        /// </summary>
        public override IEnumerable<SolutionType> GetSolutions()
        {
            switch (_resourceCollisionType)
            {
                case ResourceCollisionType.NeedToRecalc:
                    yield return SolutionType.RecalcResource;
                    break;

                case ResourceCollisionType.OutOfProjectTime:
                    yield return SolutionType.MoveRUToProjectStart;
                    // The second option is offered only for an actual usage; otherwise the move to
                    // project start is the only option before the dialog option.
                    if (ResourceUsed.IsActual)
                    {
                        yield return SolutionType.MoveProjectToRUActualStart;
                    }

                    break;

                case ResourceCollisionType.WrongPlanningSpace:
                    yield return SolutionType.ChangeResourceUsedPlanningSpace;
                    break;

                case ResourceCollisionType.GroupIsNotSet:
                    // SetDefaultResourceGroup is skipped when HasAmbiguousGroup reports true,
                    // leaving just the dialog option.
                    if (!ResourceUsed.HasAmbiguousGroup())
                    {
                        yield return SolutionType.SetDefaultResourceGroup;
                    }

                    break;

                case ResourceCollisionType.ViolatedDatesInSequence:
                    yield return SolutionType.DisplaceRuEnd;
                    yield return SolutionType.DisplaceRuStart;
                    break;

                case ResourceCollisionType.MissingNumbersInSequence:
                    yield return SolutionType.CorrectOrderIndexes;
                    break;
            }

            yield return SolutionType.EditResourceInPropertyDialog;
        }
    }
}

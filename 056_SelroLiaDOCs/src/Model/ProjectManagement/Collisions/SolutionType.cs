/*
 * Lists the solutions that can be offered for a collision. They cover opening dialogs or related
 * objects, aligning dates between parent and child and between supervisor and subordinate, and
 * changing or deleting dependencies. They also cover placing a slave relative to its master,
 * marker and hierarchy repairs, and corrections to resource use.
 */
namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    public enum SolutionType
    {
        EditTaskInPropertyDialog,
        EditResourceInPropertyDialog,
        GoToSlaveObject,
        SetChildStartDate,
        SetParentStartDate,
        SetChildEndDate,
        SetParentEndDate,
        ShiftToWorkTime,
        /// <summary>
        /// The four Update values carry the same finish and start pairings as the first four
        /// members of DependencyType.
        /// </summary>
        DeleteDependency,
        UpdateDependencyFinishToStart,
        UpdateDependencyFinishToFinish,
        UpdateDependencyStartToStart,
        UpdateDependencyStartToFinish,
        /// <summary>
        /// The twelve values from here on combine Nearest, Minimum or Maximum with four pairings of
        /// a slave's start or end and a master's end or start, giving 3 times 4 values.
        /// </summary>
        SetNearestSlaveStartFromMasterEnd,
        SetMinimumSlaveStartFromMasterEnd,
        SetMaximumSlaveStartFromMasterEnd,
        SetNearestSlaveStartFromMasterStart,
        SetMinimumSlaveStartFromMasterStart,
        SetMaximumSlaveStartFromMasterStart,
        SetNearestSlaveEndFromMasterEnd,
        SetMinimumSlaveEndFromMasterEnd,
        SetMaximumSlaveEndFromMasterEnd,
        SetNearestSlaveEndFromMasterStart,
        SetMinimumSlaveEndFromMasterStart,
        SetMaximumSlaveEndFromMasterStart,
        CopyLinkedParameters,
        SelectLinkedObject,
        UncheckMarker,
        SetChildrenAsMarkers,
        RemoveMarkerChildren,
        ExpandParentDate,

        RecalcResource,

        RepairHierachy,

        MoveRUToProjectStart,
        MoveProjectToRUActualStart,
        ChangeResourceUsedPlanningSpace,
        SetDefaultResourceGroup,
        SelectResourceGroup,
        SelectResourceGroupMatchingTimeUsing,
        SetBaseUnitForResourcesUsed,

        GoToResourceReferenceObject,

        DeclarifyResourceUsing,
        SelectOtherResourceFromSameGroup,
        DeclarifyResourceUsingWithSpliting,

        TrimResourceUsedByGroupTimeInclude,

        SetSupervisorDates,
        SetSubordinateDates,

        DisplaceRuEnd,
        DisplaceRuStart,

        CorrectOrderIndexes,

        CutGroupUsedByIncludedTypes,
        RemoveLeastCommonIncludedTypeRu,
        MoveToRootLeastCommonIncludedTypeRu,
        RemoveGroupUsed
    }
}

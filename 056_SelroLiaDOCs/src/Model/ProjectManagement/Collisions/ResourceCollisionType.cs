/*
 * Lists the kinds of resource collision: timing against the project or group periods, missing
 * settings such as group, calendar, resource or unit, sequence problems, and mixed types in a
 * group.
 */
namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    public enum ResourceCollisionType
    {
        OutOfProjectTime,
        NeedToRecalc,
        WrongPlanningSpace,
        GroupIsNotSet,
        AmbiguousGroup,
        OutOfGroupTimeInclude,
        PartialOutOfGroupTimeInclude,
        ChildOutOfGroupTimeInclude,
        CalendarIsEmpty,
        ResourceIsNotSet,
        UnitNoSet,
        ViolatedDatesInSequence,
        MissingNumbersInSequence,
        NonExpendableResourceDifferentTypesInGroupUsed
    }
}

/*
 * Enumerates 23 context keys with implicit values from 0. A member inserted mid-list renumbers
 * every member after it, which matters wherever these values are stored or compared as numbers.
 */
namespace SelroLia.DOCs.Database
{
    public enum QueryContextKeys
    {
        BuildCteTerm,
        BuildCteTermGroup,
        DigitalStructureAppendixTerms,
        FilterLinkedObjects,
        FilterLinkedObjectsAlias,
        FilterLinkedObjectsRelinkedTo,
        LevelObjectsQueryContext,
        AccessTerm,
        ParentId,
        RecursiveFilterPathIndex,
        RecursiveFilterResult,
        SourceSearchFieldParameterContext,
        TargetSearchQuery,
        BasePrePostQueriesEngine,
        Eo,
        FilterByBackLinkExists,
        FilterByHierarchyTable,
        HierarchyAliases,
        IsOrderByAction,
        PopInvalidate,
        QueryLevel,
        RecursiveFilterPathItemId,
        SelectIncludedQualifiers,
    }
}

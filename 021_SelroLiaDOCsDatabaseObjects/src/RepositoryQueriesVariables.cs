/*
 * Keeps upper-case, underscore-separated string values for repository query variables; unlike
 * RepositoryQueriesNames, each value differs from its identifier, so renaming a constant leaves
 * its string unchanged.
 */
#pragma warning disable SA1600 // Elements should be documented

namespace SelroLia.DOCs.DatabaseObjects
{
    public static class RepositoryQueriesVariables
    {
        public const string AddRootLevel = "ADD_ROOT_LEVEL";
        public const string CreateEmpty = "CREATE_EMPTY";
        public const string DeleteAnchorObjects = "DELETE_ANCHOR_OBJECTS";
        public const string GoToParents = "GO_TO_PARENTS";
        public const string RestrictedByLevel = "RESTRICTED_BY_LEVEL";
        public const string UseSpecifiedValues = "USE_SPECIFIED_VALUES";
        public const string WithDigitalStructure = "WITH_DIGITAL_STRUCTURE";
        public const string SimpleHierarchy = "SIMPLE_HIERARCHY";
    }
}

/*
 * Holds repository query names as string constants. All but one use nameof, so each value is
 * exactly its identifier and renaming a constant also changes the string it carries.
 */
namespace SelroLia.DOCs.DatabaseObjects
{
    public static class RepositoryQueriesNames
    {
        public const string NonRecursiveCycle = nameof(NonRecursiveCycle);

        /// <summary>
        /// Unlike its neighbours this value is a literal rather than its own name: the identifier
        /// has no underscore, while the string ends in one.
        /// </summary>
        public const string RestoreReferenceAccessRightsPrefix
            = "RestoreReferenceAccessRights_";

        // Запросы для различных баз
        public const string Create_xRefsIntArrayTable = nameof(Create_xRefsIntArrayTable);
        public const string CreateCredentialViews = nameof(CreateCredentialViews);
        public const string CreateCredentialViewsTemplates = nameof(CreateCredentialViewsTemplates);
        public const string DropCredentialViews = nameof(DropCredentialViews);
        /// <summary>
        /// ExtendedParametersAutoView, ExtendedParametersAutoViewBit and
        /// ExtendedValuesSetupObjectKey repeat the three member names of the
        /// AutoCreateObjectResources enum.
        /// </summary>
        public const string ExtendedParametersAutoView = nameof(ExtendedParametersAutoView);
        public const string ExtendedParametersAutoViewBit = nameof(ExtendedParametersAutoViewBit);
        public const string FindComputedColumns = nameof(FindComputedColumns);
        public const string FindComputedColumnsDefinition = nameof(FindComputedColumnsDefinition);
        public const string NonRecursiveAllParents = nameof(NonRecursiveAllParents);
        public const string RebuildObjAVerIndexesAsNotUnique = nameof(RebuildObjAVerIndexesAsNotUnique);
        public const string GetAccessForObjects = nameof(GetAccessForObjects);
        public const string GetAccessForOwner = nameof(GetAccessForOwner);
        public const string GetAccessForStages = nameof(GetAccessForStages);
        public const string NonRecursiveScript = nameof(NonRecursiveScript);
        public const string ReorderReferenceObjects = nameof(ReorderReferenceObjects);
        public const string ExtendedValuesSetupObjectKey = nameof(ExtendedValuesSetupObjectKey);

    }
}

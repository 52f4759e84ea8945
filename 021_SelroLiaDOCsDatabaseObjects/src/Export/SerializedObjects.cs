/*
 * Lists serialized object kinds with implicit values, from GuidKey at 0 to DialogPage at 21;
 * numbers follow declaration order, so inserting or reordering members changes them.
 */
namespace SelroLia.DOCs.DatabaseObjects.Export
{
    internal enum SerializedObjects
    {
        GuidKey,
        ParameterGroupCollection,
        ReferenceClassesInfo,
        Settings,
        ParameterGroupDialogData,
        ReferenceDataObject,
        HierarchyLinkData,
        Signature,
        SignatureType,
        ExternalLinkedObject,
        SchemeData,
        StageAccessGroup,
        Catalog,
        WorkingPage,
        ClientConfiguration,
        ProductStructureExcludedLink,
        ServerEventHandler,
        Access,
        AccessFilter,
        ClassGroupSettings,
        AccessGroup,
        DialogPage,
    }
}

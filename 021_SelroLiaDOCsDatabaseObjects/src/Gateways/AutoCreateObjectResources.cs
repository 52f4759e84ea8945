/*
 * Names three resources with implicit values 0 to 2, matching three RepositoryQueriesNames
 * constants by name.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal enum AutoCreateObjectResources
    {
        ExtendedParametersAutoView,
        ExtendedParametersAutoViewBit,
        ExtendedValuesSetupObjectKey,
    }
}

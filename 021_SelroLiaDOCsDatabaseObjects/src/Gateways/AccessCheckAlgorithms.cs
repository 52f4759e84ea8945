/*
 * Numbers four access-check strategies from 1 to 4; 0, the default value, has no member.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal enum AccessCheckAlgorithms
    {
        IncludeInToMainQuery = 1,
        UseCteAndJoin = 2,
        UseCteAndExists = 3,
        UseCteAndUseExistsInCase = 4,
    }
}

/*
 * All, value 0, is the default; ReferencesAndCommon is 3, declared after None at 2.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public enum LoadChildParameterGroupsMode
    {
        All = 0,
        ReferencesOnly = 1,
        None = 2,
        ReferencesAndCommon = 3,
    }
}

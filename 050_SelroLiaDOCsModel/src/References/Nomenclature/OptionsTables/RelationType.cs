/*
 * How an option relates in a table, numbered from 1: four minor kinds, then two major kinds.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    public enum RelationType
    {
        AppliedMinor = 1,
        AppliedByDefaultMinor,
        AppliedOptionallyMinor,
        NotAppliedMinor,
        AppliedMajor,
        NotAppliedMajor
    }
}

/*
 * Whether an option has an impact: No is 0, Yes is 1.
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    public enum OptionImpactKind
    {
        No, Yes
    }
}

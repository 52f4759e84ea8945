/*
 * Whether project options are minor (0) or major (1).
 */
namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    public enum ProjectOptionsKind
    {
        Minor, Major
    }
}

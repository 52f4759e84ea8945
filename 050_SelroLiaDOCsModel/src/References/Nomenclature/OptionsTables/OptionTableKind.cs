/*
 * Kind of option table: minor, major or diversity, valued 0 to 2.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    public enum OptionTableKind
    {
        Minor,
        Major,
        Diversity   
    }
}

/*
 * Value type of a characteristic; numbering starts at 1, so no member has value 0.
 */
namespace SelroLia.DOCs.Model.References.Characteristics
{
    public enum CharacteristicsDataType : int
    { 
        Int = 1, Float = 2, String = 3, Boolean = 4, Date = 5, RangeOfValues = 6
    }
}

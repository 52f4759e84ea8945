/*
 * Classifies DynamicDataType values: IsNumeric returns true for the eleven integer, real, rational
 * and fixed types listed in its switch, and the discard arm makes every other value return false.
 */
namespace SelroLia.DOCs.Common.Extensions
{
    using SelroLia.DOCs.Data;

    public static class DynamicDataExtensions
    {
        public static bool IsNumeric(this DynamicDataType currentType)
        {
            // A new numeric member must be added as an arm here, or it falls to false.
            return currentType switch
            {
                DynamicDataType.IntegerType  => true,
                DynamicDataType.RealType     => true,
                DynamicDataType.Int64Type    => true,
                DynamicDataType.RationalType => true,
                DynamicDataType.FixedType    => true,
                DynamicDataType.UInt8Type    => true,
                DynamicDataType.Int8Type     => true,
                DynamicDataType.UInt16Type   => true,
                DynamicDataType.Int16Type    => true,
                DynamicDataType.UInt32Type   => true,
                DynamicDataType.Int32Type    => true,
                var _                         => false
            };
        }
    }
}

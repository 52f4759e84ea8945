/*
 * Extension methods for any enum value that fetch its FieldDataTypeAttribute via
 * EnumFieldDataTypeHelper<TEnum>, returning either the attribute itself or only its Type, which is
 * null when no attribute comes back.
 */
#region Using Directives

using System;

#endregion

namespace SelroLia.DOCs.Data
{
    public static class EnumFieldDataTypeExtensions
    {
        public static ParameterTypeId? GetFieldDataType<TEnum>(this TEnum value) where TEnum : Enum
        {
            return EnumFieldDataTypeHelper<TEnum>
                .GetFieldDataType(value)?.Type;
        }

        public static FieldDataTypeAttribute GetFieldDataTypeAttr<TEnum>(this TEnum value) where TEnum : Enum
        {
            return EnumFieldDataTypeHelper<TEnum>
                .GetFieldDataType(value);
        }
    }
}

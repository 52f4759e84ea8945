/*
 * Turns a ParameterTypeId into display text for WPF bindings: a resource string for the type
 * followed by the enum name in parentheses. Conversion is one way, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Common.Converters
{
    using Resources = SelroLia.DOCs.DbObfuscatorUI.Properties.Resources;

    /// <summary>Конвертер типа параметра в строку.</summary>
    public class ParameterTypeIdToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing cast: a null or a boxed value of another type throws here.
            var parameterTypeId = (ParameterTypeId) value;

            // Each listed type maps to its own resource string; any other value, including a
            // number with no enum member, gets an empty label.
            var result = parameterTypeId switch
            {
                ParameterTypeId.Int => Resources.ParameterTypeInt,
                ParameterTypeId.BigInt => Resources.ParameterTypeBigInt,
                ParameterTypeId.Date => Resources.ParameterTypeDate,
                ParameterTypeId.Time => Resources.ParameterTypeTime,
                ParameterTypeId.DateTime => Resources.ParameterTypeDateTime,
                ParameterTypeId.Decimal => Resources.ParameterTypeDecimal,
                ParameterTypeId.Money => Resources.ParameterTypeMoney,
                ParameterTypeId.Float => Resources.ParameterTypeFloat,
                ParameterTypeId.Real => Resources.ParameterTypeReal,
                ParameterTypeId.NChar => Resources.ParameterTypeNChar,
                ParameterTypeId.NText => Resources.ParameterTypeNText,
                ParameterTypeId.NVarChar => Resources.ParameterTypeNVarChar,
                ParameterTypeId.Text => Resources.ParameterTypeText,
                ParameterTypeId.VarChar => Resources.ParameterTypeVarChar,
                _ => string.Empty,
            };

            // Example: ParameterTypeId.Int gives the Int resource text followed by " (Int)"; an
            // unlisted value gives only " (name)", with a leading space, where name is the enum's
            // name or its number.
            return string.Format("{0} ({1})",result, parameterTypeId);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}

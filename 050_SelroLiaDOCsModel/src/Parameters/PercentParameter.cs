/*
 * Converts new values for a double parameter, reading strings that contain the current culture's
 * percent symbol as percentages and passing any other value straight to the base conversion.
 */
using System;
using System.Globalization;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Parameters
{
    public class PercentParameter : DoubleParameter
    {
        public PercentParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        { }

        protected override double ConvertNewValue(object value)
        {
            string stringResult = value as string;
            if (stringResult != null
                &&
                !string.IsNullOrEmpty(stringResult)
                &&
                stringResult.Contains(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol))
            {
                // Every percent symbol is removed and surrounding whitespace trimmed, so the base
                // conversion sees only the number.
                value = stringResult.Replace(CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, string.Empty).Trim();
                // Scales to a fraction, so a parsed 50 yields 0.5.
                return base.ConvertNewValue(value) * 0.01;
            }

            return base.ConvertNewValue(value);
        }
    }
}

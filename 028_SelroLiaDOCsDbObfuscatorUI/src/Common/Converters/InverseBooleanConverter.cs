/*
 * Negates a bool in both binding directions, for properties that need the opposite of a bound
 * flag.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SelroLia.DOCs.DbObfuscatorUI.Common.Converters
{
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
			=> Convert(value, targetType, parameter, culture);
	}
}

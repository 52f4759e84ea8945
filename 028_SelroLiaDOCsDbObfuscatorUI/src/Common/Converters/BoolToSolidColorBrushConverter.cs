/*
 * Maps a bool to a brush for WPF bindings: false gives black, true gives light gray; ConvertBack
 * always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace SelroLia.DOCs.DbObfuscatorUI.Common.Converters
{
	public class BoolToSolidColorBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing cast throws on null or a non-bool value.
			return !(bool)value ? Brushes.Black : Brushes.LightGray;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
			=> throw new NotSupportedException();
	}
}

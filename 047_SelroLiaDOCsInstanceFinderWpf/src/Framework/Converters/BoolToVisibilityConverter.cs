/*
 * Maps a bound bool to Visibility: true shows the element; false hides it but keeps its layout
 * space, unless the parameter is exactly "Collapsed". Converting back yields true only for
 * Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework.Converters
{
	public class BoolToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((bool)value)
			{
				return Visibility.Visible;
			}
			if (!string.Equals((string)parameter, "Collapsed"))
			{
				return Visibility.Hidden;
			}
			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (Visibility)value == Visibility.Visible;
		}
	}
}

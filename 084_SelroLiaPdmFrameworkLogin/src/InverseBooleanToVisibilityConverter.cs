/*
 * One-way binding converter that shows an element when the bound bool is false and collapses it,
 * taking no layout space, when it is true; ConvertBack is not supported and throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SelroLia.PdmFramework.Login
{
	[ValueConversion( typeof( bool ), typeof( Visibility ) )]
	public class InverseBooleanToVisibilityConverter : IValueConverter
	{
		#region IValueConverter members

		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			// The value must be a bool; null or another type makes the cast throw.
			if ( (bool)value )
			{
				return Visibility.Collapsed;
			}
			return Visibility.Visible;
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		#endregion        
	}
}

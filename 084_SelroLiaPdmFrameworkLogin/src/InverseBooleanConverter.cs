/*
 * Binding converter that negates a bool; ConvertBack does the same negation, so it also works in
 * two-way bindings. A null or non-bool value makes the cast throw.
 */
using System;
using System.Windows.Data;

namespace SelroLia.PdmFramework.Login
{
	[ValueConversion( typeof( bool ), typeof( bool ) )]
	public class InverseBooleanConverter : IValueConverter
	{
		#region IValueConverter members

		public object Convert( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			return !(bool)value;
		}

		public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
		{
			return Convert( value, targetType, parameter, culture );
		}

		#endregion
	}
}

/*
 * Turns a bound number, read as an Int64 by ValuesHelper.GetInt64Value, into a star-sized
 * GridLength of one hundredth of it. A value of 250 gives 2.5*, sharing space in proportion with
 * sibling star columns.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class WidthConverter : IValueConverter
    {
        public static WidthConverter Instance { get; } = new WidthConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new GridLength(ValuesHelper.GetInt64Value(value) / 100.0, GridUnitType.Star);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Shows an element only when its bound value, read as an Int32 by ValuesHelper.GetInt32Value, is
 * positive. Zero or a negative value gives Hidden, which keeps the element's layout space, unlike
 * Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class VisibilityConverter : IValueConverter
    {
        public static VisibilityConverter Instance { get; } = new VisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ValuesHelper.GetInt32Value(value) > 0 ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

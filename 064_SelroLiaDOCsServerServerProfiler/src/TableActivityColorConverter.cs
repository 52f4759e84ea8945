/*
 * Colors table activity for display: a Writes value becomes red and every other
 * ToolkitTableActivity value black.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class TableActivityColorConverter : IValueConverter
    {
        public static TableActivityColorConverter Instance { get; } = new TableActivityColorConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed ToolkitTableActivity, and the result is a Color struct,
            // not a Brush.
            ToolkitTableActivity tableActivity = (ToolkitTableActivity)value;
            return tableActivity == ToolkitTableActivity.Writes ? Colors.Red : Colors.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Reads the static properties of the WPF Brushes and Colors classes by reflection and returns each
 * as a name and value pair. Both public methods go through the generic GetItems helper, and every
 * call builds a new list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Media;

namespace SelroLia.DOCs.UI.Utils.Images
{
	public static class BrushManager
	{
		public static ReadOnlyCollection<Tuple<string, SolidColorBrush>> GetBrushes()
		{
			return GetItems<SolidColorBrush>(typeof(Brushes)).AsReadOnly();
		}

		public static ReadOnlyCollection<Tuple<string, Color>> GetColors()
		{
			return GetItems<Color>(typeof(Colors)).AsReadOnly();
		}

		private static List<Tuple<string, T>> GetItems<T>(Type itemsType)
		{
			var result = new List<Tuple<string, T>>();

			foreach (var propertyInfo in itemsType.GetProperties(BindingFlags.Public | BindingFlags.Static))
			{
				// A property is skipped unless its type is exactly T, so only entries of the
				// requested kind are returned.
				if (propertyInfo.PropertyType != typeof(T))
					continue;

				result.Add(new Tuple<string, T>(propertyInfo.Name, (T)propertyInfo.GetValue(null, null)));
			}

			return result;
		}
	}
}

using System;
using System.Collections;
using System.Globalization;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Helpers
{
	public static partial class ObjectHelper
	{
		/// <summary>
		/// Copies a sequence into a List of the given item type (by default the sequence's own item
		/// type, or the type of its first item), converting items where needed. Null when the
		/// sequence is null or an item cannot be converted.
		/// </summary>
		public static object CastListTypeOrNull(this IEnumerable source, Type type = null)
		{
			if (source == null)
				return null;

			if (type == null || type == typeof(object))
			{
				type = source.GetType().GetGenericArgumentType();
				if (type == null || type == typeof(object))
				{
					foreach (var item in source)
					{
						if (item != null)
						{
							type = item.GetType();
							break;
						}
					}
				}
			}

			if (type == null)
				type = typeof(object);

			var list = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(type));
			var target = Nullable.GetUnderlyingType(type) ?? type;
			try
			{
				foreach (var item in source)
				{
					if (item == null || type.IsInstanceOfType(item))
						list.Add(item);
					else
						list.Add(target.IsEnum ? Enum.ToObject(target, item) : Convert.ChangeType(item, target, CultureInfo.InvariantCulture));
				}
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
			{
				return null;
			}

			return list;
		}
	}
}

/*
 * Recognises array-variable names of the form "NAME[type]" and converts a value to that variable's
 * item type. IsArrayTypeVariable tests a name, ExtractVariableName gives its uppercased base, and
 * ExtractVariableType maps the bracket text to an ItemType. GetArrayTypeValue turns a text, a
 * sequence or a single value into items and converts each one with ConvertItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common.PreprocessorArrays;

namespace SelroLia.DOCs.Common.PreprocessorValues
{
	/// <summary>
	/// An array variable is named with its item type in brackets: "IDS[int]"; empty brackets mean
	/// strings. Its value is stored as object[] of that type, a text value split at commas.
	/// </summary>
	internal static class ArrayVariableExtensions
	{
		/// <summary>
		/// Keys are compared ignoring case, so "IDS[INT]" works. The empty key makes "[]" mean
		/// strings.
		/// </summary>
		private static readonly Dictionary<string, ItemType> _types = new Dictionary<string, ItemType>(StringComparer.OrdinalIgnoreCase)
		{
			{ string.Empty, ItemType.String },
			{ TypeName.String, ItemType.String },
			{ TypeName.Bool, ItemType.Bool },
			{ TypeName.Int, ItemType.Int },
			{ TypeName.Long, ItemType.Long },
			{ TypeName.Double, ItemType.Double },
			{ TypeName.Decimal, ItemType.Decimal },
			{ TypeName.DateTime, ItemType.DateTime },
			{ TypeName.Version, ItemType.Version },
		};

		internal static bool IsArrayTypeVariable(this string variable)
		{
			if (string.IsNullOrWhiteSpace(variable))
				return false;

			var name = variable.Trim();
			var open = name.IndexOf('[');
			// open > 0 requires a name before the bracket, so "[int]" is refused. For "IDS[int]",
			// open is 3, and Substring(4, 3) gives "int". An unknown type such as "IDS[foo]" gives
			// false.
			return open > 0 && name.EndsWith("]") && _types.ContainsKey(name.Substring(open + 1, name.Length - open - 2).Trim());
		}

		internal static string ExtractVariableName(this string variable)
		{
			var name = variable.Trim();
			var open = name.IndexOf('[');
			// "ids[int]" becomes "IDS". A name without a bracket is uppercased whole.
			return (open > 0 ? name.Substring(0, open) : name).Trim().ToUpper();
		}

		internal static ItemType ExtractVariableType(this string variable)
		{
			var name = variable.Trim();
			var open = name.IndexOf('[');
			if (open < 0 || !name.EndsWith("]"))
				return ItemType.String;

			return _types.TryGetValue(name.Substring(open + 1, name.Length - open - 2).Trim(), out var type) ? type : ItemType.String;
		}

		internal static object[] GetArrayTypeValue(this string variable, object value)
		{
			var type = variable.ExtractVariableType();
			IEnumerable<object> items;
			switch (value)
			{
				case null:
					items = Enumerable.Empty<object>();
					break;
				case string text:
					// "1,,2" gives "1" and "2". A blank entry such as " " survives the split and
					// is trimmed to an empty string.
					items = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => (object)s.Trim());
					break;
				// The string case must come first: a string is also IEnumerable and would
				// otherwise be split into chars.
				case IEnumerable enumerable:
					items = enumerable.Cast<object>();
					break;
				default:
					// A single scalar becomes an array with one item.
					items = new[] { value };
					break;
			}

			// ToArray converts every item at once, so an item that can't be converted throws here.
			return items.Select(item => ConvertItem(item, type)).ToArray();
		}

		private static object ConvertItem(object item, ItemType type)
		{
			var culture = CultureInfo.InvariantCulture;
			switch (type)
			{
				case ItemType.Bool:
					return Convert.ToBoolean(item, culture);
				case ItemType.Int:
					return Convert.ToInt32(item, culture);
				case ItemType.Long:
					return Convert.ToInt64(item, culture);
				case ItemType.Double:
					return Convert.ToDouble(item, culture);
				case ItemType.Decimal:
					return Convert.ToDecimal(item, culture);
				case ItemType.DateTime:
					return Convert.ToDateTime(item, culture);
				case ItemType.Version:
					// A Version item is kept as it is. Anything else is parsed from its text, as
					// in "1.2.3".
					return item as Version ?? Version.Parse(Convert.ToString(item, culture));
				default:
					return Convert.ToString(item, culture);
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Reads the FieldDataType attributes of an enum's members once per enum type.
	/// </summary>
	internal static class EnumFieldDataTypeHelper<TEnum> where TEnum : Enum
	{
		private static readonly Dictionary<TEnum, FieldDataTypeAttribute> _attributes = Load();

		/// <summary>
		/// The attribute of the member, or null when it has none.
		/// </summary>
		public static FieldDataTypeAttribute GetFieldDataType(TEnum value)
		{
			return _attributes.TryGetValue(value, out var attribute) ? attribute : null;
		}

		private static Dictionary<TEnum, FieldDataTypeAttribute> Load()
		{
			var result = new Dictionary<TEnum, FieldDataTypeAttribute>();
			foreach (var field in typeof(TEnum).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				var attribute = field.GetCustomAttribute<FieldDataTypeAttribute>();
				var value = (TEnum)field.GetValue(null);
				if (attribute != null && !result.ContainsKey(value))
					result.Add(value, attribute);
			}

			return result;
		}
	}
}

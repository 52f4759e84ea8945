using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// FieldDataType attributes of the members of one enum, read once.
	/// </summary>
	internal static class EnumFieldDataTypeHelper<TEnum> where TEnum : Enum
	{
		private static readonly Dictionary<TEnum, FieldDataTypeAttribute> Attributes = typeof(TEnum)
			.GetFields(BindingFlags.Public | BindingFlags.Static)
			.Select(f => new { Value = (TEnum)f.GetValue(null), Attribute = f.GetCustomAttribute<FieldDataTypeAttribute>() })
			.Where(x => x.Attribute != null)
			.GroupBy(x => x.Value)
			.ToDictionary(g => g.Key, g => g.First().Attribute);

		public static FieldDataTypeAttribute GetFieldDataType(TEnum value)
		{
			return Attributes.TryGetValue(value, out FieldDataTypeAttribute attribute) ? attribute : null;
		}
	}
}

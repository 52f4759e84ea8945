/*
 * Builds table metadata from an enum and reads column names from its members.
 */
using System;
using System.Reflection;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class TableInfoExtensions
	{
		/// <summary>
		/// The table name comes from TableInfoAttribute, or else from the enum's type name. Each
		/// member becomes a field, configured by its FieldInfoAttribute or else as a non-nullable
		/// String with size and precision 0.
		/// </summary>
		public static TableInfo Get<TEnum>() where TEnum : Enum
		{
			var type = typeof(TEnum);
			var info = new TableInfo(type.GetAttribute<TableInfoAttribute>()?.Name ?? type.Name);

			var fields = type.GetFields();
			foreach(var field in fields) {
				if(!field.Attributes.HasFlag(FieldAttributes.Public)) continue;
				// Enum members are public static literal fields. This check skips the enum's
				// public instance value field, which GetFields also returns.
				if(!field.Attributes.HasFlag(FieldAttributes.Static) && !field.Attributes.HasFlag(FieldAttributes.Literal)) continue;
				var attribute = field.GetAttribute<FieldInfoAttribute>();
				if(attribute != null) info.AddField(attribute.Name ?? field.Name, attribute.Type, attribute.Nullable, attribute.Size, attribute.Precision);
				else info.AddField(field.Name, DataTypes.String, false, 0, 0);
			}

			return info;
		}

		public static String GetFieldName<TEnum>(TEnum field) where TEnum : Enum
		{
			// Falls back to the member's own text when no field matches that text or the field has
			// no FieldInfoAttribute name.
			var name = AdvancedEnumsExtensions.EnumToString(field);
			var fieldName = typeof(TEnum).GetField(name)?.GetAttribute<FieldInfoAttribute>()?.Name;
			if (fieldName == null) fieldName = name;
			return fieldName;
		}
		
	}
}

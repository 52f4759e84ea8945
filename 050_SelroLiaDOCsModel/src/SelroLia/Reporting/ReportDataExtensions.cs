using System;
using System.Collections;
using System.Data;
using System.Globalization;

namespace SelroLia.Reporting
{
	/// <summary>
	/// Typed reads of report rows and of extended properties. A missing value (no such column or
	/// key, DBNull) reads as the type's default; properties read back from a saved schema are
	/// text and are converted.
	/// </summary>
	public static class ReportDataExtensions
	{
		public static Object GetValue(this DataRow row, String columnName)
		{
			if (row == null || !row.Table.Columns.Contains(columnName))
			{
				return null;
			}

			var value = row[columnName];
			return value == DBNull.Value ? null : value;
		}

		public static String GetString(this DataRow row, String columnName)
		{
			return row.GetValue(columnName)?.ToString();
		}

		public static Boolean GetBool(this DataRow row, String columnName)
		{
			return ConvertTo<Boolean>(row.GetValue(columnName));
		}

		public static Int32 GetInt(this DataRow row, String columnName)
		{
			return ConvertTo<Int32>(row.GetValue(columnName));
		}

		public static T GetValue<T>(this PropertyCollection properties, String key)
		{
			return ConvertTo<T>(properties?[key]);
		}

		public static T? GetNullable<T>(this PropertyCollection properties, String key)
			where T : struct
		{
			var value = properties?[key];
			if (value == null || value == DBNull.Value || value is String text && text.Length == 0)
			{
				return null;
			}

			return ConvertTo<T>(value);
		}

		public static String GetString(this PropertyCollection properties, String key)
		{
			return properties?[key]?.ToString();
		}

		public static Boolean GetBool(this PropertyCollection properties, String key)
		{
			return properties.GetValue<Boolean>(key);
		}

		public static Int32 GetInt(this PropertyCollection properties, String key)
		{
			return properties.GetValue<Int32>(key);
		}

		/// <summary>
		/// A list kept in a property; null when there is none (text is no list).
		/// </summary>
		public static IEnumerable GetEnumerable(this PropertyCollection properties, String key)
		{
			var value = properties?[key];
			return value is String ? null : value as IEnumerable;
		}

		private static T ConvertTo<T>(Object value)
		{
			if (value == null || value == DBNull.Value)
			{
				return default(T);
			}

			if (value is T typed)
			{
				return typed;
			}

			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			var text = value as String;

			if (type.IsEnum)
			{
				return (T)(text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, value));
			}

			if (text != null)
			{
				if (text.Length == 0)
				{
					return default(T);
				}

				if (type == typeof(Guid))
				{
					return (T)(Object)new Guid(text);
				}

				if (type == typeof(DateTime))
				{
					return (T)(Object)DateTime.Parse(text, CultureInfo.InvariantCulture);
				}
			}

			return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}

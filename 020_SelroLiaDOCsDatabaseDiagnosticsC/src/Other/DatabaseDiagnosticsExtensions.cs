/*
 * Extension helpers that let the diagnostics code pass enum members where the XML, query-result
 * and query-builder APIs expect strings. Each helper turns the member into text with EnumToString
 * and forwards the call, so the enum member names must match the element, attribute, column and
 * table names. AddTerm overloads all end in the string version, which also maps the operation type
 * and can quote the value. GetDiagnostics is the exception: it reads the DiagnosticsAttribute on
 * an enum member to get the Type registered for it.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Other
{
	using Database;
	using Database.Select;
	using Database.Terms;

	using Data;
	using SelroLia.DOCs.Data.Search;

	using Common.Extensions;

	using Core;

	using System;
	using System.Xml.Linq;

	static class DatabaseDiagnosticsExtensions
	{
		/// <summary>
		/// The field is found by the value's ToString() name, so diagnosticsType must be a defined
		/// member. It returns null when the member has no DiagnosticsAttribute. The attribute does
		/// not allow multiple use, so index 0 is the only possible entry.
		/// </summary>
		internal static Type GetDiagnostics(this DatabaseDiagnosticsTypes diagnosticsType)
		{
			DiagnosticsAttribute[] attributes = diagnosticsType.GetType().GetField(diagnosticsType.ToString()).GetCustomAttributes(typeof(DiagnosticsAttribute), false) as DiagnosticsAttribute[];

			if (attributes.Length == 0)
			{
				return null;
			}

			return attributes[0].Target;
		}

		public static XAttribute Attribute<TEnum>(this XElement xElement, TEnum enumItem)
			where TEnum : Enum
		{
			// Always allows the upper-case fallback.
			return xElement.Attribute(enumItem.EnumToString(), true);
		}

		/// <summary>
		/// Checks the exact name first, then, only if tryUpper is set, the upper-cased name. For
		/// example, "id" is tried, then "ID". It returns null when neither is present.
		/// </summary>
		public static XAttribute Attribute(this XElement xElement, String name, Boolean tryUpper)
		{
			var attribute = xElement.Attribute(name);

			if (null != attribute)
			{
				return attribute;
			}

			if (!tryUpper)
			{
				return null;
			}

			return xElement.Attribute(name.ToUpper());
		}

		public static XElement Element<TEnum>(this XElement xElement, TEnum enumItem)
			where TEnum : Enum
		{
			return xElement.Element(enumItem.EnumToString());
		}

		public static Object GetValue<TEnum>(this IQueryResultRecord dataRecord, TEnum enumItem)
			where TEnum : Enum
		{
			return dataRecord[enumItem.EnumToString()];
		}

		public static Int32 GetInt32<TEnum>(this IQueryResultRecord dataRecord, TEnum enumItem)
			where TEnum : Enum
		{
			return dataRecord.GetInt32(enumItem.EnumToString());
		}

		public static String ToLower(this Enum enumItem)
		{
			return enumItem.EnumToString().ToLower();
		}

		/// <summary>
		/// Converts both enums to names and forwards to the string overload.
		/// </summary>
		public static Term AddTerm<TEnum1, TEnum2>(this TermBlock termBlock, TEnum1 tableNameItem, TEnum2 tableFieldItem, OperationType operationType, Object value, Boolean quotedValue = false)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			return termBlock.AddTerm(tableNameItem.EnumToString(), tableFieldItem.EnumToString(), operationType, value, quotedValue);
		}

		public static Term AddTerm<TEnum>(this TermBlock termBlock, TEnum tableNameItem, String tableField, OperationType operationType, Object value, Boolean quotedValue = false)
			where TEnum : Enum
		{
			return termBlock.AddTerm(tableNameItem.EnumToString(), tableField, operationType, value, quotedValue);
		}

		/// <summary>
		/// With quotedValue, the value is wrapped in single quotes with inner quotes doubled, so
		/// O'Neil becomes 'O''Neil' and null becomes ''. Without it, the value is passed through
		/// unchanged.
		/// </summary>
		public static Term AddTerm(this TermBlock termBlock, String tableName, String tableField, OperationType operationType, Object value, Boolean quotedValue = false)
		{
			return termBlock.AddTerm(tableName, tableField, operationType.GetOperation(), quotedValue ? String.Format("\'{0}\'", value?.ToString().Replace("\'", "\'\'")) : value);
		}

		/// <summary>
		/// Only the right table name is converted here; the two field enums are passed on as they
		/// are.
		/// </summary>
		public static Term AddTermEquals<TEnum1, TEnum2, TEnum3>(this TermBlock termBlock, String leftTableName, TEnum1 leftTableFieldItem, TEnum2 rightTableNameItem, TEnum3 rightTableFieldItem)
			where TEnum1 : Enum
			where TEnum2 : Enum
			where TEnum3 : Enum
		{
			return termBlock.AddTermEquals(leftTableName, leftTableFieldItem, rightTableNameItem.EnumToString(), rightTableFieldItem);
		}

		public static Join AddJoin<TEnum>(this SelectQueryBuilder selectQueryBuilder, TEnum tableNameItem, JoinType joinType)
			where TEnum : Enum
		{
			return selectQueryBuilder.AddJoin(tableNameItem.EnumToString(), joinType);
		}
	}
}

/*
 * Converts between the mapper's DataTypes enum and the CLR types held in the Types class, in both
 * directions. GetLanguageType chooses a plain or a nullable CLR type from the field's Nullable
 * flag. GetDataType goes the other way, first through the type's TypeCode and then by comparing it
 * with a few Types members. The mapping is lossy: Date, Time and DateTime all give the same CLR
 * type, and GetDataType only ever returns DataTypes.DateTime for that type.
 */
using System;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Queries;
namespace SelroLia.DOCs.SqlMapper.Databases {
	public static class DataTypeExtensions {
		public static Type GetLanguageType(this FieldInfo field) {
			if(field == null) throw new ArgumentNullException(nameof(field));
			// Non-nullable fields use the plain mapping. The nullable mapping differs from it only
			// for value types.
			if(!field.Nullable) return GetLanguageType(field.Type);
			return GetNullableLanguageType(field.Type);
		}

		public static Type GetLanguageType(this DataTypes type)
		{
			switch (type)
			{
				case DataTypes.Bool: return Types.Bool;
				case DataTypes.Byte: return Types.Byte;
				case DataTypes.Short: return Types.Short;
				case DataTypes.Int: return Types.Int;
				case DataTypes.Long: return Types.Long;
				case DataTypes.Float: return Types.Float;
				case DataTypes.Double: return Types.Double;
				case DataTypes.Decimal: return Types.Decimal;
				case DataTypes.String: return Types.String;
				case DataTypes.Guid: return Types.Guid;
				case DataTypes.DateTime: return Types.DateTime;
				case DataTypes.Date: return Types.DateTime;
				case DataTypes.Time: return Types.DateTime;
				case DataTypes.TimeSpan: return Types.TimeSpan;
				case DataTypes.ByteArray: return Types.ByteArray;
				// Any DataTypes value not listed above, such as Unknown, falls back to Object.
				default: return Types.Object;
			}
		}

		private static Type GetNullableLanguageType(this DataTypes type)
		{
			switch (type)
			{
				case DataTypes.Bool: return Types.NullableBool;
				case DataTypes.Byte: return Types.NullableByte;
				case DataTypes.Short: return Types.NullableShort;
				case DataTypes.Int: return Types.NullableInt;
				case DataTypes.Long: return Types.NullableLong;
				case DataTypes.Float: return Types.NullableFloat;
				case DataTypes.Double: return Types.NullableDouble;
				case DataTypes.Decimal: return Types.NullableDecimal;
				// String and byte array are reference types, so the nullable mapping returns the
				// same type as the plain one.
				case DataTypes.String: return Types.String;
				case DataTypes.Guid: return Types.NullableGuid;
				case DataTypes.DateTime: return Types.NullableDateTime;
				case DataTypes.Date: return Types.NullableDateTime;
				case DataTypes.Time: return Types.NullableDateTime;
				case DataTypes.TimeSpan: return Types.NullableTimeSpan;
				case DataTypes.ByteArray: return Types.ByteArray;
				default: return Types.Object;
			}
		}

		public static DataTypes GetDataType(this Type type)
		{
			// An enum type reports the TypeCode of its underlying integer, so an int-based enum
			// maps to Int. Nullable<T> and other types report TypeCode.Object and fall through to
			// GetExtendedDataType.
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return DataTypes.Bool;
				case TypeCode.Byte: return DataTypes.Byte;
				case TypeCode.Int16: return DataTypes.Short;
				case TypeCode.Int32: return DataTypes.Int;
				case TypeCode.Int64: return DataTypes.Long;
				case TypeCode.Single: return DataTypes.Float;
				case TypeCode.Double: return DataTypes.Double;
				case TypeCode.Decimal: return DataTypes.Decimal;
				case TypeCode.String: return DataTypes.String;
				case TypeCode.DateTime: return DataTypes.DateTime;
				default: return GetExtendedDataType(type);
			}
		}

		private static DataTypes GetExtendedDataType(Type type) {
			if(type == Types.Guid) return DataTypes.Guid;
			if(type == Types.TimeSpan) return DataTypes.TimeSpan;
			if(type == Types.ByteArray) return DataTypes.ByteArray;
			// Any type that equals none of these three Types members ends as Unknown.
			return DataTypes.Unknown;
		}
	}
}

/*
 * Converts one column of the current row into the typed DynamicData wrapper that matches an
 * expected .NET type, chosen by the type's TypeCode.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal sealed class DynamicDataReader
	{
		public static DynamicData GetValue(DbDataReader reader, int ordinal, Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					// Boolean is read as a raw value and converted with GetBooleanValue, not with
					// the reader's typed GetBoolean getter.
					return BooleanDynamicData.Create(reader.GetValue(ordinal).GetBooleanValue(false));
				case TypeCode.Byte:
					return ByteDynamicData.Create(reader.GetByte(ordinal));
				case TypeCode.Int16:
					return Int16DynamicData.Create(reader.GetInt16(ordinal));
				case TypeCode.Int32:
					return Int32DynamicData.Create(reader.GetInt32(ordinal));
				case TypeCode.Int64:
					return Int64DynamicData.Create(reader.GetInt64(ordinal));
				case TypeCode.Single:
					return SingleDynamicData.Create(reader.GetFloat(ordinal));
				case TypeCode.Double:
					return DoubleDynamicData.Create(reader.GetDouble(ordinal));
				case TypeCode.Decimal:
					return DecimalDynamicData.Create(reader.GetDecimal(ordinal));
				case TypeCode.DateTime:
					return DateTimeDynamicData.Create(reader.GetDateTime(ordinal));
				case TypeCode.String:
					return StringDynamicData.Create(reader.GetString(ordinal));
				// Guid and byte[] have no TypeCode of their own (both report Object), so they are
				// checked here by exact type. A nullable type such as int? also reports Object and
				// ends in NotSupportedException.
				default:
					if (type == typeof(Guid))
						return GuidDynamicData.Create(reader.GetGuid(ordinal));
					else if (type == typeof(byte[]))
						return ByteArrayDynamicData.Create(reader.GetValue(ordinal) as byte[]);
					break;
			}

			throw new NotSupportedException(type.FullName);
		}
	}
}

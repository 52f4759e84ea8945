/*
 * Maps each DynamicDataType value to the CLR type it stands for, across the seventeen scalar kinds
 * from Boolean to Guid. Wrappers report the same Type whether they hold one value, a nullable, an
 * array or a list, so the result is always the element type and never the container.
 */
using System;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
	public static class DynamicDataTypeExtensions
	{
		/// <summary>
		/// Возвращает тип данных <see cref="System.Type"/> для указанного типа динамических данных 
		/// </summary>
		public static Type GetLanguageType(this DynamicDataType type)
		{
			switch (type)
			{
				case DynamicDataType.Boolean:
					return typeof(System.Boolean);
				case DynamicDataType.Char:
					return typeof(System.Char);
				case DynamicDataType.SByte:
					return typeof(System.SByte);
				case DynamicDataType.Byte:
					return typeof(System.Byte);
				case DynamicDataType.Int16:
					return typeof(System.Int16);
				case DynamicDataType.UInt16:
					return typeof(System.UInt16);
				case DynamicDataType.Int32:
					return typeof(System.Int32);
				case DynamicDataType.UInt32:
					return typeof(System.UInt32);
				case DynamicDataType.Int64:
					return typeof(System.Int64);
				case DynamicDataType.UInt64:
					return typeof(System.UInt64);
				case DynamicDataType.Single:
					return typeof(System.Single);
				case DynamicDataType.Double:
					return typeof(System.Double);
				case DynamicDataType.Decimal:
					return typeof(System.Decimal);
				case DynamicDataType.String:
					return typeof(System.String);
				case DynamicDataType.DateTime:
					return typeof(System.DateTime);
				case DynamicDataType.TimeSpan:
					return typeof(System.TimeSpan);
				case DynamicDataType.Guid:
					return typeof(System.Guid);
			}

			// Any value without a case, such as an undefined number cast to the enum, ends here;
			// the exception message is whatever EnumToString returns for that value.
			throw new NotSupportedException(type.EnumToString());
        }
	}
}

/*
 * DynamicType wraps one arbitrary value so macro code can mix primitives, nullables, strings, byte
 * arrays and icons without explicit casts. Implicit operators wrap values coming in, and convert
 * them going out through Convert.ChangeType. Arithmetic operators turn the wrapped values into
 * constant expression trees, then compile and run a lambda to get a new wrapper. Equality, hashing
 * and formatting all defer to the wrapped value. As a MarshalByRefObject whose lifetime service is
 * null, a remoted instance is not dropped when a lease runs out.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Objects;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public sealed class DynamicType : MarshalByRefObject, IConvertible, IFormattable, IProxyValue
	{
		/// <summary>
		/// Unwrapping a DynamicType argument keeps wrappers from nesting, so Value is the raw
		/// payload and comparisons and conversions see the real type.
		/// </summary>
		internal DynamicType(object value)
		{
			var dynamicType = value as DynamicType;
			Value = dynamicType != null ? dynamicType.Value : value;
		}
		internal object Value
		{
			get;
		}

		/// <summary>
		/// A null lifetime service gives remoting proxies of this object an unlimited lease.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public static implicit operator DynamicType(string value) { return new DynamicType(value); }

		public static implicit operator DynamicType(byte value) { return new DynamicType(value); }
		public static implicit operator DynamicType(byte? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(short value) { return new DynamicType(value); }
		public static implicit operator DynamicType(short? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(ushort value) { return new DynamicType(value); }
		public static implicit operator DynamicType(ushort? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(int value) { return new DynamicType(value); }
		public static implicit operator DynamicType(int? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(uint value) { return new DynamicType(value); }
		public static implicit operator DynamicType(uint? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(long value) { return new DynamicType(value); }
		public static implicit operator DynamicType(long? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(ulong value) { return new DynamicType(value); }
		public static implicit operator DynamicType(ulong? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(bool value) { return new DynamicType(value); }
		public static implicit operator DynamicType(bool? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(float value) { return new DynamicType(value); }
		public static implicit operator DynamicType(float? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(double value) { return new DynamicType(value); }
		public static implicit operator DynamicType(double? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(decimal value) { return new DynamicType(value); }
		public static implicit operator DynamicType(decimal? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(DateTime value) { return new DynamicType(value); }
		public static implicit operator DynamicType(DateTime? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(Guid value) { return new DynamicType(value); }
		public static implicit operator DynamicType(Guid? value) { return new DynamicType(value); }

		public static implicit operator DynamicType(byte[] value) { return new DynamicType(value); }
		/// <summary>
		/// Icons are stored as the image from GetIconImage, so a null icon yields a wrapper holding
		/// null.
		/// </summary>
		public static implicit operator DynamicType(IconObj value) { return new DynamicType(value?.GetIconImage()); }
		public static implicit operator DynamicType(Иконка value) { return new DynamicType(value?.GetIconImage()); }

		/// <summary>
		/// Outgoing conversions go through GetValue: a null wrapper or null payload gives
		/// default(T), so an empty value converts to 0, false or null instead of throwing.
		/// </summary>
		public static implicit operator string(DynamicType value) { return GetValue<string>(value); }

		public static implicit operator byte(DynamicType value) { return GetValue<byte>(value); }
		public static implicit operator byte?(DynamicType value) { return GetValue<byte?>(value); }

		public static implicit operator short(DynamicType value) { return GetValue<short>(value); }
		public static implicit operator short?(DynamicType value) { return GetValue<short?>(value); }

		public static implicit operator ushort(DynamicType value) { return GetValue<ushort>(value); }
		public static implicit operator ushort?(DynamicType value) { return GetValue<ushort?>(value); }

		public static implicit operator int(DynamicType value) { return GetValue<int>(value); }
		public static implicit operator int?(DynamicType value) { return GetValue<int?>(value); }

		public static implicit operator uint(DynamicType value) { return GetValue<uint>(value); }
		public static implicit operator uint?(DynamicType value) { return GetValue<uint?>(value); }

		public static implicit operator long(DynamicType value) { return GetValue<long>(value); }
		public static implicit operator long?(DynamicType value) { return GetValue<long?>(value); }

		public static implicit operator ulong(DynamicType value) { return GetValue<ulong>(value); }
		public static implicit operator ulong?(DynamicType value) { return GetValue<ulong?>(value); }

		public static implicit operator bool(DynamicType value) { return GetValue<bool>(value); }
		public static implicit operator bool?(DynamicType value) { return GetValue<bool?>(value); }

		public static implicit operator double(DynamicType value) { return GetValue<double>(value); }
		public static implicit operator double?(DynamicType value) { return GetValue<double?>(value); }

		public static implicit operator float(DynamicType value) { return GetValue<float>(value); }
		public static implicit operator float?(DynamicType value) { return GetValue<float?>(value); }

		public static implicit operator decimal(DynamicType value) { return GetValue<decimal>(value); }
		public static implicit operator decimal?(DynamicType value) { return GetValue<decimal?>(value); }

		public static implicit operator DateTime(DynamicType value) { return GetValue<DateTime>(value); }
		public static implicit operator DateTime?(DynamicType value) { return GetValue<DateTime?>(value); }

		public static implicit operator Guid(DynamicType value) { return GetValue<Guid>(value); }
		public static implicit operator Guid?(DynamicType value) { return GetValue<Guid?>(value); }

		public static implicit operator byte[](DynamicType value) { return GetValue<byte[]>(value); }
		/// <summary>
		/// The payload is read back as IconImage and rebuilt into an icon object, the reverse of
		/// the incoming icon conversions.
		/// </summary>
		public static implicit operator IconObj(DynamicType value) { return IconObj.CreateInstance(GetValue<IconImage>(value)); }
		public static implicit operator Иконка(DynamicType value) { return Иконка.CreateInstance(GetValue<IconImage>(value)); }

		/// <summary>
		/// The static object.Equals handles null references first and then calls the override. A
		/// wrapper holding null therefore equals a null DynamicType reference, because the override
		/// compares null with null.
		/// </summary>
		public static bool operator ==(DynamicType first, DynamicType second) { return Equals(first, second); }
		public static bool operator !=(DynamicType first, DynamicType second) { return !Equals(first, second); }

		/// <summary>
		/// Increment and decrement make a new wrapper from the computed result. For a byte payload
		/// of 255, ++ gives 0, because the widened int result is converted back to byte unchecked.
		/// </summary>
		public static DynamicType operator ++(DynamicType value) { return Calc(GetDynamicTypeUnaryExpression(value, Expression.Increment)); }
		public static DynamicType operator --(DynamicType value) { return Calc(GetDynamicTypeUnaryExpression(value, Expression.Decrement)); }
		public static DynamicType operator +(DynamicType first, DynamicType second)
		{
			// If either side holds a string, + concatenates, and a null side adds nothing: "a" + 5
			// gives "a5", and "a" + null gives "a".
			if (first?.Value is string || second?.Value is string)
				return string.Concat(first?.Value, second?.Value);

			return Calc(GetDynamicTypeBinaryExpression(first, second, Expression.Add));
		}
		/// <summary>
		/// The second operand is converted to the first operand's runtime type. For int 5 - double
		/// 2.7, Convert.ChangeType rounds 2.7 to 3, so the result is int 2. Int division truncates,
		/// and dividing an int by zero throws when the lambda runs.
		/// </summary>
		public static DynamicType operator -(DynamicType first, DynamicType second) { return Calc(GetDynamicTypeBinaryExpression(first, second, Expression.Subtract)); }
		public static DynamicType operator *(DynamicType first, DynamicType second) { return Calc(GetDynamicTypeBinaryExpression(first, second, Expression.Multiply)); }
		public static DynamicType operator /(DynamicType first, DynamicType second) { return Calc(GetDynamicTypeBinaryExpression(first, second, Expression.Divide)); }

		/// <summary>
		/// Expression trees define no arithmetic operators on byte, so a byte operand is widened to
		/// int, the operation is built on the int, and the result is converted back to byte.
		/// </summary>
		private static UnaryExpression GetDynamicTypeUnaryExpression(DynamicType dynamicValue, Func<Expression, UnaryExpression> expressionCreator)
		{
			if (dynamicValue?.Value?.GetType() == typeof(byte))
				return Expression.Convert(expressionCreator(GetIntConstantExpression(dynamicValue)), typeof(byte));
			
			return expressionCreator(GetConstant(dynamicValue));
		}
		private static Expression GetDynamicTypeBinaryExpression(DynamicType first, DynamicType second, Func<Expression, Expression, BinaryExpression> expressionCreator)
		{
			// Only the first operand's type picks the byte path; a byte second operand with a
			// non-byte first operand goes through GetConstant and takes the first operand's type.
			if (first?.Value?.GetType() == typeof(byte))
				return Expression.Convert(expressionCreator(GetIntConstantExpression(first), GetIntConstantExpression(second)), typeof(byte));

			// Building fails with InvalidOperationException when no operator exists for the two
			// constant types. A null first operand, for example, produces an object-typed
			// constant, which has no arithmetic operators.
			return expressionCreator(GetConstant(first), GetConstant(second, first));
		}

		private static ConstantExpression GetIntConstantExpression(DynamicType dynamicValue)
		{
			// A null payload counts as 0 here. Convert.ChangeType throws OverflowException if the
			// value does not fit in an int.
			return Expression.Constant(Convert.ChangeType(dynamicValue?.Value ?? 0, typeof(int)));
		}
		private static ConstantExpression GetConstant(DynamicType type, DynamicType castType = null)
		{
			var value = type?.Value;
			// Conversion happens only when both values are non-null and their runtime types
			// differ. Otherwise the value is used as is, so mismatched types can still reach the
			// expression factory.
			if (castType != null && value != null && castType.Value != null && value.GetType() != castType.Value.GetType())
				value = Convert.ChangeType(value, castType.Value.GetType());

			return Expression.Constant(value);
		}
		private static DynamicType Calc(Expression expression)
		{
			// Boxing the result to object lets one Func<object> shape serve any result type. A new
			// lambda is compiled on every operator call.
			var result = Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile().Invoke();
			return new DynamicType(result);
		}

		/// <summary>
		/// Hashing the payload, with 0 for null, agrees with Equals, which compares payloads.
		/// </summary>
		public override int GetHashCode() { return Value?.GetHashCode() ?? 0; }
		public override bool Equals(object obj)
		{
			var dynamicType = obj as DynamicType;
			if (dynamicType != null)
				return Equals(this.Value, dynamicType.Value);

			// A raw object is compared directly with the payload, so a wrapper holding 5 equals a
			// boxed 5.
			return Equals(this.Value, obj);
		}
		/// <summary>
		/// A null payload prints as an empty string, never null.
		/// </summary>
		public override string ToString() { return Value?.ToString() ?? string.Empty; }

		private static T GetValue<T>(DynamicType value) { return value == null || value.Value == null ? default(T) : value.ToType<T>(null); }

		/// <summary>
		/// An IConvertible payload reports its own code. Null reports Empty, and any other object,
		/// such as a byte array, reports Object.
		/// </summary>
		public TypeCode GetTypeCode() { return (Value as IConvertible)?.GetTypeCode() ?? (Value == null ? TypeCode.Empty : TypeCode.Object); }
		public bool ToBoolean(IFormatProvider provider) { return ToType<bool>(provider); }
		public byte ToByte(IFormatProvider provider) { return ToType<byte>(provider); }
		public char ToChar(IFormatProvider provider) { return ToType<char>(provider); }
		public DateTime ToDateTime(IFormatProvider provider) { return ToType<DateTime>(provider); }
		public decimal ToDecimal(IFormatProvider provider) { return ToType<decimal>(provider); }
		public double ToDouble(IFormatProvider provider) { return ToType<double>(provider); }
		public short ToInt16(IFormatProvider provider) { return ToType<short>(provider); }
		public int ToInt32(IFormatProvider provider) { return ToType<int>(provider); }
		public long ToInt64(IFormatProvider provider) { return ToType<long>(provider); }

		public sbyte ToSByte(IFormatProvider provider) { return ToType<sbyte>(provider); }
		public float ToSingle(IFormatProvider provider) { return ToType<float>(provider); }
		/// <summary>
		/// Convert.ChangeType cannot make a Guid or byte[] from another type. These two succeed
		/// only when the payload already has that type.
		/// </summary>
		public Guid ToGuid(IFormatProvider provider) { return ToType<Guid>(provider); }
		public byte[] ToByteArray(IFormatProvider provider) { return ToType<byte[]>(provider); }

		public string ToString(IFormatProvider provider) { return ToType<string>(provider); }
		/// <summary>
		/// The direct pattern match returns the payload untouched when it is already a T. Otherwise
		/// a Nullable target is reduced to its underlying type, since Convert.ChangeType rejects
		/// Nullable targets. A long 7 read as int? becomes int 7, and the cast boxes it back into
		/// int?.
		/// </summary>
		public T ToType<T>(IFormatProvider provider)
		{
			if (Value is T valueT)
				return valueT;

			return (T)ToType(Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), provider);
		}
		/// <summary>
		/// Unlike GetValue, this does not guard against null: converting a null payload to a value
		/// type throws InvalidCastException.
		/// </summary>
		public object ToType(Type conversionType, IFormatProvider provider) { return Convert.ChangeType(Value, conversionType, provider); }

		public ushort ToUInt16(IFormatProvider provider) { return ToType<ushort>(provider); }
		public uint ToUInt32(IFormatProvider provider) { return ToType<uint>(provider); }
		public ulong ToUInt64(IFormatProvider provider) { return ToType<ulong>(provider); }
		/// <summary>
		/// The format string is passed only to IFormattable payloads, such as a DateTime with
		/// "yyyy"; every other payload ignores it and uses its plain ToString.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider = null)
		{
			if (Value is IFormattable formattable)
				return formattable.ToString(format, formatProvider);

			return Value?.ToString() ?? string.Empty;
		}
		/// <summary>
		/// Returns the unwrapped payload, as the constructor stored it, for callers that work
		/// through IProxyValue.
		/// </summary>
		object IProxyValue.GetRealValue()
		{
			return Value;
		}
	}
}

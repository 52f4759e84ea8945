/*
 * Holds a value that is either empty, a number or a point in time, marked by ValueType. It can be
 * mixed with plain doubles, DateTimes, the tag enum and the string-capable PointParameterValueEx
 * in equality, ordering and implicit conversions. Constructors set the tag once, and every read,
 * equality check and comparison looks at the tag before the one payload property it selects. Typed
 * reads, typed Equals and typed CompareTo throw InvalidCastException when the tag does not match,
 * and ordering two values requires them to share a tag.
 */
using System;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Formulas
{
	/// <summary>
	/// All properties are get-only and set in the constructors, so the tag and payload never change
	/// and the hash stays stable while the value sits in a dictionary or set.
	/// </summary>
	public sealed class PointParameterValue
		: IEquatable<PointParameterValue>, IComparable<PointParameterValue>
		, IEquatable<double>, IComparable<double>
		, IEquatable<DateTime>, IComparable<DateTime>
		, IEquatable<ParameterDataType>, IComparable<ParameterDataType>
		, IEquatable<PointParameterValueEx>, IComparable<PointParameterValueEx>
		, IComparable
	{
		public PointParameterValue(DateTime argument)
		{
			DateTimeValue = argument;
			ValueType = ParameterDataType.DateTime;
		}

		public PointParameterValue(double argument)
		{
			NumericalValue = argument;
			ValueType = ParameterDataType.Numeric;
		}

		/// <summary>
		/// Empty value: the payload properties keep their defaults, and no equality, hash or
		/// comparison reads them for this tag.
		/// </summary>
		public PointParameterValue()
		{
			ValueType = ParameterDataType.None;
		}

		public ParameterDataType ValueType { get; }

		public DateTime DateTimeValue { get; }

		public double NumericalValue { get; }

		public static implicit operator PointParameterValue(double value)
		{
			return new PointParameterValue(value);
		}

		public static implicit operator PointParameterValue(int value)
		{
			return new PointParameterValue((double)value);
		}

		public static implicit operator PointParameterValue(DateTime value)
		{
			return new PointParameterValue(value);
		}

		/// <summary>
		/// Throws InvalidCastException unless the value is Numeric; a null reference throws
		/// NullReferenceException because GetValue is called on it.
		/// </summary>
		public static implicit operator double(PointParameterValue value)
		{
			return value.GetValue<double>();
		}

		public static implicit operator DateTime(PointParameterValue value)
		{
			return value.GetValue<DateTime>();
		}

		public static implicit operator PointParameterValueEx(PointParameterValue value)
		{
			switch (value.ValueType)
			{
				case ParameterDataType.None:
					return new PointParameterValueEx();
				case ParameterDataType.Numeric:
					return new PointParameterValueEx(value.NumericalValue);
				case ParameterDataType.DateTime:
					return new PointParameterValueEx(value.DateTimeValue);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// A String-tagged PointParameterValueEx has no counterpart here and throws
		/// InvalidCastException; None, Numeric and DateTime values carry over with their payload.
		/// </summary>
		public static implicit operator PointParameterValue(PointParameterValueEx value)
		{
			switch (value.ValueType)
			{
				case ParameterDataType.None:
					return new PointParameterValue();
				case ParameterDataType.Numeric:
					return new PointParameterValue(value.NumericalValue);
				case ParameterDataType.DateTime:
					return new PointParameterValue(value.DateTimeValue);
				case ParameterDataType.String:
					throw new InvalidCastException();
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Checks the requested type and the tag together: T = double works only on Numeric values
		/// and T = DateTime only on DateTime values. Every other pairing, including any other T,
		/// throws InvalidCastException. The cast through object boxes and unboxes the payload so
		/// the generic method can return it.
		/// </summary>
		T GetValue<T>()
		{
			if (typeof(T) == typeof(double) && ValueType == ParameterDataType.Numeric)
				return (T)(object)NumericalValue;

			if (typeof(T) == typeof(DateTime) && ValueType == ParameterDataType.DateTime)
				return (T)(object)DateTimeValue;

			throw new InvalidCastException();
		}
	#region Equality members
		/// <summary>
		/// Equal only with the same tag; two None values are always equal, otherwise the payloads
		/// of that tag are compared with ==.
		/// </summary>
		public bool Equals(PointParameterValue other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			if (ValueType != other.ValueType)
				return false;

			switch (ValueType)
			{
				case ParameterDataType.None:
					return true;
				case ParameterDataType.Numeric:
					return NumericalValue == other.NumericalValue;
				case ParameterDataType.DateTime:
					return DateTimeValue == other.DateTimeValue;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Tries each supported operand type in order and returns true on the first match. Boxed
		/// doubles and DateTimes go through GetValue, so a boxed 2.0 against a DateTime value
		/// throws InvalidCastException instead of returning false. A boxed ParameterDataType only
		/// has to match the tag, so a Numeric 5.0 equals (object)ParameterDataType.Numeric.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!ReferenceEquals(this, obj))
			{
				if (obj is PointParameterValue other && Equals(other))
					return true;

				if (obj is double doubleValue && Equals(doubleValue))
					return true;

				if (obj is DateTime dateTimeValue && Equals(dateTimeValue))
					return true;

				if (obj is ParameterDataType parameterDataType && Equals(parameterDataType))
					return true;

				if (obj is PointParameterValueEx parameterValue && Equals(parameterValue))
					return true;

				return false;
			}

			return true;
		}

		/// <summary>
		/// Starts from the tag's integer value and, for Numeric and DateTime, computes tag * 397
		/// XOR payload hash before jumping to the None case to return it. Equal values share tag
		/// and payload and so hash alike. PointParameterValueEx uses the same formula, so a value
		/// and its converted counterpart hash the same.
		/// </summary>
		public override int GetHashCode()
		{
			var base37Hash = (int)ValueType;

			switch (ValueType)
			{
				case ParameterDataType.Numeric:
					base37Hash = (base37Hash * 397) ^ NumericalValue.GetHashCode();
					goto case ParameterDataType.None;
				case ParameterDataType.DateTime:
					base37Hash = (base37Hash * 397) ^ DateTimeValue.GetHashCode();
					goto case ParameterDataType.None;
				case ParameterDataType.None:
					return base37Hash;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Uses the static object.Equals: two nulls are equal, one null is unequal, otherwise the
		/// Equals(object) override decides.
		/// </summary>
		public static bool operator ==(PointParameterValue left, PointParameterValue right) => Equals(left, right);

		public static bool operator !=(PointParameterValue left, PointParameterValue right) => !Equals(left, right);
	#endregion
	#region Comparison members
		/// <summary>
		/// Null sorts below any instance (returns 1) and two None values compare as 0. Mixed tags
		/// throw InvalidCastException, so sorting a list that holds both numbers and times fails.
		/// </summary>
		public int CompareTo(PointParameterValue other)
		{
			if (ReferenceEquals(this, other))
				return 0;

			if (other is null)
				return 1;

			if (ValueType != other.ValueType)
				throw new InvalidCastException();

			switch (ValueType)
			{
				case ParameterDataType.None:
					return 0;
				case ParameterDataType.Numeric:
					return NumericalValue.CompareTo(other.NumericalValue);
				case ParameterDataType.DateTime:
					return DateTimeValue.CompareTo(other.DateTimeValue);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Null is checked before reference equality and yields 1. Other operands go to the typed
		/// overloads, which still need a matching tag, and any other type throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is null)
				return 1;

			if (ReferenceEquals(this, obj))
				return 0;

			if (obj is PointParameterValue other)
				return CompareTo(other);

			if (obj is double doubleValue)
				return CompareTo(doubleValue);

			if (obj is DateTime dateTimeValue)
				return CompareTo(dateTimeValue);

			if (obj is ParameterDataType parameterDataType)
				return CompareTo(parameterDataType);

			if (obj is PointParameterValueEx parameterValue)
				return CompareTo(parameterValue);

			throw new ArgumentException("Object must be of type PointParameterValue");
		}

		/// <summary>
		/// CompareTo runs on the left operand, so a null left operand throws NullReferenceException
		/// while a null right operand counts as smaller.
		/// </summary>
		public static bool operator <(PointParameterValue left, PointParameterValue right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValue left, PointParameterValue right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValue left, PointParameterValue right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValue left, PointParameterValue right) => left.CompareTo(right) >= 0;
	#endregion
	#region Double Equality members
		/// <summary>
		/// Throws InvalidCastException on None and DateTime values instead of returning false.
		/// </summary>
		public bool Equals(double other) => GetValue<double>() == other;

		/// <summary>
		/// A null left side makes == false and, because null != true, makes != true: null == 2.0 is
		/// false and null != 2.0 is true.
		/// </summary>
		public static bool operator ==(PointParameterValue left, double right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValue left, double right) => left?.Equals(right) != true;
	#endregion
	#region Double Comparison members
		/// <summary>
		/// double.CompareTo places NaN below every other number, so a NaN value is less than any
		/// double argument except NaN.
		/// </summary>
		public int CompareTo(double other) => GetValue<double>().CompareTo(other);

		public static bool operator <(PointParameterValue left, double right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValue left, double right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValue left, double right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValue left, double right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(double left, PointParameterValue right) => right?.Equals(left) ?? false;

		public static bool operator !=(double left, PointParameterValue right) => right?.Equals(left) != true;

		/// <summary>
		/// Overload resolution picks double.CompareTo(double), so the right operand goes through
		/// the implicit conversion to double and must be a non-null Numeric value, else it throws.
		/// </summary>
		public static bool operator <(double left, PointParameterValue right) => left.CompareTo(right) <  0;
		public static bool operator >(double left, PointParameterValue right) => left.CompareTo(right) >  0;
		public static bool operator <=(double left, PointParameterValue right) => left.CompareTo(right) <= 0;
		public static bool operator >=(double left, PointParameterValue right) => left.CompareTo(right) >= 0;
	#region DateTime Equality members
		/// <summary>
		/// DateTime equality compares ticks only, so two values with different Kind but the same
		/// ticks are equal.
		/// </summary>
		public bool Equals(DateTime other) => GetValue<DateTime>() == other;

		public static bool operator ==(PointParameterValue left, DateTime right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValue left, DateTime right) => left?.Equals(right) != true;
	#endregion
	#region DateTime Comparison members
		public int CompareTo(DateTime other) => GetValue<DateTime>().CompareTo(other);

		public static bool operator <(PointParameterValue left, DateTime right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValue left, DateTime right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValue left, DateTime right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValue left, DateTime right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(DateTime left, PointParameterValue right) => right?.Equals(left) ?? false;

		public static bool operator !=(DateTime left, PointParameterValue right) => right?.Equals(left) != true;

		/// <summary>
		/// As with the double operators, the right operand is converted to DateTime and must be a
		/// non-null DateTime value.
		/// </summary>
		public static bool operator <(DateTime left, PointParameterValue right) => left.CompareTo(right) <  0;
		public static bool operator >(DateTime left, PointParameterValue right) => left.CompareTo(right) >  0;
		public static bool operator <=(DateTime left, PointParameterValue right) => left.CompareTo(right) <= 0;
		public static bool operator >=(DateTime left, PointParameterValue right) => left.CompareTo(right) >= 0;
	#region Enum Value Type Equality members
		/// <summary>
		/// Tag only: any Numeric value equals ParameterDataType.Numeric whatever its number.
		/// </summary>
		public bool Equals(ParameterDataType other) => ValueType == other;

		public static bool operator ==(PointParameterValue left, ParameterDataType right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValue left, ParameterDataType right) => left?.Equals(right) != true;
	#endregion
	#region Enum Value Type Comparison members
		public int CompareTo(ParameterDataType other) => ValueType.CompareTo(other);

		public static bool operator <(PointParameterValue left, ParameterDataType right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValue left, ParameterDataType right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValue left, ParameterDataType right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValue left, ParameterDataType right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(ParameterDataType left, PointParameterValue right) => right?.Equals(left) ?? false;

		public static bool operator !=(ParameterDataType left, PointParameterValue right) => right?.Equals(left) != true;

		/// <summary>
		/// The right operand's tag is boxed, or null for a null operand. Enum.CompareTo treats null
		/// as smaller, so ParameterDataType.None &gt; (PointParameterValue)null is true.
		/// </summary>
		public static bool operator <(ParameterDataType left, PointParameterValue right) => left.CompareTo(right?.ValueType) <  0;
		public static bool operator >(ParameterDataType left, PointParameterValue right) => left.CompareTo(right?.ValueType) >  0;
		public static bool operator <=(ParameterDataType left, PointParameterValue right) => left.CompareTo(right?.ValueType) <= 0;
		public static bool operator >=(ParameterDataType left, PointParameterValue right) => left.CompareTo(right?.ValueType) >= 0;
	#region Class Equality and Comparison members
		/// <summary>
		/// This type never carries the String tag, so a String-tagged argument fails the tag check
		/// and is unequal rather than reaching the default throw. A null argument is unequal too.
		/// </summary>
		public bool Equals(PointParameterValueEx other)
		{
			if (other is null)
				return false;

			if (ValueType != other.ValueType)
				return false;

			switch (ValueType)
			{
				case ParameterDataType.None:
					return true;
				case ParameterDataType.Numeric:
					return NumericalValue == other.NumericalValue;
				case ParameterDataType.DateTime:
					return DateTimeValue == other.DateTimeValue;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Has no null check, so a null argument throws NullReferenceException when its tag is
		/// read. Mixed tags, including every String-tagged argument, throw InvalidCastException.
		/// </summary>
		public int CompareTo(PointParameterValueEx other)
		{
			if (ValueType != other.ValueType)
				throw new InvalidCastException();

			switch (ValueType)
			{
				case ParameterDataType.None:
					return 0;
				case ParameterDataType.Numeric:
					return NumericalValue.CompareTo(other.NumericalValue);
				case ParameterDataType.DateTime:
					return DateTimeValue.CompareTo(other.DateTimeValue);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static bool operator ==(PointParameterValue left, PointParameterValueEx right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValue left, PointParameterValueEx right) => left?.Equals(right) != true;

		public static bool operator <(PointParameterValue left, PointParameterValueEx right) => left.CompareTo(right)  < 0;
		public static bool operator >(PointParameterValue left, PointParameterValueEx right) => left.CompareTo(right)  > 0;
		public static bool operator <=(PointParameterValue left, PointParameterValueEx right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValue left, PointParameterValueEx right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(PointParameterValueEx left, PointParameterValue right) => right?.Equals(left) ?? false;

		public static bool operator !=(PointParameterValueEx left, PointParameterValue right) => right?.Equals(left) != true;

		/// <summary>
		/// Compares from the right operand's side and flips the sign. With left 5 and right 3, both
		/// Numeric, 3 compared with 5 is negative, and times -1 it is positive, so &lt; is false
		/// and &gt; is true. A null on either side throws NullReferenceException.
		/// </summary>
		public static bool operator <(PointParameterValueEx left, PointParameterValue right) => right.CompareTo(left) * -1 < 0;
		public static bool operator >(PointParameterValueEx left, PointParameterValue right) => right.CompareTo(left) * -1 > 0;
		public static bool operator <=(PointParameterValueEx left, PointParameterValue right) => right.CompareTo(left) * -1 <= 0;
		public static bool operator >=(PointParameterValueEx left, PointParameterValue right) => right.CompareTo(left) * -1 >= 0;
	}
}

/*
 * Holds a tagged value like PointParameterValue but with a fourth kind, a string, alongside none,
 * number and point in time; ValueType selects which single payload property counts. It converts
 * implicitly from and to double, DateTime and string. It supports equality and ordering against
 * those raw types and the tag enum, and, through Equals(object), against PointParameterValue.
 * Typed reads, typed Equals and typed CompareTo go through GetValue and throw InvalidCastException
 * when the tag does not match, and ordering two values needs them to share a tag.
 */
using System;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Formulas
{
	public sealed class PointParameterValueEx
		: IEquatable<PointParameterValueEx>, IComparable<PointParameterValueEx>
		, IEquatable<double>, IComparable<double>
		, IEquatable<DateTime>, IComparable<DateTime>
		, IEquatable<ParameterDataType>, IComparable<ParameterDataType>
		, IComparable
	{
		/// <summary>
		/// Any string, null included, yields a String-tagged value. A null StringValue still equals
		/// another null one, but hashing and ordering call methods on it and throw
		/// NullReferenceException.
		/// </summary>
		public PointParameterValueEx(string argument)
		{
			StringValue = argument;
			ValueType = ParameterDataType.String;
		}
		public PointParameterValueEx(DateTime argument)
		{
			DateTimeValue = argument;
			ValueType = ParameterDataType.DateTime;
		}

		public PointParameterValueEx(double argument)
		{
			NumericalValue = argument;
			ValueType = ParameterDataType.Numeric;
		}

		public PointParameterValueEx()
		{
			ValueType = ParameterDataType.None;
		}

		public ParameterDataType ValueType { get; }

		public DateTime DateTimeValue { get; }

		public double NumericalValue { get; }

		/// <summary>
		/// Meaningful only when ValueType is String; otherwise it stays null.
		/// </summary>
		public string StringValue { get; }

		public static implicit operator PointParameterValueEx(double value)
		{
			return new PointParameterValueEx(value);
		}

		public static implicit operator PointParameterValueEx(int value)
		{
			return new PointParameterValueEx((double)value);
		}

		public static implicit operator PointParameterValueEx(DateTime value)
		{
			return new PointParameterValueEx(value);
		}

		public static implicit operator PointParameterValueEx(string value)
		{
			return new PointParameterValueEx(value);
		}

		public static implicit operator double(PointParameterValueEx value)
		{
			return value.GetValue<double>();
		}

		public static implicit operator DateTime(PointParameterValueEx value)
		{
			return value.GetValue<DateTime>();
		}

		/// <summary>
		/// Throws InvalidCastException unless the value is String-tagged, so a Numeric 5 does not
		/// turn into the text "5".
		/// </summary>
		public static implicit operator string(PointParameterValueEx value)
		{
			return value.GetValue<string>();
		}

		/// <summary>
		/// Same type-and-tag gate as in PointParameterValue, extended with T = string for String
		/// values; any other pairing throws InvalidCastException.
		/// </summary>
		T GetValue<T>()
		{
			if (typeof(T) == typeof(double) && ValueType == ParameterDataType.Numeric)
				return (T)(object)NumericalValue;

			if (typeof(T) == typeof(DateTime) && ValueType == ParameterDataType.DateTime)
				return (T)(object)DateTimeValue;

			if (typeof(T) == typeof(string) && ValueType == ParameterDataType.String)
				return (T)(object)StringValue;

			throw new InvalidCastException();
		}
	#region Boxing Equality members
		/// <summary>
		/// String payloads use ==, an ordinal, case-sensitive match, so "a" and "A" differ.
		/// </summary>
		public bool Equals(PointParameterValueEx other)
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
				case ParameterDataType.String:
					return StringValue == other.StringValue;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// A PointParameterValue operand is handed to its own Equals(PointParameterValueEx), the
		/// same method its Equals(object) uses, so both directions agree. Raw double, DateTime and
		/// string operands go through GetValue, so a boxed "x" against a Numeric value throws
		/// InvalidCastException. A boxed ParameterDataType only has to match the tag.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!ReferenceEquals(this, obj))
			{
				if (obj is PointParameterValueEx otherEx && Equals(otherEx))
					return true;

				if (obj is PointParameterValue other && other.Equals(this))
					return true;

				if (obj is double doubleValue && Equals(doubleValue))
					return true;

				if (obj is DateTime dateTimeValue && Equals(dateTimeValue))
					return true;

				if (obj is string stringValue && Equals(stringValue))
					return true;

				return obj is ParameterDataType parameterDataType && Equals(parameterDataType);
			}

			return true;
		}

		/// <summary>
		/// Same tag * 397 XOR payload scheme as PointParameterValue, with the string's own hash for
		/// String values. On .NET Core string hashes are randomized per process, so hashes of
		/// String values are only comparable within one run.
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
				case ParameterDataType.String:
					base37Hash = (base37Hash * 397) ^ StringValue.GetHashCode();
					goto case ParameterDataType.None;
				case ParameterDataType.None:
					return base37Hash;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public static bool operator ==(PointParameterValueEx left, PointParameterValueEx right) => Equals(left, right);

		public static bool operator !=(PointParameterValueEx left, PointParameterValueEx right) => !Equals(left, right);
	#endregion
	#region Comparison members
		/// <summary>
		/// String payloads are ordered with string.CompareTo, which is culture-sensitive for the
		/// current culture while equality is ordinal, so two strings can compare as 0 yet be
		/// unequal. Null sorts below any instance and mixed tags throw InvalidCastException.
		/// </summary>
		public int CompareTo(PointParameterValueEx other)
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
				case ParameterDataType.String:
					return StringValue.CompareTo(other.StringValue);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Dispatches like PointParameterValue.CompareTo(object) but has no PointParameterValue
		/// branch, so passing one throws ArgumentException. A boxed string goes to
		/// CompareTo(string) and needs a String tag.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is null)
				return 1;

			if (ReferenceEquals(this, obj))
				return 0;

			if (obj is PointParameterValueEx other)
				return CompareTo(other);

			if (obj is double doubleValue)
				return CompareTo(doubleValue);

			if (obj is DateTime dateTimeValue)
				return CompareTo(dateTimeValue);

			if (obj is string stringValue)
				return CompareTo(stringValue);

			if (obj is ParameterDataType parameterDataType)
				return CompareTo(parameterDataType);

			throw new ArgumentException("Object must be of type PointParameterValue");
		}

		/// <summary>
		/// CompareTo runs on the left operand, so a null left operand throws
		/// NullReferenceException, while a null right operand makes the left one greater.
		/// </summary>
		public static bool operator <(PointParameterValueEx left, PointParameterValueEx right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValueEx left, PointParameterValueEx right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValueEx left, PointParameterValueEx right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValueEx left, PointParameterValueEx right) => left.CompareTo(right) >= 0;
	#endregion
	#region Double Equality members
		/// <summary>
		/// Throws InvalidCastException unless Numeric, including for None and String values,
		/// instead of returning false.
		/// </summary>
		public bool Equals(double other) => GetValue<double>() == other;

		/// <summary>
		/// A null left side makes == false and != true, for example null == 2.0 is false.
		/// </summary>
		public static bool operator ==(PointParameterValueEx left, double right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValueEx left, double right) => left?.Equals(right) != true;
	#endregion
	#region Double Comparison members
		public int CompareTo(double other) => GetValue<double>().CompareTo(other);

		public static bool operator <(PointParameterValueEx left, double right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValueEx left, double right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValueEx left, double right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValueEx left, double right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(double left, PointParameterValueEx right) => right?.Equals(left) ?? false;

		public static bool operator !=(double left, PointParameterValueEx right) => right?.Equals(left) != true;

		/// <summary>
		/// double.CompareTo(double) is the overload chosen, so the right operand passes through the
		/// implicit conversion to double and must be a non-null Numeric value.
		/// </summary>
		public static bool operator <(double left, PointParameterValueEx right) => left.CompareTo(right) <  0;
		public static bool operator >(double left, PointParameterValueEx right) => left.CompareTo(right) >  0;
		public static bool operator <=(double left, PointParameterValueEx right) => left.CompareTo(right) <= 0;
		public static bool operator >=(double left, PointParameterValueEx right) => left.CompareTo(right) >= 0;
	#region DateTime Equality members
		/// <summary>
		/// DateTime equality and ordering compare ticks only, and both throw InvalidCastException
		/// unless the value is DateTime-tagged.
		/// </summary>
		public bool Equals(DateTime other) => GetValue<DateTime>() == other;

		public static bool operator ==(PointParameterValueEx left, DateTime right) => left?.Equals(right) ?? false;
		
		public static bool operator !=(PointParameterValueEx left, DateTime right) => left?.Equals(right) != true;
	#endregion
	#region DateTime Comparison members
		public int CompareTo(DateTime other) => GetValue<DateTime>().CompareTo(other);

		public static bool operator <(PointParameterValueEx left, DateTime right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValueEx left, DateTime right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValueEx left, DateTime right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValueEx left, DateTime right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(DateTime left, PointParameterValueEx right) => right?.Equals(left) ?? false;

		public static bool operator !=(DateTime left, PointParameterValueEx right) => right?.Equals(left) != true;

		/// <summary>
		/// As with the double operators, the right operand is converted to DateTime and must be a
		/// non-null DateTime value.
		/// </summary>
		public static bool operator <(DateTime left, PointParameterValueEx right) => left.CompareTo(right) <  0;
		public static bool operator >(DateTime left, PointParameterValueEx right) => left.CompareTo(right) >  0;
		public static bool operator <=(DateTime left, PointParameterValueEx right) => left.CompareTo(right) <= 0;
		public static bool operator >=(DateTime left, PointParameterValueEx right) => left.CompareTo(right) >= 0;
	#region String Equality members
		/// <summary>
		/// Ordinal comparison of the payload with the argument, so a null argument equals only a
		/// null payload; a non-String value throws InvalidCastException.
		/// </summary>
		public bool Equals(string other) => GetValue<string>() == other;

		public static bool operator ==(PointParameterValueEx left, string right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValueEx left, string right) => left?.Equals(right) != true;
	#endregion
	#region String Comparison members
		/// <summary>
		/// Culture-sensitive string.CompareTo: a null argument sorts below any non-null payload,
		/// and a null payload throws NullReferenceException.
		/// </summary>
		public int CompareTo(string other) => GetValue<string>().CompareTo(other);

		public static bool operator <(PointParameterValueEx left, string right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValueEx left, string right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValueEx left, string right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValueEx left, string right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(string left, PointParameterValueEx right) => right?.Equals(left) ?? false;

		public static bool operator !=(string left, PointParameterValueEx right) => right?.Equals(left) != true;

		/// <summary>
		/// string.CompareTo(string) is chosen, converting the right operand through
		/// GetValue&lt;string&gt;. A null left string throws NullReferenceException and a
		/// non-String right operand throws InvalidCastException.
		/// </summary>
		public static bool operator <(string left, PointParameterValueEx right) => left.CompareTo(right) <  0;
		public static bool operator >(string left, PointParameterValueEx right) => left.CompareTo(right) >  0;
		public static bool operator <=(string left, PointParameterValueEx right) => left.CompareTo(right) <= 0;
		public static bool operator >=(string left, PointParameterValueEx right) => left.CompareTo(right) >= 0;
	#region Enum Value Type Equality members
		/// <summary>
		/// Matches on the tag alone, so every String value equals ParameterDataType.String
		/// regardless of its text.
		/// </summary>
		public bool Equals(ParameterDataType other) => ValueType == other;

		public static bool operator ==(PointParameterValueEx left, ParameterDataType right) => left?.Equals(right) ?? false;

		public static bool operator !=(PointParameterValueEx left, ParameterDataType right) => left?.Equals(right) != true;
	#endregion
	#region Enum Value Type Comparison members
		public int CompareTo(ParameterDataType other) => ValueType.CompareTo(other);

		public static bool operator <(PointParameterValueEx left, ParameterDataType right) => left.CompareTo(right) <  0;
		public static bool operator >(PointParameterValueEx left, ParameterDataType right) => left.CompareTo(right) >  0;
		public static bool operator <=(PointParameterValueEx left, ParameterDataType right) => left.CompareTo(right) <= 0;
		public static bool operator >=(PointParameterValueEx left, ParameterDataType right) => left.CompareTo(right) >= 0;
	#endregion

		public static bool operator ==(ParameterDataType left, PointParameterValueEx right) => right?.Equals(left) ?? false;

		public static bool operator !=(ParameterDataType left, PointParameterValueEx right) => right?.Equals(left) != true;

		/// <summary>
		/// A null right operand boxes to null, which Enum.CompareTo treats as smaller, so any tag
		/// is greater than a null operand.
		/// </summary>
		public static bool operator <(ParameterDataType left, PointParameterValueEx right) => left.CompareTo(right?.ValueType) <  0;
		public static bool operator >(ParameterDataType left, PointParameterValueEx right) => left.CompareTo(right?.ValueType) >  0;
		public static bool operator <=(ParameterDataType left, PointParameterValueEx right) => left.CompareTo(right?.ValueType) <= 0;
		public static bool operator >=(ParameterDataType left, PointParameterValueEx right) => left.CompareTo(right?.ValueType) >= 0;
	}
}

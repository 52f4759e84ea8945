using System;
using System.Globalization;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The value of a property of an object found by a path (a parameter's value, an object, a
	/// signature, a list of such values), kept read-only so that it can be bound to.
	/// </summary>
	public abstract class ObjectValue : IFormattable
	{
		/// <summary>
		/// The value of a path that leads nowhere (no object, no parameter).
		/// </summary>
		public static readonly ObjectValue Null = new NullObjectValue();

		/// <summary>
		/// The value held.
		/// </summary>
		public object Value => GetValue();

		/// <summary>
		/// Whether the value is an object of the system (an object, a signature) rather than a plain
		/// value.
		/// </summary>
		public virtual bool IsObject => false;

		/// <summary>
		/// Whether the value is a list of values (<see cref="ObjectValueCollection"/>).
		/// </summary>
		public virtual bool IsCollection => false;

		/// <summary>
		/// Whether the value is a parameter of an object (<see cref="ParameterObjectValue"/>).
		/// </summary>
		public virtual bool IsParameter => false;

		/// <summary>
		/// Whether the value is a hierarchy link (<see cref="ComplexHierarchyLinkValue"/>).
		/// </summary>
		public virtual bool IsHierarchyLink => false;

		protected abstract object GetValue();

		/// <summary>
		/// The value held as T; default(T) when it is of another type.
		/// </summary>
		public T GetValue<T>() => GetValue() is T value ? value : default;

		public DateTime ToDateTime() => Convert.ToDateTime(GetValue(), CultureInfo.CurrentCulture);

		public double ToDouble() => Convert.ToDouble(GetValue(), CultureInfo.CurrentCulture);

		public int ToInt32() => Convert.ToInt32(GetValue(), CultureInfo.CurrentCulture);

		public double ToDouble(IFormatProvider formatProvider) => Convert.ToDouble(GetValue(), formatProvider);

		public int ToInt32(IFormatProvider formatProvider) => Convert.ToInt32(GetValue(), formatProvider);

		public override string ToString() => GetValue()?.ToString() ?? string.Empty;

		public string ToString(IFormatProvider formatProvider) => ToString(null, formatProvider);

		/// <summary>
		/// The value as text: through the provider's custom formatter when it has one (a parameter's
		/// description formats its values so), else the value's own formatting; empty for null.
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			object value = GetValue();

			if (formatProvider?.GetFormat(typeof(ICustomFormatter)) is ICustomFormatter formatter)
				return formatter.Format(format, value, formatProvider);

			if (value is IFormattable formattable)
				return formattable.ToString(format, formatProvider);

			return value?.ToString() ?? string.Empty;
		}
	}

	/// <summary>
	/// The value of a path that leads nowhere: the type of <see cref="ObjectValue.Null"/>.
	/// </summary>
	public sealed class NullObjectValue : ObjectValue<object>
	{
		internal NullObjectValue() : base(null)
		{
		}
	}
}

/*
 * Converts between a native type and other types. It tries the native converter or an identity
 * match first, then falls back to the other type's converter run in the opposite direction. Each
 * Convert method throws InvalidOperationException unless the matching Can check succeeds.
 */
using System;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	abstract class TypeConverterWrapper : TypeConverter
	{
		internal TypeConverterWrapper()
		{
		}

		internal abstract TypeConverter NativeConverter { get; }
		internal abstract Type NativeType { get; }

		protected abstract TypeConverter GetConverter(Type type);

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			// If the fallback converter asks this same instance again, the nested call returns
			// false instead of recursing without end.
			if (_lockCanConvertTo)
				return false;
			else
				_lockCanConvertTo = true;

			try
			{
				// The native path is used only when both types agree on being arrays; an int[]
				// native type with a string destination goes straight to the fallback.
				if (NativeConverter != null && NativeType.IsArray == destinationType.IsArray)
				{
					if (NativeType == destinationType || NativeConverter.CanConvertTo(context, destinationType))
						return true;
				}

				// Fallback: asks the destination type's converter whether it can read the native
				// type.
				return GetConverter(destinationType)?.CanConvertFrom(context, NativeType) ?? false;
			}
			finally
			{
				_lockCanConvertTo = false;
			}
		}

		public sealed override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (_lockCanConvertFrom)
				return false;
			else
				_lockCanConvertFrom = true;

			try
			{
				if (NativeConverter != null)
				{
					if (NativeType == sourceType || NativeConverter.CanConvertFrom(context, sourceType))
						return true;
				}

				return GetConverter(sourceType)?.CanConvertTo(context, NativeType) ?? false;
			}
			finally
			{
				_lockCanConvertFrom = false;
			}
		}

		public sealed override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			Type type = value.GetType();

			if (!CanConvertFrom(context, type))
				throw new InvalidOperationException(type.FullName);

			if (NativeConverter != null)
			{
				if (NativeConverter.CanConvertFrom(context, type))
				{
					return NativeConverter.ConvertFrom(context, culture, value);
				}
				else
				{
					// The native converter cannot read the value, but the value already has the
					// native type, so it is returned unchanged.
					if (NativeType == type)
						return value;
				}
			}

			// Reached only when the check succeeded through the fallback converter, which converts
			// the value into the native type.
			return GetConverter(type).ConvertTo(context, culture, value, NativeType);
		}

		public sealed override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			if (!CanConvertTo(context, destinationType))
				throw new InvalidOperationException(destinationType.FullName);

			if (NativeConverter != null && NativeType.IsArray == destinationType.IsArray)
			{
				if (NativeConverter.CanConvertTo(context, destinationType))
				{
					return NativeConverter.ConvertTo(context, culture, value, destinationType);
				}
				else
				{
					if (NativeType == destinationType)
						return value;
				}
			}

			return GetConverter(destinationType).ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// These per-instance flags guard against reentrant calls.
		/// </summary>
		bool _lockCanConvertFrom;
		bool _lockCanConvertTo;
	}
}

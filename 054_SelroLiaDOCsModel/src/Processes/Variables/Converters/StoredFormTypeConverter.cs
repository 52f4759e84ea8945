using System;
using System.ComponentModel;
using System.Globalization;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters
{
	/// <summary>
	/// Value converter of a variable type whose text is its stored form: a value of the type is
	/// taken as it is, a string is read (and written) by the type's converter of
	/// <see cref="Serialization"/>, with the server connection passed as the context instance.
	/// </summary>
	internal abstract class StoredFormTypeConverter<T> : TypeConverter
	{
		private static readonly Type _stringType = typeof(string);
		private static readonly Type _valueType = typeof(T);

		protected abstract TypeConverter StoredFormConverter { get; }

		public sealed override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType != null && (_valueType.IsAssignableFrom(sourceType) || sourceType == _stringType);
		}

		public sealed override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType != null && (destinationType.IsAssignableFrom(_valueType) || destinationType == _stringType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is T)
				return value;

			if (!(value is string text))
				throw new InvalidOperationException(value?.GetType().FullName);

			return StoredFormConverter.ConvertFrom(context, culture, text);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (!(value is T))
				throw new InvalidOperationException();

			if (!CanConvertTo(context, destinationType))
				throw new InvalidOperationException(destinationType?.FullName);

			if (destinationType.IsAssignableFrom(_valueType))
				return value;

			return StoredFormConverter.ConvertTo(context, culture, value, _stringType);
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return false;
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{
			return false;
		}
	}
}

using System;
using System.ComponentModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	/// <summary>
	/// Класс для преобразования типов при сериализации смещения параметра типа "дата".
	/// </summary>
	internal class DateTimeParameterOffsetTypeConverter : TypeConverter
	{
		private DateTimeParameterOffsetTypeConverter()
		{
		}

		/// <summary>
		/// Конвертер для преобразования смещения параметра типа "дата".
		/// </summary>
		/// <remarks>
		/// Паттерн <see href="http://en.wikipedia.org/wiki/Singleton_pattern">Singleton</see>.
		/// </remarks>
		internal static DateTimeParameterOffsetTypeConverter Instance { get; } = new DateTimeParameterOffsetTypeConverter();

		/// <summary>
		/// Проверяет, сможет ли этот конвертер преобразовать объект одного типа в тип, указанный в параметре.
		/// </summary>
		/// <param name="context">Описание контекста типа.</param>
		/// <param name="destinationType">Тип, в который производится преобразование.</param>
		/// <returns>Если true, то конвертер может осуществить преобразование; в противном случае — false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == _stringType;
		}

		/// <summary>
		/// Преобразует заданный объект в указанный тип.
		/// </summary>
		/// <param name="context">Описание контекста типа.</param>
		/// <param name="culture">Сведения о языке и региональных параметрах отображения.</param>
		/// <param name="value">Преобразуемый объект.</param>
		/// <param name="destinationType">Тип, в который требуется преобразовать объект.</param>
		/// <returns>Преобразованный объект.</returns>
		/// <exception cref="NotSupportedException">Невозможно преобразовать объект в заданный тип.</exception>
		/// <exception cref="ArgumentNullException">У параметра value отсутствует значение.</exception>
		/// <exception cref="ArgumentException">Параметр value является объектом неправильного типа.</exception>
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != _stringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException("value");

			if (value is DateTimeParameterOffset)
			{
				DateTimeParameterOffset parameterType = (DateTimeParameterOffset)value;

				return parameterType.ToString();
			}
			else
			{
				// A string is passed through unchanged, though CanConvertTo does not mention it,
				// so already-serialized offsets can be stored again.
				if (value is string)
					return value;
			}

			throw new ArgumentException("value");
		}

		/// <summary>
		/// Проверяет, сможет ли этот конвертер осуществить преобразование из указанного типа в тип объекта, для которого выполняется этот конвертер.
		/// </summary>
		/// <param name="context">Описание контекста типа.</param>
		/// <param name="sourceType">Тип, из которого производится преобразование.</param>
		/// <returns>Если true, то конвертер может осуществить преобразование; в противном случае — false.</returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == _stringType;
		}

		/// <summary>
		/// Преобразует заданное значение в тип объекта, для которого выполняется этот конвертер.
		/// </summary>
		/// <param name="context">Описание контекста типа.</param>
		/// <param name="culture">Сведения о языке и региональных параметрах отображения.</param>
		/// <param name="value">Преобразуемое значение.</param>
		/// <returns>Преобразованное значение.</returns>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string name;

			// No connection is needed here; null, empty or unparsable text yields null.
			if (string.IsNullOrEmpty(name = value as string))
				return null;

			DateTimeParameterOffset result;

			if (!DateTimeParameterOffset.TryParse(name, out result))
				return null;

			return result;
		}

		private static readonly Type _stringType = typeof(string);
	}
}

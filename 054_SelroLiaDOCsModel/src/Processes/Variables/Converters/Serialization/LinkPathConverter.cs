using System;
using System.ComponentModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	/// <summary>
	/// Класс для преобразования типов при сериализации пути к объекту.
	/// </summary>
	internal class LinkPathConverter : TypeConverter
	{
		private LinkPathConverter()
		{
		}

		/// <summary>
		/// Конвертер для преобразования типов при сериализации пути к объекту.
		/// </summary>
		/// <remarks>
		/// Паттерн <see href="http://en.wikipedia.org/wiki/Singleton_pattern">Singleton</see>.
		/// </remarks>
		internal static LinkPathConverter Instance { get; } = new LinkPathConverter();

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

			if (!(value is ReferencePath referencePath))
				throw new ArgumentException("value");

			// The path is serialized in id mode.
			return referencePath.Serialize(ObjectSerializationMode.Id, true);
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
		/// <exception cref="ArgumentNullException">Параметр context.Instance отсутствует.</exception>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			var connection = context.Instance as ServerConnection ?? throw new ArgumentNullException("connection");

			ReferencePath result;

			// Unparsable or non-string input, or a null parse result, yields null.
			if (!ReferencePath.TryParse(value as string, connection, out result) || result == null)
				return null;

			// The parsed ReferencePath is returned wrapped in a LinkPath, not as a ReferencePath.
			return new LinkPath(result);
		}

		private static readonly Type _stringType = typeof(string);
	}
}

using System;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Access;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	/// <summary>
	/// Класс для преобразования типов при сериализации групп доступа.
	/// </summary>
	internal sealed class AccessGroupConverter : TypeConverter
	{
		private AccessGroupConverter()
		{
		}

		/// <summary>
		/// Конвертер для преобразования типов при сериализации групп доступа.
		/// </summary>
		/// <remarks>
		/// Паттерн <see href="http://en.wikipedia.org/wiki/Singleton_pattern">Singleton</see>.
		/// </remarks>
		internal static AccessGroupConverter Instance { get; } = new AccessGroupConverter();

		/// <summary>
		/// Проверяет, сможет ли этот конвертер преобразовать объект одного типа в тип, указанный в параметре.
		/// </summary>
		/// <param name="context">Описание контекста типа.</param>
		/// <param name="destinationType">Тип, в который производится преобразование.</param>
		/// <returns>Если true, то конвертер может осуществить преобразование; в противном случае — false.</returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == TypesHelper.StringType;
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
			if (destinationType != TypesHelper.StringType)
				throw new NotSupportedException(destinationType.FullName);

			if (value == null)
				throw new ArgumentNullException("value");

			if (!(value is AccessGroup accessGroup))
				throw new ArgumentException("value");

			return accessGroup.Guid.ToString();
		}

		/// <summary>
		/// Проверяет, сможет ли этот конвертер осуществить преобразование из указанного типа в тип объекта, для которого выполняется этот конвертер.
		/// </summary>
		/// <param name="context">Описание контекста типа.</param>
		/// <param name="sourceType">Тип, из которого производится преобразование.</param>
		/// <returns>Если true, то конвертер может осуществить преобразование; в противном случае — false.</returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == TypesHelper.StringType;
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

			// The context instance must be a ServerConnection, since access groups are looked up
			// on it.
			var connection = context.Instance as ServerConnection ?? throw new ArgumentNullException("connection");

			// A non-string value or text that is not a GUID yields null rather than an exception.
			if (!Guid.TryParse(value as string, out Guid guid))
				return null;

			// An access group absent from the connection also yields null.
			return connection.AccessGroups.FirstOrDefault(ag => ag.Guid == guid);
		}
	}
}

using System;
using System.ComponentModel;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	/// <summary>
	/// Класс для преобразования типов при сериализации экземпляров классификатора.
	/// </summary>
	internal class ClassObjectTypeConverter : TypeConverter
	{
		private ClassObjectTypeConverter()
		{
		}

		/// <summary>
		/// Конвертер для преобразования типов при сериализации экземпляров классификатора.
		/// </summary>
		/// <remarks>
		/// Паттерн <see href="http://en.wikipedia.org/wiki/Singleton_pattern">Singleton</see>.
		/// </remarks>
		internal static ClassObjectTypeConverter Instance { get; } = new ClassObjectTypeConverter();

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

			if (!(value is ClassObject classObject))
				throw new ArgumentException("value");

			// Stored as the classifier owner GUID, then "^", then the object GUID. Both parts are
			// needed to find the object again.
			return classObject.Classes.Owner.Guid + _separator[0] + classObject.Guid;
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

			string s;

			// Null, empty or non-string input yields null.
			if (string.IsNullOrEmpty(s = value as string))
				return null;

			// Empty pieces are dropped, so "a^^b" still splits into two parts; anything other than
			// exactly two valid GUIDs yields null.
			string[] guids = s.Split(_separator, StringSplitOptions.RemoveEmptyEntries);

			if (guids.Length != 2 || !Guid.TryParse(guids[0], out Guid classifierGuid) || !Guid.TryParse(guids[1], out Guid objectGuid))
				return null;

			// Returns null when the classifier is not in the reference catalog; the null result of
			// the inner Find is passed through.
			return connection.ReferenceCatalog.Find(classifierGuid)?.Classes.Find(objectGuid);
		}

		private static readonly Type _stringType = typeof(string);
		private static readonly string[] _separator = new string[] { "^" };
	}
}

using System;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Events;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	/// <summary>
	/// Класс для преобразования типов при сериализации иерархических связей.
	/// </summary>
	internal class HierarchyLinkTypeConverter : TypeConverter
	{
		private HierarchyLinkTypeConverter()
		{
		}

		/// <summary>
		/// Конвертер для преобразования типов при сериализации иерархических связей.
		/// </summary>
		/// <remarks>
		/// Паттерн <see href="http://en.wikipedia.org/wiki/Singleton_pattern">Singleton</see>.
		/// </remarks>
		internal static HierarchyLinkTypeConverter Instance { get; } = new HierarchyLinkTypeConverter();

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

			if (!(value is ComplexHierarchyLink hierarchyLink))
				throw new ArgumentException("value");

			// Writing uses the connection of the link's own reference, so no context is required.
			var connection = hierarchyLink.Reference.Connection;

			// Records the reference, the child object and the link itself, which is enough to find
			// the link again through the child's parents.
			var hierrarchyLinkData = new HierarchyLinkData()
			{
				ReferenceGuid = hierarchyLink.Reference.ParameterGroup.Guid,
				ObjectGuid = hierarchyLink.ChildObject.Guid,
				HierarchyLinkGuid = hierarchyLink.Guid
			};

			// The payload is wrapped together with its type name so that reading can restore the
			// concrete type before serializing again.
			var extendedData = new ExtendedData()
			{
				DataType = StringsHelper.GetTypeName(hierrarchyLinkData.GetType()),
				Data = XmlSerializerManager.Serialize(hierrarchyLinkData, connection, true, true)
			};

			string serialized = XmlSerializerManager.Serialize(extendedData, connection, true, true);

			return serialized;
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

			string serializedString = value as string;

			if (string.IsNullOrEmpty(serializedString))
				return null;

			ExtendedData extendedData = XmlSerializerManager.Deserialize<ExtendedData>(serializedString, connection, true);

			// The type is resolved from the stored name without throwing; an unknown name yields
			// null.
			Type dataType = Type.GetType(extendedData.DataType, false);

			if (dataType != typeof(HierarchyLinkData))
				return null;
			
			object data = XmlSerializerManager.Deserialize(extendedData.Data, dataType, connection, true);

			// Any of the three GUIDs being empty means the data cannot identify a link, so null is
			// returned.
			if (!(data is HierarchyLinkData hierarchyLinkData) || hierarchyLinkData.ReferenceGuid == Guid.Empty || hierarchyLinkData.ObjectGuid == Guid.Empty || hierarchyLinkData.HierarchyLinkGuid == Guid.Empty)
				return null;

			// Only references resolved by GetReferenceIfSystem are searched; a null result ends in
			// null below.
			Reference reference = ProcessesReferencesStorage.GetReferenceIfSystem(connection, hierarchyLinkData.ReferenceGuid);

			ReferenceObject referenceObject = reference?.Find(hierarchyLinkData.ObjectGuid);

			if (referenceObject == null)
				return null;

			ReferenceObjectCollection references = referenceObject.Parents;

			if (references == null)
				return null;

			// The link is searched among the hierarchy links of the child's parents; if none
			// matches, the result is null.
			ComplexHierarchyLink hierarchyLink = references.GetHierarchyLinks().FirstOrDefault(hl => hl.Guid == hierarchyLinkData.HierarchyLinkGuid);

			return hierarchyLink;
		}
		
		private static readonly Type _stringType = typeof(string);
	}
}

using System;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Предоставляет в макросах доступ к свойствам справочника.
	/// </summary>
	/// <seealso cref="System.MarshalByRefObject" />
	/// <seealso cref="IProxyValue" />
	public class ReferenceInfoAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Registers with the macro context; the info is wrapped without being checked for null.
		/// </summary>
		internal ReferenceInfoAccessor(ReferenceInfo referenceInfo, MacroContext context)
		{
			ReferenceInfo = referenceInfo;
			Context = context;

			Context.Register(this);
		}

		internal ReferenceInfo ReferenceInfo { get; }

		internal MacroContext Context { get; }

		/// <summary>
		/// Отключает срок службы для объекта.
		/// </summary>
		/// <returns>Значение <c>null</c>, указывающего, что срок действия этого экземпляра никогда не истекает.</returns>
		/// <remarks>Данный метод переопределяет метод LifetimeServices.InitializeLifetimeService класса <see cref="MarshalByRefObject" />.</remarks>
		public override object InitializeLifetimeService()
		{
			// Null lease lifetime: the proxy does not expire while the macro runs.
			return null;
		}

		object IProxyValue.GetRealValue()
		{
			return ReferenceInfo;
		}

		/// <summary>
		/// Наименование справочника.
		/// </summary>
		public string Name => ReferenceInfo.Name;

		/// <summary>
		/// Идентификатор справочника.
		/// </summary>
		public int Id => ReferenceInfo.Id;

		/// <summary>
		/// Уникальный идентификатор справочника.
		/// </summary>
		public Guid Guid => ReferenceInfo.Guid;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник рабочий стол.
		/// </summary>
		public bool SupportsDesktop => ReferenceInfo.SupportsDesktop;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник корзину.
		/// </summary>
		public bool SupportsRecycleBin => ReferenceInfo.SupportsRecycleBin;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник ММ.
		/// </summary>
		[Obsolete]
		public bool SupportsNomenclature => ReferenceInfo.SupportsNomenclature;

		/// <summary>
		/// Наименование справочника.
		/// </summary>
		public string Наименование => Name;

		/// <summary>
		/// Идентификатор справочника.
		/// </summary>
		public int Идентификатор => Id;

		/// <summary>
		/// Уникальный идентификатор справочника.
		/// </summary>
		public Guid УникальныйИдентификатор => Guid;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник рабочий стол.
		/// </summary>
		public bool ПоддержкаРабочегоСтола => SupportsDesktop;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник корзину.
		/// </summary>
		public bool ПоддержкаКорзины => SupportsRecycleBin;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник ЭСИ.
		/// </summary>
		[Obsolete]
		public bool ПоддержкаЭСИ => SupportsNomenclature;

		/// <summary>
		/// Возвращает значение, указывающее, поддерживает ли справочник ММ.
		/// </summary>
		[Obsolete]
		public bool ПоддержкаНоменклатуры => SupportsNomenclature;
	}

	/// <summary>
	/// Предоставляет в макросах доступ к пути в структуре справочника.
	/// </summary>
	/// <seealso cref="System.MarshalByRefObject" />
	/// <seealso cref="IProxyValue" />
	public class ReferencePathAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Unlike the other accessors, the path and context are public to callers.
		/// </summary>
		internal ReferencePathAccessor(ReferencePath path, MacroContext context)
		{
			ReferencePath = path;
			Context = context;

			Context.Register(this);
		}

		/// <summary>
		/// Путь справочника.
		/// </summary>
		public ReferencePath ReferencePath { get; }

		/// <summary>
		/// Контекст макроса.
		/// </summary>
		public MacroContext Context { get; }

		/// <summary>
		/// Отключает срок службы для объекта.
		/// </summary>
		/// <returns>Значение <c>null</c>, указывающего, что срок действия этого экземпляра никогда не истекает.</returns>
		/// <remarks>Данный метод переопределяет метод LifetimeServices.InitializeLifetimeService класса <see cref="MarshalByRefObject" />.</remarks>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		object IProxyValue.GetRealValue()
		{
			// Returns the wrapped path itself for model calls that receive this proxy.
			return ReferencePath;
		}

		/// <summary>
		/// Справочник.
		/// </summary>
		public ReferenceInfoAccessor ReferenceInfo => new ReferenceInfoAccessor(ReferencePath.MasterGroup.ReferenceInfo, Context);

		/// <summary>
		/// Путь, состоящий из имен.
		/// </summary>
		public string NamePath => ReferencePath.Serialize(ObjectSerializationMode.Name, false);

		/// <summary>
		/// Путь, состоящий из идентификаторов.
		/// </summary>
		public string GuidPath => ReferencePath.Serialize(ObjectSerializationMode.Guid, false);

		/// <summary>
		/// Справочник.
		/// </summary>
		public ReferenceInfoAccessor Справочник => ReferenceInfo;

		/// <summary>
		/// Путь, состоящий из имен.
		/// </summary>
		public string ПутьНаименований => NamePath;

		/// <summary>
		/// Путь, состоящий из идентификаторов.
		/// </summary>
		public string ПутьУникальныхИдентификаторов => GuidPath;
	}
}

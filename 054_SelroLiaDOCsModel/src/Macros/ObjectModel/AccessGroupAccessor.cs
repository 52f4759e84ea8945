using System;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Предоставляет в макросах доступ к свойствам группы доступа.
	/// </summary>
	/// <seealso cref="System.MarshalByRefObject" />
	/// <seealso cref="IProxyValue" />
	public class AccessGroupAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Registers with the macro context on creation; every accessor created also adds an entry
		/// there.
		/// </summary>
		internal AccessGroupAccessor(AccessGroup accessGroup, MacroContext context)
		{
			AccessGroup = accessGroup;
			Context = context;

			Context.Register(this);
		}

		internal AccessGroup AccessGroup { get; }

		internal MacroContext Context { get; }

		/// <summary>
		/// Отключает срок службы для объекта.
		/// </summary>
		/// <returns>Значение <c>null</c>, указывающего, что срок действия этого экземпляра никогда не истекает.</returns>
		/// <remarks>Данный метод переопределяет метод LifetimeServices.InitializeLifetimeService класса <see cref="MarshalByRefObject" />.</remarks>
		public override object InitializeLifetimeService()
		{
			// A null lease keeps this remoting proxy alive for as long as the macro holds it.
			return null;
		}

		/// <summary>
		/// Gives the wrapped access group back when a macro passes the proxy into model code.
		/// </summary>
		object IProxyValue.GetRealValue()
		{
			return AccessGroup;
		}

		/// <summary>
		/// Наименование группы доступа.
		/// </summary>
		public string Name => AccessGroup.Name;

		/// <summary>
		/// Идентификатор группы доступа.
		/// </summary>
		public int Id => AccessGroup.Id;

		/// <summary>
		/// Уникальный идентификатор группы доступа.
		/// </summary>
		public Guid Guid => AccessGroup.Guid;

		/// <summary>
		/// Тип права доступа.
		/// </summary>
		public string AccessType => AccessGroup.Type.ToString();

		/// <summary>
		/// Наименование группы доступа.
		/// </summary>
		public string Наименование => Name;

		/// <summary>
		/// Идентификатор группы доступа.
		/// </summary>
		public int Идентификатор => Id;

		/// <summary>
		/// Уникальный идентификатор группы доступа.
		/// </summary>
		public Guid УникальныйИдентификатор => Guid;

		/// <summary>
		/// Тип права доступа.
		/// </summary>
		public string ТипДоступа => AccessType;
	}
}

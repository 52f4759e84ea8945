using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Предоставляет в макросах доступ к свойствам класса объектов справочника.
	/// </summary>
	/// <seealso cref="System.MarshalByRefObject" />
	/// <seealso cref="IProxyValue" />
	public class ClassObjectProxyAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Registers with the macro context, like the other accessors.
		/// </summary>
		internal ClassObjectProxyAccessor(ClassObject classObject, MacroContext context)
		{
			ClassObject = classObject;
			Context = context;

			Context.Register(this);
		}

		internal MacroContext Context { get; }

		internal ClassObject ClassObject { get; }

		/// <summary>
		/// Отключает срок службы для объекта.
		/// </summary>
		/// <returns>Значение <c>null</c>, указывающего, что срок действия этого экземпляра никогда не истекает.</returns>
		/// <remarks>Данный метод переопределяет метод LifetimeServices.InitializeLifetimeService класса <see cref="MarshalByRefObject" />.</remarks>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Возвращает строку, представляющую текущий объект.
		/// </summary>
		/// <returns>Наименование класса, с объектом которого работает объект-аксессор.</returns>
		public override string ToString()
		{
			// A null class gives an empty string, so Name never returns null.
			return ClassObject?.Name ?? string.Empty;
		}

		object IProxyValue.GetRealValue()
		{
			return ClassObject;
		}

		/// <summary>
		/// Имя класса.
		/// </summary>
		public string Name => ToString();

		/// <summary>
		/// Коллекция параметров класса.
		/// </summary>
		public IEnumerable<string> Parameters => ClassObject.OneToOneParameters.Where(p => !p.IsSystem).Select(p => p.Name);

		/// <summary>
		/// Возвращает значение, указывающее, является ли класс объекта потомком или совпадает с классом, имя которого указано в параметре <paramref name="classObject"/>.
		/// </summary>
		/// <param name="classObject">Строковое представление уникального идентификатора или полный путь (разделённый символом '\') имён классов проверяемого класса.</param>
		/// <returns>Значение <c>true</c>, если объект представляет собой наследника или совпадает с классом, имя которого указано в параметре <paramref name="classObject"/>; в противном случае значение <c>false</c>.</returns>
		public bool IsInherit(string classObject)
		{
			// Text that parses as a GUID is always checked by identifier, never as a name path;
			// any other text is passed on as a backslash-separated path of class names.
			if (!Guid.TryParse(classObject, out Guid classObjectId))
				return ClassObject.IsInherit(classObject);

			return IsInherit(classObjectId);
		}

		/// <summary>
		/// Возвращает значение, указывающее, является ли класс объекта потомком или совпадает с классом, уникальный идентификатор которого указан в параметре <paramref name="classObjectId"/>.
		/// </summary>
		/// <param name="classObjectId">Уникальный идентификатор класса-потомка.</param>
		/// <returns>Значение <c>true</c>, если объект представляет собой наследника или совпадает с классом, уникальный идентификатор которого указан в параметре <paramref name="classObjectId"/>; в противном случае значение <c>false</c>.</returns>
		public bool IsInherit(Guid classObjectId)
		{
			return ClassObject.IsInherit(classObjectId);
		}

		/// <summary>
		/// Имя класса.
		/// </summary>
		public string Имя => Name;

		/// <summary>
		/// Перечень параметров класса.
		/// </summary>
		public IEnumerable<string> Параметры => Parameters;

		/// <summary>
		/// Возвращает значение, указывающее, происходит ли класс объекта от класса, переданного в параметре <paramref name="classObject"/>.
		/// </summary>
		/// <param name="classObject">Строковое представление уникального идентификатора или полный путь (разделённый символом '\') имён классов проверяемого класса.</param>
		/// <returns>Значение <c>true</c>, если объект представляет собой наследника или совпадает с классом, имя которого указано в параметре <paramref name="classObject"/>; в противном случае значение <c>false</c>.</returns>
		public bool ПорожденОт(string classObject)
		{
			// Russian-named member for macros, with the same string/GUID rule as IsInherit.
			return IsInherit(classObject);
		}

		/// <summary>
		/// Возвращает значение, указывающее, происходит ли класс объекта от класса, переданного в параметре <paramref name="classObjectId"/>.
		/// </summary>
		/// <param name="classObjectId">Уникальный идентификатор класса-потомка.</param>
		/// <returns>Значение <c>true</c>, если объект представляет собой наследника или совпадает с классом, уникальный идентификатор которого указан в параметре <paramref name="classObjectId"/>; в противном случае значение <c>false</c>.</returns>
		public bool ПорожденОт(Guid classObjectId)
		{
			return IsInherit(classObjectId);
		}
	}
}

using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Предоставляет механизмы для хранения значения свойства типа <see cref="ReferenceObject" />.
	/// Этот класс позволяет использовать свойства исключительно для чтения и
	/// делает их доступными в качестве источника данных двусторонней привязки.
	/// Значения сохраняются на сервер при выполнении метода <see cref="ReferenceObject.TrySave" /> для объекта,
	/// свойство которого содержит это значение.
	/// В случае объекта со справочника связи, должен указываться объект в одной из ролей связи.
	/// </summary>
	public class ReferenceObjectValue : ObjectValue
	{
		/// <summary>
		/// The constructor accepts null here, so GetValue would throw on a null object.
		/// </summary>
		private readonly ReferenceObject _object;
		private readonly ComplexHierarchyLink _link;

		/// <param name="object">Объект раздела ссылочных данных или объект в роли связи, хранящийся в данном экземпляре</param>
		/// <param name="link">Только для объектов в роли связи, связь справочника к которой принадлежит указанный объект</param>
		public ReferenceObjectValue( ReferenceObject @object, ComplexHierarchyLink link = null )
		{
			_object = @object;
			// Null for ordinary catalogue objects; set only when the object plays a role in a
			// link.
			_link = link;
		}

		/// <summary>Является ли объект системным</summary>
		public override bool IsObject
		{
			[ DebuggerStepThrough ]
			get { return true; }
		}

		/// <summary>Получить значение, хранящееся в данном экземпляре</summary>
		protected override object GetValue()
		{
			// Binding sees the object's text form, not the object itself; use Object to reach the
			// instance.
			return _object.ToString();
		}

		/// <summary>Раздел ссылочных данных или роль связи, хранящаяся в данном экземпляре</summary>
		public ReferenceObject Object
		{
			[ DebuggerStepThrough ]
			get { return _object; }
		}

		/// <summary>Только для объектов в роли связи, связь справочника к которой принадлежит указанный объект</summary>
		public ComplexHierarchyLink Link
		{
			// Null unless the constructor was given a link.
			get { return _link; }
		}
	}
}

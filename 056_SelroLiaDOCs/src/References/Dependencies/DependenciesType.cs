using System;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Dependencies
{
	/// <summary>
	/// Класс, представляющий тип специальной ссылки.
	/// </summary>
	public class DependenciesType : ClassObject
	{
		internal DependenciesType( DependenciesTypes owner )
			: base( owner )
		{
		}

		/// <summary>
		/// Возвращает дерево классов специальной ссылки.
		/// </summary>
		public new DependenciesTypes Classes
		{
			get { return base.Classes as DependenciesTypes; }
		}

		/// <summary>
		/// Возвращает значение, указывающее, наследует ли данный класс объекту "Связь между объектами".
		/// </summary>
		public Boolean IsDependencyObject
		{
			// True for the root "Связь между объектами" class and for every class that inherits
			// from it.
			get { return IsInherit( DependenciesTypes.Keys.DependencyObject ); }
		}
	}
}

using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Dependencies
{
	/// <summary>
	/// Класс, представляющий дерево типов специальной ссылки.
	/// </summary>
	public class DependenciesTypes : SpecialClassTree<DependenciesType>
	{
		/// <summary>
		/// Класс, представляющий типы.
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Идентификатор типа "Связь между объектами".
			/// </summary>
			public static readonly Guid DependencyObject = new Guid( "0ed0174e-5392-460f-8b53-5a2e52c26f9b" );
		}

		internal DependenciesTypes( ParameterGroup group )
			: base( group )
		{
		}

		/// <summary>
		/// Возвращает корневой класс типов.
		/// </summary>
		public DependenciesType DependencyObject
		{
			// Looks the root class up by its fixed key in this tree's classes.
			get { return Find( Keys.DependencyObject ); }
		}

		/// <summary>
		/// Создает объект класса дерева классов по заданному ключу.
		/// </summary>
		/// <param name="classGuid">Ключ класса.</param>
		/// <returns>Созданный объект.</returns>
		protected override DependenciesType CreateClassObject( Guid classGuid )
		{
			// The key is not used: every class in this tree is created as a DependenciesType, and
			// the key is applied elsewhere.
			return new DependenciesType( this );
		}
	}
}

/*
 * Class tree of the products classifier reference. It wraps every class as a
 * ProductsClassifierType and exposes four known classes found by fixed GUIDs.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Представляет дерево классов объекта справочника классификатора изделий.
	/// </summary>
	public class ProductsClassifierTypes : SpecialClassTree< ProductsClassifierType >
	{
		/// <summary>
		/// GUIDs of the known classifier classes. They are shared by the lookups here and by the
		/// IsInherit checks in ProductsClassifierType.
		/// </summary>
		public class Keys 
		{
			public static readonly Guid Project = new Guid( "86fb19c8-7275-4cf6-a428-971b4cb29d18" );
			public static readonly Guid Product = new Guid( "de2ada6b-5567-41cd-831b-101642190f39" );
			public static readonly Guid ProductModification = new Guid( "93c1aabb-e78e-4c79-af1c-ad40fdc673df" );
			public static readonly Guid ProductConfiguration = new Guid( "ebf5ffe2-cf41-4d22-8a36-3378e1f604f1" );
		}

		internal ProductsClassifierTypes( ParameterGroup group )
			: base( group )
		{
		}

		public ProductsClassifierType Project => Find( Keys.Project );
		public ProductsClassifierType Product => Find( Keys.Product );
		public ProductsClassifierType ProductModification => Find( Keys.ProductModification );
		public ProductsClassifierType ProductConfiguration => Find( Keys.ProductConfiguration );

		/// <summary>
		/// classGuid is not used, so every class in the tree is built as a plain
		/// ProductsClassifierType owned by this tree. Telling the classes apart is left to
		/// IsInherit.
		/// </summary>
		protected override ProductsClassifierType CreateClassObject( Guid classGuid )
		{
			return new ProductsClassifierType( this );
		}
	}
}

/*
 * Class tree for the product structures reference, giving named access to the product and
 * technological structure base classes.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProductStructure
{
	public class ProductStructureTypes : SpecialClassTree<ProductStructureType>
	{
		public class Keys
		{
			public static readonly Guid
				ProductStructureReferenceObject = new Guid( "2348b134-1771-4e41-9bce-361722ac926b" ),
				TechnologicalStructureReferenceObject = new Guid( "153e6e4a-ceec-4ae9-b06c-aa6fec63c121" );
		}

		internal ProductStructureTypes( ParameterGroup group )
			: base( group )
		{
		}

		public ProductStructureType ProductStructure { get { return Find( Keys.ProductStructureReferenceObject ); } }

		public ProductStructureType TechnologicalStructure { get { return Find( Keys.TechnologicalStructureReferenceObject ); } }

		/// <summary>
		/// The guid is ignored: every class gets a ProductStructureType, and IsInherit checks
		/// against Keys tell the two kinds apart.
		/// </summary>
		protected override ProductStructureType CreateClassObject( Guid classGuid )
		{
			return new ProductStructureType( this );
		}
	}
}

/*
 * Reference for product instances, identified by ReferenceId, which creates a
 * ProductsInstancesReferenceObject for each class object of type ProductsInstancesType. The public
 * constructor opens it from a server connection. The nested Factory builds the reference and its
 * class tree from a master parameter group, going through the private constructor.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{                                                                       
	/// <summary>
	/// Реализует доступ к данным справочника экземпляров изделий.
	/// Предоставляет методы для работы со справочником экземпляров изделий.
	/// </summary>
	public class ProductsInstancesReference : SpecialReference< ProductsInstancesReferenceObject >
	{
		public static readonly Guid ReferenceId = new Guid( "b8245afd-eb33-4eb8-a39a-e2699617fbee" );

		public ProductsInstancesReference( ServerConnection connection )
			: base( connection, ReferenceId )
		{
		}

		private ProductsInstancesReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// The cast relies on the class tree having been created as ProductsInstancesTypes, as
		/// Factory.CreateClassTree does.
		/// </summary>
		public new ProductsInstancesTypes Classes => ( ProductsInstancesTypes )base.Classes;

		/// <summary>
		/// Returns null for a class object that is not a ProductsInstancesType. Every other class
		/// gets the same ProductsInstancesReferenceObject, whichever instance class it is.
		/// </summary>
		protected override ProductsInstancesReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			var productClass = classObject as ProductsInstancesType;

			if( productClass == null )
				return null;

			var isProductInstance = productClass.IsProductInstance;

			return new ProductsInstancesReferenceObject( this );
		}

		/// <summary>
		/// The constructor is internal, so factories are created only inside this assembly. The two
		/// overrides hand the same master group to the reference and to its class tree.
		/// </summary>
		public class Factory : SpecialReferenceFactory< ProductsInstancesReference, ProductsInstancesTypes >
		{
			internal Factory( )
			{
			}

			public override ProductsInstancesReference CreateReference( ParameterGroup masterGroup )
			{
				return new ProductsInstancesReference( masterGroup );
			}

			public override ProductsInstancesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ProductsInstancesTypes( masterGroup );
			}
		}
	}
}

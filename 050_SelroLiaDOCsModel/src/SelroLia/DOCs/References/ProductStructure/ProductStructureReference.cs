/*
 * Wraps the product structures reference. It finds which structures contain a nomenclature object,
 * inserts one structure into another as a child hierarchy link, and asks the server to replace a
 * product by a structure. Every object it creates for a ProductStructureType class is a
 * ProductStructureReferenceObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProductStructure
{
	public class ProductStructureReference : SpecialReference<ProductStructureReferenceObject>
	{
		/// <summary>
		/// Returns a list of all structures in which the nomenclature object participates.
		/// </summary>
		internal IEnumerable<ProductStructureReferenceObject> GetEntrances( NomenclatureObject nomenclatureObject )
		{
			// The server returns the ids of structures containing the object. A null or empty
			// result gives an empty sequence without a lookup, and found objects of other types
			// are dropped.
			int[] structures = Connection.Server.GetEntrancesInStructures( nomenclatureObject.SystemFields.Id, null );

			if( structures.IsNullOrEmpty() )
				return Array.Empty<ProductStructureReferenceObject>();
			else
				return Find( structures ).OfType<ProductStructureReferenceObject>();
		}

		/// <summary>
		/// Links the inserted structure's nomenclature object as a child of parentObject. It stamps
		/// the link with the owning and inserted structure ids, and EndChanges is called only after
		/// both ids are set.
		/// </summary>
		public void InsertProductStructure( ProductStructureReferenceObject parentStructure, NomenclatureObject parentObject, ProductStructureReferenceObject structure )
		{
			var link = (NomenclatureHierarchyLink)parentObject.CreateChildLink( structure.NomenclatureObject );

			link.ProductStructure = parentStructure.Id;
			link.InsertedProductStructureId = structure.Id;
			link.EndChanges();
		}

		public void ReplaceByStructure( ProductStructureReferenceObject parentStructure, Guid hierarchyLinkId, ProductStructureReferenceObject replacementStructure )
		{
			Connection.Server.ReplaceProductByStructure( parentStructure.Id, hierarchyLinkId, replacementStructure.Id, null );
		}

		/// <summary>
		/// Uses the system parameter group without a server connection.
		/// </summary>
		[Obsolete]
		public ProductStructureReference()
			: base( SystemParameterGroups.ProductsStructures )
		{
		}

		public ProductStructureReference( ServerConnection connection )
			: base( connection, SystemParameterGroups.ProductsStructures )
		{
		}

		private ProductStructureReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new ProductStructureTypes Classes { get { return (ProductStructureTypes)base.Classes; } }

		protected override ProductStructureReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if( !( classObject is ProductStructureType ) )
				return null;

			return new ProductStructureReferenceObject( this );
		}

		public class Factory : SpecialReferenceFactory<ProductStructureReference, ProductStructureTypes>
		{
			internal Factory() { }

			public override ProductStructureReference CreateReference( ParameterGroup masterGroup ) => new( masterGroup );
			public override ProductStructureTypes CreateClassTree( ParameterGroup masterGroup ) => new( masterGroup );
		}
	}
}

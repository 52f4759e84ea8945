/*
 * Class tree for the physical structure reference, with named access to its two base classes.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.PhysicalStructure
{
	public class PhysicalStructureTypes : SpecialClassTree<PhysicalStructureType>
	{
		public class Keys
		{
			public static readonly Guid
				PhysicalStructure = new Guid( "a55b27c8-927f-4edf-8f42-30452a9c44ba" ),
				StructureElement = new Guid( "15b6ffcf-e72f-4839-84cb-d8783752fbe4" );
		}

		internal PhysicalStructureTypes( ParameterGroup group )
			: base( group )
		{
		}

		public PhysicalStructureType PhysicalStructure { get { return Find( Keys.PhysicalStructure ); } }

		public PhysicalStructureType StructureElement { get { return Find( Keys.StructureElement ); } }

		/// <summary>
		/// Every class gets the same PhysicalStructureType wrapper, whatever its guid. The kind is
		/// told apart later by inheritance checks against Keys.
		/// </summary>
		protected override PhysicalStructureType CreateClassObject( Guid classGuid )
		{
			return new PhysicalStructureType( this );
		}
	}
}

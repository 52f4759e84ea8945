/*
 * Class tree for the structure types reference, with one named base class.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.StructureTypes
{
	public class StructureTypesTypes : SpecialClassTree<StructureTypesType>
	{
		public class Keys
		{
			public static readonly Guid StructureType = new Guid( "58847484-e03f-4a1b-a4c8-8ea99a75400e" );
		}

		internal StructureTypesTypes( ParameterGroup group )
			: base( group )
		{
		}

		public StructureTypesType StructureType { get { return Find( Keys.StructureType ); } }

		/// <summary>
		/// Every class gets a StructureTypesType, regardless of its guid.
		/// </summary>
		protected override StructureTypesType CreateClassObject( Guid classGuid )
		{
			return new StructureTypesType( this );
		}
	}
}

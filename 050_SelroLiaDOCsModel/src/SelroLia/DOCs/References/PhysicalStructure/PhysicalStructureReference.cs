/*
 * Binds the physical structure reference to its fixed reference id and decides which object type
 * is created for each class in its class tree.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.PhysicalStructure
{
	using Connection = ServerConnection;

	public class PhysicalStructureReference : SpecialReference<PhysicalStructureReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid( "fb3d1a16-cbd4-44f4-8e86-68e6deafcbd9" );

		public PhysicalStructureReference( Connection connection )
			: base( connection, ReferenceId )
		{
		}

		private PhysicalStructureReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new PhysicalStructureTypes Classes { get { return (PhysicalStructureTypes)base.Classes; } }

		/// <summary>
		/// Returns null for classes outside this tree. The structure element test runs first, so a
		/// class inheriting both base classes yields a StructureElementObject; any other class in
		/// the tree gets the plain base object.
		/// </summary>
		protected override PhysicalStructureReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			if( classObject as PhysicalStructureType is not { } type )
				return null;

			if( type.IsStructureElement )
				return new StructureElementObject( this );

			if( type.IsPhysicalStructure )
				return new PhysicalStructureObject( this );

			return new PhysicalStructureReferenceObject( this );
		}

		/// <summary>
		/// Creates the reference and its class tree from a master parameter group, using the
		/// private constructor.
		/// </summary>
		public class Factory : SpecialReferenceFactory<PhysicalStructureReference, PhysicalStructureTypes>
		{
			internal Factory() { }

			public override PhysicalStructureReference CreateReference( ParameterGroup masterGroup ) => new( masterGroup );
			public override PhysicalStructureTypes CreateClassTree( ParameterGroup masterGroup ) => new( masterGroup );
		}
	}
}

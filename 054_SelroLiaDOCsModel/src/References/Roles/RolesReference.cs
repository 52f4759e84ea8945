/*
 * Models the shared roles reference. It can be opened directly from a server connection under
 * ReferenceId, or built by its Factory from a master parameter group. In both cases it turns
 * RolesType classes into RolesReferenceObject items that carry a name. RolesTypes supplies the
 * class tree and exposes the base role class, found by its key.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Roles
{
	/// <summary>
	/// The shared roles reference: the role names the typical role maps use.
	/// </summary>
	public class RolesReference : SpecialReference<RolesReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid( "039dc89c-0503-5e72-a2b5-37110b54d8d9" );

		public class Factory : SpecialReferenceFactory<RolesReference, RolesTypes>
		{
			internal Factory()
			{
			}

			public override RolesReference CreateReference( ParameterGroup masterGroup )
			{
				return new RolesReference( masterGroup );
			}

			public override RolesTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new RolesTypes( masterGroup );
			}
		}

		/// <summary>
		/// Opens the reference by its fixed identifier on the given connection.
		/// </summary>
		public RolesReference( ServerConnection connection )
			: base( connection, ReferenceId )
		{
		}

		/// <summary>
		/// Used only by the nested Factory, since the constructor is private.
		/// </summary>
		private RolesReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new RolesTypes Classes => (RolesTypes)base.Classes;

		protected override RolesReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any class other than RolesType gives null, so no item is made for it.
			return classObject is RolesType ? new RolesReferenceObject( this ) : null;
		}
	}

	/// <summary>
	/// One role of the shared roles reference, known by its name.
	/// </summary>
	public class RolesReferenceObject : SpecialReferenceObject<RolesReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "9a4347f1-889e-57aa-9768-d6e58df4aef4" );
		}

		internal RolesReferenceObject( RolesReference reference )
			: base( reference )
		{
		}

		public StringParameter Name => (StringParameter)ParameterValues[ FieldKeys.Name ];
	}

	public class RolesType : ClassObject
	{
		internal RolesType( RolesTypes owner )
			: base( owner )
		{
		}
	}

	public class RolesTypes : SpecialClassTree<RolesType>
	{
		public class Keys
		{
			public static readonly Guid Role = new Guid( "e71511fd-3a9c-5745-9930-37997ec76c7b" );
		}

		internal RolesTypes( ParameterGroup group )
			: base( group )
		{
		}

		/// <summary>
		/// The base role class.
		/// </summary>
		public RolesType Role => Find( Keys.Role );

		protected override RolesType CreateClassObject( Guid classGuid )
		{
			// classGuid is ignored, so every class, the Role key included, becomes a plain
			// RolesType.
			return new RolesType( this );
		}
	}
}

/*
 * Defines the reference holding the own roles of a complex runtime roles map, each with a name
 * field and a link to a user. The nested factory builds the reference and its RolesTypes class
 * tree from a master parameter group. CreateReferenceObjectForClass gives a RolesReferenceObject
 * for any RolesType and null for other classes. The same user relation is reachable two ways: User
 * through GetObject and SetLinkedObject, and StorageUser through the storage-linked extension
 * methods.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.History;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.History;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Bookmarks;
using SelroLia.DOCs.Model.Projects;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.PDM;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Roles
{
	public class RolesReference : SpecialReference<RolesReferenceObject>
	{
		RolesReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public new class Factory : SpecialReferenceFactory<RolesReference, RolesTypes>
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

		public new RolesTypes Classes => (RolesTypes)base.Classes;

		/// <summary>
		/// Any RolesType, whether or not it inherits the Role key, yields the same
		/// RolesReferenceObject type.
		/// </summary>
		protected override RolesReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			var type = classObject as RolesType;
			if( type == null )
				return null;

			_ = type.IsRole;
			return new RolesReferenceObject( this );
		}
	}

	public class RolesReferenceObject : SpecialReferenceObject<RolesReference>
	{
		public new class FieldKeys
		{
			static public readonly Guid Name = new Guid( "e3a08954-02a2-4765-baa6-5d8e8a3198f4" );
		}

		public new class RelationKeys
		{
			static public readonly Guid User = new Guid( "b6be9576-a385-4c8d-88c6-beb51b3048ee" );
		}

		internal RolesReferenceObject( RolesReference reference ) : base( reference )
		{
		}

		public new RolesType Class
		{
			get { return (RolesType)base.Class; }
		}

		public StringParameter Name => (StringParameter)this[ FieldKeys.Name ];

		/// <summary>
		/// The getter uses as, so a linked object that is not a UserReferenceObject reads as null
		/// rather than throwing.
		/// </summary>
		public UserReferenceObject User
		{
			get { return GetObject( RelationKeys.User ) as UserReferenceObject; }
			set { SetLinkedObject( RelationKeys.User, value ); }
		}

		/// <summary>
		/// Shares the User relation key but goes through the storage extension methods. The complex
		/// map compares and writes this accessor, not User, when syncing roles and resolving
		/// executors.
		/// </summary>
		public UserReferenceObject StorageUser
		{
			get { return this.GetStorageLinkedObject<UserReferenceObject>( RelationKeys.User ); }
			set { this.SetStorageLinkedObject( RelationKeys.User, value, true ); }
		}
	}

	public class RolesType : ClassObject
	{
		internal RolesType( RolesTypes owner ) : base( owner )
		{
		}

		public new RolesTypes Classes => (RolesTypes)base.Classes;
		public bool IsRole => IsInherit( RolesTypes.Keys.Role );
	}

	/// <summary>
	/// Class tree for role objects. Role looks up the class registered under Keys.Role and returns
	/// whatever Find gives for that key.
	/// </summary>
	public class RolesTypes : SpecialClassTree<RolesType>
	{
		public class Keys
		{
			static public readonly Guid Role = new Guid( "40619325-3df6-48d3-921b-43ccb966d546" );
		}

		internal RolesTypes( ParameterGroup group ) : base( group )
		{
		}

		public RolesType Role => Find( Keys.Role );
		/// <summary>
		/// classGuid is not inspected: every class in this tree is represented by a RolesType.
		/// </summary>
		protected override RolesType CreateClassObject( Guid classGuid )
		{
			return new RolesType( this );
		}
	}
}

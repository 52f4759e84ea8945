/*
 * Defines a reference whose objects are collision entries, each pairing a role name (a string
 * field) with one linked typical roles map. The nested factory builds both the reference and its
 * MapCollisionsTypes class tree from a master parameter group. Objects are created per class
 * through CreateReferenceObjectForClass, and each object reads its field and relation through
 * fixed Guid keys.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.History;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ObjectModel;
using SelroLia.DOCs.Model.References.History;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Bookmarks;
using SelroLia.DOCs.Model.Projects;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.PDM;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps;

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Collisions
{
	/// <summary>
	/// ComplexRuntimeRolesMapsReferenceObject creates its collision entries in this reference
	/// through its Collisions relation.
	/// </summary>
	public class MapCollisionsReference : SpecialReference<MapCollisionsReferenceObject>
	{
		MapCollisionsReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public new class Factory : SpecialReferenceFactory<MapCollisionsReference, MapCollisionsTypes>
		{
			internal Factory()
			{
			}

			public override MapCollisionsReference CreateReference( ParameterGroup masterGroup )
			{
				return new MapCollisionsReference( masterGroup );
			}

			public override MapCollisionsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new MapCollisionsTypes( masterGroup );
			}
		}

		public new MapCollisionsTypes Classes => (MapCollisionsTypes)base.Classes;

		/// <summary>
		/// Returns null for any class that is not a MapCollisionsType, so only classes of this tree
		/// produce objects. Every MapCollisionsType, whatever it inherits, yields a
		/// MapCollisionsReferenceObject.
		/// </summary>
		protected override MapCollisionsReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			var type = classObject as MapCollisionsType;
			if( type == null )
				return null;

			_ = type.IsCollisionItem;
			return new MapCollisionsReferenceObject( this );
		}
	}

	public class MapCollisionsReferenceObject : SpecialReferenceObject<MapCollisionsReference>
	{
		public new class FieldKeys
		{
			static public readonly Guid Role = new Guid( "44407d98-51c4-4be4-b717-c44ab67b46b8" );
		}

		public new class RelationKeys
		{
			static public readonly Guid RolesMap = new Guid( "54b45bfe-4e52-4a42-bc9e-68e0a2c2baa9" );
		}

		internal MapCollisionsReferenceObject( MapCollisionsReference reference ) : base( reference )
		{
		}

		public new MapCollisionsType Class
		{
			get { return (MapCollisionsType)base.Class; }
		}

		/// <summary>
		/// Direct cast: a field under this key that is not a StringParameter throws
		/// InvalidCastException.
		/// </summary>
		public StringParameter Role => (StringParameter)this[ FieldKeys.Role ];

		/// <summary>
		/// Unlike a role's User accessor, the getter uses a direct cast, so a linked object of
		/// another type throws rather than giving null.
		/// </summary>
		public TypicalRolesMapsReferenceObject RolesMap
		{
			get { return (TypicalRolesMapsReferenceObject)GetObject( RelationKeys.RolesMap ); }
			set { SetLinkedObject( RelationKeys.RolesMap, value ); }
		}
	}

	public class MapCollisionsType : ClassObject
	{
		internal MapCollisionsType( MapCollisionsTypes owner ) : base( owner )
		{
		}

		public new MapCollisionsTypes Classes => (MapCollisionsTypes)base.Classes;
		/// <summary>
		/// SetCollisions creates new entries with the CollisionItem key, so their class answers
		/// true here.
		/// </summary>
		public bool IsCollisionItem => IsInherit( MapCollisionsTypes.Keys.CollisionItem );
	}
}

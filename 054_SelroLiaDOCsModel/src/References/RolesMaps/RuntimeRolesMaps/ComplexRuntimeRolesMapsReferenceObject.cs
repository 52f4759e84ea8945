/*
 * Implements a complex runtime roles map with three lists: its own named roles, linked typical
 * roles maps, and collision entries that pin a role name to one particular typical map.
 * SetCollisions and SetAdditionalRoles sync a stored list with a dictionary. Entries with the same
 * key and value are kept, entries whose value changed are edited in place, missing keys get new
 * entries, and stored entries not in the dictionary are deleted. GetExecutor checks, in order, own
 * roles, a collision entry, the linked maps, and then the base class. HaveRole follows the same
 * order but skips collisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;

using SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Roles;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Collisions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps
{
	public class ComplexRuntimeRolesMapsReferenceObject : BaseRuntimeRolesMapsReferenceObject
	{
		internal ComplexRuntimeRolesMapsReferenceObject( RuntimeRolesMapsReference reference ) : base( reference )
		{
			
		}

		/// <summary>
		/// Example: stored entries A→m1 and B→m2 with input {A: m1, C: m3}. A is kept untouched, C
		/// gets a new entry linked to m3, and B is deleted because it never reached the needed
		/// list.
		/// </summary>
		public override void SetCollisions( Dictionary<string, TypicalRolesMapsReferenceObject> collisions )
		{
			List<MapCollisionsReferenceObject> needed = new List<MapCollisionsReferenceObject>();
			foreach( var collision in collisions )
			{
				MapCollisionsReferenceObject conflict = MapsCollision.FirstOrDefault( o => o.Role == collision.Key );
				if( conflict != null && conflict.RolesMap == collision.Value )
				{
					needed.Add( conflict );
					continue;
				}

				// An existing entry whose map differs is reused and reopened for editing, not
				// replaced, so its identity survives the change.
				MapCollisionsReferenceObject newCollision = conflict == null ? CreateMapsCollision( MapCollisionsTypes.Keys.CollisionItem ) : conflict;
				if( conflict != null )
					conflict.BeginChanges( false );
				needed.Add( newCollision );

				// The role name is written only when the entry is newly added. An existing entry
				// keeps its name and only its map is relinked.
				newCollision.TryEndChanges( cf =>
				{
					if( newCollision.IsAdded )
						newCollision.Role.Value = collision.Key;

					newCollision.RolesMap = collision.Value;
				} );
			}

			// ToArray materialises the filter before any Delete runs, so deletions happen over a
			// fixed set.
			foreach( var deleteCollision in MapsCollision.Where( o => !needed.Contains( o ) ).ToArray() )
				deleteCollision.Delete();

		}

		/// <summary>
		/// Keys come from Name.Value. Two roles with the same name make ToDictionary throw
		/// ArgumentException.
		/// </summary>
		public override Dictionary<string, object> GetAdditionalRoles()
		{
			return Roles.ToDictionary( r => r.Name.Value, r => (object)r.StorageUser );
		}

		/// <summary>
		/// Works like SetCollisions, but opens existing roles with BeginChanges(true). Each value
		/// is cast to UserReferenceObject, so a non-null value of another type throws
		/// InvalidCastException.
		/// </summary>
		public override void SetAdditionalRoles( Dictionary<string, object> additionalRoles )
		{
			List<RolesReferenceObject> needed = new List<RolesReferenceObject>();
			foreach( var item in additionalRoles )
			{
				RolesReferenceObject role = Roles.FirstOrDefault( r => r.Name == item.Key );
				if( role != null && role.StorageUser == (UserReferenceObject)item.Value )
				{
					needed.Add( role );
					continue;
				}

				RolesReferenceObject newRole = role == null ? CreateRole( RolesTypes.Keys.Role ) : role;
				if( role != null )
					role.BeginChanges( true );
				needed.Add( newRole );

				newRole.TryEndChanges( r =>
				{
					if( newRole.IsAdded )
						newRole.Name.Value = item.Key;

					newRole.StorageUser = (UserReferenceObject)item.Value;
				} );
			}

			foreach( var role in Roles.Where( o => !needed.Contains( o ) ).ToArray() )
				role.Delete();
		}

		public override TypicalRolesMapsReferenceObject[] GetLinkedMaps()
		{
			return RolesMaps;
		}

		/// <summary>
		/// Two collision entries with the same role name make Add throw ArgumentException.
		/// </summary>
		public override Dictionary<string, TypicalRolesMapsReferenceObject> GetCollisions()
		{
			Dictionary<string, TypicalRolesMapsReferenceObject> collisions = new Dictionary<string, TypicalRolesMapsReferenceObject>();

			foreach( var collision in MapsCollision )
				collisions.Add( collision.Role, collision.RolesMap );

			return collisions;
		}

		/// <summary>
		/// True if an own role has the name, otherwise if any linked typical map defines it.
		/// Failing both, or when RolesMaps is null, the base class decides.
		/// </summary>
		internal override bool HaveRole( string roleName )
		{
			if( Roles.Any( o => o.Name == roleName ) )
				return true;

			if( RolesMaps == null )
				return base.HaveRole( roleName );

			if( RolesMaps.Any( r =>
			{
				var x = r.Roles.FirstOrDefault( o => o.Name.Value == roleName );
				if( x != null )
					return true;

				return false;
			} ) )
				return true;

			return base.HaveRole( roleName );
		}

		/// <summary>
		/// Returns the Executor of the first role in the given typical map whose Name.Value
		/// matches, or null when none matches.
		/// </summary>
		object GetExecutor( TypicalRolesMapsReferenceObject rolesMap, string roleName )
		{
			SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Roles.RolesReferenceObject typicalRole = rolesMap.Roles.FirstOrDefault( o => o.Name.Value == roleName );
			if( typicalRole == null )
				return null;
			return typicalRole.Executor;
		}

		/// <summary>
		/// Example: role X is not an own role and a collision maps X to m2. The result is m2's
		/// executor for X, even if that is null, and no other linked map is searched.
		/// </summary>
		internal override object GetExecutor( string roleName )
		{
			RolesReferenceObject role = Roles.FirstOrDefault( o => o.Name == roleName );
			if( role != null )
				return role.StorageUser;

			MapCollisionsReferenceObject collision = MapsCollision.FirstOrDefault( o => o.Role.Value == roleName );
			if( collision != null )
				return GetExecutor( collision.RolesMap, roleName );

			if( RolesMaps == null )
				return base.GetExecutor( roleName );

			// FirstOrDefault stops at the first map yielding a non-null executor, so earlier maps
			// in RolesMaps take precedence.
			object executor = RolesMaps.Select( o => GetExecutor( o, roleName ) ).FirstOrDefault( o => o != null );
			if( executor != null )
				return executor;

			return base.GetExecutor( roleName );
		}

		public new class RelationKeys : BaseRuntimeRolesMapsReferenceObject.RelationKeys
		{
			static public readonly Guid TypicalRoles = new Guid( "c471f85e-239b-49d8-bb51-c7ead2c46ab2" );
			static public readonly Guid Collisions = new Guid( "896c64c9-b536-4de4-8bae-5f8fdee23cd1" );
		}

		/// <summary>
		/// Each read rebuilds the array from the relation, and OfType drops linked objects of other
		/// types. Repeated reads inside loops re-query the relation every time.
		/// </summary>
		public TypicalRolesMapsReferenceObject[] RolesMaps => ( (RelationManager<OneToManyRelation>)Links.ToMany )[ RelationKeys.TypicalRoles ].Objects.OfType<TypicalRolesMapsReferenceObject>().ToArray();
		public MapCollisionsReferenceObject[] MapsCollision => ( (RelationManager<OneToManyRelation>)Links.ToMany )[ RelationKeys.Collisions ].Objects.OfType<MapCollisionsReferenceObject>().ToArray();

		public TypicalRolesMapsReferenceObject AddTypicalRolesMap( TypicalRolesMapsReferenceObject newLinkedObject )
		{
			return (TypicalRolesMapsReferenceObject)base.AddLinkedObject( RelationKeys.TypicalRoles, newLinkedObject );
		}

		public bool RemoveTypicalRolesMap( TypicalRolesMapsReferenceObject linkedObject )
		{
			return base.RemoveLinkedObject( RelationKeys.TypicalRoles, linkedObject );
		}

		/// <summary>
		/// Goes through the base CreateListObject with a class Guid. SetCollisions uses this
		/// overload.
		/// </summary>
		public MapCollisionsReferenceObject CreateMapsCollision( Guid listObjectClass )
		{
			return (MapCollisionsReferenceObject)base.CreateListObject( RelationKeys.Collisions, listObjectClass );
		}

		/// <summary>
		/// Creates the object directly through the link reference of the Collisions relation for
		/// the given class.
		/// </summary>
		public MapCollisionsReferenceObject CreateMapsCollision( ClassObject listObjectClass )
		{
			return (MapCollisionsReferenceObject)( (RelationManager<OneToManyRelation>)Links.ToMany )[ RelationKeys.Collisions ].LinkReference.CreateReferenceObject( listObjectClass );
		}
	}
}

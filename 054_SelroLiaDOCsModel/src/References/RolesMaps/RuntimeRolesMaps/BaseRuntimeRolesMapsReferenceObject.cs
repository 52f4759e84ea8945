using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps.Roles;

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps
{
	/// <summary>
	/// A runtime role map of one process (linked from the process by RelationKeys.Process). The base
	/// map defines no roles of its own; the complex map adds direct roles, linked standard maps and
	/// collision choices.
	/// </summary>
	public class BaseRuntimeRolesMapsReferenceObject : SpecialReferenceObject<RuntimeRolesMapsReference>
	{
		public class RelationKeys
		{
			static public readonly Guid Process = new Guid( "2e14c3bc-6654-5675-a31f-63f8349aae81" );
			static public readonly Guid Roles = new Guid( "82bae32c-8af6-5bd3-b69c-70e910c27192" );
		}

		internal BaseRuntimeRolesMapsReferenceObject( RuntimeRolesMapsReference reference ) : base( reference )
		{
		}

		/// <summary>
		/// Directly assigned roles; builds a new array from the relation on each read.
		/// </summary>
		public RolesReferenceObject[] Roles => ( (RelationManager<OneToManyRelation>)Links.ToMany )[ RelationKeys.Roles ].Objects.OfType<RolesReferenceObject>().ToArray();

		public RolesReferenceObject CreateRole( Guid listObjectClass )
		{
			return (RolesReferenceObject)CreateListObject( RelationKeys.Roles, listObjectClass );
		}

		public virtual Dictionary<string, object> GetAdditionalRoles()
		{
			return new Dictionary<string, object>();
		}

		public virtual void SetAdditionalRoles( Dictionary<string, object> additionalRoles )
		{
		}

		public virtual TypicalRolesMapsReferenceObject[] GetLinkedMaps()
		{
			return Array.Empty<TypicalRolesMapsReferenceObject>();
		}

		public virtual Dictionary<string, TypicalRolesMapsReferenceObject> GetCollisions()
		{
			return new Dictionary<string, TypicalRolesMapsReferenceObject>();
		}

		public virtual void SetCollisions( Dictionary<string, TypicalRolesMapsReferenceObject> collisions )
		{
		}

		internal virtual bool HaveRole( string roleName )
		{
			return false;
		}

		internal virtual object GetExecutor( string roleName )
		{
			return null;
		}
	}
}

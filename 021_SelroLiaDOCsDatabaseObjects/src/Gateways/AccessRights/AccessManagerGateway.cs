/*
 * Fetches a user's access rights over references and their objects from the database. Each method
 * opens its own database session in a using block, hands session.Database to a static
 * AccessRightsManager call, and returns a list. The session is disposed before the caller gets the
 * result. The object-level lookups first resolve the reference's parameter group through a
 * ParameterGroupsGateway built from this gateway.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights
{
	public class AccessManagerGateway : Gateway
	{
		public AccessManagerGateway( DatabaseGateway database, ClientSessionData session ) : base( database, session )
		{
		}

		/// <summary>
		/// ToList enumerates the result while the session is still open, so the caller never
		/// iterates after disposal.
		/// </summary>
		public List<int> FindReferencesWithExplicitAccessesForUser( int userId )
		{
			using ( var session = Database.CreateSession() )
			{
				var references = AccessRightsManager.FindReferences( session.Database, userId, AccessRightsManager.ReferencesAccessFindOptions.None );
				return references.ToList();
			}
		}

		/// <summary>
		/// Both flags are combined, so only explicitly defined accesses are requested.
		/// </summary>
		public List<SelroLia.DOCs.Data.AccessRights> LoadReferenceStructureAccesses( int userId, List<int> referenceIds )
		{
			using ( var session = Database.CreateSession() )
			{
				// Session is the client session data inherited from Gateway, while the lowercase
				// session is the per-call database session, and the manager receives both.
				var accesses = AccessRightsManager.LoadReferenceStructureAccesses( Session, session.Database, userId, referenceIds,
					AccessRightsManager.AccessRightsLoadOptions.OnlyAccessesDefined | AccessRightsManager.AccessRightsLoadOptions.ExplicitAccesses );
				return accesses;
			}
		}

		public List<SelroLia.DOCs.Data.AccessRights> LoadReferenceObjectsAccesses( int userId, List<int> referenceIds )
		{
			using ( var session = Database.CreateSession() )
			{
				var accesses = AccessRightsManager.LoadReferenceObjectsAccesses( Session, session.Database, userId, referenceIds,
					AccessRightsManager.AccessRightsLoadOptions.OnlyAccessesDefined | AccessRightsManager.AccessRightsLoadOptions.ExplicitAccesses );
				return accesses;
			}
		}

		public List<int> FindExplicitlyAccessedObjects( int userId, int referenceId )
		{
			using ( var session = Database.CreateSession() )
			{
				var parameterGroupsGateway = new ParameterGroupsGateway( this );
				// The reference id is turned into its parameter group before the manager is
				// called, because the manager takes a group, not an id.
				var parameterGroup = parameterGroupsGateway.GetParameterGroup( referenceId, true );
				var result = AccessRightsManager.FindExplicitlyAccessedObjects( session.Database, userId, parameterGroup );
				return result.ToList();
			}
		}

		public List<int> FindObjectsWithOwnerAccess( int userId, int referenceId )
		{
			using ( var session = Database.CreateSession() )
			{
				var parameterGroupsGateway = new ParameterGroupsGateway( this );
				var parameterGroup = parameterGroupsGateway.GetParameterGroup( referenceId, true );
				// Unlike FindExplicitlyAccessedObjects, this manager call takes the parameter
				// group before the user id.
				var result = AccessRightsManager.FindObjectsWithOwnerAccess( session.Database, parameterGroup, userId );
				return result.ToList();
			}
		}

		/// <summary>
		/// This overload narrows to a single reference and specific object ids, and also adds the
		/// OnlyUsersAccesses flag.
		/// </summary>
		public List<SelroLia.DOCs.Data.AccessRights> LoadReferenceObjectsAccesses( int userId, int referenceId, List<int> objectsIds )
		{
			using ( var session = Database.CreateSession() )
			{
				var accesses = AccessRightsManager.LoadReferenceObjectsAccesses( Session, session.Database, userId, referenceId, objectsIds,
					AccessRightsManager.AccessRightsLoadOptions.OnlyAccessesDefined | AccessRightsManager.AccessRightsLoadOptions.ExplicitAccesses |
					AccessRightsManager.AccessRightsLoadOptions.OnlyUsersAccesses );
				return accesses;
			}
		}

		/// <summary>
		/// No user id or load options are passed.
		/// </summary>
		public List<SelroLia.DOCs.Data.AccessRights> LoadReferenceObjectOwnerAccesses( IReadOnlyCollection<int> references )
		{
			using ( var session = Database.CreateSession() )
			{
				var accesses = AccessRightsManager.LoadReferenceObjectsOwnerAccesses( Session, session.Database, references );
				return accesses;
			}
		}
	}
}

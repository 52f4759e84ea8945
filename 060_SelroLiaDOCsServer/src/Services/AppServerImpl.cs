/*
 * Server-side RPC handlers answer client calls about macro-run logging, access groups and access
 * rights, access-log events, access-rights caches, lightweight reference, stage and object
 * lookups, catalogs, and reference record creation and update. Every handler follows one shape: it
 * opens a DatabaseClientMethodSession from the SessionData member and the call context, works
 * through a gateway or static helper on that session's Database, and returns an already completed
 * ValueTask. Some handlers also open a DatabaseSession on the same Database and keep it for the
 * whole call. After saving or deleting an access group, the handlers notify EventServerConnection
 * so other parties learn of the change. Because no handler awaits anything, all work finishes
 * before the method returns, and exceptions reach the caller directly rather than through the
 * returned task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.EventServer;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.Server.Services
{
    internal sealed partial class AppServerImpl : AppServer, IDisposable
    {
		private ClientSessionData _sessionData;
		private string _internalSessionId;
		private bool _removeSessionOnClose;

		/// <summary>
		/// Records a macro-run event through MacroRunLogGateway while a DatabaseSession is open
		/// over the operation's database; the event is written before the method returns.
		/// </summary>
		public override ValueTask MacroRunLogEvent(Data.Logging.MacroRunLog.MacroRunLogEventObject eventObject, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				var gateway = new MacroRunLogGateway(operation.Database, SessionData);

				gateway.LogEvent( eventObject );

				// A default ValueTask is an already completed, successful task, so the client gets
				// a plain acknowledgement.
				return default;
			}
		}

        /// <summary>
        /// Reads the filter parameters for macro-run log queries; the three usings unwind in
        /// reverse order (gateway, DatabaseSession, then the operation) only after the result has
        /// been computed.
        /// </summary>
        public override ValueTask<Data.Logging.MacroRunLog.MacroRunLogFilterParameters> GetMacroRunEventFilterParameters(ServerCallContext context)
        {
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			using ( var gateway = new MacroRunLogGateway(operation.Database, SessionData) )
			{
				// The gateway call runs before any disposal, so the returned value is complete
				// even though the gateway is disposed right after.
				return new ValueTask<Data.Logging.MacroRunLog.MacroRunLogFilterParameters>( gateway.GetLoggedEventFilterParameters() );
			}
		}

		/// <summary>
		/// Checks a single command against one reference, object and link. The
		/// int-to-AccessCommandId cast accepts any int value, so the gateway decides what an
		/// undefined value means. The gateway's out value is discarded; only the boolean reaches
		/// the client.
		/// </summary>
		public override ValueTask<bool> IsCommandAllowed(int commandId, int referenceId, int objectId, int linkId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<bool>( new AccessGateway(operation.Database, SessionData).IsCommandAllowed( (AccessCommandId)commandId, referenceId, objectId, linkId, out _ ) );
			}
		}

		/// <summary>
		/// Uses the array overload of IsCommandAllowed, so the gateway receives all object ids in
		/// one call and yields a single boolean; its out value is discarded as above.
		/// </summary>
		public override ValueTask<bool> IsCommandAllowedForAllObjects(int commandId, int referenceId, int[] objectIds, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<bool>( new AccessGateway(operation.Database, SessionData).IsCommandAllowed( (AccessCommandId)commandId, referenceId, objectIds, out _ ) );
			}
		}

		/// <summary>
		/// Looks up an access group by the string given and returns whatever FindGroup yields for
		/// it.
		/// </summary>
		public override ValueTask<AccessGroup> FindAccessGroup(string accessGroup, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<AccessGroup>( new AccessGateway( operation.Database, SessionData ).FindGroup( accessGroup ) );
			}
		}

		/// <summary>
		/// Lists the access groups that AccessGateway reports for the given type, reference and
		/// object ids.
		/// </summary>
		public override ValueTask<List<AccessGroup>> GetAccessGroups(int typeId, int referenceId, int objectId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<AccessGroup>>( new AccessGateway( operation.Database, SessionData ).GetGroups( typeId, referenceId, objectId ) );
			}
		}

		/// <summary>
		/// Loads one access group by its GuidKey.
		/// </summary>
		public override ValueTask<AccessGroup> GetAccessGroup(GuidKey key, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<AccessGroup>( new AccessGateway( operation.Database, SessionData ).GetGroup( key ) );
			}
		}

		/// <summary>
		/// Saves an access group, then announces the change; the announcement happens only after
		/// SaveGroup returns, so an exception from the save sends no event.
		/// </summary>
		public override ValueTask<GuidKey> SaveAccessGroup(AccessGroup group, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				// The created out value tells a new group apart from an update of an existing one
				// and drives the change type below.
				var result = new AccessGateway( operation.Database, SessionData ).SaveGroup( group, true, out var created );
				// Example: a group saved for the first time gives created true and
				// ChangeType.Added; saving it again gives ChangeType.Changed, both keyed by
				// result.Id.
				EventServerConnection.OnAccessGroupChanged( result.Id, created ? ChangeType.Added : ChangeType.Changed );
				return new ValueTask<GuidKey>( result );
			}
		}

		/// <summary>
		/// Deletes an access group by id and reports whether the gateway removed it.
		/// </summary>
		public override ValueTask<bool> DeleteAccessGroup(int groupId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				// The Deleted event is sent only when DeleteGroup returns true; a false result
				// returns false with no notification.
				if ( new AccessGateway( operation.Database, SessionData ).DeleteGroup( groupId ) )
				{
					EventServerConnection.OnAccessGroupChanged( groupId, ChangeType.Deleted );
					return new ValueTask<bool>( true );
				}
				else
					return new ValueTask<bool>( false );
			}
		}

		/// <summary>
		/// Loads the access rights of one object at a given stage, passing the load options through
		/// and null as the gateway's final argument.
		/// </summary>
		public override ValueTask<AccessRights> GetAccess(int referenceId, int objectId, int stageId, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<AccessRights>( new AccessGateway( operation.Database, SessionData ).GetAccess( referenceId, objectId, stageId, type, currentUser, getParentObjectId, options, null ) );
			}
		}

		/// <summary>
		/// Batch form of GetAccess: one gateway call serves all requested objects instead of one
		/// call per object.
		/// </summary>
		public override ValueTask<List<AccessRights>> GetAccesses(int referenceId, int[] objectId, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				var gateway = new AccessGateway( operation.Database, SessionData );

				// Builds one request per object id, each sharing referenceId, type and
				// getParentObjectId. Example: referenceId 5 and objectId [10, 11] give requests
				// (5, 10, …) and (5, 11, …). An empty array gives an empty request list; a null
				// array makes Select throw ArgumentNullException.
				var requests = objectId.Select( x => new AccessInfoRequest( referenceId, x, type, getParentObjectId ) ).ToList();

				var response = gateway.GetAccess( requests, currentUser, options, null );

				// Only the AccessRights part of each response entry goes back to the client, in
				// the order the gateway returns them.
				return new ValueTask<List<AccessRights>>( response.Select( x => x.AccessRights ).ToList() );
			}
		}

		/// <summary>
		/// Writes the given access entries and groups for one object at a stage and returns the
		/// keys the gateway produces.
		/// </summary>
		public override ValueTask<List<GuidKey>> SetAccess(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<GuidKey>>( new AccessGateway( operation.Database, SessionData ).SetAccess( referenceId, objectId, stageId, access, groups ) );
			}
		}

		/// <summary>
		/// Removes access settings for one object through AccessGateway.ClearAccess; nothing is
		/// returned to the client.
		/// </summary>
		public override ValueTask ClearAccess(int referenceId, int objectId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				new AccessGateway( operation.Database, SessionData ).ClearAccess( referenceId, objectId );
				return default;
			}
		}

		/// <summary>
		/// Reports whether a user has administrator status, using a flag check before any database
		/// work.
		/// </summary>
		public override ValueTask<bool> HasAdminAccess(int userId, ServerCallContext context)
		{
			// When AccessGateway.AccessRightsChecksAdmins is set, the answer is always false and
			// no database session is opened.
			if ( AccessGateway.AccessRightsChecksAdmins )
			{
				return new ValueTask<bool>( false );
			}

			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				// Otherwise a UserAccessInfo is initialised for the requested userId from the
				// operation's database, and its IsAdministrator value is returned.
				var ai = new UserAccessInfo();
				ai.Initialize( userId, operation.Database );
				return new ValueTask<bool>( ai.IsAdministrator );
			}
		}

		/// <summary>
		/// Writes an accesses-log record. The user and host come from the server-side SessionData,
		/// not from the client, and the reference is identified here by a Guid, not an int.
		/// </summary>
		public override ValueTask WriteAccessesEvent(Data.Logging.AccessesLog.AccessesLogEventType eventType, Guid referenceId, int objectId, ServerCallContext context)
        {
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				new WriterAccessesLogRecord().WriteLogRecord(
					new AccessesLogRecord( eventType, SessionData.UserId, SessionData.HostId, referenceId, objectId )
				);

				return default;
			}
		}

		/// <summary>
		/// Same pattern as the macro-run filter call, but reading filter parameters from the
		/// accesses log through AccessesLogReadGateway.
		/// </summary>
		public override ValueTask<Data.Logging.AccessesLog.AccessesLogFilterParameters> GetAccessesEventFilterParameters(ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			using ( var gateway = new AccessesLogReadGateway(operation.Database, SessionData) )
			{
				return new ValueTask<Data.Logging.AccessesLog.AccessesLogFilterParameters>( gateway.GetLoggedEventFilterParameters() );
			}
		}

		/// <summary>
		/// This handler and the next five each make a single AccessManagerGateway call and return
		/// its result directly: they find references or objects with explicit or owner access for a
		/// user, or load structure, object or owner access rights for sets of references.
		/// </summary>
		public override ValueTask<List<int>> FindReferencesWithExplicitAccessesForUser(int userId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<int>>( new AccessManagerGateway( operation.Database, SessionData ).FindReferencesWithExplicitAccessesForUser( userId ) );
			}
		}

		/// <summary>
		/// Loads structure-level access rights of the given user for each listed reference.
		/// </summary>
		public override ValueTask<List<AccessRights>> GetReferencesStructureAccess(int userId, List<int> references, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<AccessRights>>( new AccessManagerGateway( operation.Database, SessionData ).LoadReferenceStructureAccesses( userId, references ) );
			}
		}

		/// <summary>
		/// Loads object-level access rights of the given user across the listed references; the
		/// overload at the next handler narrows this to chosen objects of one reference.
		/// </summary>
		public override ValueTask<List<AccessRights>> GetReferencesObjectsAccess(int userId, List<int> references, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<AccessRights>>( new AccessManagerGateway( operation.Database, SessionData ).LoadReferenceObjectsAccesses( userId, references ) );
			}
		}

		public override ValueTask<List<int>> FindExplicitlyAccessedObjects(int userId, int referenceId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<int>>( new AccessManagerGateway( operation.Database, SessionData ).FindExplicitlyAccessedObjects( userId, referenceId ) );
			}
		}

		public override ValueTask<List<int>> FindObjectsWithOwnerAccess(int userId, int referenceId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<int>>( new AccessManagerGateway( operation.Database, SessionData ).FindObjectsWithOwnerAccess( userId, referenceId ) );
			}
		}

		/// <summary>
		/// Loads the user's access rights for the listed objects of a single reference.
		/// </summary>
		public override ValueTask<List<AccessRights>> GetReferenceObjectsAccesses(int userId, int referenceId, List<int> objectsIds, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<AccessRights>>( new AccessManagerGateway( operation.Database, SessionData ).LoadReferenceObjectsAccesses( userId, referenceId, objectsIds ) );
			}
		}

		/// <summary>
		/// Takes only reference ids, no user id, and returns owner access rights for objects of
		/// those references.
		/// </summary>
		public override ValueTask<List<AccessRights>> GetReferenceObjectsOwnerAccesses(List<int> references, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<AccessRights>>( new AccessManagerGateway( operation.Database, SessionData ).LoadReferenceObjectOwnerAccesses( references ) );
			}
		}

		/// <summary>
		/// Refreshes the stage part of the access-rights cache, and only for the ObjectRead
		/// command.
		/// </summary>
		public override ValueTask AccessCacheRefreshStages(ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				AccessRightsCacheGateway.RefreshStages( operation.Database, AccessCommandId.ObjectRead );
				return default;
			}
		}

		/// <summary>
		/// Asks AccessRightsCacheGatewayQueries for a full refresh of the reference cache on the
		/// operation's database.
		/// </summary>
		public override ValueTask AccessCacheRefreshReferences(ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				AccessRightsCacheGatewayQueries.TryExecuteFullRefresh( operation.Database );
				return default;
			}
		}
        
		/// <summary>
		/// Rebuilds access state for one reference in two steps: first the ObjectRead cache for the
		/// reference, with an empty int array as the last argument, then
		/// RestoreReferenceAccessRights on that reference.
		/// </summary>
		public override ValueTask AccessCacheRefreshReference(int referenceId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				AccessRightsCacheGateway.RefreshReference( operation.Database, AccessCommandId.ObjectRead, referenceId, Array.Empty<int>() );

				new AccessGateway( operation.Database, SessionData ).RestoreReferenceAccessRights( referenceId );

				return default;
			}
		}

		/// <summary>
		/// Recomputes the accesses that links inherit for the given reference, using the static
		/// helper on the operation's database.
		/// </summary>
		public override ValueTask UpdateLinkInheritedAccesses(int referenceId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				LinkInheritedAccessHelper.UpdateLinkInheritedAccesses( operation.Database, referenceId );
				return default;
			}
		}

		/// <summary>
		/// Returns lightweight reference descriptions keyed by int, as built by
		/// ReferenceSimpleObjectsLoader for the requested ids.
		/// </summary>
		public override ValueTask<Dictionary<int, SimpleReference>> LoadSimpleReferences(int[] referenceIDs, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<Dictionary<int, SimpleReference>>( ReferenceSimpleObjectsLoader.LoadSimpleReferences( operation.Database, referenceIDs ) );
			}
		}

		/// <summary>
		/// Returns every simple stage the scheme stage gateway loads, keyed by int; no filter is
		/// passed.
		/// </summary>
		public override ValueTask<Dictionary<int, SimpleStage>> LoadSimpleStages(ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<Dictionary<int, SimpleStage>>( SchemeStageGateway.LoadSimpleStages( operation.Database ) );
			}
		}

		/// <summary>
		/// Returns lightweight objects of one reference keyed by int; the client view id is passed
		/// on to the loader with the object ids.
		/// </summary>
		public override ValueTask<Dictionary<int, SimpleObject>> LoadSimpleObjects(int clientViewID, int referenceID, List<int> objectIDs, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<Dictionary<int, SimpleObject>>( ReferenceSimpleObjectsLoader.LoadSimpleObjects( operation.Database, clientViewID, referenceID, objectIDs ) );
			}
		}

		/// <summary>
		/// Returns the ids that ApplicabilityRecordsGateway excludes for the given applicability
		/// settings.
		/// </summary>
		public override ValueTask<List<int>> GetExcludedIds(ApplicabilitySettingsData applicabilitySettingsData, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<List<int>>( new ApplicabilityRecordsGateway( operation.Database, SessionData ).GetExcludedIds( applicabilitySettingsData ) );
			}
		}

		/// <summary>
		/// Asks AssignmentsGateway for the next assignment number and returns it.
		/// </summary>
		public override ValueTask<int> GetAssignmentNewNumber(ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<int>( new AssignmentsGateway( operation.Database, SessionData ).GetAssignmentNewNumber() );
			}
		}

		/// <summary>
		/// The catalog handlers all run inside a DatabaseSession. Here the gateway's keyed result
		/// is reduced to its Values and copied with ToList before the usings close.
		/// </summary>
		public override ValueTask<List<Data.Catalogs.Catalog>> GetReferenceCatalogs(int referenceId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<List<Data.Catalogs.Catalog>>( new CatalogsGateway( operation.Database, SessionData ).GetReferenceCatalogs( referenceId, false ).Values.ToList() );
			}
		}

		/// <summary>
		/// Lists the folders of one catalog, passing false as the gateway's second argument, as the
		/// catalog lookup above does.
		/// </summary>
		public override ValueTask<List<Data.Catalogs.CatalogFolder>> GetCatalogFolders(int catalogId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<List<Data.Catalogs.CatalogFolder>>( new CatalogsGateway( operation.Database, SessionData ).GetCatalogFolders( catalogId, false ) );
			}
		}

		/// <summary>
		/// Saves a catalog under the given reference, passing null as the last argument, and
		/// returns the key from SaveCatalog.
		/// </summary>
		public override ValueTask<GuidKey> SaveCatalog(int referenceId, Data.Catalogs.Catalog catalog, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<GuidKey>( new CatalogsGateway( operation.Database, SessionData ).SaveCatalog( referenceId, catalog, null ) );
			}
		}

		/// <summary>
		/// Returns whether CatalogsGateway.DeleteCatalog succeeded for the id; unlike access
		/// groups, no change event is sent.
		/// </summary>
		public override ValueTask<bool> DeleteCatalog(int catalogId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<bool>( new CatalogsGateway( operation.Database, SessionData ).DeleteCatalog( catalogId ) );
			}
		}

		/// <summary>
		/// Saves a folder into a catalog, with null as the last argument, and returns its key.
		/// </summary>
		public override ValueTask<GuidKey> SaveCatalogFolder(int catalogId, Data.Catalogs.CatalogFolder folder, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<GuidKey>( new CatalogsGateway( operation.Database, SessionData ).SaveFolder( catalogId, folder, null ) );
			}
		}

		/// <summary>
		/// Returns the boolean result of DeleteFolder for the given folder id.
		/// </summary>
		public override ValueTask<bool> DeleteCatalogFolder(int folderId, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<bool>( new CatalogsGateway( operation.Database, SessionData ).DeleteFolder( folderId ) );
			}
		}

		/// <summary>
		/// Adds and removes objects of one folder in a single gateway call and returns the int list
		/// that ChangeFolderObjects produces.
		/// </summary>
		public override ValueTask<List<int>> ChangeCatalogFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			using ( new DatabaseSession(operation.Database) )
			{
				return new ValueTask<List<int>>( new CatalogsGateway( operation.Database, SessionData ).ChangeFolderObjects( folderId, addObjects, deleteObjects ) );
			}
		}

		/// <summary>
		/// Creates a reference record. The gateway is bound to the group named by data.GroupId, so
		/// that value must be set on the incoming object.
		/// </summary>
		public override ValueTask<ReferenceDataObject> CreateReferenceData(ReferenceDataObject data, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				var gateway = new ReferenceGateway( operation.Database, SessionData, data.GroupId );

				// Both flags are passed as true and the three middle arguments as null.
				gateway.AddRecord( data, null, null, null, true, true );
				// Parameters are cleared after AddRecord, so the instance sent back to the client
				// no longer carries them.
				data.ClearParameters();

				// The reply is the same instance that was passed in and given to AddRecord, not a
				// new object.
				return new ValueTask<ReferenceDataObject>( data );
			}
		}

		/// <summary>
		/// Creates many objects in one call through ReferenceObjectsWriter, passing true as the
		/// final argument, and returns the collection it produces.
		/// </summary>
		public override ValueTask<ReferenceDataObjectCollection> CreateObjects(ReferenceDataObjectCollection dataObjects, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				return new ValueTask<ReferenceDataObjectCollection>( ReferenceObjectsWriter.CreateObjects( operation.Database, SessionData, dataObjects, true ) );
			}
		}

		/// <summary>
		/// Updates a record. Unlike creation, the gateway group comes from the groupId parameter,
		/// not from data.GroupId. unlockObject goes straight to UpdateRecord.
		/// </summary>
		public override ValueTask<ReferenceDataObject> UpdateReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject, ServerCallContext context)
		{
			using ( var operation = new DatabaseClientMethodSession(SessionData, context) )
			{
				var gateway = new ReferenceGateway( operation.Database, SessionData, groupId );

				gateway.UpdateRecord( data, null, unlockObject, null, null );
				// As in creation, parameters are cleared before the updated instance is returned
				// to the client.
				data.ClearParameters();

				return new ValueTask<ReferenceDataObject>( data );
			}
		}
	}
}

/*
 * Collects the access rights assigned to a batch of records and stages, and returns one result per
 * requested item. GetAccess turns the requests into reader requests, loads object info and raw
 * rights for a chosen set of owner ids, and groups the raw rights by (reference, object) key. It
 * then resolves each object's effective rights from those templates with GetAccessRights, which
 * branches on the access type and may add owner, linked-object and stage rights. Access groups
 * come from the shared AccessCache, which is initialised lazily from the database before it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Properties;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class AccessGateway : Gateway
    {
        /// <summary>
        /// Получить права доступа, назначенные на объекты.
        /// </summary>
        /// <param name="requestedObjects">Запрашиваемые объекты.</param>
        /// <param name="options">Параметры загрузки прав доступа к объекту.</param>
        /// <param name="currentUser">Определяет, нужно ли учитывать при формировании результирующего набора права для списка userOrGroupIds. Если списка нет, то учитывается для сессионного пользователя.</param>
        /// <param name="userOrGroupIds">Список пользователей или групп доступа, к которому должен быть доступ для включения в результирующий список.</param>
        /// <returns>Список объектов прав доступа.</returns>
        public List<GetAccessResponse> GetAccess( IReadOnlyCollection< AccessInfoRequest > requestedObjects, bool currentUser,
            AccessRightsLoadOptions options = AccessRightsLoadOptions.Default, IEnumerable< int > userOrGroupIds = null )
        {
            bool isAdmin = Session?.Access?.IsAdministrator ?? false;
            // Requests without a stage are passed on as reference/object pairs, and requests with
            // a stage are passed on as stage requests. The list is sized to the request count
            // because each request yields exactly one entry.
            var internalReferenceAndObjectIdsRequests = new List< AccessRightsReader.SimpleAccessRights >( requestedObjects.Count );

            internalReferenceAndObjectIdsRequests.AddRange( requestedObjects
                .Where( x => x.StageId == 0 )
                .Select( x => new AccessRightsReader.SimpleAccessRights(
                    x.ReferenceId,
                    x.ObjectId,
                    x.AccessTypeID,
                    x.EnableCalculateParentAccessObjectId ) ) );

            internalReferenceAndObjectIdsRequests.AddRange( requestedObjects
                .Where( x => x.StageId != 0 )
                .Select( x => new AccessRightsReader.SimpleAccessRights( x.StageId, AccessTypeID.Stage ) ) );

            // Loads the per-object access info that the rest of the method walks; the raw rights
            // query below depends on it.
            var objectsInfo = GetObjectsInfo( internalReferenceAndObjectIdsRequests, options );

            List< int > ownerIds = null;
            // Owner ids come from the explicit list if one is given, otherwise from the session's
            // user groups, otherwise from the session user alone (0 when there is no session).
            if( userOrGroupIds != null )
                ownerIds = userOrGroupIds.ToList();
            else
                ownerIds = Session?.Access?.UserGroupIDs?.ToList();

            if( ownerIds == null )
            {
                ownerIds = new List< int >( 1 );
                ownerIds.Add( Session?.UserId ?? 0 );
            }

            // List.Remove drops only the first 0, so with ids [0, 5, 0] the result is [5, 0].
            if( options.HasFlag( AccessRightsLoadOptions.NoOwner ) )
            {
                ownerIds.Remove( 0 );
            }

            var accessObjects = GetRawAccesses( objectsInfo, currentUser, options, ownerIds );

            // Both the groups and the templates are built once from the same raw rights and shared
            // by every object in the loop.
            var accessGroups = GetAllAccessGroups( accessObjects );
            var accessObjectsTemplates = MakeAccessObjectsTemplates( accessObjects );
            var response = new List< GetAccessResponse >();
            // Sorting by reference and then by access object fixes the order of the response
            // entries.
            foreach( var currentObject in objectsInfo.OrderBy( x => x.ReferenceId ).ThenBy( x => x.AccessObjectId ) )
            {
                // An info entry is answered only if a request names it: by reference and object
                // when their sum is positive, or by stage when both are zero. Entries that match
                // no request are skipped.
                if( requestedObjects.Any( x => ( x.ObjectId + x.ReferenceId > 0 && x.ReferenceId == currentObject.ReferenceId && x.ObjectId == currentObject.ObjectId ) || ( x.ObjectId == 0 && x.ReferenceId == 0 && x.StageId == currentObject.StageId ) ) )
                {
                    var resultItem = new SelroLia.DOCs.Data.AccessRights();
                    // The earlier steps accept a missing session, but once any entry matches, a
                    // missing Session.Access throws here.
                    if( Session?.Access == null ) throw new InvalidOperationException( nameof( Session.Access ) ); //Предотвращение CS8604 при компиляции.
                    var localAccessObjects = GetAccessRights( currentObject, accessObjectsTemplates, options, ownerIds, Session.Access.IsAdministrator );
                    resultItem.Objects.AddRange( localAccessObjects );
                    // Only the groups that the object's own rights point to are attached.
                    resultItem.Groups.AddRange( accessGroups.Where( group => localAccessObjects.Select( ao => ao.GroupId ).Distinct().Contains( group.Key.Id ) ) );
                    // The object inherits when its rights are taken from another record, which
                    // shows as AccessObjectId differing from ObjectId.
                    resultItem.Inherit = currentObject.ObjectId != currentObject.AccessObjectId;
                    resultItem.ParentAccessObjectId = currentObject.ParentAccessObjectId;
                    // Stage entries have both ids at zero, so they are answered by stage id, and
                    // all other entries by reference and object.
                    if( currentObject.ReferenceId == 0 && currentObject.ObjectId == 0 )
                    {
                        response.Add( new GetAccessResponse( currentObject.StageId, resultItem ) );
                    }
                    else
                    {
                        response.Add( new GetAccessResponse( currentObject.ReferenceId, currentObject.ObjectId, resultItem ) );
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Groups the raw rights into sets keyed by (reference, object). GetAccessRights then looks
        /// up the object itself, its parent, the root of its reference (object 0) and the stage key
        /// (0, 0) in this map.
        /// </summary>
        private static Dictionary< ObjectKey, HashSet< AccessObject > > MakeAccessObjectsTemplates( IEnumerable< AccessObject > accessObjects )
        {
            var result = new Dictionary< ObjectKey, HashSet< AccessObject > >();
            // First pass: collects the distinct object ids for each reference. The initial set
            // capacity is 52428800 / 1024 = 51200.
            var refObjIds = new Dictionary< int, HashSet< int > >( 1024 );

            foreach( var ao in accessObjects )
            {
                // The indexer on the next line relies on this call having created the set for the
                // reference.
                refObjIds.TryAdd( ao.ReferenceID, () => new HashSet< int >( 52428800 / 1024 ) );
                refObjIds[ ao.ReferenceID ].Add( ao.ObjectID );
            }

            foreach( var refId in refObjIds.Keys )
            {
                foreach( var objectId in refObjIds[ refId ] )
                {
                    // Second pass: for every distinct pair, the full input is scanned again for
                    // rights with that reference and object.
                    result[ new ObjectKey( refId, objectId ) ] = accessObjects.Where( x => x.ReferenceID == refId && x.ObjectID == objectId ).ToHashSet();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the cached groups that any right points to through a positive GroupId, and
        /// attaches to each group the rights that point to it.
        /// </summary>
        private HashSet< AccessGroup > GetAllAccessGroups( IEnumerable< AccessObject > accessObjects )
        {
            var groups = new HashSet< AccessGroup >();
            // A GroupId of zero or below means no group, so such rights are ignored here.
            var accessGroupIds = accessObjects.Where( x => x.GroupId > 0 ).Select( o => o.GroupId ).ToHashSet();

            if( accessGroupIds.Count != 0 )
            {
                // The cache is filled from the database only when it is not valid; nothing is
                // loaded when no right names a group.
                if( !AccessCache.Instance.IsValid )
                {
                    AccessCache.Instance.Initialize( Database );
                }

                groups.AddRange( AccessCache.Instance.AccessGroupsInfo.Where( groupInfo => accessGroupIds.Contains( groupInfo.Key ) ).Select( groupInfo => groupInfo.Value ) );
                groups.ForEach( g => accessObjects.Where( ao => ao.GroupId == g.Key.Id ).ForEach( o => g.AddAccessObjectInfo( o ) ) );
            }

            return groups;
        }

        /// <summary>
        /// Looks up a cached group by its GUID, filling the cache first if it is not valid.
        /// </summary>
        private AccessGroup GetAccessGroup( Guid groupGuid )
        {
            if( !AccessCache.Instance.IsValid )
            {
                AccessCache.Instance.Initialize( Database );
            }

            // When no group has the GUID, FirstOrDefault returns a default pair, so the result is
            // the default AccessGroup value.
            return AccessCache.Instance.AccessGroupsInfo.FirstOrDefault( x => x.Value.Key.Guid == groupGuid ).Value;
        }

        /// <summary>
        /// Builds the effective rights of one object from the templates, choosing by the object's
        /// access type. The object's own rights and its parent's rights form the base set, and the
        /// stage branch adds further entries with virtual primary keys. Before returning,
        /// InheritedFrom is recomputed on every result.
        /// </summary>
        private static List< AccessObject > GetAccessRights( AccessInfo objectInfo, Dictionary<ObjectKey, HashSet<AccessObject>> templates,
            AccessRightsLoadOptions options, IReadOnlyCollection< int > currentUserIds, bool isAdmin, Dictionary< ObjectKey, List< ObjectKey > > advancedRightsMap = null )
        {
            var currentObjectKey = new ObjectKey( objectInfo.ReferenceId, objectInfo.ObjectId );
            // The parent falls back to ParentAccessObjectId only when AccessObjectId is 0. For
            // example, AccessObjectId 0 with parent 7 gives key (ref, 7), and AccessObjectId 4
            // gives key (ref, 4).
            var parentObjectId = objectInfo.AccessObjectId == 0 && objectInfo.ParentAccessObjectId > 0 ? objectInfo.ParentAccessObjectId : objectInfo.AccessObjectId;
            var parentObjectKey = new ObjectKey( objectInfo.ReferenceId, parentObjectId );

            var accessObjectsTemplate = new List<AccessObject>();

            if( currentUserIds == null )
                currentUserIds = Array.Empty< int >();

            if( !templates.TryGetValue( currentObjectKey, out var objectAccesses ) )
                objectAccesses = new HashSet<AccessObject>();
            accessObjectsTemplate.AddRange(objectAccesses);
            // The parent's rights are added only when the parent key differs from the object's
            // key, so a self-referencing object does not get its rights twice.
            if( !currentObjectKey.Equals( parentObjectKey ) && templates.TryGetValue( parentObjectKey, out var parent ) )
                accessObjectsTemplate.AddRange(parent);

            // The classification covers a record (both ids positive), a root reference (object 0)
            // and a stage reference (no object, positive stage). A non-positive StageId counts as
            // no stage.
            var isRef = objectInfo.ReferenceId > 0 && objectInfo.ObjectId > 0 && objectInfo.StageId <= 0;
            var isRootRef = objectInfo.ReferenceId > 0 && objectInfo.ObjectId == 0 && objectInfo.StageId <= 0;
            var isStageReference = objectInfo.ObjectId == 0 && objectInfo.StageId > 0 && !isRef;
            var isInheriting = objectInfo.ObjectId != objectInfo.AccessObjectId;

            // System rights are always included. Default direction is always accepted, plus
            // Children for an inheriting object or Entity for one with its own rights.
            var accessTypes = new List< AccessTypeID >() { AccessTypeID.System };
            var accessDirections = new HashSet< AccessDirection >() { AccessDirection.Default, isInheriting ? AccessDirection.Children : AccessDirection.Entity };
            // This compares for equality, so options that combine EditorMode with other flags do
            // not add Children.
            if( !isInheriting && options == AccessRightsLoadOptions.EditorMode )
            {
                accessDirections.Add( AccessDirection.Children );
            }

            // Each entry built in this call takes the next lower value, which keeps the generated
            // keys distinct within the call.
            var virtualPrimaryKey = _defaultOwnerPrimaryKey;

            // A right of a linked record passes to this record when it is an object right that
            // does not apply to its own record only.
            bool TestAccessObject( AccessObject x ) => x.AccessTypeID == AccessTypeID.Object && x.AccessDirection != AccessDirection.Entity;

            // Owner rights count when they are not bound to a stage or bound to the record's stage.
            bool TestStageAccessObject( AccessObject x ) => x.AccessTypeID == AccessTypeID.Owner && ( x.StageId == 0 || x.StageId == objectInfo.StageId );

            List< AccessObject > result;
            switch( objectInfo.AccessTypeID )
            {
                // All returns the base set without linked-object rights. For records, root
                // references and stage references it also leaves out owner rights.
                case AccessTypeID.All:
                    {
                        var exclude = new List<int> { (int)AccessTypeID.LinkedObjects };
                        if(isRootRef || isStageReference || isRef)
                        {
                            exclude.Add( (int)AccessTypeID.Owner );
                        }
                        result = accessObjectsTemplate
                            .Where(x => exclude.Contains((int)x.AccessTypeID) == false )
                            .Select( AccessObject.Get )
                            .ToList();
                        break;
                    }
                case AccessTypeID.Object:
                {
                    accessTypes.Add( AccessTypeID.Object );
                    result = accessObjectsTemplate
                        .Where(x => accessTypes.Contains(x.AccessTypeID) && accessDirections.Contains(x.AccessDirection))
                            .Select(AccessObject.Get)
                            .ToList();
                    break;
                }
                // Stage combines filtered base rights, owner rights, rights inherited from linked
                // records and the stage-level rights held under key (0, 0).
                case AccessTypeID.Stage:
                {
                    accessTypes.Add( AccessTypeID.Stage );
                    // Without NoOwner (-1), the filter below drops base rights whose non-zero
                    // UserId is among the current ids. With NoOwner (0), it drops only those whose
                    // UserId is positive and among the current ids.
                    var userIdFilter = options.HasFlag( AccessRightsLoadOptions.NoOwner ) ? 0 : -1;

                    var objectRights = accessObjectsTemplate
                        .Where( x =>
                            accessTypes.Contains( x.AccessTypeID ) &&
                            accessDirections.Contains( x.AccessDirection ) &&
                            ( ( x.UserId != 0 && currentUserIds.Contains( x.UserId ) ) && ( userIdFilter == -1 || ( userIdFilter == 0 && x.UserId > userIdFilter ) ) ) == false )
                        .Select( AccessObject.Get )
                        .ToList();

                    // Owner rights arrive as separate entries and are renumbered with virtual keys
                    // so that they cannot clash with other entries.
                    var ownerAccess = GetOwnerAccessesFromTemplates( currentObjectKey, objectInfo, currentUserIds, templates, options );

                    if( ownerAccess != null )
                    {
                        foreach( var access in ownerAccess )
                        {
                            if( access == null ) throw new InvalidOperationException( nameof( ownerAccess ) ); //Предотвращение CS8602 при компиляции.
                            access.PrimaryKey = virtualPrimaryKey--;
                            objectRights.Add( access );
                        }
                    }

                    // Linked records are consulted only when the Objects flag is absent.
                    if( objectInfo.LinkedObjects?.Count > 0 && options.HasFlag(AccessRightsLoadOptions.Objects) == false )
                    {
                        var takenIds = new HashSet< int >();

                        foreach( var linkedObject in objectInfo.LinkedObjects )
                        {
                            // Because Default is always in this list, any Default-direction right
                            // already collected makes every linked record be skipped.
                            var linkedObjectDirections = new List<AccessDirection>() { AccessDirection.Default, linkedObject.ObjectId == linkedObject.AccessObjectId ? AccessDirection.Entity : AccessDirection.Children };
                            if (objectRights.Any(x => linkedObjectDirections.Contains(x.AccessDirection)))
                            {
                                continue;
                            }
                            var linkedObjectKey = new ObjectKey(linkedObject.ReferenceId, linkedObject.AccessObjectId);
                            if (templates.TryGetValue(linkedObjectKey, out var linked))
                            {
                                foreach (var linkedAccess in linked.Where(TestAccessObject))
                                {
                                    // takenIds keeps a right shared by several linked records from
                                    // being added more than once.
                                    if (takenIds.Add(linkedAccess.PrimaryKey))
                                    {
                                        objectRights.Add(new AccessObject(linkedAccess, currentObjectKey)
                                        {
                                            AccessTypeID = AccessTypeID.LinkedObjects,
                                            xReferenceID = linkedAccess.ReferenceID,
                                            xAccessObjectID = linkedAccess.ObjectID,
                                            InheritedFrom = AccessInheritedFrom.Reference,
                                            PrimaryKey = virtualPrimaryKey--
                                        });
                                    }
                                }
                            }
                        }
                    }

                    // Stage-level rights are appended only for an object with a positive StageId
                    // and when WithoutStages is not set.
                    if(options.HasFlag(AccessRightsLoadOptions.WithoutStages) == false )
                    {
                        var stageObjectKey = new ObjectKey(0, 0);
                        if (objectInfo.StageId > 0 && templates.TryGetValue(stageObjectKey, out var rights))
                        {
                            objectRights.AddRange(rights.Where(x => x.AccessTypeID == AccessTypeID.Stage).Select(AccessObject.Get));
                        }
                    }

                    result = objectRights;
                    break;
                }
                // AllChildren ignores the object's own rights and returns only the All-type rights
                // stored under key (0, 0).
                case AccessTypeID.AllChildren:
                {
                    var stageObjectKey = new ObjectKey( 0, 0 );
                    result = templates.TryGetValue( stageObjectKey, out var rights )
                        ? ( rights.Where( x => x.AccessTypeID == AccessTypeID.All ).Select( AccessObject.Get ).ToList() )
                        : new List< AccessObject >();
                    break;
                }
                // Owner keeps owner rights that have no stage or whose stage equals the object's
                // stage.
                case AccessTypeID.Owner:
                {
                    result = accessObjectsTemplate.Where( TestStageAccessObject ).ToList();
                    break;
                }
                default:
                {
                    throw new NotImplementedException( objectInfo.AccessTypeID.EnumToString() );
                }
            }

            // This also overwrites values set earlier, such as the Reference origin given to
            // linked-object entries.
            result.ForEach( x => x.InheritedFrom = x.CalculateInheritedFrom() );
            return result;
        }

        /// <summary>
        /// Returns the owner rights for the current object, or null when the object has no owner
        /// (ObjectOwnerId of zero or below).
        /// </summary>
        private static List<AccessObject> GetOwnerAccessesFromTemplates( ObjectKey currentObjectKey, AccessInfo objectInfo, IReadOnlyCollection< int > currentUserIds, Dictionary< ObjectKey, HashSet< AccessObject > > templates, AccessRightsLoadOptions options )
        {
            var isEditMode = options.HasFlag( AccessRightsLoadOptions.EditorMode );

            if( objectInfo.ObjectOwnerId <= 0 ) return null;

            List<AccessObject> ownerAccesses;
            // For a concrete object, owner rights come from its template entries with negative
            // primary keys. Outside editor mode they must also belong to one of the current ids.
            if( currentObjectKey.ObjectId > 0 && templates.TryGetValue( currentObjectKey, out var obj ) )
            {
                ownerAccesses = obj.Where(x => x.AccessTypeID == AccessTypeID.Owner && x.PrimaryKey < 0 && (isEditMode || currentUserIds.Contains(x.UserId))).ToList();
            }
            else
            {
                ownerAccesses = new List<AccessObject>();
            }

            var referenceObjectKey = new ObjectKey(objectInfo.ReferenceId, 0);

            // The root owner right of the reference (key ref, 0) applies when editor mode is set
            // or the object's owner is among the current ids.
            if (isEditMode || currentUserIds.Contains(objectInfo.ObjectOwnerId))
            {
                if (templates.TryGetValue(referenceObjectKey, out var root))
                {
                    var rootAccess = root.FirstOrDefault(x => x.ReferenceID == objectInfo.ReferenceId && x.ObjectID == 0 && x.AccessTypeID == AccessTypeID.Owner );
                    if (rootAccess != null)
                    {
                        // The root right is copied onto the current object's key, with the UserId
                        // set to the object's owner.
                        var obx = new AccessObject(rootAccess, currentObjectKey) {UserId = objectInfo.ObjectOwnerId};
                        ownerAccesses.Add(obx);
                    }
                }
            }

            return ownerAccesses;
        }
    }
}

/*
 * Repairs the owner guid, access-right key and enabled flag on every CredentialTargets row that
 * has at least one owning user, using the current access rights. Run first checks that every table
 * it reads exists, then finds the physical CredentialTargets field names by parameter guid and
 * stores them, with the users and hierarchy table names, in instance fields. The query helpers
 * read those fields, so they are valid only after Run has set them. Run then loads the credential
 * targets, the owners of their objects, the owning users with their groups and admin flag, and the
 * active access rights. It chooses one rule per target and issues one UPDATE for each target that
 * has owning users.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using SystemTables = SelroLia.DOCs.DatabaseObjects.SystemTables;

using ServerResources = SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Diagnostics;

    /// <summary>
    /// A setup action identified by a fixed guid whose work is done in the Run override; its
    /// instance fields hold per-run metadata and are filled at the start of Run.
    /// </summary>
    public class FixCredentialTargetsAccessOwnerAndAccessPK : SetupAction
    {
        /// <summary>
        /// Table aliases shared by the built queries; join and field terms refer to them by name,
        /// so an alias must stay consistent across every GetFieldName call that uses it.
        /// </summary>
        private const string _aliasCredentialTargets = "ct";
        private const string _aliasCredentialOwnerUsers = "cou";
        private const string _aliasClasses = "cl";
        private const string _aliasCrossLinks = "crl";
        private const string _aliasParameterGroups = "pg";
        private const string _aliasAccessGroups = "ag";
        private const string _aliasxAccessRights = "ar";
        private const string _aliasUsers = "us";
        private const string _aliasUsersHierarchy = "hierarchy";

        /// <summary>
        /// Physical table names of the users parameter group and its hierarchy group, assigned in
        /// Run before any query that joins them is built.
        /// </summary>
        private string _tableNameUsers;
        private string _tableNameUsersHierarchy;

        /// <summary>
        /// Physical CredentialTargets column names resolved in Run from parameter metadata;
        /// BuildSelectCredentialTargets joins on the item and access-group fields, and BuildUpdate
        /// writes the owner, access-right key and enabled fields.
        /// </summary>
        private string _fieldIsEnabled;
        private string _fieldAccessGroupGuid;
        private string _fieldCredentialOwner;
        private string _fieldAccessRightPK;
        private string _fieldItemGuid;

        /// <summary>
        /// Alias of the computed CASE column in GetCredentialUsers; it is added after the three
        /// plain fields and is therefore read as ordinal 3.
        /// </summary>
        private const string _tmpFieldIsAdmin = "IsAdmin";

        /// <summary>
        /// Parameter guids used to locate each column's field name inside the credential-targets
        /// parameter group.
        /// </summary>
        private readonly Guid _guidIsEnabled = new Guid( "77ad9e44-9468-4f7d-bfd6-01d474261829" );
        private readonly Guid _guidAccessGroupGuid = new Guid( "ed4b418a-2f16-44e0-994f-61b6cd7e6333" );
        private readonly Guid _guidCredentialOwner = new Guid( "2461c126-7243-4fbd-9b6a-23cf3e433d16" );
        private readonly Guid _guidAccessRightPK = new Guid( "b54a2f5b-0584-4088-a0e4-e880601d1644" );
        private readonly Guid _guidItemGuid = new Guid( "43e24f92-8b1a-4cb5-bb49-c083b0cd6e2e" );
        /// <summary>
        /// Class guids of the two credential kinds handled by access rights; a target whose class
        /// matches neither gets CredentialType Guid.Empty, and _credentialClassesRefs selects
        /// access type 1 while the other selects type 2.
        /// </summary>
        private readonly Guid _credentialClassesRefObjects = new Guid("86139AF1-0AE1-4B23-B30D-89513C7045AE");
        private readonly Guid _credentialClassesRefs = new Guid("574c5de7-3f5f-4768-8c24-ed032132e19d");
        /// <summary>
        /// Users whose class has this guid get IsAdmin set and can fall back to a class-wide rule
        /// in Run.
        /// </summary>
        private readonly Guid _classAdminGuid = new Guid("0BC8A939-2914-4E79-9621-3E03C39B9C31");

        /// <summary>
        /// Gives the action its fixed identity guid and a localized description.
        /// </summary>
        public FixCredentialTargetsAccessOwnerAndAccessPK()
        {
            this.ActionGuid = new Guid( "C90C9832-AD9A-4445-928B-535FC9F5C1C1" );
            this.ActionComment = ServerResources.Strings.Texts.FixCredentialTargetsAccessOwnerAndAccessPK_ActionComment;
        }

        /// <summary>
        /// One result row of BuildSelectCredentialTargets: CredentialId is the target's ObjectID
        /// and the key that matches User.CredentialTargetIds; CredentialTargetId is the row ID used
        /// in the UPDATE; ReferenceId is the parameter-group PK and ObjectId the cross-link slave.
        /// UserOwner stays null until SetUserOwner fills it.
        /// </summary>
        [DebuggerDisplay( "[CredentialId]={CredentialId}; CredentialTargetId={CredentialTargetId} Object={ReferenceId}.{ObjectId} IsSupportOwner: {IsSupportOwner} UserOwner={UserOwner}" )]
        private class InternalCredentialTarget
        {
            public Int32 CredentialId { get; set; }
            public Int32 CredentialTargetId { get; set; }
            public Guid CredentialType { get; set; }
            public Int32? ReferenceId { get; set; }
            public Int32? ObjectId { get; set; }
            public Int32? AccessGroupId { get; set; }
            public String TableName { get; set; }
            public Boolean IsSupportOwner { get; set; }
            public Int32? UserOwner { get; set; }
        }

        /// <summary>
        /// One active xAccessRights row joined to its user; Run may overwrite UserGuid on the
        /// shared instance when it picks an owner rule.
        /// </summary>
        [DebuggerDisplay( "Pk:{PrimaryKey}; AccessType:{AccessTypeID}; Ref&Object:{ReferenceID}.{ObjectID}; UserKey:{UserId}[{UserGuid}]" )]
        private class InternalAccessRight
        {
            public Int32 PrimaryKey { get; set; }
            public Int32 AccessTypeID { get; set; }
            public Int32 ReferenceID { get; set; }
            public Int32 ObjectID { get; set; }
            public Int32 UserId { get; set; }
            public Guid UserGuid { get; set; }
        }

        /// <summary>
        /// One user who owns credentials: Key holds the user's id and guid, CredentialTargetIds the
        /// credential ObjectIDs it owns, and UserGroups the ancestor group ids added after the main
        /// query.
        /// </summary>
        [DebuggerDisplay( "UserId:{Key}; UserGroupsCount:{UserGroups}; CredentialTargetIds:{CredentialTargetIds}" )]
        private class User
        {
            public GuidKey Key { get; set; }
            public HashSet<Int32> UserGroups { get; set; }
            public HashSet<Int32> CredentialTargetIds { get; set; }
            public Boolean IsAdmin { get; set; }
        }

        /// <summary>
        /// Writes changes only when every required table exists; any missing table or parameter
        /// group ends the action quietly with no changes.
        /// </summary>
        protected override void Run( DatabaseSession session )
        {
            if( !TableExistCache.Instance.CheckTableExists( session.Database, "CredentialTargets" )
                || !TableExistCache.Instance.CheckTableExists<SystemTables>( session.Database, SystemTables.Classes )
                || !TableExistCache.Instance.CheckTableExists<SystemTables>( session.Database, SystemTables.CrossLinks )
                || !TableExistCache.Instance.CheckTableExists<SystemTables>( session.Database, SystemTables.ParameterGroups )
                || !TableExistCache.Instance.CheckTableExists<SystemTables>( session.Database, SystemTables.AccessGroups )
                || !TableExistCache.Instance.CheckTableExists<SystemTables>( session.Database, SystemTables.xAccessRights ) )
            {
                return;
            }

            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( session.Database, null );

            ParameterGroup credentialTargetsParameterGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.CredentialTargets, true );
            ParameterGroup credentialOwnerUsersParameterGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.CredentialOwnerUsers, true );

            ParameterGroup usersParameterGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.Users, true );

            if( usersParameterGroup == null || !TableExistCache.Instance.CheckTableExists( session.Database, usersParameterGroup.TableName ) )
            {
                return;
            }

            // The hierarchy group is needed because BuildGetUsersQuery climbs it recursively to
            // find each user's groups.
            ParameterGroup usersHierarchyGroup = parameterGroupsGateway.GetHierarchyGroup( usersParameterGroup.Key.Id, false );

            if( usersHierarchyGroup == null || !TableExistCache.Instance.CheckTableExists( session.Database, usersHierarchyGroup.TableName ) )
            {
                return;
            }

            this._tableNameUsers = usersParameterGroup.TableName;
            this._tableNameUsersHierarchy = usersHierarchyGroup.TableName;

            // The cached group entry is removed before the group is loaded again through the
            // four-flag overload, whose Parameters list is searched below.
            ParameterGroupCache.Remove( credentialTargetsParameterGroup.Key.Id );

            credentialTargetsParameterGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.CredentialTargets, true, true, true, true );

            // First throws if any of the five parameter guids is absent, so the action stops
            // before any query is built with an unknown column.
            this._fieldIsEnabled = credentialTargetsParameterGroup.Parameters.First( x => x.Key.Guid == _guidIsEnabled ).FieldName;
            this._fieldAccessGroupGuid = credentialTargetsParameterGroup.Parameters.First( x => x.Key.Guid == _guidAccessGroupGuid ).FieldName;
            this._fieldCredentialOwner = credentialTargetsParameterGroup.Parameters.First( x => x.Key.Guid == _guidCredentialOwner ).FieldName;
            this._fieldAccessRightPK = credentialTargetsParameterGroup.Parameters.First( x => x.Key.Guid == _guidAccessRightPK ).FieldName;
            this._fieldItemGuid = credentialTargetsParameterGroup.Parameters.First( x => x.Key.Guid == _guidItemGuid ).FieldName;

            // Resolves the database id and guid of the two credential classes so that
            // GetCredentialTargets can map each row's ClassID to a CredentialType.
            var includeClasses = BuildGetClassesIdQuery( Database, new[] { _credentialClassesRefObjects, _credentialClassesRefs } )
                .ExecuteListTuple<Int32, Guid>()
                .Select( x=> new GuidKey(x.Item1, x.Item2));
            
            List<InternalCredentialTarget> credentialTargets = this.GetCredentialTargets( Database, credentialTargetsParameterGroup.Key.Id, includeClasses );

            // Must run before the main loop, because the owner fallback reads UserOwner.
            SetUserOwner( Database, credentialTargets );

            List<User> users = this.GetCredentialUsers( Database, credentialOwnerUsersParameterGroup.TableName );

            // With no owning users no target can be updated, so the rights query is skipped;
            // untyped targets are left out of it because their branch never reads rights.
            IEnumerable<InternalAccessRight> internalAccessRights = users.Count <= 0
                ? Array.Empty<InternalAccessRight>()
                : this.GetAccessRights( Database, credentialTargets.Where( x => x.CredentialType != Guid.Empty ), users );

            foreach( InternalCredentialTarget ct in credentialTargets )
            {
                // Lazy filter re-evaluated on each use below; it matches users by the credential
                // ObjectID, not by the target row ID.
                IEnumerable<User> selectedUsers = users.Where( x => x.CredentialTargetIds.Contains( ct.CredentialId ) );
                Boolean anyUsers = selectedUsers.Any();

                // Targets that no user owns are not touched at all.
                if( !anyUsers )
                {
                    continue;
                }

                // For untyped targets the first owner's guid is written with access-right key -1,
                // and the enabled flag is left as it is.
                if( ct.CredentialType == Guid.Empty )
                {
                    User user = selectedUsers.FirstOrDefault();

                    UpdateQueryBuilder update = user != null
                        ? BuildUpdate( this.Database, ct.CredentialTargetId, user.Key.Guid, -1, null )
                        : BuildUpdate( this.Database, ct.CredentialTargetId, Guid.Empty, 0, false );

                    update.ExecuteNonQuery();
                }
                else
                {
                    // allUsers and allUserGroups hold the ids matched against a rule's UserId,
                    // first as direct users and then as their ancestor groups.
                    IEnumerable<Int32> allUsers = selectedUsers.Select( x => x.Key.Id );
                    HashSet<Int32> allUserGroups = selectedUsers.SelectMany( x => x.UserGroups ).ToHashSet();
                    // Example: a target of the other class with ObjectId 15 and ReferenceId 4 gets
                    // type 2, so cl below keeps rights for reference 4 with ObjectID 0 or 15; a
                    // refs-class target gets type 1 and object 0, so only class-wide rules
                    // (ObjectID 0) match. A null ReferenceId matches no right and leaves cl empty.
                    Int32 accessTypeID = ct.CredentialType == this._credentialClassesRefs ? 1 : 2;
                    Int32 objectId = accessTypeID == 1 ? 0 : ct.ObjectId.GetValueOrDefault();

                    IEnumerable<InternalAccessRight> cl = internalAccessRights.Where( x => x.ReferenceID == ct.ReferenceId && (x.ObjectID == 0 || x.ObjectID == objectId) );

                    // ищем правило для пользователя и его групп
                    InternalAccessRight accessRight = cl.FirstOrDefault( x => x.AccessTypeID == accessTypeID && allUsers.Any( u => u == x.UserId ) );

                    if( accessRight == null )
                    {
                        // Falls back to a rule given to any group the owning users belong to.
                        accessRight = cl.FirstOrDefault( x => x.AccessTypeID == accessTypeID && allUserGroups.Any( u => u == x.UserId ) );
                    }

                    // в случает когда правила выше не нашли пытаемся разобрать ситуации с владельцем ресурса
                    if( accessRight == null )
                    {
                        // Owner fallback: when the target's class supports owners and an owning
                        // user belongs to the object's owner group, any type-7 rule for the
                        // reference is taken and stamped with that user's guid.
                        if( ct.IsSupportOwner )
                        {
                            if( ct.UserOwner.HasValue )
                            {
                                User group = selectedUsers.FirstOrDefault( u => u.UserGroups.Contains( ct.UserOwner.Value ) );

                                if( group != null )
                                {
                                    accessRight = cl.FirstOrDefault( x => x.AccessTypeID == 7 );

                                    if( accessRight != null )
                                    {
                                        accessRight.UserGuid = group.Key.Guid;
                                    }
                                }
                            }
                        }
                    }

                    // Last fallback for admins: a class-wide rule of the required type is copied
                    // with the admin's guid, so the entry in the shared rights list keeps its own
                    // UserGuid for later targets.
                    User adminUser = selectedUsers.FirstOrDefault( x => x.IsAdmin );

                    if( accessRight == null && adminUser != null )
                    {
                        accessRight = cl.FirstOrDefault( x => x.AccessTypeID == accessTypeID && x.ObjectID == 0 );

                        if( accessRight != null )
                        {
                            accessRight = new InternalAccessRight()
                            {
                                AccessTypeID = accessRight.AccessTypeID,
                                ObjectID = accessRight.ObjectID,
                                UserGuid = adminUser.Key.Guid,
                                PrimaryKey = accessRight.PrimaryKey,
                                ReferenceID = accessRight.ReferenceID,
                                UserId = accessRight.UserId
                            };
                        }
                    }
                    
                    // When no rule is found the owner is cleared, the key becomes 0 and the target
                    // is disabled; otherwise the rule's guid and primary key are written and the
                    // enabled flag is left unchanged.
                    UpdateQueryBuilder update = accessRight == null
                        ? BuildUpdate( this.Database, ct.CredentialTargetId, Guid.Empty, 0, false )
                        : BuildUpdate( this.Database, ct.CredentialTargetId, accessRight.UserGuid, accessRight.PrimaryKey, null );

                    update.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the rows by ordinal in the column order set by BuildSelectCredentialTargets, so
        /// the two methods must change together; nullable columns become null properties, and a
        /// null SupportsOwner gives IsSupportOwner false.
        /// </summary>
        private List<InternalCredentialTarget> GetCredentialTargets( DatabaseGateway database, Int32 credentialTargetsRefId, IEnumerable<GuidKey> includeClasses )
        {
            List<InternalCredentialTarget> targets = new List<InternalCredentialTarget>();

            using( DbDataReader reader = BuildSelectCredentialTargets( database, credentialTargetsRefId, includeClasses.Select( x => x.Id ) ).ExecuteReader() )
            {
                while( reader.Read() )
                {
                    Int32 credentialTypeId = reader.GetInt32( 2 );
                    // A ClassID outside includeClasses yields Guid.Empty, which marks the target
                    // as untyped for Run.
                    Guid type = includeClasses.FirstOrDefault( x => x.Id == credentialTypeId )?.Guid ?? Guid.Empty;

                    InternalCredentialTarget target = new InternalCredentialTarget()
                    {
                        CredentialId = reader.GetInt32( 0 ),
                        CredentialTargetId = reader.GetInt32( 1 ),
                        CredentialType = type,
                        ReferenceId = !reader.IsDBNull( 3 ) ? (Int32?)reader.GetInt32( 3 ) : null,
                        ObjectId = !reader.IsDBNull( 4 ) ? (Int32?)reader.GetInt32( 4 ) : null,
                        AccessGroupId = !reader.IsDBNull( 5 ) ? (Int32?)reader.GetInt32( 5 ) : null,
                        IsSupportOwner = !reader.IsDBNull( 6 ) && reader.GetInt32( 6 ) > 0,
                        TableName = reader.IsDBNull( 6 ) ? String.Empty : reader.GetString( 7 )
                    };

                    targets.Add( target );
                }

                return targets;
            }
        }

        /// <summary>
        /// For each distinct table of owner-supporting targets, reads ID and OwnerID of their
        /// objects and copies OwnerID onto every target pointing at that object; a table whose
        /// targets have no ObjectId is skipped, so no empty IN list is sent.
        /// </summary>
        private static void SetUserOwner( DatabaseGateway database, List<InternalCredentialTarget> credentialTargets )
        {
            DatabaseNaming naming = database.Naming;

            foreach( var tableName in credentialTargets.Where( x => x.IsSupportOwner ).Select( x => x.TableName ).Distinct() )
            {
                IEnumerable<Int32> ids = credentialTargets.Where( x => x.TableName == tableName && x.ObjectId.HasValue ).Select( x => x.ObjectId.Value ).Distinct();

                if( !ids.Any() )
                {
                    continue;
                }

                SelectQueryBuilder select = SelectQueryBuilder.Create( naming.GetTableName( tableName ), database )
                    .AddField( naming.GetFieldName( SystemFields.ID ) )
                    .AddField( naming.GetFieldName( SystemFields.OwnerID ) )
                    .WithOneOfTerm( naming.GetFieldName( SystemFields.ID ), ids );

                // -1 acts as the marker for no row read yet, and the check below compares against
                // it.
                int objectId = -1, ownerId = -1;

                using( var reader = select.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        objectId = reader.GetInt32( 0 );
                        ownerId = reader.GetInt32( 1 );

                        if( objectId > -1 )
                        {
                            // ForEach runs the lambda at once, so each target gets the ownerId of
                            // the current row rather than a later one.
                            credentialTargets.Where( x => x.TableName == tableName && x.ObjectId == objectId )
                                .ForEach( x => x.UserOwner = ownerId );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins credential targets to their owner-user cross links (master = credential ObjectID,
        /// slave &gt; 0), the users table and the classes table, returning distinct (credential,
        /// user, user guid, IsAdmin) rows ordered by user id.
        /// </summary>
        private List<User> GetCredentialUsers( DatabaseGateway database, String credentialOwnerUsersTableName )
        {
            DatabaseNaming naming = database.Naming;

            SelectQueryBuilder select = SelectQueryBuilder.Create( "CredentialTargets", _aliasCredentialTargets, database, false, false )
                .AddField( naming.GetFieldName( _aliasCredentialTargets, SystemFields.ObjectID ) )
                .AddField( naming.GetFieldName( _aliasCredentialOwnerUsers, CrossLinks.SlaveID ) )
                .AddField( naming.GetFieldName( _aliasUsers, SystemFields.ObjectGuid ) )
                .AddOrder( naming.GetFieldName( _aliasCredentialOwnerUsers, CrossLinks.SlaveID ) );

            select.Distinct = true;

            TermBlock crossLinksJoinOn = select.AddJoin( credentialOwnerUsersTableName, _aliasCredentialOwnerUsers, JoinType.Inner ).On;
            crossLinksJoinOn.AddTerm( naming.GetFieldName( _aliasCredentialOwnerUsers, CrossLinks.MasterID ), "=", naming.GetFieldName( _aliasCredentialTargets, SystemFields.ObjectID ) );
            crossLinksJoinOn.AddTerm( naming.GetFieldName( _aliasCredentialOwnerUsers, CrossLinks.SlaveID ), ">", 0 );

            TermBlock usersJoinOn = select.AddJoin( _tableNameUsers, _aliasUsers, JoinType.Inner ).On;
            usersJoinOn.AddTerm( naming.GetFieldName( _aliasUsers, SystemFields.ID ), "=", naming.GetFieldName( _aliasCredentialOwnerUsers, CrossLinks.SlaveID ) );

            TermBlock classesJoinOn = select.AddJoin( SystemTables.Classes, _aliasClasses, JoinType.Inner ).On;
            classesJoinOn.AddTerm( naming.GetFieldName( _aliasClasses, Classes.PK ), "=", naming.GetFieldName( _aliasUsers, SystemFields.ClassID ) );

            CaseField isAdmin = CaseFieldBuilder.BuildTemplate( select, naming.GetFieldName( _tmpFieldIsAdmin ) );
            // IsAdmin is 1 exactly when the user's class guid equals the admin class guid, and 0
            // otherwise.
            isAdmin.When( new Term( naming.GetFieldName( Classes.Guid ), "=", select.Escape( _classAdminGuid ) ) ).Then( 1 ).Else( 0 );

            select.AddCaseField( isAdmin );

            List<User> users = new List<User>();

            User user = null;

            using( DbDataReader reader = select.ExecuteReader() )
            {
                while( reader.Read() )
                {
                    Int32 credentialTargetId = reader.GetInt32( 0 );
                    Int32 credentialOwnerUserId = reader.GetInt32( 1 );
                    Guid credentialOwnerUserGuid = reader.GetGuid( 2 );

                    // Grouping relies on the ORDER BY user id: rows for one user arrive together,
                    // so a new User starts whenever the id changes. Example: rows (10,5), (11,5),
                    // (10,7) give user 5 with credentials {10,11} and user 7 with {10}; IsAdmin
                    // comes from the user's first row.
                    if( user == null || user.Key.Id != credentialOwnerUserId )
                    {
                        user = new User()
                        {
                            Key = new GuidKey( credentialOwnerUserId, credentialOwnerUserGuid ),
                            CredentialTargetIds = new HashSet<Int32>(),
                            IsAdmin = reader.GetInt32(3) == 1
                        };

                        users.Add( user );
                    }

                    user.CredentialTargetIds.Add( credentialTargetId );
                }
            }

            // Group membership is loaded in one extra query as (user id, group id) pairs; pairs
            // with group id 0 or lower are dropped when assigned below.
            List<(Int32, Int32)> userInfos = BuildGetUsersQuery( database, users.Select( x => x.Key.Id ) ).ExecuteListTuple<Int32, Int32>();

            users.ForEach( credentialUser => credentialUser.UserGroups = userInfos.Where( ui => ( ui.Item1 == credentialUser.Key.Id ) && ui.Item2 > 0 ).Select(x => x.Item2).ToHashSet() );

            return users;
        }

        /// <summary>
        /// Selects access rights whose StartDate is before now and whose EndDate is after now,
        /// limited to two OR'ed cases: any target reference with a positive UserID, or an
        /// owner-supporting reference with UserID 0. The inner join keeps only rights whose UserID
        /// matches a users ObjectID and supplies the user guid read as ordinal 5.
        /// </summary>
        private List<InternalAccessRight> GetAccessRights( DatabaseGateway database, IEnumerable<InternalCredentialTarget> credentialTargets, List<User> credentialUsers )
        {
            DatabaseNaming naming = database.Naming;

            SelectQueryBuilder select = SelectQueryBuilder.Create( SystemTables.xAccessRights, _aliasxAccessRights, database )
                .AddField( xAccessRights.PrimaryKey )
                .AddField( xAccessRights.AccessTypeID )
                .AddField( xAccessRights.ReferenceID )
                .AddField( xAccessRights.ObjectID )
                .AddField( xAccessRights.UserID )
                .AddField( Users.s_Guid )
                .WithTerm( naming.GetFieldName( _aliasxAccessRights, xAccessRights.EndDate ), OperationType.GreaterThan, database.SystemFunctions.Now() )
                .WithTerm( naming.GetFieldName( _aliasxAccessRights, xAccessRights.StartDate ), OperationType.LessThan, database.SystemFunctions.Now() );

            // The OR block holds two AND sub-blocks, one for each case above; the second case gets
            // its terms only when some target supports owners.
            TermBlock orData = select.Where.AddBlock( LogicalOperatorType.Or );
            TermBlock orDataFirst = orData.AddBlock();
            TermBlock orDataSecond = orData.AddBlock();

            orDataFirst.AddOneOfTerm( naming.GetFieldName( xAccessRights.ReferenceID ), credentialTargets.Where( x => x.ReferenceId.HasValue ).Select( x => x.ReferenceId.Value ).Distinct(), false );
            orDataFirst.AddTerm( naming.GetFieldName( xAccessRights.UserID ), ">", 0 );

            //если есть объекты которые имеют владельца
            IEnumerable<Int32> includeClassesWithOwnerObjects = credentialTargets.Where( x => x.IsSupportOwner && x.ReferenceId.HasValue ).Select( x => x.ReferenceId.Value ).Distinct();

            if( includeClassesWithOwnerObjects.Any() )
            {
                orDataSecond.AddOneOfTerm( naming.GetFieldName( xAccessRights.ReferenceID ), includeClassesWithOwnerObjects, false );
                orDataSecond.AddTerm( naming.GetFieldName( xAccessRights.UserID ), "=", 0 );
            }

            select.AddJoin( _tableNameUsers, _aliasUsers, JoinType.Inner ).On
                .AddTerm( naming.GetFieldName( xAccessRights.UserID ), "=", naming.GetFieldName( Users.s_ObjectID ) );

            List<InternalAccessRight> accessRights = new List<InternalAccessRight>();

            using( DbDataReader reader = select.ExecuteReader() )
            {
                while( reader.Read() )
                {
                    accessRights.Add( new InternalAccessRight()
                    {
                        PrimaryKey = reader.GetInt32( 0 ),
                        AccessTypeID = reader.GetInt32( 1 ),
                        ReferenceID = reader.GetInt32( 2 ),
                        ObjectID = reader.GetInt32( 3 ),
                        UserId = reader.GetInt32( 4 ),
                        UserGuid = reader.GetGuid( 5 )
                    } );
                }
            }

            return accessRights;
        }

        /// <summary>
        /// Builds the query read by GetCredentialTargets; its eight fields must keep this order.
        /// Left joins add the parameter group named by the item guid, the access group named by the
        /// access-group guid, and the cross link under the credential-targets link whose master is
        /// the target ID; a target with several such links gives one row per link.
        /// </summary>
        private SelectQueryBuilder BuildSelectCredentialTargets( DatabaseGateway database, Int32 credentialTargetsRefId, IEnumerable<Int32> includeClassIds )
        {
            DatabaseNaming naming = database.Naming;

            SelectQueryBuilder select = SelectQueryBuilder.Create( "CredentialTargets", _aliasCredentialTargets, database, false, false )
                .AddField( naming.GetFieldName( _aliasCredentialTargets, SystemFields.ObjectID ) )
                .AddField( naming.GetFieldName( _aliasCredentialTargets, SystemFields.ID ) )
                .AddField( naming.GetFieldName( _aliasCredentialTargets, SystemFields.ClassID ) )
                .AddField( naming.GetFieldName( _aliasParameterGroups, ParameterGroups.PK ) )
                .AddField( naming.GetFieldName( _aliasCrossLinks, CrossLinks.SlaveID ) )
                .AddField( naming.GetFieldName( _aliasAccessGroups, AccessGroups.PK ) )
                .AddField( naming.GetFieldName( _aliasParameterGroups, ParameterGroups.SupportsOwner ) )
                .AddField( naming.GetFieldName( _aliasParameterGroups, ParameterGroups.TableName ) );

            select.AddJoin( SystemTables.ParameterGroups, _aliasParameterGroups, JoinType.LeftOuter ).On
                .AddTerm( naming.GetFieldName( _aliasParameterGroups, ParameterGroups.Guid ), "=", naming.GetFieldName( _aliasCredentialTargets, this._fieldItemGuid ) );

            select.AddJoin( SystemTables.AccessGroups, _aliasAccessGroups, JoinType.LeftOuter ).On
                .AddTerm( naming.GetFieldName( _aliasAccessGroups, AccessGroups.Guid ), "=", naming.GetFieldName( _aliasCredentialTargets, this._fieldAccessGroupGuid ) );


            TermBlock join = select.AddJoin( SystemTables.CrossLinks.EnumToString(), _aliasCrossLinks, JoinType.LeftOuter ).On;
            join.AddTerm( naming.GetFieldName( _aliasCrossLinks, CrossLinks.LinkID ), "=", credentialTargetsRefId );
            join.AddTerm( naming.GetFieldName( _aliasCrossLinks, CrossLinks.MasterID ), "=", naming.GetFieldName( _aliasCredentialTargets, SystemFields.ID ) );

            return select;
        }

        /// <summary>
        /// Builds a recursive CTE that pairs each given user with every ancestor in the hierarchy
        /// table. The first union part takes the hierarchy rows of the given users as (user,
        /// parent); the recursive part climbs from each parent to its own parent while keeping the
        /// starting user. Example: user 5 in group 20 and group 20 in group 30 give (5,20) and
        /// (5,30).
        /// </summary>
        private SelectQueryBuilder BuildGetUsersQuery(DatabaseGateway database, IEnumerable<Int32> userIds)
        {
            DatabaseNaming naming = database.Naming;

            //ищем все группы и рекурсивно все группы в которых они состоят

            string cteName = "UserGroups";
            string cteUserId = "ID";
            string cteUserGroupId = "UserId";

            string cteAlias = "UG";
            string parentAlias = "parent";

            // The outer select keeps CTE rows whose ancestor is a users row with IsGroup 1 and
            // returns (starting user, ancestor). The OR term on 0 lets rows whose ancestor id is 0
            // also join, and the caller drops them by requiring a positive group id.
            SelectQueryBuilder cteSelectFirst = SelectQueryBuilder.Create( naming.GetTableName(cteName, cteAlias, true), database)
                .AddField( naming.GetFieldName( cteAlias, cteUserGroupId) )
                .AddField( naming.GetFieldName( cteAlias, cteUserId ) )
                .WithTerm( naming.GetFieldName( _aliasUsers, SystemFields.IsGroup ), "=", 1 )
                .AddOrder( naming.GetFieldName( cteAlias, cteUserGroupId ) )
                .AddOrder( naming.GetFieldName( cteAlias, cteUserId ) );

            TermBlock usersJoinOn = cteSelectFirst.AddJoin( _tableNameUsers, _aliasUsers, JoinType.Inner ).On;
            usersJoinOn.LogicalOperator = LogicalOperatorType.Or;
            usersJoinOn.AddTerm( naming.GetFieldName( cteAlias, cteUserId ), "=", naming.GetFieldName( _aliasUsers, SystemFields.ID ) );
            usersJoinOn.AddTerm( naming.GetFieldName( cteAlias, cteUserId ), "=", 0 );

            // In the CTE, the column named by cteUserGroupId carries the starting user id and the
            // column named by cteUserId carries the ancestor id, matching the order of the fields
            // added in both union parts.
            CTEQueryBuilder cteSelect = new CTEQueryBuilder( naming.GetTableName( cteName, true ), cteSelectFirst ).AddField( cteUserGroupId ).AddField( cteUserId );

            cteSelect.RecursiveUnion.AddSelect(_tableNameUsersHierarchy, _aliasUsersHierarchy)
                .AddField( naming.GetFieldName( _aliasUsersHierarchy, SystemFields.ID ) )
                .AddField( naming.GetFieldName( _aliasUsersHierarchy, SystemFields.ParentID ) )
                .WithOneOfTerm( naming.GetFieldName( _aliasUsersHierarchy, SystemFields.ID ), userIds );

            cteSelect.RecursiveUnion.AddSelect(_tableNameUsersHierarchy, _aliasUsersHierarchy)
                .AddField( naming.GetFieldName( parentAlias, cteUserGroupId ) )
                .AddField( naming.GetFieldName( _aliasUsersHierarchy, SystemFields.ParentID ) )
                .AddTemporaryTableJoin( naming.GetTableName( cteName, true ), parentAlias, JoinType.Inner )
                .On.AddTerm( naming.GetFieldName( _aliasUsersHierarchy, SystemFields.ID ), "=", naming.GetFieldName( parentAlias, cteUserId ) );

            cteSelectFirst.RecursiveQuery = cteSelect;

            return cteSelectFirst;
        }

        /// <summary>
        /// Builds one UPDATE for a single CredentialTargets row, filtered by its ID. Owner and key
        /// are always written, and the enabled flag only when isEnabled has a value, using the
        /// database's own true or false literal.
        /// </summary>
        private UpdateQueryBuilder BuildUpdate( DatabaseGateway database, Int32 credentialTargetId, Guid credentialOwner, Int32 accessRightPK, Boolean? isEnabled )
        {
            DatabaseNaming naming = database.Naming;

            UpdateQueryBuilder update = UpdateQueryBuilder.Create( "CredentialTargets", database );
            update.SetFieldValue( naming.GetFieldName( this._fieldCredentialOwner ), update.Escape( credentialOwner ), null );
            update.SetFieldValue( naming.GetFieldName( this._fieldAccessRightPK ), accessRightPK, null );
            
            if( isEnabled.HasValue )
            {
                update.SetFieldValue( naming.GetFieldName( this._fieldIsEnabled ), (isEnabled.Value ? database.ValuesManager.TrueValueString : database.ValuesManager.FalseValueString), null );
            }

            update.WithTerm( naming.GetFieldName( SystemFields.ID ), "=", update.Escape( credentialTargetId ) );

            return update;
        }

        /// <summary>
        /// Returns (PK, Guid) pairs for the classes whose guid is in the list; a guid with no class
        /// row simply yields no pair.
        /// </summary>
        private static SelectQueryBuilder BuildGetClassesIdQuery(DatabaseGateway database, IEnumerable<Guid> classesGuids)
        {
            var naming = database.Naming;

            return SelectQueryBuilder.Create(SystemTables.Classes, database)
                .AddField(naming.GetFieldName(Classes.PK))
                .AddField(naming.GetFieldName(Classes.Guid))
                .WithOneOfTerm(naming.GetFieldName(Classes.Guid), classesGuids);
        }
    }
}

/*
 * Reads and writes the mail module's categories, access grants, rules, accounts and folders
 * through the query builders, running each read inside a DatabaseSession. Writes that can be
 * grouped are queued into a Batch and executed together. Inserts that need the new identity run
 * one at a time and copy the id back onto the caller's object. GetAccessInfo merges access grants
 * per account and per owner, and GetAccounts uses them to filter and annotate the accounts the
 * session user may see; the static helpers expand granted user objects through the user group
 * hierarchy. Folder moves and deletes walk the folder tree with recursive queries over the
 * _Parents and _Children temporary tables, and the system folder ids held in MailCache.Folders are
 * refused by the update, move and delete paths.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;

using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.Mail
{
    /// <summary>
    /// Every query here takes Database, Session or UserId from the Gateway base, so the gateway
    /// always acts for the session it was built with.
    /// </summary>
    public class AccountsGateway : Gateway
    {
        /// <summary>
        /// Table aliases shared by the queries below. A join condition or correlated subquery
        /// reaches its table only through the alias given in Create, so the same constant must be
        /// used in Create, AddField and the terms.
        /// </summary>
        private const string _aliasA = "a";
        private const string _aliasF = "f";
        private const string _aliasR = "r";
        private const string _aliasU = "u";
        private const string _aliasMa = "ma";
        private const string _aliasMup = "mup";
        private const string _aliasMmp = "mmp";
        private const string _aliasChild = "child";
        private const string _aliasParent = "parent";
        private const string _aliasNewParent = "newParent";
        private const string _aliasFolder = "folder";
        private const string _aliasHierarchy = "hierarchy";

        /// <summary>
        /// Names of the recursive result tables filled by BuildParentFoldersQuery and
        /// BuildChildFoldersQuery, and read back by DeleteFolder and MoveFolder.
        /// </summary>
        private const string _parentsTableName = "_Parents";
        private const string _childrenTableName = "_Children";

        public AccountsGateway( DatabaseGateway database, ClientSessionData session )
            : base( database, session )
        {
        }

        public AccountsGateway( Gateway gateway )
            : base( gateway )
        {
        }

        #region Categories

        /// <summary>
        /// Returns the categories stored with UserID 0 together with the session user's own ones.
        /// The five fields are added by casting 0 to 4 to MailCategories, so the reader columns
        /// follow that enum's order: key id, guid, user id, name and a nullable color.
        /// </summary>
        public List<MailCategory> GetCategories()
        {
            var query = SelectQueryBuilder.Create( SystemTables.MailCategories, Database )
                .WithOneOfTerm( MailCategories.UserID, new[] { 0, UserId } )
                ;

            // Reordering the MailCategories members would shift every column read below by index.
            for ( int i = 0; i < 5; i++ )
                query.AddField( (MailCategories) i );


            var result = new List<MailCategory>();

            // The reader is disposed before the DatabaseSession, because the inner using closes
            // first.
            using ( new DatabaseSession( Database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    var c = new MailCategory()
                    {
                        Key = new GuidKey( reader.GetInt32( 0 ), reader.GetGuid( 1 ) ),
                        UserId = reader.GetInt32( 2 ),
                        Name = reader.GetString( 3 ),
                    };
                    // Color is nullable. A NULL leaves c.Color without a value, and SaveCategories
                    // writes that back as NULL.
                    if ( !reader.IsDBNull( 4 ) )
                        c.Color = reader.GetInt32( 4 );

                    result.Add( c );
                }

            return result;
        }

        /// <summary>
        /// Persists a whole category list in one batch. Entries flagged Deleted are removed
        /// together with their item links, existing ones (Key.Id not 0) are updated by Guid, and
        /// entries with Key.Id 0 are inserted. Returns whether batch.Execute reported a count above
        /// zero.
        /// </summary>
        public bool SaveCategories( List<MailCategory> categories )
        {
            Batch batch = new Batch( Database );

            var deletedCategorieIds = categories.Where( a => a.Deleted ).Select( c => c.Key.Id ).ToList();
            if ( deletedCategorieIds.Count > 0 )
            {
                // The MailItemCategories rows for the same ids are deleted in the same batch, so
                // no item keeps a link to a removed category.
                var deleteCategoryQuery = DeleteQueryBuilder.Create( SystemTables.MailCategories, Database );
                deleteCategoryQuery.Where.AddOneOfTerm( MailCategories.PK, deletedCategorieIds );
                batch.AddQuery( deleteCategoryQuery );

                var deleteCategoryLinkQuery = DeleteQueryBuilder.Create( SystemTables.MailItemCategories, Database );
                deleteCategoryLinkQuery.Where.AddOneOfTerm( MailItemCategories.CategoryID,
                    categories.Where( a => a.Deleted ).Select( c => c.Key.Id ) );
                batch.AddQuery( deleteCategoryLinkQuery );
            }

            // Updates match on Guid, not the numeric id. Name, Color and UserID are all rewritten,
            // so the caller must send complete values for each category.
            foreach ( var category in categories.Where( c => !c.Deleted && c.Key.Id != 0 ) )
            {
                var updateQuery = UpdateQueryBuilder.Create( SystemTables.MailCategories, Database );
                updateQuery.Where.AddTerm( MailCategories.Guid, OperationType.Equal, updateQuery.Escape( category.Key.Guid ) );
                updateQuery.SetFieldValue( MailCategories.Name, updateQuery.Escape( category.Name ) );
                // A missing color is written as the database's NULL literal rather than an escaped
                // value.
                updateQuery.SetFieldValue( MailCategories.Color, category.Color.HasValue ? updateQuery.Escape( category.Color.Value ) : Database.ValuesManager.NullValueString );
                updateQuery.SetFieldValue( MailCategories.UserID, updateQuery.Escape( category.UserId ) );
                batch.AddQuery( updateQuery );
            }

            // The insert always generates a new Guid and ignores any Guid already on the key.
            // Neither the generated Guid nor the new id is copied back to the category object.
            foreach ( var category in categories.Where( c => c.Key.Id == 0 ) )
            {
                var insertQuery = InsertQueryBuilder.Create( SystemTables.MailCategories, Database );
                insertQuery.SetFieldValue( MailCategories.Guid, insertQuery.Escape( System.Guid.NewGuid() ) );
                insertQuery.SetFieldValue( MailCategories.UserID, insertQuery.Escape( category.UserId ) );
                insertQuery.SetFieldValue( MailCategories.Name, insertQuery.Escape( category.Name ) );
                insertQuery.SetFieldValue( MailCategories.Color, category.Color.HasValue ? insertQuery.Escape( category.Color.Value ) : Database.ValuesManager.NullValueString );
                batch.AddQuery( insertQuery );
            }

            return ( batch.Execute() > 0 );
        }
        #endregion
        #region Access
        /// <summary>
        /// Applies the change flags of each MailAccessInfo in one batch, queued in the order
        /// delete, update, insert. A grant row is identified by AccountID, OwnerID, UserObjectID
        /// and AccessType together, and Access is the only column an update changes.
        /// </summary>
        public bool SaveAccess( List<MailAccessInfo> access )
        {
            Batch batch = new Batch( Database );

            var deleteAccessQuery = DeleteQueryBuilder.Create( SystemTables.MailAccess, Database );
            // Each deleted entry becomes its own sub-block, and the sub-blocks are joined by OR so
            // one DELETE removes every flagged row. For example, two deleted entries give (terms
            // of entry 1) OR (terms of entry 2).
            var deleteAccessQueryWhere = deleteAccessQuery.Where.AddBlock( LogicalOperatorType.Or, "", "" );
            bool hasWhereTerms = false;
            foreach ( var ai in access.Where( a => a.Deleted ) )
            {
                TermBlock aiWhere = deleteAccessQueryWhere.AddBlock();

                // A null AccountId or OwnerId is matched with IS NULL, since an equality test
                // against NULL matches no row in SQL.
                aiWhere.AddTerm( MailAccess.AccountID, ai.AccountId != null ? OperationType.Equal : OperationType.Is, ai.AccountId != null ? ai.AccountId.Value.ToString() : Database.ValuesManager.NullValueString );
                aiWhere.AddTerm( MailAccess.OwnerID, ai.OwnerId != null ? OperationType.Equal : OperationType.Is, ai.OwnerId != null ? ai.OwnerId.Value.ToString() : Database.ValuesManager.NullValueString );
                aiWhere.AddTerm( MailAccess.UserObjectID, OperationType.Equal, ai.UserObjectId );
                aiWhere.AddTerm( MailAccess.AccessType, OperationType.Equal, (int) ai.AccessType );

                hasWhereTerms = true;
            }
            // No delete statement is queued when no entry is flagged Deleted.
            if ( hasWhereTerms )
                batch.AddQuery( deleteAccessQuery );

            // Entries that are neither deleted nor newly added are treated as existing rows whose
            // Access value may have changed.
            foreach ( var ai in access.Where( a => !a.Deleted && !a.Addedd ) )
            {
                var updateAccessQuery = UpdateQueryBuilder.Create( SystemTables.MailAccess, Database );

                updateAccessQuery.Where.AddTerm( MailAccess.AccountID, ai.AccountId != null ? OperationType.Equal : OperationType.Is, ai.AccountId != null ? ai.AccountId.Value.ToString() : Database.ValuesManager.NullValueString );
                updateAccessQuery.Where.AddTerm( MailAccess.OwnerID, ai.OwnerId != null ? OperationType.Equal : OperationType.Is, ai.OwnerId != null ? ai.OwnerId.Value.ToString() : Database.ValuesManager.NullValueString );
                updateAccessQuery.Where.AddTerm( MailAccess.UserObjectID, OperationType.Equal, ai.UserObjectId );
                updateAccessQuery.Where.AddTerm( MailAccess.AccessType, OperationType.Equal, (int) ai.AccessType );

                updateAccessQuery.SetFieldValue( MailAccess.Access, ai.GetAccessValue() );

                batch.AddQuery( updateAccessQuery );
            }

            foreach ( var ai in access.Where( a => a.Addedd ) )
            {
                // All five columns are written. GetAccessValue supplies the integer stored in
                // Access, the same value the update path writes.
                var insertAccessQuery = InsertQueryBuilder.Create( SystemTables.MailAccess, Database );

                insertAccessQuery.SetFieldValue( MailAccess.AccountID, ai.AccountId != null ? ai.AccountId.Value.ToString() : Database.ValuesManager.NullValueString );
                insertAccessQuery.SetFieldValue( MailAccess.OwnerID, ai.OwnerId != null ? ai.OwnerId.Value.ToString() : Database.ValuesManager.NullValueString );
                insertAccessQuery.SetFieldValue( MailAccess.AccessType, (int) ai.AccessType );
                insertAccessQuery.SetFieldValue( MailAccess.Access, ai.GetAccessValue() );
                insertAccessQuery.SetFieldValue( MailAccess.UserObjectID, ai.UserObjectId );

                batch.AddQuery( insertAccessQuery );
            }

            return batch.Execute() > 0;
        }

        /// <summary>
        /// Lists the user objects granted access of one type on one account or owner, matching null
        /// arguments through IS NULL. Each row becomes a MailMessagesAccessInfo or a
        /// MailTasksAccessInfo depending on accessType, with AccountId and OwnerId copied from the
        /// arguments. For any other accessType the rows are read but nothing is added.
        /// </summary>
        public List<MailAccessInfo> GetAccess( int? accountId, int? ownerId, MailAccessType accessType )
        {
            var query = SelectQueryBuilder
                .Create( SystemTables.MailAccess, Database )
                .AddField( MailAccess.Access )
                .AddField( MailAccess.UserObjectID )
                .WithTerm( MailAccess.AccountID, accountId != null ? OperationType.Equal : OperationType.Is, accountId != null ? accountId.ToString() : Database.ValuesManager.NullValueString )
                .WithTerm( MailAccess.OwnerID, ownerId != null ? OperationType.Equal : OperationType.Is, ownerId != null ? ownerId.ToString() : Database.ValuesManager.NullValueString )
                .WithTerm( MailAccess.AccessType, OperationType.Equal, (int) accessType )
                ;

            var list = new List<MailAccessInfo>();

            using ( new DatabaseSession( Database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    // Column 0 is Access and column 1 is UserObjectID, in the order the fields
                    // were added above.
                    var accessValue = reader.GetInt32( 0 );
                    var userObjectId = reader.GetInt32( 1 );

                    switch ( accessType )
                    {
                        case MailAccessType.Messages:
                            list.Add( new MailMessagesAccessInfo
                            {
                                AccountId = accountId,
                                OwnerId = ownerId,
                                Access = (MailMessagesAccess) accessValue,
                                AccessType = accessType,
                                UserObjectId = userObjectId
                            } );
                            break;
                        case MailAccessType.Tasks:
                            list.Add( new MailTasksAccessInfo
                            {
                                AccountId = accountId,
                                OwnerId = ownerId,
                                Access = (MailTasksAccess) accessValue,
                                AccessType = accessType,
                                UserObjectId = userObjectId
                            } );
                            break;
                    }

                }

            return list;
        }
        #endregion
        #region Rules
        /// <summary>
        /// Stores a rule list. New rules (Key.Id 0, not deleted) are inserted one by one so each
        /// gets its identity back. Deletes by Guid and updates by PK are queued in a batch. Deleted
        /// rules that were never stored are skipped. The return value reflects only the batch,
        /// because the inserts have already run by then.
        /// </summary>
        public bool SaveRules( List<MailRule> rules )
        {
            string nullValueString = this.Database.ValuesManager.NullValueString;

            Batch batch = new Batch( this.Database );

            // These Where calls are deferred. modifiedRules is enumerated only after the insert
            // loop has set Key.Id, so every rule inserted above also matches it and receives an
            // update carrying the values it was just inserted with.
            var newRules = rules.Where( r => !r.Deleted && r.Key.Id == 0 );

            var deletedRules = rules.Where( r => r.Deleted && r.Key.Id != 0 );

            var modifiedRules = rules.Where( r => !r.Deleted && r.Key.Id != 0 );

            using ( new DatabaseSession( Database ) )
            {
                foreach ( var rule in newRules )
                {
                    // A caller-supplied Guid is kept; only an empty one is replaced.
                    if ( rule.Key.Guid.Equals( Guid.Empty ) )
                        rule.Key.Guid = Guid.NewGuid();

                    var insertQuery = InsertQueryBuilder.Create( SystemTables.MailRules, Database );
                    insertQuery.ReturnIdentity = true;

                    insertQuery
                        .SetFieldValue( MailRules.Guid, insertQuery.Escape( rule.Key.Guid ) )
                        .SetFieldValue( MailRules.Name, insertQuery.Escape( rule.Name ) )
                        .SetFieldValue( MailRules.Settings, insertQuery.Escape( rule.SerializeSettings() ) )
                        .SetFieldValue( MailRules.IsActive, rule.IsActive ? 1 : 0 )
                        .SetFieldValue( MailRules.PriorityIndex, rule.PriorityIndex )
                        .SetFieldValue( MailRules.AccountID, rule.AccountId.HasValue ? rule.AccountId.ToString() : nullValueString )
                        .SetFieldValue( MailRules.UserID, rule.UserId.HasValue ? rule.UserId.ToString() : nullValueString )
                        ;

                    // With ReturnIdentity set, the value from ExecuteInt is stored as the rule's
                    // id, so later saves of the same object take the update path.
                    rule.Key.Id = insertQuery.ExecuteInt();
                }
            }

            foreach ( var rule in deletedRules )
            {
                var query = DeleteQueryBuilder.Create( SystemTables.MailRules, Database );

                query
                    .WithTerm( MailRules.Guid, OperationType.Equal, query.Escape( rule.Key.Guid ) )
                    ;

                batch.AddQuery( query );
            }

            foreach ( var rule in modifiedRules )
            {
                // Updates leave AccountID, UserID and Guid unchanged, so a rule cannot be moved to
                // another account or user here.
                var query = UpdateQueryBuilder.Create( SystemTables.MailRules, Database );

                query
                    .SetFieldValue( MailRules.Name, query.Escape( rule.Name ) )
                    .SetFieldValue( MailRules.Settings, query.Escape( rule.SerializeSettings() ) )
                    .SetFieldValue( MailRules.IsActive, rule.IsActive ? 1 : 0 )
                    .SetFieldValue( MailRules.PriorityIndex, rule.PriorityIndex )
                    .WithTerm( MailRules.PK, OperationType.Equal, rule.Key.Id )
                    ;

                batch.AddQuery( query );
            }

            return ( batch.Execute() > 0 );
        }

        public List<MailRule> GetRules( int? accountId, int? userId )
        {
            return GetRules( Database, accountId, userId );
        }

        /// <summary>
        /// Loads the rules of one account when accountId has a value, otherwise the rules of
        /// userId. The two filters exclude each other, so account rules and user rules never come
        /// back together. AccountId and UserId on each result are copied from the arguments, not
        /// read from the row.
        /// </summary>
        internal static List<MailRule> GetRules( DatabaseGateway databaseGateway, int? accountId, int? userId )
        {
            const string aliasR = "r";

            var query = SelectQueryBuilder.Create( SystemTables.MailRules, aliasR, databaseGateway )
                .AddField( aliasR, MailRules.PK )
                .AddField( aliasR, MailRules.Guid )
                .AddField( aliasR, MailRules.Name )
                .AddField( aliasR, MailRules.IsActive )
                .AddField( aliasR, MailRules.PriorityIndex )
                .AddField( aliasR, MailRules.Settings )
                ;

            if ( accountId.HasValue )
                query.WithTerm( aliasR, MailRules.AccountID, OperationType.Equal, accountId.Value );
            else
                query.WithTerm( aliasR, MailRules.UserID, OperationType.Equal, userId );

            var list = new List<MailRule>();

            using ( new DatabaseSession( databaseGateway ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    var rule = new MailRule
                    {
                        Key = new GuidKey( reader.GetInt32( 0 ), reader.GetGuid( 1 ) ),
                        Name = reader.GetString( 2 ),
                        AccountId = accountId,
                        UserId = userId,
                        IsActive = reader.GetInt32( 3 ) > 0,
                        PriorityIndex = reader.GetInt32( 4 ),
                    };

                    // The settings column holds the text produced by SerializeSettings and is
                    // restored through Deserialize.
                    rule.Deserialize( reader.GetString( 5 ) );

                    list.Add( rule );
                }

            return list;
        }

        #endregion

        #region Account

        /// <summary>
        /// Accounts visible to the session user, with access levels filled in from the grants of
        /// the user's groups.
        /// </summary>
        public List<Account> GetAccounts()
        {
            return GetAccounts( false );
        }

        /// <summary>
        /// Templates are the account rows stored with UserID 0.
        /// </summary>
        public List<Account> GetAccountTemplates()
        {
            return GetAccounts( true );
        }

        /// <summary>
        /// Child accounts whose ParentID equals accountId. No access info is loaded for them, so
        /// their Access stays at its default.
        /// </summary>
        public List<Account> GetDependentAccounts( int accountId )
        {
            return GetAccounts( false, accountId );
        }

        /// <summary>
        /// Shared worker behind the three account lookups. An accountId above 0 selects that
        /// account's children. Otherwise templates selects UserID 0 rows, and the default mode
        /// selects the user's own accounts OR accounts granted through the session's groups. Access
        /// is merged in only in the default mode, and owner-level grants from other users add
        /// placeholder accounts with no key.
        /// </summary>
        private List<Account> GetAccounts( bool templates, int accountId = 0 )
        {
            var query = SelectQueryBuilder.Create( SystemTables.MailAccounts, _aliasA, Database )
                .Distinct()
                ;

            // The eight fields come from casting 0 to 7 to MailAccounts, so the reader indexes
            // below follow that enum's order; for example, column 4 is the Guid and column 1 the
            // name.
            for ( int i = 0; i < 8; i++ )
                query.AddField( _aliasA, (MailAccounts) i );

            List<MailAccessInfo> access = null;

            // Grants are loaded only in the default mode. In the other two modes access stays
            // null, and every later use of it is guarded by the same condition.
            if ( !templates && accountId == 0 )
                access = GetAccessInfo( Database, Session.Access.UserGroupIDs );

            if ( accountId > 0 )
            {
                query.Where.AddTerm( _aliasA, MailAccounts.ParentID, OperationType.Equal, accountId );
            }
            else
            {
                if ( templates )
                    query.Where.AddTerm( _aliasA, MailAccounts.UserID, OperationType.Equal, 0 );
                else
                {
                    // In this OR block a row qualifies when its UserID is the session user or its
                    // PK is among the granted account ids. The second term is left out when there
                    // are no grants.
                    TermBlock whereBlock = query.Where.AddBlock( LogicalOperatorType.Or );
                    whereBlock.AddOneOfTerm( _aliasA, MailAccounts.UserID, UserId );
                    if ( !access.IsNullOrEmpty() )
                        whereBlock
                            .AddOneOfTerm( _aliasA, MailAccounts.PK, access.Where( o => o.AccountId.HasValue ).Select( a => a.AccountId.Value ) );
                }
            }

            var list = new List<Account>();

            using ( new DatabaseSession( Database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    var account = new Account
                    {
                        Key = new GuidKey( reader.GetInt32( 0 ), reader.GetGuid( 4 ) ),
                        Name = reader.GetString( 1 ),
                        Email = reader.GetString( 2 ),
                        UserName = reader.GetString( 3 ),
                        UserID = reader.GetInt32( 5 ),
                        Settings = IMapAccountSettings.Deserialize( reader.GetString( 6 ) ),
                    };

                    // ParentID is nullable. NULL leaves it at its default, and SaveAccount writes
                    // 0 back as NULL.
                    if ( !reader.IsDBNull( 7 ) )
                        account.ParentID = reader.GetInt32( 7 );

                    if ( !templates && accountId == 0 )
                    {
                        // GetAccessInfo returns at most one merged messages entry per account id,
                        // so FirstOrDefault finds that account's merged level. An account with no
                        // account-level grant, such as one the user owns, gets All.
                        var accessInfo = access.FirstOrDefault( a => a.AccountId.HasValue && a.AccountId.Value == account.Key.Id ) as MailMessagesAccessInfo;
                        if ( accessInfo != null )
                            account.Access = accessInfo.Access;
                        else
                            account.Access = MailMessagesAccess.All;
                    }

                    list.Add( account );
                }

            // Owner-level grants (AccountId null, which in GetAccessInfo's results always means
            // OwnerId is set) cover all the mail of another user. Each such owner gets one keyless
            // Account created Forbidden for both messages and tasks, and each grant then sets its
            // side. Example: owner 7 with a Tasks grant of Read and no Messages grant yields
            // UserID 7, Access Forbidden, TaskAccess Read.
            if ( !templates && accountId == 0 )
                foreach ( var info in access.Where( a => a.AccountId == null ) )
                {
                    // The session user's own owner-level grants are skipped.
                    if ( info.OwnerId.Value != UserId )
                    {
                        // Key == null marks a placeholder built here, so a messages grant and a
                        // tasks grant for the same owner share one entry instead of creating two.
                        var account = list.FirstOrDefault( a => a.UserID == info.OwnerId.Value && a.Key == null );
                        if ( account == null )
                        {
                            account = new Account
                            {
                                UserID = info.OwnerId.Value,
                                Access = MailMessagesAccess.Forbidden,
                                TaskAccess = MailTasksAccess.Forbidden,
                            };
                            list.Add( account );
                        }

                        switch ( info.AccessType )
                        {
                            case MailAccessType.Messages:
                                account.Access = ( (MailMessagesAccessInfo) info ).Access;
                                break;
                            case MailAccessType.Tasks:
                                account.TaskAccess = ( (MailTasksAccessInfo) info ).Access;
                                break;
                        }
                    }
                }

            return list;
        }

        /// <summary>
        /// Reads every grant whose UserObjectID is in userGroupIDs and merges the grants into one
        /// messages entry per account, one messages entry per owner and one tasks entry per owner.
        /// Merging keeps the broadest level: a user in two groups granted Read and ReadReply on
        /// account 3 gets ReadReply. A tasks grant that names only an account does not appear in
        /// the result. UserObjectId is not set on the merged entries.
        /// </summary>
        internal static List<MailAccessInfo> GetAccessInfo( DatabaseGateway database, IList<int> userGroupIDs )
        {
            var accessInfo = new List<MailAccessInfo>();
            var query = SelectQueryBuilder.Create( SystemTables.MailAccess, database )
                .AddField( MailAccess.AccountID )
                .AddField( MailAccess.OwnerID )
                .AddField( MailAccess.Access )
                .AddField( MailAccess.AccessType )
                .WithOneOfTerm( MailAccess.UserObjectID, userGroupIDs )
                .Distinct()
                ;

            using ( new DatabaseSession( database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    // A NULL column becomes a null id, and the grouping below places each grant by
                    // which id is present.
                    int? accountId = reader.IsDBNull( 0 ) ? (int?) null : reader.GetInt32( 0 );
                    int? ownerId = reader.IsDBNull( 1 ) ? (int?) null : reader.GetInt32( 1 );
                    int accessValue = reader.GetInt32( 2 );

                    // Rows whose AccessType is neither Messages nor Tasks are dropped.
                    switch ( (MailAccessType) reader.GetInt32( 3 ) )
                    {
                        case MailAccessType.Messages:
                            accessInfo.Add( new MailMessagesAccessInfo
                            {
                                Access = (MailMessagesAccess) accessValue,
                                AccessType = MailAccessType.Messages,
                                AccountId = accountId,
                                OwnerId = ownerId
                            } );
                            break;
                        case MailAccessType.Tasks:
                            accessInfo.Add( new MailTasksAccessInfo
                            {
                                Access = (MailTasksAccess) accessValue,
                                AccessType = MailAccessType.Tasks,
                                AccountId = accountId,
                                OwnerId = ownerId
                            } );
                            break;
                    }
                }

            var result = new List<MailAccessInfo>();

            foreach ( var group in accessInfo.OfType<MailMessagesAccessInfo>()
                .Where( a => a.AccountId.HasValue )
                .GroupBy( g => g.AccountId ) )
            {
                // Each merge starts from Forbidden, which the merge helpers treat as the neutral
                // value, so a single grant passes through unchanged.
                var access = MailMessagesAccess.Forbidden;
                foreach ( var messagesAccess in group )
                    access = MergeMesagesAccess( access, messagesAccess.Access );
                result.Add( new MailMessagesAccessInfo
                {
                    Access = access,
                    AccountId = group.Key,
                    AccessType = MailAccessType.Messages,
                } );
            }

            foreach ( var group in accessInfo.OfType<MailMessagesAccessInfo>()
                .Where( a => a.OwnerId.HasValue )
                .GroupBy( g => g.OwnerId ) )
            {
                var access = MailMessagesAccess.Forbidden;
                foreach ( var messagesAccess in group )
                    access = MergeMesagesAccess( access, messagesAccess.Access );
                result.Add( new MailMessagesAccessInfo
                {
                    Access = access,
                    OwnerId = group.Key,
                    AccessType = MailAccessType.Messages,
                } );
            }

            foreach ( var group in accessInfo.OfType<MailTasksAccessInfo>()
                .Where( a => a.OwnerId.HasValue )
                .GroupBy( g => g.OwnerId ) )
            {
                var access = MailTasksAccess.Forbidden;
                foreach ( var tasksAccess in group )
                    access = MergeTasksAccess( access, tasksAccess.Access );
                result.Add( new MailTasksAccessInfo
                {
                    Access = access,
                    OwnerId = group.Key,
                    AccessType = MailAccessType.Tasks,
                } );
            }

            return result;

        }

        /// <summary>
        /// Maps each requested owner id to the user objects holding a grant of the chosen kind on
        /// that owner. Each list is then widened with the ids GetAllInternalUsersAndGroups reaches
        /// from it. Every distinct id in users gets an entry even when no grant row exists for it,
        /// so callers can index the result by any id they passed.
        /// </summary>
        internal static Dictionary<int, List<int>> GetDOCsAccessUsers(
            DatabaseGateway database, List<int> users, bool taskAccess )
        {
            // The AccessType column is compared with 1 for task grants and with 0 otherwise.
            int accessType = ( taskAccess ? 1 : 0 );
            var query = SelectQueryBuilder.Create( SystemTables.MailAccess, _aliasMa, database )
                .AddField( _aliasMa, MailAccess.OwnerID )
                .AddField( _aliasMa, MailAccess.UserObjectID )
                .WithTerm( _aliasMa, MailAccess.AccessType, OperationType.Equal, accessType )
                .WithOneOfTerm( _aliasMa, MailAccess.OwnerID, users )
                ;

            Dictionary<int, List<int>> data = new Dictionary<int, List<int>>();
            // Distinct avoids the ArgumentException that Dictionary.Add throws on a repeated id.
            foreach ( var user in users.Distinct() )
                data.Add( user, new List<int>() );

            using ( new DatabaseSession( database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    var ownerId = reader.GetInt32( 0 );
                    var userObjectId = reader.GetInt32( 1 );

                    List<int> accountAccess;
                    // The else branch covers an owner id that is not among the seeded keys.
                    if ( data.TryGetValue( ownerId, out accountAccess ) )
                        accountAccess.Add( userObjectId );
                    else
                        data[ownerId] = new List<int>( 1 ) { userObjectId };
                }

            // Only the lists change inside this loop, never the dictionary's keys, so enumerating
            // Keys stays valid. Contains keeps each id once per list.
            foreach ( var accountId in data.Keys )
            {
                foreach ( var user in GetAllInternalUsersAndGroups( data[accountId], database ) )
                {
                    if ( !data[accountId].Contains( user ) )
                        data[accountId].Add( user );
                }
            }

            return data;
        }

        /// <summary>
        /// Collects the user objects holding a grant with AccessType 0 directly on accountId and
        /// returns the ids GetAllInternalUsersAndGroups reaches from them, each once. The raw
        /// UserObjectID values serve only as that call's input; the returned list is built from its
        /// output alone.
        /// </summary>
        internal static List<int> GetAccountAccessUsers( DatabaseGateway database, int accountId )
        {
            var query = SelectQueryBuilder.Create( SystemTables.MailAccess, _aliasMa, database )
                .AddField( _aliasMa, MailAccess.UserObjectID )
                .WithTerm( _aliasMa, MailAccess.AccessType, OperationType.Equal, 0 )
                .WithTerm( _aliasMa, MailAccess.AccountID, OperationType.Equal, accountId )
                ;

            var allUserObjectIds = new List<int>();
            using ( new DatabaseSession( database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    var userObjectId = reader.GetInt32( 0 );
                    if ( !allUserObjectIds.Contains( userObjectId ) )
                        allUserObjectIds.Add( userObjectId );
                }

            var result = new List<int>();
            foreach ( var user in GetAllInternalUsersAndGroups( allUserObjectIds, database ) )
            {
                if ( !result.Contains( user ) )
                    result.Add( user );
            }
            return result;
        }

        /// <summary>
        /// Expands user object ids into the ids below them in the user hierarchy. A 0 in the input
        /// stands for everyone and returns the Id of every available row of the Users parameter
        /// group. Otherwise a recursive query starts from hierarchy rows whose Parent is one of the
        /// inputs and follows Parent links downward. Results are de-duplicated, and an input id is
        /// returned only when it is reached as a child.
        /// </summary>
        private static List<int> GetAllInternalUsersAndGroups( List<int> userObjectId, DatabaseGateway database )
        {
            var result = new List<int>();

            ParameterGroupCollection parameterGroups =
                    new ParameterGroupsGateway( database, null ).GetParameterGroupTree(
                            new GuidKey( 0, SystemParameterGroups.Users ),
                            LoadChildParameterGroupsMode.None, false, true );

            ParameterGroup usersGroup = parameterGroups.Find( SystemParameterGroups.Users );
            // The first parameter group of type HierarchyTable holds the Id and Parent links the
            // recursion walks.
            ParameterGroup groupsGroup = parameterGroups.FirstOrDefault( g => g.GroupType == ParameterGroupType.HierarchyTable );

            string tableUsersUsersGroups = database.Naming.GetTableName( "UserGroups", true );
            SelectQueryBuilder query = null;
            // An id of 0 in the input skips the hierarchy walk entirely.
            if ( userObjectId.Contains( 0 ) )
                query = SelectQueryBuilder.Create( usersGroup, database )
                    .AddField( SystemFields.Id )
                    .WithTerm( SystemFields.IsAvailable, OperationType.Equal, 1 );
            else
            {
                // The outer query reads the distinct ID column of the recursive result table named
                // by tableUsersUsersGroups.
                query = SelectQueryBuilder.Create( database );
                query.TableName = query.Table( tableUsersUsersGroups, true );

                query.AddField( "ID" );
                query.Distinct = true;

                query.RecursiveQuery = new CTEQueryBuilder( tableUsersUsersGroups, query );
                query.RecursiveQuery.AddField( "ID" );
                // Anchor: hierarchy rows whose Parent is one of the inputs, kept only when the u
                // row with the same Id is available. Their Id values seed the result table.
                var recursiveQuery = query.RecursiveQuery.RecursiveUnion.AddSelect( usersGroup, "u" );
                recursiveQuery.AddJoin( groupsGroup, _aliasHierarchy, JoinType.Inner ).On.AddTerm( "u", SystemFields.Id,
                    OperationType.Equal, _aliasHierarchy, SystemFields.Id );
                recursiveQuery.Where.AddOneOfTerm( _aliasHierarchy, SystemFields.Parent, userObjectId );
                recursiveQuery.Where.AddTerm( "u", SystemFields.IsAvailable, OperationType.Equal, 1 );
                recursiveQuery.AddField( _aliasHierarchy, SystemFields.Id );

                //выборка иерархии
                var recursiveSelect = query.RecursiveQuery.RecursiveUnion.AddSelect( usersGroup, "u" );
                // Recursive step: for each id already in the result that is an available u row,
                // hierarchy rows whose Parent equals it add their Id. Example: with input {10} and
                // links 10→11 and 11→12, where 11 is available, the anchor gives 11 and the next
                // step gives 12.
                recursiveSelect.AddTemporaryTableJoin( tableUsersUsersGroups, _aliasParent, JoinType.Inner ).On.AddTerm( "u", SystemFields.Id,
                    OperationType.Equal, _aliasParent, "ID" );
                recursiveSelect.AddJoin( groupsGroup, _aliasHierarchy, JoinType.Inner ).On.AddTerm(
                    "u", SystemFields.Id, OperationType.Equal, _aliasHierarchy, SystemFields.Parent );
                recursiveSelect.Where.AddTerm( "u", SystemFields.IsAvailable, OperationType.Equal, 1 );
                recursiveSelect.AddField( _aliasHierarchy, SystemFields.Id );
            }
            using ( new DatabaseSession( database ) )
            using ( var reader = query.ExecuteReader() )
                while ( reader.Read() )
                {
                    // The same id can be reached from several inputs; Contains keeps each id once.
                    int groupId = reader.GetInt32( 0 );
                    if ( !result.Contains( groupId ) )
                        result.Add( groupId );
                }

            return result;
        }

        /// <summary>
        /// Combines two message access levels into the broader one, ranking Forbidden, Read,
        /// ReadReply and All in that order. Traced: Forbidden with Read gives Read, Read with
        /// ReadReply gives ReadReply, ReadReply with Read stays ReadReply, and All absorbs
        /// anything. A first argument outside those four values throws NotImplementedException.
        /// </summary>
        private static MailMessagesAccess MergeMesagesAccess( MailMessagesAccess access1, MailMessagesAccess access2 )
        {
            switch ( access1 )
            {
                case MailMessagesAccess.All:
                    return access1;
                case MailMessagesAccess.Read:
                    if ( access2 == MailMessagesAccess.Forbidden )
                        return MailMessagesAccess.Read;
                    return access2;
                case MailMessagesAccess.ReadReply:
                    if ( access2 == MailMessagesAccess.All )
                        return MailMessagesAccess.All;
                    return access1;
                case MailMessagesAccess.Forbidden:
                    return access2;
                default:
                    throw new NotImplementedException( "Merge Messages Access" );
            }
        }

        /// <summary>
        /// Uses the same ranking for tasks: Forbidden, Read, ReadExecute, All. Example: folding
        /// Read, then ReadExecute, then Forbidden from a Forbidden start gives Read, then
        /// ReadExecute, then ReadExecute.
        /// </summary>
        private static MailTasksAccess MergeTasksAccess( MailTasksAccess access1, MailTasksAccess access2 )
        {
            switch ( access1 )
            {
                case MailTasksAccess.All:
                    return access1;
                case MailTasksAccess.Read:
                    if ( access2 == MailTasksAccess.Forbidden )
                        return MailTasksAccess.Read;
                    return access2;
                case MailTasksAccess.ReadExecute:
                    if ( access2 == MailTasksAccess.All )
                        return MailTasksAccess.All;
                    return access1;
                case MailTasksAccess.Forbidden:
                    return access2;
                default:
                    throw new NotImplementedException( "Merge Tasks Access" );
            }
        }

        /// <summary>
        /// Inserts the account when its key has no row yet, otherwise updates it by PK. Both paths
        /// write name, email, user name, owner, serialized settings and parent. A new account gets
        /// a Guid if its own is empty and receives the identity as Key.Id. When an existing
        /// account's settings have SaveOnServer off, its stored folders, messages and attachments
        /// are deleted before the update runs.
        /// </summary>
        public GuidKey SaveAccount( Account account, bool isFilesDataOnDisk, string folderPath )
        {
            var isNew = !ExistsTableRow( account.Key, SystemTables.MailAccounts, MailAccounts.PK, MailAccounts.Guid );

            FieldValuesQueryBuilder saveAccount;
            if ( isNew )
            {
                saveAccount = InsertQueryBuilder.Create( SystemTables.MailAccounts, Database );
                ( (InsertQueryBuilder) saveAccount ).ReturnIdentity = true;

                if ( account.Key.Guid.Equals( Guid.Empty ) )
                    account.Key.Guid = Guid.NewGuid();

                saveAccount.SetFieldValue( MailAccounts.Guid, saveAccount.Escape( account.Key.Guid ) );
            }
            else
            {
                saveAccount = UpdateQueryBuilder.Create( SystemTables.MailAccounts, Database );
                saveAccount.Where.AddTerm( MailAccounts.PK, OperationType.Equal, account.Key.Id );
            }

            saveAccount.SetFieldValue( MailAccounts.Name, saveAccount.Escape( account.Name ) );
            saveAccount.SetFieldValue( MailAccounts.Email, saveAccount.Escape( account.Email ) );
            saveAccount.SetFieldValue( MailAccounts.UserName, saveAccount.Escape( account.UserName ) );
            saveAccount.SetFieldValue( MailAccounts.UserID, account.UserID );
            saveAccount.SetFieldValue( MailAccounts.Settings, saveAccount.Escape( account.Settings.Serialize() ) );
            // ParentID 0 means no parent and is stored as NULL.
            saveAccount.SetFieldValue( MailAccounts.ParentID, account.ParentID == 0 ? Database.ValuesManager.NullValueString : account.ParentID.ToString() );

            using ( new DatabaseSession( Database ) )
            {
                if ( isNew )
                    account.Key.Id = saveAccount.ExecuteInt();
                else
                {
                    // This cleanup runs on every save of such an account, not only when the flag
                    // changes.
                    if ( !account.Settings.SaveOnServer )
                    {
                        Batch deleteBatch = new Batch( Database );

                        FillDeleteAccountDependences( deleteBatch, account.Key.Id, isFilesDataOnDisk, folderPath );

                        // The dependency deletes run in their own named batch before the account
                        // row is updated.
                        deleteBatch.Execute( "DeleteAccountDependeces" );
                    }

                    saveAccount.ExecuteNonQuery();
                }
            }

            return account.Key;
        }

        /// <summary>
        /// Deletes an account together with the rows read by the first query, each with its
        /// folders, messages and attachments. Returns false without any change when the account key
        /// has no row. Otherwise it returns whether the batch reported a count above zero.
        /// </summary>
        public bool DeleteAccount( GuidKey accountKey, bool isFilesDataOnDisk, string folderPath )
        {
            if ( !ExistsTableRow( accountKey, SystemTables.MailAccounts, MailAccounts.PK, MailAccounts.Guid ) )
                return false;

            List<int> folderIds = new List<int>();

            // Reads PK values from the accounts table that the term ties to accountKey.Id. These
            // ids are deleted along with the account.
            var mailFolderSelect = SelectQueryBuilder.Create( SystemTables.MailAccounts, _aliasA, Database )
                .AddField( _aliasA, MailAccounts.PK )
                .WithTerm( _aliasA, MailFolders.ParentID, OperationType.Equal, accountKey.Id )
                ;

            using ( DatabaseSession session = new DatabaseSession( Database ) )
            using ( DbDataReader dr = mailFolderSelect.ExecuteReader() )
                while ( dr.Read() )
                    folderIds.Add( dr.GetInt32( 0 ) );

            // The account's own id is appended last, so the other rows' dependencies and rows are
            // queued ahead of the account's.
            folderIds.Add( accountKey.Id );

            using ( DatabaseSession session = new DatabaseSession( Database ) )
            {
                Batch batch = new Batch( Database );

                // Each id gets its dependencies queued before its own row delete.
                foreach ( int folderId in folderIds )
                {
                    FillDeleteAccountDependences( batch, folderId, isFilesDataOnDisk, folderPath );

                    DeleteQueryBuilder mailAccountsQuery = DeleteQueryBuilder.Create( SystemTables.MailAccounts, Database );
                    mailAccountsQuery.Where.AddTerm( MailAccounts.PK, OperationType.Equal, folderId );
                    batch.AddQuery( mailAccountsQuery );
                }

                return batch.Execute( "DeleteAccount" ) > 0;
            }
        }

        /// <summary>
        /// Queues deletes for an account's attached files, mail items and folders, in that order,
        /// into the caller's batch. Attachment files stored on disk are removed at once, before the
        /// batch runs, so a batch that later fails leaves its rows with their files already gone.
        /// The folders delete is queued last because subQueryUserParam finds the account's items
        /// through subQueryFolders, which reads those folder rows.
        /// </summary>
        private void FillDeleteAccountDependences( Batch batch, int accountId, bool isFilesDataOnDisk, string folderPath )
        {
            var subQueryFolders = SelectQueryBuilder.Create( SystemTables.MailFolders, Database )
                .AddField( MailFolders.PK )
                .WithTerm( MailFolders.AccountID, OperationType.Equal, accountId )
                ;

            var subQueryUserParam = SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, Database )
                .AddField( MailMessageUserParams.ItemID )
                .WithOneOfTerm( MailMessageUserParams.FolderID, subQueryFolders )
                ;

            // The Outbox folder is located by its fixed Guid, and First limits the subquery to one
            // id.
            var subQueryOutbox = SelectQueryBuilder.Create( SystemTables.MailFolders, Database )
                .AddField( MailFolders.PK )
                .WithTerm( MailFolders.Guid, OperationType.Equal, Database.Escape( SelroLia.DOCs.Common.Mail.MailFolders.Outbox ) )
                .First()
                ;
            var subQueryOutboxUserParams = SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, Database )
                .AddField( MailMessageUserParams.ItemID )
                .WithOneOfTerm( MailMessageUserParams.FolderID, subQueryOutbox )
                ;

            // Selects the file ids of file attachments (AttachmentType 0) of the message records in
            // the account's folders or in the Outbox folder.
            var deleteAttachmentsSelect = SelectQueryBuilder.Create( SystemTables.MailAttachments, Database )
                .AddField( MailAttachments.AttachmentID )
                .WithTerm( MailAttachments.AttachmentType, OperationType.Equal, 0 );

            TermBlock deleteAttachmentsBlock = deleteAttachmentsSelect.Where.AddBlock( LogicalOperatorType.Or );
            deleteAttachmentsBlock.AddOneOfTerm( MailAttachments.ItemID, subQueryUserParam );
            deleteAttachmentsBlock.AddOneOfTerm( MailAttachments.ItemID, subQueryOutboxUserParams );

            // Each file is named by its attachment id inside folderPath. A missing folder skips
            // the whole step, and a missing file is skipped alone.
            if ( isFilesDataOnDisk && Directory.Exists( folderPath ) )
            {
                using ( DatabaseSession session = new DatabaseSession( Database ) )
                using ( DbDataReader dr = deleteAttachmentsSelect.ExecuteReader() )
                    while ( dr.Read() )
                    {
                        int fileId = dr.GetInt32( 0 );
                        string fileName = Path.Combine( folderPath, fileId.ToString() );
                        if ( File.Exists( fileName ) )
                            File.Delete( fileName );
                    }
            }

            DeleteQueryBuilder deleteAttachedFiles = DeleteQueryBuilder.Create( SystemTables.MailAttachedFiles, Database )
                .DeleteWithRowLock();
            // The attached files delete reuses the same select as the disk cleanup, so both act on
            // the same file ids.
            deleteAttachedFiles.Where.AddOneOfTerm( MailAttachedFiles.PK, deleteAttachmentsSelect );
            batch.AddQuery( deleteAttachedFiles );

            DeleteQueryBuilder deleteMailItemsQuery = DeleteQueryBuilder.Create( SystemTables.MailItems, Database )
                .DeleteWithRowLock();

            TermBlock deleteMailItemsWhere = deleteMailItemsQuery.Where.AddBlock( LogicalOperatorType.Or );
            deleteMailItemsWhere.AddOneOfTerm( MailItems.PK, subQueryUserParam );
            deleteMailItemsWhere.AddOneOfTerm( MailItems.PK, subQueryOutboxUserParams );
            batch.AddQuery( deleteMailItemsQuery );

            DeleteQueryBuilder mailFoldersQuery = DeleteQueryBuilder.Create( SystemTables.MailFolders, Database );
            mailFoldersQuery.Where.AddTerm( MailFolders.AccountID, OperationType.Equal, accountId );
            batch.AddQuery( mailFoldersQuery );
        }
        #endregion

        #region Folders

        /// <summary>
        /// Returns the folders of account 0 visible to the user, with no type filter.
        /// </summary>
        public List<MailFolder> GetFolders( int userId )
        {
            return GetFolders( 0, userId, null );
        }

        /// <summary>
        /// Returns the smallest and largest positive UID among messages filed in folderId for this
        /// user or for user 0. Both outputs stay 0 when none exists. Example: UIDs 0, 15 and 40 in
        /// the folder give minUid 15 and maxUid 40, since 0 is excluded.
        /// </summary>
        public void GetFolderMinMaxUids( int folderId, int userId, out int minUid, out int maxUid )
        {
            minUid = 0;
            maxUid = 0;
            SelectQueryBuilder query = SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, _aliasMup, Database )
                .AddField( MailMessageUserParams.ItemID )
                .WithTerm( _aliasMup, MailMessageUserParams.FolderID, OperationType.Equal, folderId )
                .WithOneOfTerm( _aliasMup, MailMessageUserParams.UserID, new[] { 0, userId } );

            // Max is added first, so column 0 is the maximum and column 1 the minimum.
            SelectQueryBuilder messagesQuery = SelectQueryBuilder.Create( SystemTables.MailMessageParameters, _aliasMmp, Database )
                .AddField( SysFunc.Max( Field( _aliasMmp, MailMessageParameters.UID ) ) )
                .AddField( SysFunc.Min( Field( _aliasMmp, MailMessageParameters.UID ) ) )
                .WithTerm( MailMessageParameters.UID, OperationType.GreaterThan, 0 )
                .WithOneOfTerm( MailMessageParameters.PK, query );

            using ( new DatabaseSession( Database ) )
            using ( var reader = messagesQuery.ExecuteReader() )
            {
                if ( reader.Read() )
                {
                    // An aggregate over no rows returns NULL, hence the checks.
                    if ( !reader.IsDBNull( 0 ) )
                        maxUid = reader.GetInt32( 0 );

                    if ( !reader.IsDBNull( 1 ) )
                        minUid = reader.GetInt32( 1 );

                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Lists the folders of accountId visible to userId (UserID 0 or userId), optionally
        /// limited to some item types and sorted by name, each with its total and unread message
        /// counts. The Inbox counts also include the not-yet-received messages from
        /// GetUnreceivedMessageCount.
        /// </summary>
        public List<MailFolder> GetFolders( int accountId, int userId, List<MailItemType> folderTypes )
        {
            var query = SelectQueryBuilder.Create( SystemTables.MailFolders, _aliasF, Database );

            // Eleven folder fields by enum value 0 to 10 come first, followed by the two count
            // subqueries at indexes 11 and 12.
            for ( int i = 0; i < 11; i++ )
                query.AddField( _aliasF, (MailFolders) i );

            AddMessageCountQueries( query, userId );

            query.Where.AddOneOfTerm( _aliasF, MailFolders.UserID, 0, userId );
            query.Where.AddOneOfTerm( _aliasF, MailFolders.AccountID, accountId );

            if ( folderTypes != null && folderTypes.Count > 0 )
                query.Where.AddOneOfTerm( _aliasF, MailFolders.Type, folderTypes.Select( f => (int) f ) );

            query.AddOrder( _aliasF, MailFolders.Name );

            var list = new List<MailFolder>();
            using ( new DatabaseSession( Database ) )
            {
                MailFolder inboxFolder = null;
                using ( var reader = query.ExecuteReader() )
                    while ( reader.Read() )
                    {
                        var f = new MailFolder
                        {
                            Key = new GuidKey( reader.GetInt32( 0 ), reader.GetGuid( 1 ) ),
                        };

                        if ( !reader.IsDBNull( 2 ) )
                            f.ParentId = reader.GetInt32( 2 );

                        f.Type = (MailItemType) reader.GetInt32( 4 );
                        f.Name = reader.GetString( 5 );
                        f.Comment = reader.GetString( 6 );

                        if ( !reader.IsDBNull( 7 ) )
                            f.Icon = (byte[]) reader.GetValue( 7 );

                        // IsPrivate and LoadSharedTasks are read only for task folders; other
                        // folders keep their defaults.
                        if ( f.Type == MailItemType.Task )
                        {
                            f.IsPrivate = reader.GetInt32( 3 ) > 0;
                            f.LoadSharedTasks = reader.GetInt32( 9 ) > 0;
                        }

                        f.TaskFilter = reader.GetString( 8 );
                        f.MessageCount = reader.GetInt32( 11 );
                        f.UnreadMessageCount = reader.GetInt32( 12 );

                        list.Add( f );

                        if ( f.Key.Guid == SelroLia.DOCs.Common.Mail.MailFolders.Inbox )
                            inboxFolder = f;
                    }

                // The extra query runs after the reader's using has closed it, within the same
                // session.
                if ( inboxFolder != null )
                {
                    int count = GetUnreceivedMessageCount( userId );
                    inboxFolder.MessageCount += count;
                    inboxFolder.UnreadMessageCount += count;
                }
            }

            return list;
        }

        /// <summary>
        /// Adds two correlated scalar subqueries as output columns: first the count of this user's
        /// message rows in the outer folder, then the count of those rows with no ReadDate. Their
        /// FolderID term points at foldersAlias, so the outer query must give MailFolders that
        /// alias. Only rows whose UserID equals userId are counted.
        /// </summary>
        private void AddMessageCountQueries( SelectQueryBuilder query, int userId, string foldersAlias = _aliasF )
        {
            SelectQueryBuilder messagesCountQuery = SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, _aliasMup, Database )
                .AddField( SysFunc.Count( Field( _aliasMup, MailMessageUserParams.ItemID ) ) )
                .WithTerm( _aliasMup, MailMessageUserParams.UserID, OperationType.Equal, userId )
                .WithTerm( _aliasMup, MailMessageUserParams.FolderID, OperationType.Equal, foldersAlias, MailFolders.PK );
            query.AddFieldQuery( messagesCountQuery, null );

            SelectQueryBuilder unreadQuery = SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, _aliasMup, Database )
                .AddField( SysFunc.Count( Field( _aliasMup, MailMessageUserParams.ItemID ) ) )
                .WithTerm( _aliasMup, MailMessageUserParams.UserID, OperationType.Equal, userId )
                .WithTerm( _aliasMup, MailMessageUserParams.FolderID, OperationType.Equal, foldersAlias, MailFolders.PK )
                .WhenIsNull( _aliasMup, MailMessageUserParams.ReadDate );
            query.AddFieldQuery( unreadQuery, null );
        }

        /// <summary>
        /// Counts sent mail items of Type 0 for which this user has a MailMessageUsers row with
        /// Type not 0 and Deleted 0. Items for which the user has a user params row with
        /// IsSender 0 are left out. Callers add the result to the Inbox as both total and unread.
        /// </summary>
        private int GetUnreceivedMessageCount( int userId )
        {
            var unreceivedCountQuery = SelectQueryBuilder.Create( SystemTables.MailItems, Database )
                .AddField( SysFunc.Count( Field( MailItems.PK ) ) )
                .WithTerm( MailItems.Type, OperationType.Equal, 0 )
                .WhenIsNotNull( MailItems.SentDate )
                ;

            var subQuery2 = SelectQueryBuilder.Create( SystemTables.MailMessageUsers, Database )
                .AddField( MailMessageUsers.ItemID )
                .WithTerm( MailMessageUsers.UserID, OperationType.Equal, userId )
                .WithTerm( MailMessageUsers.Type, OperationType.NotEqual, 0 )
                .WithTerm( MailMessageUsers.Deleted, OperationType.Equal, 0 );

            unreceivedCountQuery.Where.AddOneOfTerm( MailItems.PK, subQuery2 );

            var subQuery3 = SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, Database )
                .AddField( MailMessageUserParams.ItemID )
                .WithTerm( MailMessageUserParams.IsSender, OperationType.Equal, 0 )
                .WithTerm( MailMessageUserParams.UserID, OperationType.Equal, userId );

            unreceivedCountQuery.Where.AddOneOfTerm( MailItems.PK, subQuery3 ).Not = true;

            // Both callers run this inside their own open DatabaseSession.
            return unreceivedCountQuery.ExecuteInt();
        }

        /// <summary>
        /// Gives the total and unread counts of one folder for userId and returns true. When the
        /// folder is missing or belongs to another user, it sets both counts to 0 and returns
        /// false. The outer query has no plain fields, so the two count subqueries are columns 0
        /// and 1. The Inbox, found through MailCache.Folders, gets the unreceived count added to
        /// both, matching GetFolders.
        /// </summary>
        public bool GetFolderMessageCount( int folderId, int userId, out int count, out int unreadCount )
        {
            var query = SelectQueryBuilder.Create( SystemTables.MailFolders, _aliasF, Database );
            AddMessageCountQueries( query, userId );
            query.Where.AddTerm( _aliasF, MailFolders.PK, OperationType.Equal, folderId );
            query.Where.AddOneOfTerm( _aliasF, MailFolders.UserID, 0, userId );

            using ( new DatabaseSession( Database ) )
            using ( var reader = query.ExecuteReader() )
                if ( reader.Read() )
                {
                    count = reader.GetInt32( 0 );
                    unreadCount = reader.GetInt32( 1 );
                    // The reader is closed before GetUnreceivedMessageCount runs another query in
                    // the same session.
                    reader.Close();

                    if ( folderId == MailCache.Folders[SelroLia.DOCs.Common.Mail.MailFolders.Inbox] )
                    {
                        int unreceivedCount = GetUnreceivedMessageCount( userId );
                        count = count + unreceivedCount;
                        unreadCount = unreadCount + unreceivedCount;
                    }

                    return true;
                }

            count = unreadCount = 0;
            return false;
        }

        /// <summary>
        /// Inserts a new folder or updates an existing one and returns its key with the id filled
        /// in. AccountID, ParentID and Type are written only on insert, so an update cannot move a
        /// folder or change its type; MoveFolder handles moves. Updating one of the system folders
        /// listed in MailCache.Folders throws FolderIsSystemException.
        /// </summary>
        public GuidKey SaveFolder( MailFolder folder, int userId )
        {
            var isNew = !ExistsTableRow( folder.Key, SystemTables.MailFolders, MailFolders.PK, MailFolders.Guid );

            FieldValuesQueryBuilder saveFolder;
            if ( isNew )
            {
                saveFolder = InsertQueryBuilder.Create( SystemTables.MailFolders, Database );
                ( (InsertQueryBuilder) saveFolder ).ReturnIdentity = true;

                if ( folder.Key.Guid.Equals( Guid.Empty ) )
                    folder.Key.Guid = Guid.NewGuid();

                saveFolder.SetFieldValue( MailFolders.Guid, saveFolder.Escape( folder.Key.Guid ) );
                saveFolder.SetFieldValue( MailFolders.AccountID, saveFolder.Escape( folder.AccountId ) );
                // Task folders and folders with ParentId 0 are stored without a parent, as NULL.
                saveFolder.SetFieldValue( MailFolders.ParentID,
                    folder.Type == MailItemType.Task || folder.ParentId == 0 ? Database.ValuesManager.NullValueString : folder.ParentId.ToString() );
                saveFolder.SetFieldValue( MailFolders.Type, (int) folder.Type );
            }
            else
            {
                if ( MailCache.Folders.ContainsValue( folder.Key.Id ) )
                    throw new FolderIsSystemException();

                saveFolder = UpdateQueryBuilder.Create( SystemTables.MailFolders, Database );
                saveFolder.Where.AddTerm( MailFolders.PK, OperationType.Equal, folder.Key.Id );
            }

            // A shared task folder is stored with UserID 0 and so passes the UserID 0-or-user
            // filters for every user. All other folders belong to userId.
            if ( folder.Type == MailItemType.Task )
                saveFolder.SetFieldValue( MailFolders.UserID, folder.IsPrivate ? userId : 0 );
            else
                saveFolder.SetFieldValue( MailFolders.UserID, userId );

            saveFolder.SetFieldValue( MailFolders.Name, saveFolder.Escape( folder.Name ) );
            saveFolder.SetFieldValue( MailFolders.Comment, saveFolder.Escape( folder.Comment ) );
            // Task-only settings are cleared for other folder types: LoadSharedTasks becomes 0 and
            // TaskFilter an empty string.
            saveFolder.SetFieldValue( MailFolders.LoadSharedTasks, saveFolder.Escape( ( folder.Type == MailItemType.Task ? folder.LoadSharedTasks : false ) ? 1 : 0 ) );
            saveFolder.SetFieldValue( MailFolders.TaskFilter, saveFolder.Escape( folder.Type == MailItemType.Task ? folder.TaskFilter : string.Empty ) );
            SetBinaryFieldValue( saveFolder, MailFolders.Icon, folder.Icon );

            using ( new DatabaseSession( Database ) )
            {
                if ( isNew )
                    folder.Key.Id = saveFolder.ExecuteInt();
                else
                    saveFolder.ExecuteNonQuery();
            }

            return folder.Key;
        }

        /// <summary>
        /// Deletes a folder in two stages. Unless forceDelete is set, a folder whose root ancestor
        /// is not Deleted Items is only moved there, and MoveFolder's result is returned. A folder
        /// already under Deleted Items, or any folder when forceDelete is set, is removed with its
        /// whole subtree after the user's message links there are marked deleted. Example: folder
        /// 42 under 17 under Deleted Items (id 5, ParentID 0) gives parent rows (42,17), (17,5) and
        /// (5,0), so the root is 5 and the folder is removed.
        /// </summary>
        public bool DeleteFolder( int folderId, int userId, bool forceDelete = false )
        {
            if ( MailCache.Folders.ContainsValue( folderId ) )
                throw new FolderIsSystemException();

            using ( new DatabaseSession( Database ) )
            {
                if ( !forceDelete )
                {
                    // Reads the root of the chain built by BuildParentFoldersQuery, which is the
                    // row whose ParentID is 0.
                    var mailFolderSelect = SelectQueryBuilder.Create( Table( _parentsTableName, true ), Database )
                        .AddField( MailFolders.PK )
                        .WithTerm( MailFolders.ParentID, OperationType.Equal, 0 )
                        .WithNoLock()
                        ;

                    mailFolderSelect.RecursiveQuery = BuildParentFoldersQuery( folderId, mailFolderSelect );
                    var parentId = mailFolderSelect.ExecuteInt();

                    // A root id of 0 or below stops the call with InvalidOperationException before
                    // anything is changed.
                    if ( parentId <= 0 )
                        throw new InvalidOperationException();

                    if ( parentId != MailCache.Folders[SelroLia.DOCs.Common.Mail.MailFolders.DeletedItems] )
                        return MoveFolder( folderId, MailCache.Folders[SelroLia.DOCs.Common.Mail.MailFolders.DeletedItems] );
                }

                Batch batch = new Batch( Database );

                // This select reads the _Children table, which resolves only inside a statement
                // that carries BuildChildFoldersQuery as its RecursiveQuery; that is why both
                // statements below get their own copy.
                SelectQueryBuilder child = SelectQueryBuilder.Create( Table( _childrenTableName, true ), Database )
                    .AddField( MailFolders.PK );

                // Sets Deleted to 1 on the user's message rows in the deleted subtree.
                // GetUnreceivedMessageCount counts rows with Deleted 0, so without this step
                // messages from the removed folders would still be added to the Inbox counts.
                var updateMessageUsers = UpdateQueryBuilder.Create( SystemTables.MailMessageUsers, Database )
                    .UpdateWithRowLock();

                // The update is queued before the folder delete because the children query walks
                // MailFolders. Once the folders are gone, the subtree would be empty and no
                // message rows would match.
                updateMessageUsers.RecursiveQuery = BuildChildFoldersQuery( folderId, updateMessageUsers );
                updateMessageUsers.SetFieldValue( MailMessageUsers.Deleted, 1 );
                updateMessageUsers.Where.AddTerm( MailMessageUsers.UserID, OperationType.Equal, userId );

                // A row qualifies through either group below. The first group is a record in the
                // subtree with IsSender 0 and Type not 0. The second is a record in the
                // subtree with IsSender 1 and Type 0.
                TermBlock orBlock = updateMessageUsers.Where.AddBlockInversed();
                TermBlock userFoldersSelectBlock = orBlock.AddBlockInversed();
                userFoldersSelectBlock.AddOneOfTerm( MailMessageUsers.ItemID, BuidGetFolderMessagesSelect( child, userId, false ) );
                userFoldersSelectBlock.AddTerm( MailMessageUsers.Type, OperationType.NotEqual, 0 );

                TermBlock outBlock = orBlock.AddBlockInversed();
                outBlock.AddOneOfTerm( MailMessageUsers.ItemID, BuidGetFolderMessagesSelect( child, userId, true ) );
                outBlock.AddTerm( MailMessageUsers.Type, OperationType.Equal, 0 );

                batch.AddQuery( updateMessageUsers );

                DeleteQueryBuilder deleteFolderQuery = DeleteQueryBuilder.Create( SystemTables.MailFolders, Database );
                deleteFolderQuery.RecursiveQuery = BuildChildFoldersQuery( folderId, deleteFolderQuery );
                deleteFolderQuery.Where.AddOneOfTerm( MailFolders.PK, child );
                batch.AddQuery( deleteFolderQuery );

                batch.Execute( "DeleteMailFolder" );
            }

            return true;
        }

        /// <summary>
        /// Returns the item ids of this user's message parameter rows in the given folders, limited
        /// to the given sender flag.
        /// </summary>
        private SelectQueryBuilder BuidGetFolderMessagesSelect( SelectQueryBuilder folderIdsSelect, int userId, bool isSender )
        {
            return SelectQueryBuilder.Create( SystemTables.MailMessageUserParams, Database )
                .AddField( MailMessageUserParams.ItemID )
                .WithTerm( MailMessageUserParams.UserID, OperationType.Equal, userId )
                .WithTerm( MailMessageUserParams.IsSender, OperationType.Equal, isSender ? 1 : 0 )
                .WithOneOfTerm( MailMessageUserParams.FolderID, folderIdsSelect );
        }

        /// <summary>
        /// Sets a folder's ParentID to newParentId in one session that is committed after the
        /// update. It refuses system folders, a move into the folder itself, a missing new parent
        /// and any target inside the folder's own subtree. It returns false when the folder already
        /// has that parent.
        /// </summary>
        public bool MoveFolder( int folderId, int newParentId )
        {
            if ( MailCache.Folders.Values.Any( id => id == folderId ) )
                throw new FolderIsSystemException();

            if ( folderId == newParentId )
                throw new MoveFolderIntoItselfException();

            // Builds the ancestor chain of newParentId, keeps the row of newParentId itself and
            // left-joins the chain again on folderId. A non-NULL joined column means folderId is
            // an ancestor of the target. Example: moving 17 into 42, whose chain is 42, 17, 5,
            // finds 17 and throws MoveFolderIntoItselfException.
            var select = SelectQueryBuilder.Create( Table( _parentsTableName, _aliasNewParent, true ), Database )
                .AddField( _aliasFolder, MailFolders.PK )
                .WithTerm( _aliasNewParent, MailFolders.PK, OperationType.Equal, newParentId )
                .First()
                ;

            select.RecursiveQuery = BuildParentFoldersQuery( newParentId, select );
            select.AddTemporaryTableJoin( _parentsTableName, _aliasFolder, JoinType.LeftOuter ).On.AddTerm( _aliasFolder, MailFolders.PK, OperationType.Equal, folderId );

            var updateFolder = UpdateQueryBuilder.Create( SystemTables.MailFolders, Database );
            updateFolder.SetFieldValue( MailFolders.ParentID, newParentId );
            updateFolder.Where.AddTerm( MailFolders.PK, OperationType.Equal, folderId );
            // The extra ParentID term leaves the row untouched when it already has this parent, so
            // the affected count, and with it the return value, is 0 or false.
            updateFolder.Where.AddTerm( MailFolders.ParentID, OperationType.NotEqual, newParentId );

            // The check and the update share this session. An exception thrown before Commit
            // leaves Commit uncalled.
            using ( DatabaseSession session = new DatabaseSession( Database, "MoveMailFolder", true ) )
            {
                using ( var reader = select.ExecuteReader() )
                    if ( reader.Read() )
                    {
                        if ( !reader.IsDBNull( 0 ) )
                            throw new MoveFolderIntoItselfException();
                    }
                    else
                        throw new NewParentFolderNotFoundException();

                bool result = updateFolder.ExecuteNonQuery() > 0;

                session.Commit();

                return result;
            }
        }

        /// <summary>
        /// Builds the recursive query that fills _Parents with folderId's row and then each
        /// ancestor's PK and ParentID. It climbs while the current row's ParentID is above 0, so
        /// the last row of the chain is the first whose ParentID is not above 0.
        /// </summary>
        private CTEQueryBuilder BuildParentFoldersQuery( int folderId, QueryBuilder owner )
        {
            CTEQueryBuilder query = new CTEQueryBuilder( Table( _parentsTableName, true ), owner );
            query.AddField( MailFolders.PK );
            query.AddField( MailFolders.ParentID );

            var anchor = SelectQueryBuilder.Create( SystemTables.MailFolders, Database )
                .AddField( MailFolders.PK )
                .AddField( MailFolders.ParentID )
                .WithTerm( MailFolders.PK, OperationType.Equal, folderId );
            query.RecursiveUnion.AddSelectQuery( anchor, true );

            var recursiveSelect = SelectQueryBuilder.Create( SystemTables.MailFolders, _aliasParent, Database )
                .AddField( _aliasParent, MailFolders.PK )
                .AddField( _aliasParent, MailFolders.ParentID )
                ;

            recursiveSelect
                .AddTemporaryTableJoin( _parentsTableName, _aliasChild, JoinType.Inner ).On
                .AddTerm( _aliasChild, MailFolders.ParentID, OperationType.Equal, _aliasParent, MailFolders.PK );

            recursiveSelect.Where.AddTerm( _aliasChild, MailFolders.ParentID, OperationType.GreaterThan, 0 );
            query.RecursiveUnion.AddSelectQuery( recursiveSelect, true );

            return query;
        }

        /// <summary>
        /// Builds the recursive query that fills _Children with folderId's row and every
        /// descendant; each step adds folders whose ParentID is a PK already in the table. Unlike
        /// the parent walk it has no stop term, and it ends when no further children exist.
        /// </summary>
        private CTEQueryBuilder BuildChildFoldersQuery( int folderId, QueryBuilder owner )
        {
            CTEQueryBuilder query = new CTEQueryBuilder( Table( _childrenTableName, true ), owner );
            query.AddField( MailFolders.PK );
            query.AddField( MailFolders.ParentID );

            var anchor = SelectQueryBuilder.Create( SystemTables.MailFolders, Database )
                .AddField( MailFolders.PK )
                .AddField( MailFolders.ParentID )
                .WithTerm( MailFolders.PK, OperationType.Equal, folderId );
            query.RecursiveUnion.AddSelectQuery( anchor, true );

            var recursiveSelect = SelectQueryBuilder.Create( SystemTables.MailFolders, _aliasChild, Database )
                .AddField( _aliasChild, MailFolders.PK )
                .AddField( _aliasChild, MailFolders.ParentID )
                ;

            recursiveSelect
                .AddTemporaryTableJoin( _childrenTableName, _aliasParent, JoinType.Inner ).On
                .AddTerm( _aliasParent, MailFolders.PK, OperationType.Equal, _aliasChild, MailFolders.ParentID );
            query.RecursiveUnion.AddSelectQuery( recursiveSelect, true );

            return query;
        }
        #endregion

        /// <summary>
        /// Thrown when a folder id is one of the system folder ids held in MailCache.Folders.
        /// </summary>
        public class FolderIsSystemException : System.Exception
        {
            public FolderIsSystemException() : base() { }
        }

        /// <summary>
        /// Thrown by MoveFolder when the new parent folder has no row.
        /// </summary>
        public class NewParentFolderNotFoundException : System.Exception
        {
            public NewParentFolderNotFoundException() : base() { }
        }

        /// <summary>
        /// Thrown by MoveFolder when the target is the folder itself or lies inside its subtree.
        /// </summary>
        public class MoveFolderIntoItselfException : System.Exception
        {
            public MoveFolderIntoItselfException() : base() { }
        }

        public class AccountNotFoundException : System.Exception
        {
            public AccountNotFoundException() : base() { }
        }
    }
}

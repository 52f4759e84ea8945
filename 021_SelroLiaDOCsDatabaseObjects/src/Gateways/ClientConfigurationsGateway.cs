/*
 * Loads, saves, exports and imports client configuration records along with their linked parameter
 * groups, users and license-to-user assignments. Every read goes through the private
 * GetConfigurations. It loads the main rows into a dictionary keyed by primary key, then runs
 * follow-up queries keyed by those IDs to fill each configuration's child lists. AddAccessTerms
 * narrows a query on alias "c" to the configurations the session's user groups may see. Save
 * writes the main row and, unless configurationOnly is set, clears and re-creates the child rows
 * through UpdateConfigurationData. Import deserializes each XML element and saves it. Export
 * serializes the selected configurations into a MemoryStream.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.DatabaseObjects.Export.Serialization;

using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Every query here uses the Database and Session given to the constructor, so results depend
    /// on the session's user and access rights.
    /// </summary>
    public class ClientConfigurationsGateway : Gateway
    {
        /// <summary>
        /// A user ID stored in a license's user list to mark the license as assigned to all users;
        /// it is not resolved against the Users table and is re-added after resolution.
        /// </summary>
        private const int ALL_USERS_ID = 0;

        public ClientConfigurationsGateway( DatabaseGateway database, ClientSessionData session ) : base( database, session )
        {
        }

        /// <summary>
        /// Returns Guid/name pairs of configurations of one type that pass the session's access
        /// terms, ordered by name. The row whose Guid is empty is left out; GetDefaultConfiguration
        /// reads that row.
        /// </summary>
        public List<KeyValuePair<Guid, string>> GetAvailableConfigurations( ConfigurationType type = ConfigurationType.ClientConfiguration )
        {
            var result = new List<KeyValuePair<Guid, string>>();

            // The alias must be "c" because AddAccessTerms writes its terms against that alias.
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurations, "c", Database );

            builder.AddField<Fields.ClientConfigurations>( "c", Fields.ClientConfigurations.Guid );
            builder.AddField<Fields.ClientConfigurations>( "c", Fields.ClientConfigurations.Name );

            builder.AddOrder<Fields.ClientConfigurations>( "c", Fields.ClientConfigurations.Name );

            builder.Where.AddTerm<Fields.ClientConfigurations>( Fields.ClientConfigurations.Type, "=", (int)type );

            AddAccessTerms( builder );

            using( new DatabaseSession( Database ) )
            {
                using( var reader = builder.ExecuteReader() )
                {
                    while( reader.Read() )
                    {
                        // Column 0 is the Guid and column 1 the Name, in the order the fields were
                        // added. The empty-Guid row is skipped so the default configuration never
                        // appears in this list.
                        if( reader.GetGuid( 0 ) == Guid.Empty )
                            continue;

                        result.Add( new KeyValuePair<Guid, string>( reader.GetGuid( 0 ), reader.GetString( 1 ) ) );
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The default type is a filter for the client type, not "any type". Callers that want
        /// every type must use the private overload.
        /// </summary>
        public Dictionary<int, ClientConfiguration> GetConfigurations( List<Guid> guids = null, ConfigurationType type = ConfigurationType.ClientConfiguration )
        {
            // Access terms are always applied here and the type filter always stays on; allTypes
            // is false.
            return GetConfigurations( guids, true, false, type: type );
        }

        /// <summary>
        /// Builds the full configuration objects keyed by primary key. A null or empty guid
        /// collection means no Guid filter, so every configuration passing the other terms is
        /// returned, not none. When allTypes is true the type argument is ignored. Up to five
        /// queries run inside one DatabaseSession: the main rows, group references, users, the
        /// current user's licenses and all license assignments.
        /// </summary>
        private Dictionary<int, ClientConfiguration> GetConfigurations( IReadOnlyCollection<Guid> guids, bool useAccessTerms, bool allTypes, ConfigurationType type = ConfigurationType.ClientConfiguration )
        {
            var result = new Dictionary<int, ClientConfiguration>();

            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurations, "c", Database );

            // Adds the first 18 members of the Fields.ClientConfigurations enumeration by numeric
            // value. ReadConfigurations then finds each column by field rather than by position.
            for( int i = 0; i < 18; i++ )
            {
                builder.AddField<Fields.ClientConfigurations>( "c", (Fields.ClientConfigurations)i );
            }

            if( useAccessTerms )
                AddAccessTerms( builder );

            if( guids != null && guids.Count > 0 )
                builder.Where.AddOneOfTerm( Field<Fields.ClientConfigurations>( "c", Fields.ClientConfigurations.Guid ), guids );

            // Without this term, configurations of every ConfigurationType are returned.
            if( !allTypes )
                builder.Where.AddTerm<Fields.ClientConfigurations>( Fields.ClientConfigurations.Type, "=", (int)type );

            using( new DatabaseSession( Database ) )
            {
                using( var reader = builder.ExecuteReader() )
                {   
                    // ReadConfigurations consumes the whole reader and creates the empty child
                    // lists that the queries below append to.
                    ReadConfigurations( reader, result );
                }

                // The child queries run only when main rows were found, so they never receive an
                // empty ID list.
                if( result.Count > 0 )
                {
                    builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationGroups, "cg", Database );

                    builder.AddField<Fields.ClientConfigurationGroups>( "cg", Fields.ClientConfigurationGroups.ConfigurationID );
                    builder.AddField<Fields.ParameterGroups>( "pg", Fields.ParameterGroups.Guid );

                    // A left outer join from the link table to ParameterGroups turns each stored
                    // GroupID into the group's Guid, which is what References holds.
                    builder.AddJoin( SystemTables.ParameterGroups, "pg", JoinType.LeftOuter ).On.AddTerm<Fields.ParameterGroups, Fields.ClientConfigurationGroups>( "pg", Fields.ParameterGroups.PK, "=", "cg", Fields.ClientConfigurationGroups.GroupID );

                    // Limiting ConfigurationID to result.Keys ensures each row's ID indexes an
                    // existing dictionary entry below.
                    builder.Where.AddOneOfTerm( "cg", Fields.ClientConfigurationGroups.ConfigurationID, result.Keys );

                    using( var reader = builder.ExecuteReader() )
                    {
                        while( reader.Read() )
                        {
                            // One row per linked group. A configuration with groups 3 and 8 gets
                            // two Guids appended to References, in reader order.
                            result[reader.GetInt32( 0 )].References.Add( reader.GetGuid( 1 ) );
                        }
                    }

                    var parameterGroupsGateway = new ParameterGroupsGateway( this );
                    // The users group comes from ParameterGroupsGateway so that its table can be
                    // joined below under alias "u".
                    var usersGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.Users, true );
                    builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationUsers, "cu", Database );

                    builder.AddField<Fields.ClientConfigurationUsers>( "cu", Fields.ClientConfigurationUsers.ConfigurationID );
                    builder.AddField<SystemFields>( "u", SystemFields.Guid );

                    builder.AddJoin( usersGroup, "u", JoinType.LeftOuter ).On.AddTerm( "u", SystemFields.ID, "=", "cu", Fields.ClientConfigurationUsers.UserID );

                    builder.Where.AddOneOfTerm( "cu", Fields.ClientConfigurationUsers.ConfigurationID, result.Keys );
                    // Only user rows whose IsIPAddress field equals 1 are read into Users.
                    // UpdateConfigurationData applies the same term when inserting, so reads and
                    // writes match the same set.
                    builder.Where.AddTerm( "u", SystemFields.IsIPAddress, "=", 1 );

                    using( var reader = builder.ExecuteReader() )
                    {
                        while( reader.Read() )
                        {
                            result[reader.GetInt32( 0 )].Users.Add( reader.GetGuid( 1 ) );
                        }
                    }

                    builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationLicenses, Database );

                    builder.AddField<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.ConfigurationID );
                    builder.AddField<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.LicenseID );

                    // Licenses only gets license rows whose UserID is among
                    // Session.Access.UserGroupIDs. The full assignment list for every user is read
                    // next into LicensesUsers.
                    builder.Where.AddOneOfTerm( Fields.ClientConfigurationLicenses.UserID, Session.Access.UserGroupIDs );

                    builder.Where.AddOneOfTerm( Fields.ClientConfigurationLicenses.ConfigurationID, result.Keys );

                    using( var reader = builder.ExecuteReader() )
                    {
                        while( reader.Read() )
                        {
                            var configurationId = reader.GetInt32( 0 );
                            result[configurationId].Licenses.Add( (LicenseId)reader.GetInt32( 1 ) );
                        }
                    }

                    var groupsGateway = new ParameterGroupsGateway(this);
                    // This lookup is by the name "Users", whereas the earlier users query used
                    // SystemParameterGroups.Users through GetParameterGroup.
                    var users = groupsGateway.FindParameterGroup("Users");
                    var aliasCLU = "C";
                    var aliasU = "U";
                    builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationLicenses, aliasCLU, Database );

                    // A right outer join from the license table to the users group. The
                    // ConfigurationID filter below removes user rows that have no license row, so
                    // each remaining row is an actual assignment.
                    builder.AddJoin(users, aliasU, JoinType.RightOuter).On.AddTerm(aliasCLU, Fields.ClientConfigurationLicenses.UserID, OperationType.Equal, aliasU, SystemFields.ID);
                    
                    builder.AddField<Fields.ClientConfigurationLicenses>(Fields.ClientConfigurationLicenses.ConfigurationID);
                    builder.AddField<Fields.ClientConfigurationLicenses>(Fields.ClientConfigurationLicenses.LicenseID);
                    builder.AddField<Fields.ClientConfigurationLicenses>(Fields.ClientConfigurationLicenses.UserID);
                    // Column 3 is the matched user's Guid. It is read so that an export can carry
                    // user identities that another database can resolve.
                    builder.AddField<SystemFields>(SystemFields.Guid);

                    builder.Where.AddOneOfTerm( Fields.ClientConfigurationLicenses.ConfigurationID, result.Keys );

                    using( var reader = builder.ExecuteReader() )
                    {
                        while( reader.Read() )
                        {
                            var configurationId = reader.GetInt32( 0 );
                            var licenseId = (LicenseId)reader.GetInt32( 1 );
                            var userId = reader.GetInt32( 2 );

                            // Rows are grouped by license. The first row for a license creates its
                            // LicenseUsers entry and later rows reuse it. For example, rows (5,
                            // L1, 10) and (5, L1, 11) give configuration 5 one L1 entry with Users
                            // [10, 11].
                            var licenseUsers = result[configurationId].LicensesUsers.FirstOrDefault( lu => lu.License == licenseId );
                            
                            if( licenseUsers == null )
                            {
                                licenseUsers = new LicenseUsers( licenseId, new List<int>(), new List<Guid>() );
                                result[configurationId].LicensesUsers.Add( licenseUsers );
                            }

                            licenseUsers.Users.Add( userId );

                            // The Guid is null when no user row matched the stored UserID. In that
                            // case only the numeric ID is kept, so Users and
                            // UserGuidsForSerialization can differ in length.
                            if( !reader.IsDBNull( 3 ) )
                            {
                                var userGuid = reader.GetGuid( 3 );

                                licenseUsers.UserGuidsForSerialization.Add( userGuid );
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each main row to a ClientConfiguration and adds it under its primary key.
        /// Dictionary.Add throws if the same key appears twice. Column indexes are resolved once
        /// before the loop, except for the three nullable fields, which are looked up on each row.
        /// </summary>
        private static void ReadConfigurations( DbDataReader reader, Dictionary<int, ClientConfiguration> result )
        {
            var pk = reader.GetFieldIndex( Fields.ClientConfigurations.PK );
            var guid = reader.GetFieldIndex( Fields.ClientConfigurations.Guid );
            var name = reader.GetFieldIndex( Fields.ClientConfigurations.Name );
            var comment = reader.GetFieldIndex( Fields.ClientConfigurations.Comment );
            var registryName = reader.GetFieldIndex( Fields.ClientConfigurations.RegistryName );
            var isVisibleControlPanel = reader.GetFieldIndex( Fields.ClientConfigurations.IsVisibleControlPanel );
            var commandLineArguments = reader.GetFieldIndex( Fields.ClientConfigurations.CommandLineArguments );
            var mainWindowTitle = reader.GetFieldIndex( Fields.ClientConfigurations.MainWindowTitle );
            var skinName = reader.GetFieldIndex( Fields.ClientConfigurations.SkinName );
            var loginWindowTitle = reader.GetFieldIndex( Fields.ClientConfigurations.LoginWindowTitle );
            var systemType = reader.GetFieldIndex( Fields.ClientConfigurations.SystemType );
            var referencesUseType = reader.GetFieldIndex( Fields.ClientConfigurations.ReferencesUseType );
            var usersUseType = reader.GetFieldIndex( Fields.ClientConfigurations.UsersUseType );
            var type = reader.GetFieldIndex( Fields.ClientConfigurations.Type );
            var configuratorGuid = reader.GetFieldIndex( Fields.ClientConfigurations.ConfiguratorGuid );


            // The reader is read to its end here, so callers must not call Read on it again.
            while( reader.Read() )
            {
                var id = reader.GetInt32( pk );
                var configuration = new ClientConfiguration
                {
                    Guid = reader.GetGuid( guid ),
                    Name = reader.GetString( name ),
                    Comment = reader.GetString( comment ),
                    RegistryName = reader.GetString( registryName ),
                    CommandLineArguments = reader.GetString( commandLineArguments ),
                    MainWindowTitle = reader.GetString( mainWindowTitle ),
                    SkinName = reader.GetString( skinName ),
                    LoginWindowTitle = reader.GetString( loginWindowTitle ),
                    SystemType = (SystemObjectType)reader.GetInt32( systemType ),
                    ReferencesUseType = (ItemListUseType)reader.GetInt32( referencesUseType ),
                    UsersUseType = (ItemListUseType)reader.GetInt32( usersUseType ),
                    Type = (ConfigurationType)reader.GetInt32( type )
                };

                // A negative index is treated as the column not being present in the result.
                // IsVisibleControlPanel and ConfiguratorGuid are optional columns, and Save checks
                // whether they exist before writing them.
                if( isVisibleControlPanel >= 0 )
                    configuration.IsVisibleControlPanel = reader.GetBoolean( isVisibleControlPanel );

                if( configuratorGuid >= 0 )
                    configuration.ConfiguratorGuid = reader.GetGuid( configuratorGuid );

                var menuStructure = reader.GetFieldIndex( Fields.ClientConfigurations.MenuStructure );
                var mainWindowIcon = reader.GetFieldIndex( Fields.ClientConfigurations.MainWindowIcon );
                var loginWindowImage = reader.GetFieldIndex( Fields.ClientConfigurations.LoginWindowImage );

                // A database null leaves the property at its default instead of throwing from
                // GetString or the byte[] cast.
                if( !reader.IsDBNull( menuStructure ) )
                    configuration.MenuStructure = reader.GetString( menuStructure );

                if( !reader.IsDBNull( mainWindowIcon ) )
                    configuration.MainWindowIcon = (byte[])reader.GetValue( mainWindowIcon );

                if( !reader.IsDBNull( loginWindowImage ) )
                    configuration.LoginWindowImage = (byte[])reader.GetValue( loginWindowImage );

                // The child lists are always created empty here, so the follow-up queries in
                // GetConfigurations can add to them without null checks.
                configuration.References = new List<Guid>();
                configuration.Users = new List<Guid>();
                configuration.Licenses = new List<LicenseId>();
                configuration.LicensesUsers = new List<LicenseUsers>();

                result.Add( id, configuration );
            }
        }

        /// <summary>
        /// Returns the configuration stored with an empty Guid, or null if there is none. The out
        /// ID is discarded.
        /// </summary>
        public ClientConfiguration GetDefaultConfiguration()
        {
            int id;
            return GetConfiguration( Guid.Empty, out id );
        }

        public ClientConfiguration GetConfiguration( Guid guid, out int id )
        {
            // Access terms are off and allTypes is on, so the record is found regardless of the
            // user's rights or its type. With no match, FirstOrDefault yields the default pair, so
            // id becomes 0 and the result is null.
            var kvp = GetConfigurations( new[] { guid }, type: ConfigurationType.ClientConfiguration, useAccessTerms: false, allTypes:true ).FirstOrDefault();
            id = kvp.Key;
            return kvp.Value;
        }

        public string GetConfigurationName(int cnfgId)
        {
            // Reads the Name of the row with this primary key as a single scalar string.
            return
                SelectQueryBuilder.Create<SystemTables>(SystemTables.ClientConfigurations, Database)
                    .AddField<Fields.ClientConfigurations>(Fields.ClientConfigurations.Name)
                    .WithTerm(Fields.ClientConfigurations.PK, OperationType.Equal, cnfgId)
                    .ExecuteScalar<string>();
        }
        /// <summary>
        /// Looks up the primary key for a Guid. Unlike the other reads, it does not open a
        /// DatabaseSession.
        /// </summary>
        public int GetConfigurationId(Guid cnfgGuid)
        {
            var q = SelectQueryBuilder.Create<SystemTables>(SystemTables.ClientConfigurations, Database)
                    .AddField<Fields.ClientConfigurations>(Fields.ClientConfigurations.PK);
            q.Where.AddTerm<Fields.ClientConfigurations>(Fields.ClientConfigurations.Guid, OperationType.Equal, q.Escape(cnfgGuid));

            return q.ExecuteInt();
        }

        /// <summary>
        /// Returns true when a row with this Guid exists and passes AddAccessTerms for the current
        /// session. Reading the first row is enough; no fields are needed.
        /// </summary>
        public bool IsConfigurationAccessible( Guid guid )
        {
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurations, "c", Database );

            builder.Where.AddTerm<Fields.ClientConfigurations>( Fields.ClientConfigurations.Guid, OperationType.Equal, builder.Escape( guid ) );

            AddAccessTerms( builder );

            using( new DatabaseSession( Database ) )
            {
                using( var reader = builder.ExecuteReader() )
                {
                    if( reader.Read() )
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries the user's default configuration Guids in the order UsersGateway returns them, and
        /// loads the first one that is accessible. If none is accessible, id is set to -1 and null
        /// is returned.
        /// </summary>
        public ClientConfiguration GetCurrentUserDefaultConfiguration( out int id )
        {
            var gateway = new UsersGateway( Database, Session );

            var guids = gateway.GetDefaultConfigurations( Session.UserId );

            foreach( var guid in guids )
            {
                if( IsConfigurationAccessible( guid ) )
                    return GetConfiguration( guid, out id );
            }

            id = -1;

            return null;
        }

        /// <summary>
        /// Adds visibility terms to a query whose main table has alias "c". Administrators get no
        /// terms unless AccessGateway.AccessRightsChecksAdmins is set.
        /// </summary>
        private void AddAccessTerms( SelectQueryBuilder query )
        {
            if( Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins )
                return;

            // This builder is never executed by itself. It becomes a subquery listing
            // configuration IDs assigned to any of the session's user group IDs.
            var builder = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationUsers, Database );

            builder.AddField<Fields.ClientConfigurationUsers>( Fields.ClientConfigurationUsers.ConfigurationID );

            builder.Where.AddOneOfTerm( Fields.ClientConfigurationUsers.UserID, Session.Access.UserGroupIDs );

            // The terms are nested in inverted blocks. One branch pairs UsersUseType = 0 with a
            // negated membership of the PK in the assigned-ID subquery. The other pairs
            // UsersUseType = 1 with an Or-joined membership. How the branches combine is set by
            // the blocks AddBlockInversed creates.
            var whereBlock = query.Where.AddBlockInversed();
            var block = whereBlock.AddBlockInversed();
            block.AddTerm( "c", Fields.ClientConfigurations.UsersUseType, "=", 0 );
            block = block.AddBlock();
            block.AddOneOfTerm( "c", Fields.ClientConfigurations.PK, builder ).Not = true;

            // Если есть хотя бы один доступный разрешенный логин, то запрещенные логины исключаются из списка конфигураций.
            var credentialQuery = CredentialAccessConfigurationsQueryBuilders.GetUserCredentialConfigurationsQuery(Database, Session.UserId);
            // When no credential query is returned, the credential-based terms are simply left out
            // of both branches.
            if (credentialQuery != null)
            {
                block.AddOneOfTerm("c", Fields.ClientConfigurations.PK, credentialQuery).Not = true;
            }
            
            block = whereBlock.AddBlockInversed();
            block.AddTerm( "c", Fields.ClientConfigurations.UsersUseType, "=", 1 );
            block = block.AddBlock( LogicalOperatorType.Or );
            block.AddOneOfTerm( "c", Fields.ClientConfigurations.PK, builder );
            
            // Если есть хотя бы один доступный разрешенный логин, то в список конфигураций включаются конфигурации доступа по логину.
            if (credentialQuery != null)
            {
                block.AddOneOfTerm("c", Fields.ClientConfigurations.PK, credentialQuery);
            }
        }
        
        /// <summary>
        /// Creates or updates the configuration found by its Guid. Commit is called only after the
        /// main row and, unless configurationOnly is set, its child rows have been written.
        /// callFromSetup keeps UsersUseType out of the written fields.
        /// </summary>
        public void Save( ClientConfiguration configuration, bool configurationOnly = false, bool callFromSetup = false )
        {
            using( var session = new DatabaseSession( Database, "SaveConf", true, IsolationLevel.Unspecified ) )
            {
                var id = GetRecordId<SystemTables, Fields.ClientConfigurations, Fields.ClientConfigurations>( SystemTables.ClientConfigurations,
                                                                Fields.ClientConfigurations.PK, Fields.ClientConfigurations.Guid, configuration.Guid );
                // An ID of zero or less is taken to mean that no row has this Guid. The access
                // check runs before any write and throws the create or change fault to match.
                var isNew = id <= 0;
                CheckAccess( isNew ? FaultType.CreateConfigurationDeniedError : FaultType.ChangeConfigurationDeniedError );

                FieldValuesQueryBuilder builder;

                if( isNew )
                {
                    var insert = InsertQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurations, Database );
                    // ReturnIdentity makes ExecuteInt return the new primary key, which
                    // UpdateConfigurationData needs for the child rows.
                    insert.ReturnIdentity = true;

                    // The Guid is written only on insert. Updates locate the row by the PK found
                    // from that Guid, so the Guid never changes.
                    insert.SetFieldValue( Fields.ClientConfigurations.Guid, insert.Escape( configuration.Guid ) );

                    builder = insert;
                }
                else
                {
                    var update = UpdateQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurations, Database );
                    update.Where.AddTerm<Fields.ClientConfigurations>( Fields.ClientConfigurations.PK, OperationType.Equal, id );

                    builder = update;
                }

                // Optional columns are written only if the table has them, matching the
                // negative-index checks in ReadConfigurations.
                var isVisibleControlPanelVailable =
                    TableColumnsExistCache.Instance.CheckColumnExists<SystemTables, Fields.ClientConfigurations>( Database, SystemTables.ClientConfigurations,
                        Fields.ClientConfigurations.IsVisibleControlPanel, true );
                var configuratorGuidVailable =
                    TableColumnsExistCache.Instance.CheckColumnExists<SystemTables, Fields.ClientConfigurations>( Database, SystemTables.ClientConfigurations,
                        Fields.ClientConfigurations.ConfiguratorGuid, true );


                // The empty-Guid default configuration is always stored with an empty name,
                // whatever Name holds.
                var currentClientConfiguration = configuration.Guid != Guid.Empty ? configuration.Name : "";

                builder.SetFieldValue( Fields.ClientConfigurations.Name, builder.Escape( currentClientConfiguration ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.Comment, builder.Escape( configuration.Comment ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.RegistryName, builder.Escape( configuration.RegistryName ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.CommandLineArguments, builder.Escape( configuration.CommandLineArguments ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.MainWindowTitle, builder.Escape( configuration.MainWindowTitle ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.SkinName, builder.Escape( configuration.SkinName ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.LoginWindowTitle, builder.Escape( configuration.LoginWindowTitle ?? "" ) );
                builder.SetFieldValue( Fields.ClientConfigurations.SystemType, (int)configuration.SystemType );
                builder.SetFieldValue( Fields.ClientConfigurations.ReferencesUseType, (int)configuration.ReferencesUseType );
                builder.SetFieldValue( Fields.ClientConfigurations.Type, (int)configuration.Type );
                builder.SetFieldValue( Fields.ClientConfigurations.MenuStructure, builder.Escape( configuration.MenuStructure ?? "" ) );

                // With callFromSetup, an update leaves UsersUseType unchanged, and an insert gets
                // no value for it from this code.
                if( !callFromSetup )
                    builder.SetFieldValue( Fields.ClientConfigurations.UsersUseType, (int)configuration.UsersUseType );

                if( isVisibleControlPanelVailable )
                    builder.SetFieldValue( Fields.ClientConfigurations.IsVisibleControlPanel, builder.Escape( configuration.IsVisibleControlPanel ) );

                if( configuratorGuidVailable )
                    builder.SetFieldValue( Fields.ClientConfigurations.ConfiguratorGuid, builder.Escape( configuration.ConfiguratorGuid ) );

                SetBinaryFieldValue( builder, Fields.ClientConfigurations.MainWindowIcon, configuration.MainWindowIcon );
                SetBinaryFieldValue( builder, Fields.ClientConfigurations.LoginWindowImage, configuration.LoginWindowImage );

                // For a new row, ExecuteInt both runs the insert and supplies the new ID.
                if( isNew )
                    id = builder.ExecuteInt();
                else
                {
                    builder.ExecuteNonQuery();

                    // Child rows are cleared first so that UpdateConfigurationData, which only
                    // adds missing rows, replaces the lists instead of merging them. With
                    // configurationOnly, existing child rows are left unchanged.
                    if( !configurationOnly )
                    {
                        var deleteReferences = DeleteQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationGroups, Database );
                        deleteReferences.Where.AddTerm<Fields.ClientConfigurationGroups>( Fields.ClientConfigurationGroups.ConfigurationID, "=", id );
                        deleteReferences.ExecuteNonQuery();

                        var deleteUsers = DeleteQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationUsers, Database );
                        deleteUsers.Where.AddTerm<Fields.ClientConfigurationUsers>( Fields.ClientConfigurationUsers.ConfigurationID, "=", id );
                        deleteUsers.ExecuteNonQuery();

                        var deleteLicenses = DeleteQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationLicenses, Database );
                        deleteLicenses.Where.AddTerm<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.ConfigurationID, "=", id );
                        deleteLicenses.ExecuteNonQuery();
                    }
                }

                if( !configurationOnly )
                {
                    // This call opens its own DatabaseSession inside the one opened by Save, and
                    // repeats the access check.
                    UpdateConfigurationData( configuration, id );
                }

                session.Commit();
            }
        }

        /// <summary>
        /// Adds group, user and license-user rows for a configuration. It inserts only rows that
        /// are missing and never deletes any, so calling it alone merges with what is stored. An id
        /// below 1 is resolved from the Guid, and InvalidOperationException is thrown if no row has
        /// that Guid.
        /// </summary>
        public void UpdateConfigurationData( ClientConfiguration configuration, int id )
        {
            CheckAccess( FaultType.ChangeConfigurationDeniedError );

            using( var session = new DatabaseSession( Database, "SaveConfData", true, IsolationLevel.Unspecified ) )
            {
                if( id < 1 )
                {
                    id = GetRecordId<SystemTables, Fields.ClientConfigurations, Fields.ClientConfigurations>( SystemTables.ClientConfigurations,
                                                                    Fields.ClientConfigurations.PK, Fields.ClientConfigurations.Guid, configuration.Guid );
                    if( id < 1 )
                        throw new InvalidOperationException();
                }

                if( configuration.References != null && configuration.References.Count > 0 )
                {
                    // An INSERT…SELECT over ParameterGroups, so Guids in References that match no
                    // group insert nothing, without raising an error.
                    var insertReferences = InsertSelectQueryBuilder.Create( Table<SystemTables>( SystemTables.ClientConfigurationGroups ),
                            Table<SystemTables>( SystemTables.ParameterGroups, "pg" ), Database );

                    insertReferences.SetFieldValue( Fields.ClientConfigurationGroups.ConfigurationID, insertReferences.Escape( id ) );
                    insertReferences.SetFieldValue( Fields.ClientConfigurationGroups.GroupID, Field<Fields.ParameterGroups>( "pg", Fields.ParameterGroups.PK ) );

                    insertReferences.Where.AddOneOfTerm( "pg", Fields.ParameterGroups.Guid, configuration.References );

                    var queryCheckNotExists = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationGroups, Database );

                    queryCheckNotExists.AddField<Fields.ClientConfigurationGroups>( Fields.ClientConfigurationGroups.GroupID );

                    queryCheckNotExists.Where.AddTerm<Fields.ClientConfigurationGroups>( Fields.ClientConfigurationGroups.ConfigurationID, "=", id );

                    // The negated subquery skips groups already linked to this configuration, so
                    // repeated calls do not duplicate links.
                    insertReferences.Where.AddOneOfTerm( Field<Fields.ParameterGroups>( "pg", Fields.ParameterGroups.PK ), queryCheckNotExists ).Not = true;

                    insertReferences.ExecuteNonQuery();
                }

                if( configuration.Users != null && configuration.Users.Count > 0 )
                {
                    var parameterGroupsGateway = new ParameterGroupsGateway( this );
                    var usersGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.Users, true );

                    var clientConfigurationUserstableName = Table<SystemTables>( SystemTables.ClientConfigurationUsers );
                    var usersTableName = Table( usersGroup, true );

                    var insertUsers = InsertSelectQueryBuilder.Create( clientConfigurationUserstableName, usersTableName, Database );

                    insertUsers.SetFieldValue<Fields.ClientConfigurationUsers>( Fields.ClientConfigurationUsers.ConfigurationID, insertUsers.Escape( id ) );
                    insertUsers.SetFieldValue<Fields.ClientConfigurationUsers>( Fields.ClientConfigurationUsers.UserID, Field<SystemFields>( usersGroup, SystemFields.ID ) );

                    insertUsers.Where.AddOneOfTerm( Field<SystemFields>( usersGroup, SystemFields.Guid ), configuration.Users );
                    // Only users whose IsIPAddress field equals 1 are linked, the same term
                    // GetConfigurations reads with.
                    insertUsers.Where.AddTerm( usersGroup, SystemFields.IsIPAddress, "=", 1 );

                    var queryCheckNotExists = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationUsers, Database );

                    queryCheckNotExists.AddField<Fields.ClientConfigurationUsers>( Fields.ClientConfigurationUsers.UserID );

                    queryCheckNotExists.Where.AddTerm<Fields.ClientConfigurationUsers>( Fields.ClientConfigurationUsers.ConfigurationID, "=", id );

                    // User IDs already linked to this configuration are excluded, the same as for
                    // groups above.
                    insertUsers.Where.AddOneOfTerm( Field<SystemFields>( usersGroup, SystemFields.ID ), queryCheckNotExists ).Not = true;

                    insertUsers.ExecuteNonQuery();
                }

                // Licenses alone are never written here. When LicensesUsers is empty this block is
                // skipped, and Import converts Licenses into LicensesUsers beforehand.
                if( configuration.LicensesUsers != null && configuration.LicensesUsers.Count > 0 )
                {
                    // Users is rewritten to IDs valid in this database before inserting. Otherwise
                    // IDs carried over from an export could point at the wrong users.
                    UpdateLicenseConfigurationUsers( configuration );

                    foreach( var licenseUsers in configuration.LicensesUsers )
                    {
                        foreach( var userId in licenseUsers.Users)
                        {
                            // One insert per (configuration, license, user) triple.
                            // CheckNotExistsSelect skips the insert when that exact triple is
                            // already stored.
                            var insertLicense = InsertQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationLicenses, Database );

                            insertLicense.SetFieldValue<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.ConfigurationID, insertLicense.Escape( id ) );

                            insertLicense.SetFieldValue<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.LicenseID, (int)licenseUsers.License );

                            insertLicense.SetFieldValue<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.UserID, userId );

                            insertLicense.CheckNotExistsSelect = SelectQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurationLicenses, Database );
                            insertLicense.CheckNotExistsSelect.AddField<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.ConfigurationID );

                            insertLicense.CheckNotExistsSelect.Where.AddTerm<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.ConfigurationID, "=", id );

                            insertLicense.CheckNotExistsSelect.Where.AddTerm<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.LicenseID, "=", (int)licenseUsers.License );

                            insertLicense.CheckNotExistsSelect.Where.AddTerm<Fields.ClientConfigurationLicenses>( Fields.ClientConfigurationLicenses.UserID, "=", userId );

                            insertLicense.ExecuteNonQuery();
                        }
                    }
                }

                session.Commit();
            }
        }

        /// <summary>
        /// Deletes the main row with this Guid after the access check. It returns true when at
        /// least one row was removed, and false for an unknown Guid.
        /// </summary>
        public bool Delete( Guid configurationGuid )
        {
            CheckAccess( FaultType.DeleteConfigurationDeniedError );

            var deleteQuery = DeleteQueryBuilder.Create<SystemTables>( SystemTables.ClientConfigurations, Database );
            deleteQuery.Where.AddTerm<Fields.ClientConfigurations>( Fields.ClientConfigurations.Guid, "=", deleteQuery.Escape( configurationGuid ) );

            using( new DatabaseSession( Database ) )
                return deleteQuery.ExecuteNonQuery() > 0;
        }

        public Stream Export( List<Guid> guids )
        {
            // Access terms are applied and all types are included, so the export holds only
            // configurations the user may see. It returns null when nothing matched, including
            // when guids filter everything out.
            var configurations = GetConfigurations( guids, type: ConfigurationType.ClientConfiguration, useAccessTerms: true, allTypes: true );

            if( configurations.Count == 0 )
                return null;

            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from writing its
            // default xmlns attributes on each element.
            namespaces.Add( string.Empty, string.Empty );

            // The stream is returned with its position at the end of the written data, so a caller
            // must seek to the start before reading it. XmlWriterSettings leaves CloseOutput
            // false, so disposing the writer does not close the stream.
            var stream = new MemoryStream();
            var xmlWriterSettings = new XmlWriterSettings { Indent = true, Encoding = System.Text.Encoding.UTF8 };
            using( var xmlWriter = XmlWriter.Create( stream, xmlWriterSettings ) )
            {
                xmlWriter.WriteStartDocument();

                xmlWriter.WriteStartElement( "ClientConfigurations" );

                foreach( var configuration in configurations.Values )
                {
                    // Import reads with the same Serializers entry, so an exported file can be
                    // read back with matching elements.
                    Serializers[14].Serialize( xmlWriter, configuration, namespaces );
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndDocument();
            }

            return stream;
        }

        /// <summary>
        /// Reads a ClientConfigurations root and saves each child element as soon as it is
        /// deserialized, returning the objects in file order. A self-closing root yields an empty
        /// list.
        /// </summary>
        public List<ClientConfiguration> Import( Stream stream, bool configurationsOnly = false, bool callFromSetup = false )
        {
            var settings = new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                IgnoreComments = true
            };

            using( var reader = XmlReader.Create( stream, settings ) )
            {
                reader.MoveToContent();

                if( reader.NodeType == XmlNodeType.XmlDeclaration )
                    reader.Read();

                var groups = new List<ClientConfiguration>();

                // IsEmptyElement has to be read before ReadStartElement, because after that call
                // the reader is no longer on the root element.
                var isEmptyElement = reader.IsEmptyElement;
                reader.ReadStartElement( "ClientConfigurations" );

                if( isEmptyElement )
                    return groups;

                // Deserialize advances past each element, so the loop ends when the reader reaches
                // the root's end tag.
                while( reader.NodeType == XmlNodeType.Element )
                {
                    var group = ImportClientConfigurationsElements( reader, configurationsOnly, callFromSetup );
                    groups.Add( group );
                }

                reader.ReadEndElement();

                return groups;
            }
        }

        /// <summary>
        /// Converts license data to local user IDs before saving. When only Licenses is present,
        /// this produces the all-users entries that UpdateConfigurationData needs in order to write
        /// anything.
        /// </summary>
        private ClientConfiguration ImportClientConfigurationsElements( XmlReader reader, bool configurationsOnly, bool callFromSetup )
        {
            var configuration = (ClientConfiguration)Serializers[14].Deserialize( reader );
            UpdateLicenseConfigurationUsers( configuration );
            Save( configuration, configurationsOnly, callFromSetup );

            return configuration;
        }

        /// <summary>
        /// Every write path requires the SystemEditConfigurations command. The fault type only
        /// chooses which error is thrown when it is denied.
        /// </summary>
        private void CheckAccess( FaultType raiseFaultType )
        {
            AllowedObjectInfo allowedObjectInfo;
            if( !new AccessGateway( this ).IsCommandAllowed( AccessCommandId.SystemEditConfigurations, 0, 0, out allowedObjectInfo ) )
                throw Fault.Build( raiseFaultType );
        }

        /// <summary>
        /// Normalizes LicensesUsers in one of two ways. If it is an empty list and Licenses is set,
        /// each license gets an entry holding only ALL_USERS_ID; for example, Licenses [A, B]
        /// becomes two entries with Users [0]. Otherwise, when the "Users" table exists, each
        /// entry's Users is replaced by the IDs that actually exist there.
        /// </summary>
        private void UpdateLicenseConfigurationUsers( ClientConfiguration configuration )
        {
            var usersTableName = "Users";

            // A null LicensesUsers makes this comparison false, and the later IsNullOrEmpty check
            // then skips it as well.
            if( configuration.LicensesUsers?.Count == 0 && configuration.Licenses != null )
            {
                var usersList = new List<int> { ALL_USERS_ID };
                var l = new List<LicenseUsers>();
                foreach( var licenseId in configuration.Licenses )
                {
                    // ToList gives each entry its own copy of the list, so adding a user to one
                    // license does not change another.
                    l.Add( new LicenseUsers( licenseId, usersList.ToList(), new List<Guid>() ) );
                }

                configuration.LicensesUsers = l;
                return;
            }

            // If the "Users" table does not exist, the existing IDs are kept as they are.
            if( !configuration.LicensesUsers.IsNullOrEmpty() && TableExistCache.Instance.CheckTableExists( Database, usersTableName ) )
            {
                foreach( var licensesUser in configuration.LicensesUsers )
                {
                    var isForAll = licensesUser.Users.Contains( ALL_USERS_ID );

                    var queryIds = SelectQueryBuilder.Create( Table( usersTableName ), Database ).AddField( SystemFields.ID );
                    // Guids from an export take priority because they identify users across
                    // databases. Without Guids, the current IDs are re-queried, which drops any ID
                    // that has no user row.
                    if( licensesUser.UserGuidsForSerialization.Any() )
                    {
                        queryIds.Where.AddOneOfTerm( SystemFields.Guid, licensesUser.UserGuidsForSerialization );
                    }
                    else
                    {
                        queryIds.Where.AddOneOfTerm( SystemFields.ID, licensesUser.Users );
                    }
                    var ids = queryIds.Get<List<int>>();
                    // For example, Users [0, 7] with no Guids and only user 7 present becomes [7].
                    // The marker is then re-added, giving [7, 0].
                    licensesUser.Users = ids;

                    if( isForAll )
                        licensesUser.Users.Add( ALL_USERS_ID );
                }
            }
        }
    }
}

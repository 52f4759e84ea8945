/*
 * SQL Server side of the database gateway. It builds SqlClient connections and commands, maps
 * search operations to T-SQL and XQuery operators, wraps encrypted columns in
 * EncryptByKey/DecryptByKey expressions and sorts exceptions into error types. The constructor
 * wires the schema, feature set, system functions, query executor, naming, name pickup and values
 * manager in an order where later parts depend on earlier ones. OpenConnection refreshes database
 * variables and swaps the naming object once a live connection is open. CreateCommand inlines
 * table parameters into the query text through the values manager. Hint flags and the index switch
 * are static, so ReloadAppConfiguration changes them for every instance in the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using ParameterInfo = SelroLia.DOCs.Data.ParameterInfo;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.SqlServer;

namespace SelroLia.DOCs.Database
{
    [DebuggerDisplay("SqlDatabaseGateway: Server={ServerName}; DatabaseName={DatabaseName}")]
    public class SqlDatabaseGateway : DatabaseGateway
    {
        /// <summary>
        /// Name of the SQL Server system database, kept as a constant for callers.
        /// </summary>
        public const string SystemDatabaseName = "master";

        /// <summary>
        /// Разрешить ли отключение неэффективных индексов
        /// </summary>
        public static bool AllowDisableInefficientIndexes { get; private set; } = false;

        /// <summary>
        /// Bracketed schema that every new gateway starts with, including clones. It is compared
        /// with the naming schema case-insensitively, so "[DBO]" counts as equal.
        /// </summary>
        public const string DefaultSchema = "[dbo]";

        /// <summary>
        /// connectionTimeout is handed to the base class and later becomes the builder's
        /// ConnectTimeout in seconds.
        /// </summary>
        public SqlDatabaseGateway( string server, string database, string user, string password, int port = 1433, int connectionTimeout = 600 )
            : base( server, database, user, password, port, connectionTimeout )
        {
            Schema = DefaultSchema;
            Features = new SqlServerFeatures( this );
            // Built from Features, so Features must be created first.
            SystemFunctions = new SqlSystemFunctions( Features );
            QueryExecutor = new SqlServerQueryExecutor( this );

            this.Naming = SqlServerNaming.Instance;
            this.NamePickup = new SqlServerNamePickup(this);
            this.ValuesManager = new SqlServerValuesManager( this );

            // Naming was just set to the shared singleton, so this replaces it with a
            // schema-specific instance only when Schema differs from the singleton's schema. The
            // version falls back to the singleton's PlatformVersion.
            if( Naming == null || !String.Equals( Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase ) )
            {
                Naming = CreateDatabaseNaming( Schema, Naming?.PlatformVersion ?? SqlServerNaming.Instance.PlatformVersion );
            }
        }

        public override DatabaseServerType DatabaseServer
        {
            get { return DatabaseServerType.SqlServer; }
        }

        /// <summary>
        /// Builds a fresh SqlConnection string on each call from the gateway's current properties.
        /// </summary>
        protected internal override DbConnection CreateConnection()
        {
            var csb = new System.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                Pooling = UsePooling,
                MinPoolSize = MinPoolSize,
                MaxPoolSize = MaxPoolSize,
                LoadBalanceTimeout = 600,
                AsynchronousProcessing = true,
                ConnectRetryCount = 3,
                ApplicationName = ProductConfiguration.GetApplicationServerServiceName(),
                ConnectTimeout = ConnectionTimeout,
            };

            // With no database name, InitialCatalog is left unset and the login's default database
            // applies.
            if( !String.IsNullOrEmpty( DatabaseName ) )
                csb.InitialCatalog = DatabaseName;

            // An empty user name switches to Windows integrated security. Otherwise SQL login is
            // used, and a null password is sent as an empty one.
            if( String.IsNullOrEmpty( UserName ) )
            {
                csb.IntegratedSecurity = true;
            }
            else
            {
                csb.UserID = UserName;
                csb.Password = Password ?? string.Empty;
            }

            return new System.Data.SqlClient.SqlConnection( csb.ConnectionString );
        }

        /// <summary>
        /// Runs after the base method has opened the connection, so the database variables are
        /// reloaded for the current DatabaseName on each open.
        /// </summary>
        protected override void OpenConnection()
        {
            base.OpenConnection();

            Features.ReloadDatabaseVariables( DatabaseName );

            // The naming object is rebuilt when it does not fit the server version or when Schema
            // was changed after construction. Otherwise the existing instance is kept.
            if( !Naming.CompatibleWith( ServerVersion ) || !String.Equals( Schema, Naming.Schema, StringComparison.OrdinalIgnoreCase ) )
            {
                Naming = CreateDatabaseNaming( Schema, ServerVersion );
            }
        }

        protected internal override DatabaseNaming CreateDatabaseNaming( string schema, Version serverVersion )
        {
            return new SqlServerNaming( schema, serverVersion );
        }

        /// <summary>
        /// The cast means the command must be a SqlCommand, such as one from CreateCommand. Any
        /// other DbCommand throws InvalidCastException.
        /// </summary>
        protected override DbDataAdapter CreateDataAdapter(DbCommand command)
            => new System.Data.SqlClient.SqlDataAdapter((System.Data.SqlClient.SqlCommand)command);

        /// <summary>
        /// The text length is checked against Features.MaxQueryTextLength before table parameters
        /// are inlined. A null query throws ArgumentNullException.
        /// </summary>
        protected internal override DbCommand CreateCommand( string query, DbParameter[] parameters, CommandType commandType )
        {
            if( query == null )
                throw new ArgumentNullException( nameof( query ) );

            if( query.Length > Features.MaxQueryTextLength )
                throw new ArgumentException( "Query length is greater than limit", nameof( query ) );

            var command = new System.Data.SqlClient.SqlCommand( query, (System.Data.SqlClient.SqlConnection)Connection )
            {
                CommandTimeout = CommandTimeout,
                CommandType = commandType
            };

            // A null or empty array leaves the command as constructed, with no parameters.
            if( !parameters.IsNullOrEmpty() )
            {
                // The limit counts every entry, table parameters included, even though those are
                // not added to the command.
                if( parameters.Length > Features.MaxQueryParameters )
                    throw new ArgumentException( "Query parameter count is greater than limit", nameof( parameters ) );

                List<DbParameter> resultParams = new List<DbParameter>( parameters.Length );
                List<DbParameter> queryParams = new List<DbParameter>( parameters.Length );

                // Ordinary parameters go to queryParams and are attached to the command. Each
                // table parameter is instead written into the query text by
                // ObjectParameterToString, together with the earlier matching table parameter or
                // null. Only the first of a matching group is stored in resultParams, so a second
                // matching parameter is handed that first one as prevTableParam.
                for( int i = 0; i < parameters.Length; i++ )
                {
                    DbParameter param = parameters[i];
                    if( !DbParameterHelper.IsTableParameter( param ) )
                    {
                        queryParams.Add( param );
                    }
                    else
                    {
                        var prevTableParam = DbParameterHelper.FindTableParameter( resultParams, param );
                        if( prevTableParam == null )
                            resultParams.Add( param );

                        query = ValuesManager.ObjectParameterToString( query, param, prevTableParam );
                    }
                }

                // The text is reassigned because inlining table parameters may have rewritten it.
                command.CommandText = query;
                command.Parameters.AddRange( queryParams.ToArray() );
            }

            return command;
        }

        /// <summary>
        /// Operator strings for Is and IsNot, resolved once when the type is initialized and used
        /// by the set below.
        /// </summary>
        private static readonly string _isOperation = OperationTypeExtensions.GetOperation( OperationType.Is );
        private static readonly string _isNotOperation = OperationTypeExtensions.GetOperation( OperationType.IsNot );

        /// <summary>
        /// Список регистрозависимых операций
        /// </summary>
        private static readonly HashSet<string> _caseSensitiveOperations = new HashSet<string>
        {
            _isOperation, _isNotOperation
        };

        /// <summary>
        /// NotLike is answered with Like's operator and NotContain with Contains'. Every other
        /// operation returns its own string. type and caseInsensitive play no part here.
        /// </summary>
        public override string GetOperation( OperationType operation, ParameterTypeId type, bool? caseInsensitive = null )
        {
            OperationType op = operation;

            if( operation == OperationType.NotLike )
                op = OperationType.Like;
            else if( operation == OperationType.NotContain )
                op = OperationType.Contains;

            return op.GetOperation();
        }

        /// <summary>
        /// Every operation string except the Is and IsNot ones counts as case-insensitive,
        /// including strings that are not operators.
        /// </summary>
        internal override bool IsCaseInsensitiveOperation( string operation )
        {
            return !_caseSensitiveOperations.Contains( operation );
        }

        /// <summary>
        /// Characters with special meaning in a SQL Server LIKE pattern. SqlSystemFunctions exposes
        /// this set as LikeEscapeChars and wraps each such character in brackets.
        /// </summary>
        public static readonly HashSet<char> SqlServerLikeEscapeSymbols = new HashSet<char>
        {
            '%',
            '_',
            '['
        };

        /// <summary>
        /// Hint strings are built once at type initialization.
        /// </summary>
        public static readonly string HintNoLock = CommonSqlExtensions.BuildHintsString( DatabaseServerType.SqlServer, SqlConsts.Hints.NoLock );
        public static readonly string HintUpdLock = CommonSqlExtensions.BuildHintsString( DatabaseServerType.SqlServer, SqlConsts.Hints.UpdLock );

        /// <summary>
        /// EnabledHintNoLock is reset by ReloadAppConfiguration. EnabledHintUpdLock is only changed
        /// through its setter.
        /// </summary>
        public static bool EnabledHintNoLock { get; set; } = true;
        public static bool EnabledHintUpdLock { get; set; } = true;

        /// <summary>
        /// Returns a dot-prefixed comparison for XML queries, for example LessThan gives ".&lt;".
        /// Operations not listed, and every value of type, fall back to ".=".
        /// </summary>
        public override string GetXmlOperation( OperationType operation, ParameterTypeId type )
        {
            switch( operation )
            {
                case OperationType.Equal:
                    return ".=";
                case OperationType.NotEqual:
                    return ".!=";
                case OperationType.GreaterThan:
                    return ".>";
                case OperationType.GreaterThanOrEqual:
                    return ".>=";
                case OperationType.LessThan:
                    return ".<";
                case OperationType.LessThanOrEqual:
                    return ".<=";
                default:
                    return ".=";
            }
        }

        /// <summary>
        /// Each call returns a new savepoint-capable transaction bound to this gateway.
        /// </summary>
        public override Transaction CreateTransaction()
        {
            return new SqlDatabaseTransaction( this );
        }

        /// <summary>
        /// The clone keeps server, user, port and timeout but takes a new database and password.
        /// Its schema resets to DefaultSchema through the constructor. The database variables are
        /// copied so the clone has them before its first open.
        /// </summary>
        public override DatabaseGateway Clone( string databaseName, string databasePassword )
        {
            var clone = new SqlDatabaseGateway( ServerName, databaseName, UserName, databasePassword, Port, ConnectionTimeout );
            clone.Features.CopyDatabaseVariables( this );
            return clone;
        }

        /// <summary>
        /// A null fieldInfo is handed to the base implementation. Otherwise the result is a
        /// CONVERT(DecryptByKey(...)) select expression, with an alias added when needed.
        /// </summary>
        public override string GetDecryptionSelectFieldName( string fullFieldName, string fieldAlias, ParameterInfo fieldInfo, string authenticator, bool checkAuth = false )
        {
            if( fieldInfo == null )
                return base.GetDecryptionSelectFieldName( fullFieldName, fieldAlias, fieldInfo, authenticator, checkAuth );

            var builder = new StringBuilder();

            string selectFieldAlias = fullFieldName;
            string selectAlias = fieldAlias;
            bool addAlias = !String.IsNullOrEmpty( selectAlias ) && selectFieldAlias != selectAlias;

            // The table prefix is the text up to the first "]." plus "[". For "[T].[F]" idx is 2,
            // so selectFullFieldName becomes "[T]". A name without that separator leaves it empty.
            int idx = selectFieldAlias.IndexOf( "].[" );
            string selectFullFieldName = String.Empty;
            if( idx > 0 )
                selectFullFieldName = selectFieldAlias.Substring( 0, idx + 1 );
            string authTable = !String.IsNullOrEmpty( authenticator ) ? authenticator : String.Empty;

            // With checkAuth, the authenticator's table prefix is replaced by the field's. For
            // field "[T].[F]" and authenticator "[A].[Id]", "[A]" becomes "[T]", giving
            // "[T].[Id]". Replace changes every occurrence.
            if( checkAuth && !String.IsNullOrEmpty( authTable ) )
            {
                idx = authTable.IndexOf( "].[" );
                if( idx > 0 )
                    authTable = authTable.Substring( 0, idx + 1 );

                if( selectFullFieldName != authTable )
                    authenticator = authenticator.Replace( authTable, selectFullFieldName );
            }

            // The alias is added only when it is non-empty and differs from fullFieldName. In that
            // case any trailing " AS ..." found by its last occurrence is cut off so the alias is
            // not doubled.
            if( addAlias )
            {
                var pos = fullFieldName.LastIndexOf( " AS " );
                if( pos > 0 )
                {
                    selectFieldAlias = selectFieldAlias.Substring( 0, pos );
                }
            }

            var dbType = ValuesManager.GetDbType( fieldInfo.ParameterType, fieldInfo.Length );

            // Crypto marker comments surround the function text, and the column reference sits
            // between an end marker and a start marker. The authenticator branch passes 1 and the
            // lowercased NVARCHAR(40) authenticator to DecryptByKey, the same form
            // GetEncryptionFieldValue uses when encrypting.
            if( !ParameterTypeInfo.NeedIntermediateType( fieldInfo.ParameterType ) )
            {
                if( !String.IsNullOrEmpty( authenticator ) )
                {
                    builder.AppendFormat( "{3}CONVERT({0}, DecryptByKey({4}{1}{3}, 1, LOWER(CONVERT(NVARCHAR(40), {2})))){4}",
                        dbType, selectFieldAlias, authenticator, "/* CryptoSQL start */   ", "   /* CryptoSQL end */" );
                }
                else
                {
                    builder.AppendFormat( "{2}CONVERT({0}, DecryptByKey({3}{1}{2}){3})", dbType, selectFieldAlias, "/* CryptoSQL start */   ", "   /* CryptoSQL end */" );
                }
            }

            // Types that need an intermediate type are decrypted into DECIMAL(38,17) first and
            // then converted to the target type. This mirrors the DECIMAL conversion done before
            // encryption.
            if( ParameterTypeInfo.NeedIntermediateType( fieldInfo.ParameterType ) )
            {
                if( !String.IsNullOrEmpty( authenticator ) )
                {
                    builder.AppendFormat( "{3}CONVERT({0}, CONVERT({5}, DecryptByKey({4}{1}{3}, 1, LOWER(CONVERT(NVARCHAR(40), {2}))))){4}",
                        dbType, selectFieldAlias, authenticator, "/* CryptoSQL start */   ", "   /* CryptoSQL end */", "DECIMAL(38,17)" );
                }
                else
                {
                    builder.AppendFormat( "{2}CONVERT({0}, CONVERT({4}, DecryptByKey({3}{1}{2}))){3}", dbType, selectFieldAlias, "/* CryptoSQL start */   ", "   /* CryptoSQL end */", "DECIMAL(38,17)" );
                }
            }

            if( addAlias )
            {
                builder.AppendFormat( " AS {0}", selectAlias );
            }

            return builder.ToString();
        }

        /// <summary>
        /// Falls back to the base implementation when there is no field info, the field is not
        /// encrypted, the value is null, or its text matches NullValueString case-insensitively.
        /// </summary>
        public override string GetEncryptionFieldValue( string fieldName, ParameterInfo fieldInfo, string authenticator, object value )
        {
            if( fieldInfo == null || !fieldInfo.Encrypted || value == null || String.Equals( value.ToString(), ValuesManager.NullValueString, StringComparison.OrdinalIgnoreCase ) )
                return base.GetEncryptionFieldValue( fieldName, fieldInfo, authenticator, value );

            // An authenticator that parses as a Guid is rewritten as a quoted literal in canonical
            // form. Any other text is inserted as a SQL expression unchanged.
            if( Guid.TryParse( authenticator, out var authGuid ) )
                authenticator = $"'{authGuid}'";

            // A certificate without a key name throws InvalidOperationException instead of
            // producing SQL.
            var keyName = DatabaseGatewayCertificates.GetCertificateKeyName( fieldInfo.CertificateGuid, this );
            if( String.IsNullOrEmpty( keyName ) )
                throw new InvalidOperationException(
                    $"Не открыт сертификат для параметра '{fieldInfo.Caption}'. Невозможно шифровать значения данного параметра" );

            // The value goes in through its ToString text, so it must already be a SQL literal or
            // expression. Intermediate types pass through DECIMAL(38,17) before VARBINARY(8000).
            // An authenticator is lowercased as NVARCHAR(40) to match the decrypt side.
            if( !ParameterTypeInfo.NeedIntermediateType( fieldInfo.ParameterType ) )
            {
                if( !String.IsNullOrEmpty( authenticator ) )
                {
                    return
                        $"/* CryptoSQL start */   EncryptByKey(Key_GUID('{keyName}'), CONVERT(VARBINARY(8000), {value}), 1, LOWER(CONVERT(NVARCHAR(40), {authenticator})))   /* CryptoSQL end */";
                }
                else
                {
                    return $"/* CryptoSQL start */   EncryptByKey(Key_GUID('{keyName}'), CONVERT(VARBINARY(8000), {value}))   /* CryptoSQL end */";
                }
            }
            else
            {
                if( !String.IsNullOrEmpty( authenticator ) )
                {
                    return
                        $"/* CryptoSQL start */   EncryptByKey(Key_GUID('{keyName}'), CONVERT(VARBINARY(8000), CONVERT(DECIMAL(38,17), {value})), 1, LOWER(CONVERT(NVARCHAR(40), {authenticator})))   /* CryptoSQL end */";
                }
                else
                {
                    return
                        $"/* CryptoSQL start */   EncryptByKey(Key_GUID('{keyName}'), CONVERT(VARBINARY(8000), CONVERT(DECIMAL(38,17), {value})))   /* CryptoSQL end */";
                }
            }
        }

        /// <summary>
        /// This clears every SqlClient pool in the process, not only this gateway's.
        /// </summary>
        public override void ClearAllPools()
        {
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }

        public override object Execute( ExecuteType type, Query query )
        {
            return query.ExecuteSql( type, false );
        }

        #region ErrorHandling

        /// <summary>
        /// SqlException numbers that GetErrorType reports as a deadlock.
        /// </summary>
        private static readonly int[] _deadlockNumbers = new[] { 1205, 1222, 3960 };

        /// <summary>
        /// Walks the InnerException chain, so a wrapped SqlException is still found. The first one
        /// whose Number is in the list gives Deadlock. A null exception, or a chain without a
        /// match, gives Missing.
        /// </summary>
        public static DatabaseErrorType GetErrorType( Exception exception )
        {
            while( exception != null )
            {
                var sqlException = exception as System.Data.SqlClient.SqlException;
                if( sqlException != null && _deadlockNumbers.Contains( sqlException.Number ) )
                    return DatabaseErrorType.Deadlock;

                exception = exception.InnerException;
            }

            return DatabaseErrorType.Missing;
        }

        #endregion

        #region Config

        /// <summary>
        /// Settings missing from the configuration fall back to EnabledHintNoLock true and
        /// AllowDisableInefficientIndexes false.
        /// </summary>
        public static void ReloadAppConfiguration( Assembly assembly = null )
        {
            var appConfig = new ConfigurationManagerHelper( assembly );
            EnabledHintNoLock = appConfig.GetBoolSetting( "EnabledHintNoLock", defaultValue: true );

            AllowDisableInefficientIndexes = appConfig.GetBoolSetting( "AllowDisableInefficientIndexes", defaultValue: false );
        }

        #endregion
    }
}

/*
 * Builds SQL access-rights filters for a select query from cached rights rows, so that only
 * records the current user, or any of the user's groups, may use for a command are returned.
 * AddCachedAccessTerms is the entry point: it gathers the user ids, prepares the reference-access
 * subquery, then AddAccessJoins calls every function in AddAccessRightsJoinFunctions in order.
 * Each function registers a named CTE on the main query, or finds one already there by name, and
 * attaches a left outer join to it; it returns a table name, a ready SQL expression, or null when
 * it adds nothing. AttachAccessJoins then folds the collected values into "0 < product" and "0 <
 * sum" terms inside an AND block. Per-server field expressions are kept in static concurrent
 * dictionaries shared by all calls and threads.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.DatabaseObjects.Cache;

using Database = SelroLia.DOCs.Database;
using AccessRightsCache = SelroLia.DOCs.DatabaseObjects.Fields.AccessRightsCache;
using xAccessRights = SelroLia.DOCs.DatabaseObjects.Fields.xAccessRights;
using MsSqlExtensions = SelroLia.DOCs.Database.MsSqlExtensions;
using OracleExtensions = SelroLia.DOCs.Database.OracleExtensions;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    static class CachedAccessTermsBuilder
	{
		#region Common fields

		/// <summary>
		/// Same text as the source alias written literally into the SQL Server PIVOT clause in
		/// BuildSqlServerObjectsAccessQuery.
		/// </summary>
		internal const string tableSourceTable = "SourceTable";

		/// <summary>
		/// Per-server cache of the select expression that exposes pivot direction 0 as D0, with -1
		/// when the pivot cell is NULL; concurrency level 5 and a capacity equal to the number of
		/// DatabaseServerType members.
		/// </summary>
		internal static ConcurrentDictionary<DatabaseServerType, string> D0Fields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		/// <summary>
		/// Per-server cache of the expression for direction 1 as D1, defaulting to -1.
		/// </summary>
		internal static ConcurrentDictionary<DatabaseServerType, string> D1Fields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		/// <summary>
		/// Per-server cache of the expression for direction 2 as D2, defaulting to -1; the
		/// PostgreSQL entry wraps the crosstab column D2 instead of the pivot column 2.
		/// </summary>
		internal static ConcurrentDictionary<DatabaseServerType, string> D2Fields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );

		/// <summary>
		/// Text of the -1 marker that IsNull writes into a D column when a direction has no cached
		/// row; every later presence test is "&gt; -1".
		/// </summary>
		internal const string FieldValue_1 = "-1";
		/// <summary>
		/// Numeric form of the -1 marker, used in the "D &gt; -1" comparisons of the CASE
		/// expressions and direction conditions.
		/// </summary>
		internal const int Value_1 = -1;

		private static readonly string _equal = OperationType.Equal.GetOperation();

		/// <summary>
		/// Pivot column for access direction 0; also the default "0" that IsNull puts into the sum
		/// term, and the option value that turns direction conditions off.
		/// </summary>
		internal const string Field0 = "0";
		/// <summary>
		/// Pivot column for direction 1; also the default "1" that IsNull puts into the product
		/// term.
		/// </summary>
		internal const string Field1 = "1";
		internal const string Field2 = "2";

		/// <summary>
		/// Output column name of the pivoted direction-0 value in the objects-access CTE.
		/// </summary>
		internal const string FieldD0 = "D0";
		internal const string FieldD1 = "D1";
		internal const string FieldD2 = "D2";

		/// <summary>
		/// Label of the OR block that AddObjectsAccessDirectionConditions adds to the objects join.
		/// </summary>
		internal const string BlockAccessDirection = "Access direction";
		/// <summary>
		/// Access directions 0 and 1, which CreateMainSubQuery keeps on the xAccessRights side of
		/// the links query.
		/// </summary>
		private static int[] _defaultAndChildrenAccessDirections = new[] { 0, 1 };

		/// <summary>
		/// Prefix of the links-access CTE name; BuildObjectsByLinksJoinName appends command, group
		/// id and users hash.
		/// </summary>
		private const string _cteObjectsByLinksAccess = "ObjectsByLinksAccess_";
		/// <summary>
		/// Alias of xAccessRights in the links queries.
		/// </summary>
		private const string _aliasAr = "AR";
		/// <summary>
		/// Alias of AccessRightsCache joined inside CreateMainSubQuery.
		/// </summary>
		private const string _aliasArc = "ARC";
		/// <summary>
		/// Alias given to the union subquery in BuildObjectsByLinksAccessQuery.
		/// </summary>
		private const string _aliasXar = "XAR";

		/// <summary>
		/// CTE name prefixes: each Build*JoinName appends the command number and, except for
		/// stages, the group id and users hash, so equal inputs give equal names and the CTE is
		/// reused.
		/// </summary>
		internal const string cteObjectsOwnerAccess = "ObjectsOwnerAccess_";
		internal const string cteReferenceAccess = "ReferenceAccess_";
		internal const string cteStagesAccess = "StagesAccess_";
		internal const string cteCredentialsAccess = "CredentialsAccess_";

		/// <summary>
		/// Column names produced by the CTEs and referenced by the joins and by AddAccessJoins.
		/// </summary>
		internal const string FieldStageID = "StageID";
		internal const string FieldEnabled = "Enabled";
		internal const string FieldObjectID = "ObjectID";
		internal const string FieldAccessDirection = "AccessDirection";

		/// <summary>
		/// Label of the AND block holding the final product and sum terms.
		/// </summary>
		internal const string BlockAccessRights = "Access rights";
		/// <summary>
		/// Written between the inherited and own CASE expressions returned by AddObjectsAccessJoin;
		/// BuildAccessRightsCheckTerm splits the string on this exact text, so both places must
		/// keep it identical.
		/// </summary>
		internal const string InheritedAndOwnRightsSeparator = "/* INHERITED, OWN */";

		/// <summary>
		/// Per-server caches of aliased select expressions (author as OwnerID, stage as StageID,
		/// credential object id, MIN of Enabled and similar); GetOrAdd keeps the first value built
		/// for a server type and reuses it in later calls.
		/// </summary>
		internal static ConcurrentDictionary<DatabaseServerType, string> ArcOwnerIdFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> ArcStagesFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> AucObjectIdFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> MinAucEnabledFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> AucUserIdFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> AucCredentialIdFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );

		internal const string cteObjectsAccess = "ObjectsAccess_";

		internal const string FieldOwnerID = "OwnerID";

		/// <summary>
		/// Length of the separator, cached for the Substring call that takes the own part after it.
		/// </summary>
		internal static readonly int InheritedAndOwnRightsSeparatorLen = InheritedAndOwnRightsSeparator.Length;

		/// <summary>
		/// Per-server caches of the access-object, access-direction and MIN(Enabled) expressions
		/// used by the objects-access and other cache queries.
		/// </summary>
		internal static ConcurrentDictionary<DatabaseServerType, string> ArcAccessObjectFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> ArcAccessDirectionFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );
		internal static ConcurrentDictionary<DatabaseServerType, string> MinArcEnabledFields = new ConcurrentDictionary<DatabaseServerType, string>( 5, AdvancedEnumsExtensions.EnumHelper<DatabaseServerType>.Count );

		#endregion

		#region Helper

		/// <summary>
		/// Shared signature of all join functions: each adds at most one join to the query that
		/// owns termBlock and returns null, a CTE table name, or an SQL expression for
		/// AddAccessJoins to collect.
		/// </summary>
		internal delegate string AddAccessRightsJoinFn( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, int clientViewId, AccessCommandId command, IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options );

		/// <summary>
		/// Call order of the join functions, and so the order of the values in the product and sum;
		/// AddAccessJoins sizes its result array at 5 to match these entries.
		/// </summary>
		internal static AddAccessRightsJoinFn[] AddAccessRightsJoinFunctions = new AddAccessRightsJoinFn[]
	{
		AddStagesAccessJoin,
		AddObjectsAccessJoin,
		AddObjectsOwnerJoin,
		AddObjectsByLinksJoin,
		AddCredentialsAccessJoin
	};

		#endregion

		#region Objects access

		/// <summary>
		/// Builds the objects-access CTE name; for example command 3, group 12 and users hash 11
		/// give "ObjectsAccess_3_12_11".
		/// </summary>
		private static string BuildObjectsAccessJoinName( AccessCommandId command, int groupId, IList<int> userIds )
		{
			return $"{cteObjectsAccess}{(int)command}_{groupId}_{CalcUsersHashCode( userIds )}";
		}

		/// <summary>
		/// Adds the per-object rights join only when CheckObjects is set. The CTE is created once
		/// per name; if the target query already joins it, null is returned so the same check is
		/// not added twice. Otherwise the row's Id is left-joined to ObjectID, direction conditions
		/// go into the join's ON block, and the inherited/own expression pair is returned instead
		/// of a table name.
		/// </summary>
		private static string AddObjectsAccessJoin( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, int clientViewId, AccessCommandId command,
			IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options )
		{
			if( ( options & AccessRights.AccessRightsOptions.CheckObjects ) != AccessRights.AccessRightsOptions.CheckObjects )
				return null;

			var cteTable = mainQuery.Table( BuildObjectsAccessJoinName( command, parameterGroup.Key.Id, userIds ), true );
			var query = mainQuery.FindRecursiveQuery( cteTable );
			if ( query == null )
			{
				var subQuery = BuildObjectsAccessQuery( databaseGateway, command, parameterGroup, clientViewId, userIds, tableAlias, termBlock );
				query = mainQuery.AddRecursiveQuery( subQuery, cteTable, addFieldsFromSubQuery: true );
			}

			// The join is placed on the query that owns the term block, which may differ from
			// mainQuery.
			var joinQuery = GetQueryToAddJoin( mainQuery, termBlock );
			var objectsJoin = joinQuery.GetJoinByAlias( query.Table );

			if ( objectsJoin != null )
				return null;

			objectsJoin = joinQuery.AddTemporaryTableJoin( query.Table, query.Table, Database.Select.JoinType.LeftOuter );
			objectsJoin.On.AddTerm( mainQuery.Field( query.Table, FieldObjectID ), "=", mainQuery.Field( tableAlias, SystemFields.Id ) );

			AddObjectsAccessDirectionConditions( mainQuery, objectsJoin.On, parameterGroup, tableAlias, query.Table );

			// The return holds the separator, so AddAccessJoins stores it unchanged rather than
			// treating it as a table name.
			return BuildObjectsAccessWhereTermString( databaseGateway, mainQuery, query.Table, tableAlias );
		}

		/// <summary>
		/// Builds two CASE expressions joined by the separator. The inherited one takes D1 if
		/// present, else D0, else NULL. The own one takes D2 when the row's Id equals its Author
		/// and D2 is present, D1 when they differ and D1 is present, else D0, else NULL. Example:
		/// D0=1, D1=-1, D2=0 with Id = Author gives inherited 1 (D0, since D1 is absent) and own 0
		/// (D2).
		/// </summary>
		private static string BuildObjectsAccessWhereTermString( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, string cteTableName, string tableAlias )
		{
			var defaultValue = CaseFieldBuilder.BuildTemplate( mainQuery )
				.When( new Term( mainQuery.Field( cteTableName, FieldD1 ), ">", Value_1 ) ).Then( mainQuery.Field( cteTableName, FieldD1 ) )
				.When( new Term( mainQuery.Field( cteTableName, FieldD0 ), ">", Value_1 ) ).Then( mainQuery.Field( cteTableName, FieldD0 ) )
				.Else( databaseGateway.ValuesManager.NullValueString );

			var inheritedValue = mainQuery.Field( tableAlias, SystemFields.Author );
			var ownValue = mainQuery.Field( tableAlias, SystemFields.Id );

			var ownDefaultValue = CaseFieldBuilder.BuildTemplate( mainQuery )
				.When( new TermBlock( mainQuery, LogicalOperatorType.And, "", "" ) { new Term( ownValue, "=", inheritedValue ), new Term( mainQuery.Field( cteTableName, FieldD2 ), ">", Value_1 ) } ).Then( mainQuery.Field( cteTableName, FieldD2 ) )
				.When( new TermBlock( mainQuery, LogicalOperatorType.And, "", "" ) { new Term( ownValue, "<>", inheritedValue ), new Term( mainQuery.Field( cteTableName, FieldD1 ), ">", Value_1 ) } ).Then( mainQuery.Field( cteTableName, FieldD1 ) )
				.When( new Term( mainQuery.Field( cteTableName, FieldD0 ), ">", Value_1 ) ).Then( mainQuery.Field( cteTableName, FieldD0 ) )
				.Else( databaseGateway.ValuesManager.NullValueString );

			// The parentheses keep each CASE intact when BuildAccessRightsCheckTerm cuts the
			// string at the separator.
			var expr = $"({defaultValue}){InheritedAndOwnRightsSeparator}({ownDefaultValue})";

			return expr;
		}

		/// <summary>
		/// Groups AccessRightsCache rows by access object and direction, taking MIN(Enabled) for
		/// the command, reference 0 or this group, stage 0 and author 0, limited to the given user
		/// ids when there are any. A server-specific pivot then turns the up to three direction
		/// rows per object into one row: ObjectID, D0, D1, D2.
		/// </summary>
		private static SelectQueryBuilder BuildObjectsAccessQuery( Database.DatabaseGateway databaseGateway, AccessCommandId command, ParameterGroup parameterGroup, int clientViewId, IList<int> userIds,
			string tableAlias, TermBlock termBlock )
		{
			var naming = databaseGateway.Naming;

			var serverType = databaseGateway.DatabaseServer;

			var groupId = parameterGroup.Key.Id;

			// Because reference 0 and the group's own id are both accepted, rows for both feed the
			// same MIN per object and direction.
			var innerQuery = SelectQueryBuilder.Create( SystemTables.AccessRightsCache, databaseGateway )
				.AddFullFieldName( ArcAccessObjectFields.GetOrAdd( serverType, () => naming.GetFieldName( "", AccessRightsCache.arc_s_AccessObjectID.EnumToString(), FieldObjectID ) ) )
				.AddFullFieldName( ArcAccessDirectionFields.GetOrAdd( serverType, () => naming.GetFieldName( "", AccessRightsCache.arc_AccessDirection.EnumToString(), FieldAccessDirection ) ) )
				.AddFullFieldName( MinArcEnabledFields.GetOrAdd( serverType, () => naming.GetFieldName( "", databaseGateway.SystemFunctions.Min( naming.GetFieldName( AccessRightsCache.arc_Enabled ) ), FieldEnabled ) ) )
				.WithTerm( AccessRightsCache.arc_CommandID, "=", (int)command )
				.WithOneOfTerm( AccessRightsCache.arc_ReferenceID, new[] { 0, groupId } )
				.WithTerm( AccessRightsCache.arc_s_StageID, "=", 0 )
				.WithTerm( AccessRightsCache.arc_s_AuthorID, "=", 0 )
				.WithOneOfTermIf( ( userIds != null ) && userIds.Any(), AccessRightsCache.arc_UserID, userIds )
				.AddGroup( AccessRightsCache.arc_s_AccessObjectID )
				.AddGroup( AccessRightsCache.arc_AccessDirection );

			// Only PostgreSQL needs ordering: its crosstab reads the source rows in sequence and
			// expects all rows of one ObjectID to be adjacent, with categories in order.
			if( databaseGateway.DatabaseServer == DatabaseServerType.PostgreSql )
			{
				innerQuery.AddOrder( AccessRightsCache.arc_s_AccessObjectID )
					.AddOrder( AccessRightsCache.arc_AccessDirection );
			}

			SelectQueryBuilder query;
			switch( serverType )
			{
				case DatabaseServerType.SqlServer:
					query = BuildSqlServerObjectsAccessQuery( databaseGateway, innerQuery );
					break;

				case DatabaseServerType.PostgreSql:
					query = BuildPostgreSqlObjectsAccessQuery( databaseGateway, innerQuery );
					break;

				case DatabaseServerType.Oracle:
					query = BuildOracleObjectsAccessQuery( databaseGateway, innerQuery );
					break;

				// Servers other than SQL Server, PostgreSQL and Oracle have no pivot form here and
				// are rejected.
				default:
					throw new PlatformNotSupportedException( serverType.EnumToString() );
			}

			return query;
		}

		private static Database.Terms.TermBlockItem[] BuildDesktopTerms( Database.QueryBuilder queryBuilder, Database.DatabaseNaming naming, bool groupSupportsDesktop, int clientViewId, string groupAlias )
		{
			var dbCViewId = naming.GetFieldName( groupAlias, SystemFields.ClientViewId );

			var termClientViewId = new Database.Terms.Term( dbCViewId, OperationType.Equal, 1 );

			if( groupSupportsDesktop && ( clientViewId > 0 ) )
			{
				var dbDesktopId = naming.GetFieldName( groupAlias, SystemFields.DesktopId );

				var termBlock1 = new Database.Terms.TermBlock( queryBuilder, Database.Terms.LogicalOperatorType.And, "", "" )
				{
					new Database.Terms.Term( dbCViewId, OperationType.Equal, 0 ),
					new Database.Terms.Term( dbDesktopId, OperationType.Equal, clientViewId )
				};

				var termBlock2 = new Database.Terms.TermBlock( queryBuilder, Database.Terms.LogicalOperatorType.And, "", "" )
				{
					termClientViewId,
					new Database.Terms.Term( dbDesktopId, OperationType.NotEqual, clientViewId )
				};

				return new Database.Terms.TermBlockItem[] { termBlock1, termBlock2 };
			}

			return new Database.Terms.TermBlockItem[] { termClientViewId };
		}

		/// <summary>
		/// SQL Server form: PIVOT over the inner query takes MIN(Enabled) for directions 0, 1 and
		/// 2; a direction without rows becomes NULL and IsNull turns it into -1.
		/// </summary>
		private static SelectQueryBuilder BuildSqlServerObjectsAccessQuery( Database.DatabaseGateway databaseGateway, SelectQueryBuilder innerQuery )
		{
			var serverType = databaseGateway.DatabaseServer;

			var query = SelectQueryBuilder.Create( innerQuery, "SourceTable PIVOT (MIN([Enabled]) FOR [AccessDirection] IN ([0], [1], [2])) AS PivotTable", databaseGateway, true )
				.AddFullFieldName( databaseGateway.Naming.GetFieldName( "", FieldObjectID ) )
				.AddFullFieldName( D0Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( MsSqlExtensions.AddBracketsForced( Field0 ), FieldValue_1 ), FieldD0 ) ) )
				.AddFullFieldName( D1Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( MsSqlExtensions.AddBracketsForced( Field1 ), FieldValue_1 ), FieldD1 ) ) )
				.AddFullFieldName( D2Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( MsSqlExtensions.AddBracketsForced( Field2 ), FieldValue_1 ), FieldD2 ) ) );

			return query;
		}

		/// <summary>
		/// Oracle form of the same pivot, with the quoted upper-case column names and the short
		/// aliases ST and PT.
		/// </summary>
		private static SelectQueryBuilder BuildOracleObjectsAccessQuery( Database.DatabaseGateway databaseGateway, SelectQueryBuilder innerQuery )
		{
			var serverType = databaseGateway.DatabaseServer;

			var query = SelectQueryBuilder.Create( innerQuery, @"ST PIVOT (MIN(""ENABLED"") FOR ""ACCESSDIRECTION"" IN (0, 1, 2)) PT", databaseGateway, true )
				.AddFullFieldName( databaseGateway.Naming.GetFieldName( "", FieldObjectID ) )
				.AddFullFieldName( D0Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( OracleExtensions.AddBracketsForced( Field0 ), FieldValue_1 ), FieldD0 ) ) )
				.AddFullFieldName( D1Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( OracleExtensions.AddBracketsForced( Field1 ), FieldValue_1 ), FieldD1 ) ) )
				.AddFullFieldName( D2Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( OracleExtensions.AddBracketsForced( Field2 ), FieldValue_1 ), FieldD2 ) ) );

			return query;
		}

		/// <summary>
		/// PostgreSQL form using crosstab(source text, categories text). The inner query's SQL is
		/// embedded as a string literal, the categories '0', '1' and '2' come from a VALUES list,
		/// and the result is typed as ObjectID, D0, D1 and D2 integers. Because crosstab already
		/// names its output D0 to D2, IsNull wraps those names, not 0 to 2.
		/// </summary>
		private static SelectQueryBuilder BuildPostgreSqlObjectsAccessQuery( Database.DatabaseGateway databaseGateway, SelectQueryBuilder innerQuery )
		{
			var serverType = databaseGateway.DatabaseServer;

			var tableFuncBuilder = new StringBuilder( "('" );
			tableFuncBuilder.Append( innerQuery.ToString() );
			tableFuncBuilder.Append( "'::text, 'VALUES (''0''), (''1''), (''2'')'::text) ct (\"ObjectID\" integer, \"D0\" integer, \"D1\" integer, \"D2\" integer)" );

			var query = SelectQueryBuilder.Create( "crosstab", tableFuncBuilder.ToString(), databaseGateway, true, false )
				.AddFullFieldName( databaseGateway.Naming.GetFieldName( "", FieldObjectID ) )
				.AddFullFieldName( D0Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( OracleExtensions.AddBracketsForced( FieldD0 ), FieldValue_1 ), FieldD0 ) ) )
				.AddFullFieldName( D1Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( OracleExtensions.AddBracketsForced( FieldD1 ), FieldValue_1 ), FieldD1 ) ) )
				.AddFullFieldName( D2Fields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.IsNull( OracleExtensions.AddBracketsForced( FieldD2 ), FieldValue_1 ), FieldD2 ) ) );

			return query;
		}

		/// <summary>
		/// Adds direction conditions to the objects join only for Simple or Complex groups whose
		/// cached options hold an arc_AccessDirection value other than "0". With no options, no
		/// such key, or the value "0", the join keeps only its ObjectID match.
		/// </summary>
		private static void AddObjectsAccessDirectionConditions( SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, string tableAlias, string cteTable )
		{
			var groupOptions = ParameterGroupOptionsCache.FindOptions( parameterGroup.Key.Id );

			if( parameterGroup.HierarchyType.OneOf( ParameterGroupHierarchyType.Simple, ParameterGroupHierarchyType.Complex ) &&
				( groupOptions != null ) && groupOptions.TryGetValue( AccessRightsCache.arc_AccessDirection.EnumToString(), out string value ) && value != Field0 )
			{

				// All direction terms sit in one OR block, so a row matches if either branch below
				// holds.
				var blockAccessDirection = termBlock.AddBlock( Database.Terms.LogicalOperatorType.Or, BlockAccessDirection );

				var allTermsValue = mainQuery.Field( tableAlias, SystemFields.Id );
				var inheritedTermValue = mainQuery.Field( tableAlias, SystemFields.Author );

				// Branch built for rows whose Id differs from Author; it carries the D0/D1
				// presence test.
				var inheritedBlock = blockAccessDirection.AddBlockInversed();
				inheritedBlock.AddTerm( allTermsValue, "<>", inheritedTermValue );

				// Branch built for rows whose Id equals Author; it carries the D0/D2 presence
				// test.
				var ownBlock = blockAccessDirection.AddBlockInversed();
				ownBlock.AddTerm( allTermsValue, "=", inheritedTermValue );

				var termD0Value = mainQuery.Field( cteTable, FieldD0 );
				var termD1Value = mainQuery.Field( cteTable, FieldD1 );
				var termD2Value = mainQuery.Field( cteTable, FieldD2 );

				// Requires direction 0 or 1 to have a cached value, that is, above -1.
				var inheritedD0D1Block = inheritedBlock.AddBlock( Database.Terms.LogicalOperatorType.Or, "D0/D1" );
				inheritedD0D1Block.AddTerm( termD0Value, ">", Value_1 );
				inheritedD0D1Block.AddTerm( termD1Value, ">", Value_1 );

				// Requires direction 0 or 2 to have a cached value.
				var inheritedD0D2Block = ownBlock.AddBlock( Database.Terms.LogicalOperatorType.Or, "D0/D2" );
				inheritedD0D2Block.AddTerm( termD0Value, ">", Value_1 );
				inheritedD0D2Block.AddTerm( termD2Value, ">", Value_1 );
			}
		}

		#endregion

		#region Objects by links access

		/// <summary>
		/// Builds the links-access CTE name from command, group id and users hash, in the same
		/// pattern as the objects name.
		/// </summary>
		private static string BuildObjectsByLinksJoinName( AccessCommandId command, int groupId, IList<int> userIds )
		{
			return string.Format( "{0}{1}_{2}_{3}", _cteObjectsByLinksAccess, (int)command, groupId, CalcUsersHashCode( userIds ) );
		}

		/// <summary>
		/// Adds the linked-objects join only when CheckInheritedLinks is set. It joins the CTE's
		/// ObjectID to the row's Author, not its Id, and returns the table name, so AddAccessJoins
		/// reads that table's Enabled column.
		/// </summary>
		private static string AddObjectsByLinksJoin( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, int clientViewId,
			AccessCommandId command, IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options )
		{
			if( ( options & AccessRights.AccessRightsOptions.CheckInheritedLinks ) != AccessRights.AccessRightsOptions.CheckInheritedLinks )
				return null;

			var cteTable = mainQuery.Table( BuildObjectsByLinksJoinName( command, parameterGroup.Key.Id, userIds ), true );
			var query = mainQuery.FindRecursiveQuery( cteTable );
			if ( query == null )
			{
				var subQuery = BuildObjectsByLinksAccessQuery( databaseGateway, command, parameterGroup, userIds, mainQuery.Context );
				query = mainQuery.AddRecursiveQuery( subQuery, cteTable, addFieldsFromSubQuery: true );
			}

			var joinQuery = GetQueryToAddJoin( mainQuery, termBlock );
			var objectsJoin = joinQuery.GetJoinByAlias( query.Table );

			if ( objectsJoin != null )
				return null;

			objectsJoin = joinQuery.AddTemporaryTableJoin( query.Table, query.Table, Database.Select.JoinType.LeftOuter );
			objectsJoin.On.AddTerm( mainQuery.Field( query.Table, FieldObjectID ), "=", mainQuery.Field( tableAlias, SystemFields.Author ) );

			return query.Table;
		}

		/// <summary>
		/// Builds the linked-objects rights query. The inner union takes access-object rows and,
		/// for groups with stages, stage rows too. It is right-outer-joined to xAccessRights rows
		/// of the LinkedObjects type for this group that have a positive xReferenceID and an entry
		/// whose date range covers now. The result is grouped per ObjectID with MIN(Enabled).
		/// </summary>
		private static SelectQueryBuilder BuildObjectsByLinksAccessQuery( Database.DatabaseGateway databaseGateway, AccessCommandId command, ParameterGroup parameterGroup, IList<int> userIds, Database.QueryContext mainQueryContext )
		{
			var naming = databaseGateway.Naming;

			var systemFunctions = databaseGateway.SystemFunctions;

			var groupId = parameterGroup.Key.Id;

			const OperationType optypeEqual = OperationType.Equal;

			var innerQuery = CreateMainSubQuery( databaseGateway, AccessCheckConditionsTypes.AccessObject, command, userIds );
			// Stage rows are joined only for groups that support stages; otherwise the inner query
			// holds access-object rows alone.
			if( parameterGroup.SupportsStages )
			{
				innerQuery.All = true;
				// The stage-based subquery is appended as a union with all: true after the
				// access-object one.
				innerQuery.AddUnion( all: true ).AddSelectQuery( CreateMainSubQuery( databaseGateway, AccessCheckConditionsTypes.Stage, command, userIds ) );
			}

			var query = SelectQueryBuilder.Create( innerQuery, _aliasXar, databaseGateway, false )
				.AddField( _aliasAr, xAccessRights.ObjectID, FieldObjectID )
				.AddValueField( systemFunctions.Min( naming.GetFieldName( _aliasXar, AccessRightsCache.arc_Enabled ) ), FieldEnabled, escapeValue: false )
				.WithTerm( _aliasAr, xAccessRights.AccessTypeID, optypeEqual, (int)AccessTypeID.LinkedObjects )
				.WithTerm( _aliasAr, xAccessRights.ReferenceID, optypeEqual, groupId )
				.WithTerm( _aliasAr, xAccessRights.xReferenceID, OperationType.GreaterThan, 0 )
				.AddGroup( _aliasAr, xAccessRights.ObjectID );

			var joinBlock = query.AddJoin( SystemTables.xAccessRights, _aliasAr, Database.Select.JoinType.RightOuter )
				.On;
			// XAR rows match an AR row through its reference and access object, and count only
			// while their start and end dates enclose the current time.
			joinBlock.AddTerm( _aliasXar, xAccessRights.ReferenceID, optypeEqual, _aliasAr, xAccessRights.xReferenceID );
			joinBlock.AddTerm( _aliasXar, xAccessRights.ObjectID, optypeEqual, _aliasAr, xAccessRights.xAccessObjectID );
			joinBlock.AddTerm( naming.GetFieldName( _aliasXar, xAccessRights.StartDate ), OperationType.LessThanOrEqual, databaseGateway.SystemFunctions.Now() );
			joinBlock.AddTerm( naming.GetFieldName( _aliasXar, xAccessRights.EndDate ), OperationType.GreaterThanOrEqual, databaseGateway.SystemFunctions.Now() );

			// Narrows the object list using hints in the main query's context. An int sequence
			// under FilterWithValues limits AR.ObjectID to those ids. Otherwise a table name under
			// FilterWithTable is right-outer-joined as "tmp" on tmp.value. If the values key
			// exists but is not an int sequence, nothing is added and the table key is not
			// checked.
			if( mainQueryContext != null )
			{
				if( mainQueryContext.TryGetValue( TermKeysInContext.FilterWithValues.ToString(), out var keyValue ) )
				{
					if( keyValue is IEnumerable<int> ids )
						query.WithOneOfTerm( naming.GetFieldName( _aliasAr, FieldObjectID ), ids );
				}
				else if( mainQueryContext.TryGetValue( TermKeysInContext.FilterWithTable.ToString(), out var keyTable ) )
				{
					query.AddJoin( naming.GetTableName( keyTable as string, "tmp", true ), Database.Select.JoinType.RightOuter )
						.On.AddTermEquals( "tmp", "value", _aliasAr, FieldObjectID );
				}
			}

			return query;
		}

		/// <summary>
		/// Builds one branch of the links union: xAccessRights AR right-outer-joined to
		/// AccessRightsCache ARC with a no-lock hint, returning AR.ReferenceID, AR.ObjectID and
		/// ARC.Enabled. The conditions type decides how ARC rows match. Both kinds require the
		/// command, LinkedObjects rights, directions 0 or 1, and dates enclosing now.
		/// </summary>
		private static SelectQueryBuilder CreateMainSubQuery( Database.DatabaseGateway database, AccessCheckConditionsTypes conditionsType, AccessCommandId command, IList<int> userIds )
		{
			var naming = database.Naming;

			var filter = SelectQueryBuilder.Create( SystemTables.xAccessRights, _aliasAr, database )
				.AddField( _aliasAr, xAccessRights.ReferenceID )
				.AddField( _aliasAr, xAccessRights.ObjectID )
				.AddField( _aliasArc, AccessRightsCache.arc_Enabled )
				.WithTerm( naming.GetFieldName( "xar", xAccessRights.StartDate ), OperationType.LessThanOrEqual, database.SystemFunctions.Now() )
				.WithTerm( naming.GetFieldName( "xar", xAccessRights.EndDate ), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now() );

			var jn = filter.AddJoin( SystemTables.AccessRightsCache, _aliasArc, Database.Select.JoinType.RightOuter, false ).JoinWithNoLock().On;

			// AccessObject matches cache rows by AR's x-reference and x-access-object; Stage
			// matches them by a positive AR stage id equal to the cache stage.
			if( conditionsType == AccessCheckConditionsTypes.AccessObject )
			{
				jn.AddTerm( _aliasArc, AccessRightsCache.arc_ReferenceID, OperationType.Equal, _aliasAr, xAccessRights.xReferenceID );
				jn.AddTerm( _aliasArc, AccessRightsCache.arc_s_AccessObjectID, OperationType.Equal, _aliasAr, xAccessRights.xAccessObjectID );
			}
			else if( conditionsType == AccessCheckConditionsTypes.Stage )
			{
				jn.AddTerm( _aliasAr, xAccessRights.StageID, OperationType.GreaterThan, 0 );
				jn.AddTerm( _aliasAr, xAccessRights.StageID, OperationType.Equal, _aliasArc, AccessRightsCache.arc_s_StageID );
			}
			else
				throw new InvalidOperationException( $"{conditionsType}" );

			jn.AddTerm( _aliasArc, AccessRightsCache.arc_CommandID, OperationType.Equal, (int)command );

			// With no user ids, neither side is filtered by user, so rows of all users take part.
			if( !userIds.IsNullOrEmpty() )
			{
				jn.AddOneOfTerm( _aliasArc, AccessRightsCache.arc_UserID, userIds );
				filter.WithOneOfTerm( _aliasAr, xAccessRights.UserID, userIds );
			}

			filter.WithTerm( _aliasAr, xAccessRights.AccessTypeID, OperationType.Equal, (int)AccessTypeID.LinkedObjects )
				.WithOneOfTerm( _aliasAr, xAccessRights.AccessDirection, _defaultAndChildrenAccessDirections );

			return filter;
		}

		#endregion

		#region Owner objects access

		/// <summary>
		/// Builds the owner-access CTE name from command, group id and users hash.
		/// </summary>
		private static string BuildObjectsOwnerJoinName( AccessCommandId command, int groupId, IList<int> userIds )
		{
			return string.Format( "{0}{1}_{2}_{3}", cteObjectsOwnerAccess, (int)command, groupId, CalcUsersHashCode( userIds ) );
		}

		/// <summary>
		/// Skips groups whose AuthorAccessGroupId is 0. Otherwise it left-joins the owner CTE on
		/// OwnerID = the row's OwnerId and returns the table name, whose Enabled column
		/// AddAccessJoins reads.
		/// </summary>
		private static string AddObjectsOwnerJoin( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, int clientViewId, AccessCommandId command,
			IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options )
		{
			if( parameterGroup.AuthorAccessGroupId == 0 )
				return null;

			var cteTable = mainQuery.Table( BuildObjectsOwnerJoinName( command, parameterGroup.Key.Id, userIds ), true );
			var query = mainQuery.FindRecursiveQuery( cteTable );
			if ( query == null )
			{
				var subQuery = BuildObjectsOwnerAccessQuery( databaseGateway, command, parameterGroup.Key.Id, userIds );
				query = mainQuery.AddRecursiveQuery( subQuery, cteTable, addFieldsFromSubQuery: true );
			}

			var joinQuery = GetQueryToAddJoin( mainQuery, termBlock );
			var objectsJoin = joinQuery.GetJoinByAlias( query.Table );

			if ( objectsJoin != null )
				return null;

			objectsJoin = joinQuery.AddTemporaryTableJoin( query.Table, query.Table, Database.Select.JoinType.LeftOuter );
			objectsJoin.On.AddTerm( mainQuery.Field( query.Table, FieldOwnerID ), "=", mainQuery.Field( tableAlias, SystemFields.OwnerId ) );

			return query.Table;
		}

		/// <summary>
		/// One row per non-zero author id, with MIN(Enabled) over the cached rows for the command,
		/// this group and the given users.
		/// </summary>
		private static SelectQueryBuilder BuildObjectsOwnerAccessQuery( Database.DatabaseGateway databaseGateway, AccessCommandId command, int parameterGroupId, IList<int> userIds )
		{
			var query = SelectQueryBuilder.Create( SystemTables.AccessRightsCache, databaseGateway )
				.AddFullFieldName( ArcOwnerIdFields.GetOrAdd( databaseGateway.DatabaseServer, () => databaseGateway.Naming.GetFieldName( "", AccessRightsCache.arc_s_AuthorID.EnumToString(), FieldOwnerID ) ) )
				.AddFullFieldName( MinArcEnabledFields.GetOrAdd( databaseGateway.DatabaseServer, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.Min( databaseGateway.Naming.GetFieldName( AccessRightsCache.arc_Enabled ) ), FieldEnabled ) ) )
				.WithTerm( AccessRightsCache.arc_CommandID, "=", (int)command )
				.WithTerm( AccessRightsCache.arc_ReferenceID, "=", parameterGroupId )
				.WithTerm( AccessRightsCache.arc_s_AuthorID, "<>", 0 )
				.WithOneOfTermIf( ( userIds != null ) && userIds.Any(), AccessRightsCache.arc_UserID, userIds )
				.AddGroup( AccessRightsCache.arc_s_AuthorID );

			return query;
		}

		#endregion

		#region Reference access

		/// <summary>
		/// Adds the group-wide reference CTE when CheckReferences is set and returns a query that
		/// selects Enabled from it, named after the CTE. AddAccessJoins embeds that query in
		/// parentheses as a value and uses the name as a context key. The CTE aggregates with no
		/// GROUP BY, so the embedded query yields a single row, NULL when no cache rows match.
		/// </summary>
		private static SelectQueryBuilder AddReferenceAccessQuery( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, ParameterGroup parameterGroup, AccessCommandId command,
			IList<int> userIds, AccessRights.AccessRightsOptions options )
		{
			if( ( options & AccessRights.AccessRightsOptions.CheckReferences ) != AccessRights.AccessRightsOptions.CheckReferences )
				return null;

			var cteTableName = AddReferenceAccessCte( databaseGateway, mainQuery, parameterGroup, command, userIds );

			var query = BuildGetEnabledReferenceAccessQuery( databaseGateway, cteTableName )
				.SetQueryName( cteTableName );

			return query;
		}

		/// <summary>
		/// Builds the reference-access CTE name from command, group id and users hash.
		/// </summary>
		private static string BuildReferenceAccessJoinName( AccessCommandId command, int groupId, IList<int> userIds )
		{
			return string.Format( "{0}{1}_{2}_{3}", cteReferenceAccess, (int)command, groupId, CalcUsersHashCode( userIds ) );
		}

		/// <summary>
		/// Finds or registers the reference CTE and returns its table name.
		/// </summary>
		private static string AddReferenceAccessCte( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, ParameterGroup parameterGroup, AccessCommandId command, IList<int> userIds )
		{
			var cteTable = mainQuery.Table( BuildReferenceAccessJoinName( command, parameterGroup.Key.Id, userIds ), true );
			var query = mainQuery.FindRecursiveQuery( cteTable );
			if ( query == null )
			{
				var subQuery = BuildReferenceAccessQuery( databaseGateway, command, parameterGroup, userIds );
				query = mainQuery.AddRecursiveQuery( subQuery, cteTable, addFieldsFromSubQuery: true );
			}

			return query.Table;
		}

		/// <summary>
		/// Takes rows for this group with access object, stage and author all 0, and collapses them
		/// into one MIN(Enabled).
		/// </summary>
		private static SelectQueryBuilder BuildReferenceAccessQuery( Database.DatabaseGateway databaseGateway, AccessCommandId command, ParameterGroup parameterGroup, IList<int> userIds )
		{
			var groupId = parameterGroup.Key.Id;
			var serverType = databaseGateway.DatabaseServer;

			var query = SelectQueryBuilder.Create( SystemTables.AccessRightsCache, databaseGateway )
				.AddFullFieldName( MinArcEnabledFields.GetOrAdd( serverType, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.Min( databaseGateway.Naming.GetFieldName( AccessRightsCache.arc_Enabled ) ), FieldEnabled ) ) )
				.WithTerm( AccessRightsCache.arc_CommandID, "=", (int)command )
				.WithTerm( AccessRightsCache.arc_ReferenceID, "=", groupId )
				.WithTerm( AccessRightsCache.arc_s_AccessObjectID, "=", 0 )
				.WithTerm( AccessRightsCache.arc_s_StageID, "=", 0 )
				.WithTerm( AccessRightsCache.arc_s_AuthorID, "=", 0 )
				.WithOneOfTermIf( ( userIds != null ) && userIds.Any(), AccessRightsCache.arc_UserID, userIds );

			return query;
		}

		/// <summary>
		/// Selects the aggregated Enabled value from the reference CTE.
		/// </summary>
		private static SelectQueryBuilder BuildGetEnabledReferenceAccessQuery( Database.DatabaseGateway databaseGateway, string cteTableName )
		{
			var query = SelectQueryBuilder.Create( cteTableName, databaseGateway )
				.AddField( databaseGateway.Naming.GetFieldName( FieldEnabled ) );

			return query;
		}

		#endregion

		#region Stages access

		/// <summary>
		/// The stages CTE name depends only on the command, so all groups and user sets in one main
		/// query share the first stages CTE built.
		/// </summary>
		private static string BuildStagesAccessJoinName( AccessCommandId command )
		{
			return $"{cteStagesAccess}{(int)command}";
		}

		/// <summary>
		/// Runs only for groups that support stages. It left-joins the stages CTE on StageID = the
		/// row's StageId and returns the table name, whose Enabled column AddAccessJoins reads.
		/// </summary>
		private static string AddStagesAccessJoin( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, int clientViewId, AccessCommandId command,
			IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options )
		{
			if ( !parameterGroup.SupportsStages )
				return null;

			var cteTable = mainQuery.Table( BuildStagesAccessJoinName( command ), true );
			var query = mainQuery.FindRecursiveQuery( cteTable );
			if ( query == null )
			{
				var subQuery = BuildStagesAccessQuery( databaseGateway, command, userIds );
				query = mainQuery.AddRecursiveQuery( subQuery, cteTable, addFieldsFromSubQuery: true );
			}

			var joinQuery = GetQueryToAddJoin( mainQuery, termBlock );
			var join = joinQuery.GetJoinByAlias( query.Table );

			if ( join != null )
				return null;

			join = joinQuery.AddTemporaryTableJoin( query.Table, query.Table, Database.Select.JoinType.LeftOuter );
			join.On.AddTerm( mainQuery.Field( query.Table, FieldStageID ), "=", mainQuery.Field( tableAlias, SystemFields.StageId ) );
			return query.Table;
		}

		/// <summary>
		/// One row per non-zero stage id, with MIN(Enabled) over cache rows whose reference and
		/// access object are both 0.
		/// </summary>
		private static SelectQueryBuilder BuildStagesAccessQuery( Database.DatabaseGateway databaseGateway, AccessCommandId command, IList<int> userIds )
		{
			var query = SelectQueryBuilder.Create( SystemTables.AccessRightsCache, databaseGateway )
				.AddFullFieldName( ArcStagesFields.GetOrAdd( databaseGateway.DatabaseServer, () => databaseGateway.Naming.GetFieldName( "", AccessRightsCache.arc_s_StageID.EnumToString(), FieldStageID ) ) )
				.AddFullFieldName( MinArcEnabledFields.GetOrAdd( databaseGateway.DatabaseServer, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.Min( databaseGateway.Naming.GetFieldName( AccessRightsCache.arc_Enabled ) ), FieldEnabled ) ) )
				.WithTerm( AccessRightsCache.arc_CommandID, "=", (int)command )
				.WithTerm( AccessRightsCache.arc_ReferenceID, "=", 0 )
				.WithTerm( AccessRightsCache.arc_s_AccessObjectID, "=", 0 )
				.WithTerm( AccessRightsCache.arc_s_StageID, "<>", 0 )
				.WithOneOfTermIf( ( userIds != null ) && userIds.Any(), AccessRightsCache.arc_UserID, userIds )
				.AddGroup( AccessRightsCache.arc_s_StageID );

			return query;
		}

		#endregion

		#region Credential access

		/// <summary>
		/// Builds the credentials CTE name from command, group id and users hash.
		/// </summary>
		private static string BuildCredentialsAccessJoinName( AccessCommandId command, int groupId, IList<int> userIds )
		{
			return string.Format( "{0}{1}_{2}_{3}", cteCredentialsAccess, (int)command, groupId, CalcUsersHashCode( userIds ) );
		}

		/// <summary>
		/// Needs both the global CredentialAccessesEnabled switch and the CheckCredentialAccess
		/// option. The CTE is grouped per credential ObjectID.
		/// </summary>
		private static string AddCredentialsAccessJoin( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, int clientViewId, AccessCommandId command,
			IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options )
		{
			if( !AccessRightsManager.CredentialAccessesEnabled )
				return null;

			if( !options.HasFlag( AccessRights.AccessRightsOptions.CheckCredentialAccess ) )
				return null;

			// With CheckObjects, each row joins the credential entry for its own Id. Without it,
			// every row joins the ObjectID 0 entry.
			var onlyAuthor = options.HasFlag( AccessRights.AccessRightsOptions.CheckObjects );

			var cteTable = mainQuery.Table( BuildCredentialsAccessJoinName( command, parameterGroup.Key.Id, userIds ), true );
			var query = mainQuery.FindRecursiveQuery( cteTable );
			if ( query == null )
			{
				var subQuery = BuildCredentialsAccessQuery( databaseGateway, command, command.GetCredentialTargetType(), parameterGroup.Key.Id, userIds );
				query = mainQuery.AddRecursiveQuery( subQuery, cteTable, addFieldsFromSubQuery: true );
			}

			var joinQuery = GetQueryToAddJoin( mainQuery, termBlock );
			var join = joinQuery.GetJoinByAlias( query.Table );

			if ( join != null )
				return null;

			join = joinQuery.AddTemporaryTableJoin( query.Table, query.Table, Database.Select.JoinType.LeftOuter );

			if ( onlyAuthor )
				join.On.AddTerm( mainQuery.Field( query.Table, CredentialAccessRightsViews.ActiveCredentials.ObjectID ), "=", mainQuery.Field( tableAlias, SystemFields.Id ) );
			else
				join.On.AddTerm( mainQuery.Field( query.Table, CredentialAccessRightsViews.ActiveCredentials.ObjectID ), "=", 0 );

			return query.Table;
		}

		/// <summary>
		/// Reads the active-credentials view and takes MIN(CommandEnabled) per ObjectID for the
		/// command, the credential target type derived from that command, the group and the given
		/// users.
		/// </summary>
		private static SelectQueryBuilder BuildCredentialsAccessQuery( Database.DatabaseGateway databaseGateway, AccessCommandId command, CredentialTargetTypes credentialTargetType, int parameterGroupId, IList<int> userIds )
		{
			var query = SelectQueryBuilder.Create( databaseGateway.Naming.GetTableName( "av_ActiveCredentials", "ACTIVE_CREDENTIALS", false ), databaseGateway )
				.AddFullFieldName( AucObjectIdFields.GetOrAdd( databaseGateway.DatabaseServer, () => databaseGateway.Naming.GetFieldName( "ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID.EnumToString(), CredentialAccessRightsViews.ActiveCredentials.ObjectID.EnumToString() ) ) )
				.AddFullFieldName( MinAucEnabledFields.GetOrAdd( databaseGateway.DatabaseServer, () => databaseGateway.Naming.GetFieldName( "", databaseGateway.SystemFunctions.Min( databaseGateway.Naming.GetFieldName( "ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled ) ), FieldEnabled ) ) )
				.WithTerm( CredentialAccessRightsViews.ActiveCredentials.CommandID, "=", (int)command )
				.WithTerm( CredentialAccessRightsViews.ActiveCredentials.TargetType, "=", (int)credentialTargetType )
				.WithTerm( CredentialAccessRightsViews.ActiveCredentials.ReferenceID, "=", parameterGroupId )
				.WithOneOfTermIf( ( userIds != null ) && userIds.Any(), CredentialAccessRightsViews.ActiveCredentials.UserID, userIds )
				.AddGroup( CredentialAccessRightsViews.ActiveCredentials.ObjectID );

			return query;
		}

		#endregion

		/// <summary>
		/// Entry point: throws when gateway, term block, parameter group or main query is missing.
		/// User ids are the session user plus the user's groups. The reference query is built
		/// before the joins so AddAccessJoins can append it after all join results.
		/// </summary>
		internal static void AddCachedAccessTerms( Gateway gateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup, AccessCommandId command,
			string tableAlias, AccessRights.AccessRightsOptions options )
		{
			ArgumentsValidator.ThrowIfGatewayIsNull( gateway );
			ArgumentsValidator.ThrowIfTermBlockIsNull( termBlock );
			ArgumentsValidator.ThrowIfParameterGroupIsNull( parameterGroup );
			ArgumentsValidator.ThrowIfQueryIsNull( mainQuery, nameof( mainQuery ) );

			var userIds = GetUserGroupsIds( gateway );

			var referenceAccessQuery = AddReferenceAccessQuery(gateway.Database, mainQuery, parameterGroup, command, userIds, options);

			AddAccessJoins( gateway.Database, mainQuery, termBlock, parameterGroup, gateway.Session.ClientViewId, command, userIds, tableAlias, options, referenceAccessQuery );
		}

		/// <summary>
		/// Collects the values returned by the join functions. Expressions are kept as they are;
		/// table names become references to their Enabled column. The reference subquery is then
		/// appended, and AttachAccessJoins is called if anything was collected.
		/// </summary>
		private static void AddAccessJoins( Database.DatabaseGateway databaseGateway, SelectQueryBuilder mainQuery, TermBlock termBlock, ParameterGroup parameterGroup,
			int clientViewId, AccessCommandId command, IList<int> userIds, string tableAlias, AccessRights.AccessRightsOptions options, SelectQueryBuilder referenceAccessQuery )
		{
			string[] joinResults = new string[5];
			int resultsCount = 0;

			DatabaseServerType serverType = databaseGateway.DatabaseServer;
			for( int i = 0; i < AddAccessRightsJoinFunctions.Length; i++ )
			{
				string joinResult = AddAccessRightsJoinFunctions[i]( databaseGateway, mainQuery, termBlock, parameterGroup, clientViewId, command, userIds, tableAlias, options );
				// Null or empty means the function added nothing, so the result gets no slot.
				if( !string.IsNullOrEmpty( joinResult ) )
				{
					var exprStr = joinResult.Trim( new char[]{ '[', ']', '"' } );
					// Quotes and brackets are trimmed only for this check; when
					// IsExplicitFieldValue accepts the trimmed text or it holds the separator, the
					// original string is stored as it is.
					if( ( CommonSqlExtensions.IsExplicitFieldValue( serverType, exprStr ) ) || ( exprStr.Contains( InheritedAndOwnRightsSeparator ) ) )
					{
						// Выражения вида:
						// N, => N
						// [N], => N
						// N /* INHERITED, OWN */ M => N /* INHERITED, OWN */ M
						// Если просто записывать [N], то в PostgreSQL это будет восприниматься как литерал типа text, в то время как ожидается integer.
						joinResults[resultsCount++] = joinResult;
					}
					else
					{
						// Any other result is a CTE table name and is replaced by that table's
						// Enabled field.
						joinResults[resultsCount++] = mainQuery.Field( joinResult, FieldEnabled );
					}
				}
			}

			if( referenceAccessQuery != null )
			{
				// With other results, the reference value is always appended. On its own, it is
				// appended only if no item with its name is in the main query's context yet, so a
				// lone reference check is added once per main query.
				if( ( resultsCount > 0 ) || ( mainQuery.GetContextItem( referenceAccessQuery.QueryName ) == null ) )
				{
					// The array has one slot per join function; the reference value may need a
					// sixth.
					if( resultsCount >= joinResults.Length )
						Array.Resize( ref joinResults, resultsCount + 1 );

					joinResults[resultsCount++] = $"({referenceAccessQuery})";

					// Marks the reference query as used so later calls on the same main query see
					// it in the context.
					mainQuery.SetContextItem( referenceAccessQuery.QueryName, referenceAccessQuery );
				}
			}

			if( resultsCount != 0 )
			{
				AttachAccessJoins( mainQuery, tableAlias, termBlock, joinResults, resultsCount, options );
			}
		}

		/// <summary>
		/// Writes the final checks into an AND block. The block goes into termBlock, or into the
		/// main WHERE when termBlock belongs to a join. With two or more values it adds "0 &lt;
		/// product", defaulting NULL to 1, and it always adds "0 &lt; sum", defaulting NULL to 0.
		/// Example: values 1, NULL, 0 give product 1*1*0 = 0, so the row is rejected; values 1,
		/// NULL give product 1 and sum 1, so it passes; all NULL give sum 0 and fail.
		/// </summary>
		private static void AttachAccessJoins( SelectQueryBuilder mainQuery, string tableAlias, TermBlock termBlock, string[] joinResults, int resultsCount, AccessRights.AccessRightsOptions options )
		{
			var accessRightsBlock = ( termBlock.Join == null ? termBlock : mainQuery.Where ).AddBlock( Database.Terms.LogicalOperatorType.And, BlockAccessRights );
			// The two builders are reused by both calls below; BuildAccessRightsCheckTerm clears
			// them each time.
			var builderInherited = new StringBuilder( 180 );
			var builderOwn = new StringBuilder( 180 );

			if( resultsCount != 1 )
			{
				var num_builder = BuildAccessRightsCheckTerm( mainQuery, tableAlias, builderInherited, builderOwn, joinResults, resultsCount, Field1, " * ", options );

				accessRightsBlock.AddTerm( mainQuery.Escape( 0 ), "<", num_builder.ToString() );
			}

			var denom_builder = BuildAccessRightsCheckTerm( mainQuery, tableAlias, builderInherited, builderOwn, joinResults, resultsCount, Field0, " + ", options );

			accessRightsBlock.AddTerm( mainQuery.Escape( 0 ), "<", denom_builder.ToString() );
		}

		/// <summary>
		/// Joins the collected values with the operation, wrapping each in IsNull with defValue.
		/// With CheckReferences and more than one value, the last value, the reference subquery, is
		/// held out of the loop. Values holding the separator are split into an inherited part and
		/// an own part; other values go into both builders.
		/// </summary>
		private static StringBuilder BuildAccessRightsCheckTerm( SelectQueryBuilder query, string tableAlias, StringBuilder builderInherited, StringBuilder builderOwn,
			string[] joinResults, int resultsCount, string defValue, string operation, AccessRights.AccessRightsOptions options )
		{
			var db = query.Database;
			// Example: CheckReferences and 3 results give 2 loop items plus a held-out reference;
			// without CheckReferences, or with only 1 result, all are looped.
			int resultsCountPrepare = ( options & AccessRights.AccessRightsOptions.CheckReferences ) == AccessRights.AccessRightsOptions.CheckReferences ?
				( resultsCount > 1 ) ? resultsCount - 1 : resultsCount : resultsCount;
			var builder = new StringBuilder( 180 );

			builderInherited.Length = 0;
			builderOwn.Length = 0;
			for( int i = 0; i < resultsCountPrepare; i++ )
			{
				string joinResult = joinResults[i];
				int idxOfSeparator = joinResult.IndexOf( InheritedAndOwnRightsSeparator );

				// Objects expressions start with "(", so a separator found anywhere gives an index
				// above 0.
				if( idxOfSeparator > 0 )
				{
					var strInheritedPart = joinResult.Substring( 0, idxOfSeparator );
					builderInherited.Append( db.SystemFunctions.IsNull( strInheritedPart, defValue ) );
					var strOwnPart = joinResult.Substring( idxOfSeparator + InheritedAndOwnRightsSeparatorLen );
					builderOwn.Append( db.SystemFunctions.IsNull( strOwnPart, defValue ) );
				}
				else
				{
					var joinResultByIdx = db.SystemFunctions.IsNull( joinResults[i], defValue );
					builderInherited.Append( joinResultByIdx );
					builderOwn.Append( joinResultByIdx );
				}

				// The operation goes between items only, never after the last one.
				if( i < ( resultsCountPrepare - 1 ) )
				{
					builderInherited.Append( operation );
					builderOwn.Append( operation );
				}
			}

			// The own side never includes the reference value. With CheckObjects, a CASE uses the
			// own side when the row's Id is above 0 and the inherited side plus the reference
			// otherwise. Example with sum: [X sep Y, ref] gives a CASE choosing IsNull(Y,0) for Id
			// > 0 or IsNull(X,0) + IsNull(ref,0) otherwise.
			if( resultsCountPrepare != resultsCount )
			{
				string leftPartInherited = builderInherited.ToString() + operation + db.SystemFunctions.IsNull( joinResults[resultsCountPrepare], defValue );
				string leftPartOwn = builderOwn.ToString();

				if( options.HasFlag( AccessRights.AccessRightsOptions.CheckObjects ) )
				{
					var caseBuilder = CaseFieldBuilder.BuildTemplate( query );
					caseBuilder.When( new Term( query.Field( tableAlias, SystemFields.Id ), ">", 0 ) ).Then( leftPartOwn )
						.Else( leftPartInherited );

					builder.Length = 0;
					builder.Append( '(' );
					builder.Append( caseBuilder.ToString() );
				}
				else
				{
					builder.Length = 0;
					builder.Append( '(' );
					builder.Append( leftPartInherited );
				}
			}
			else
			{
				// Without a held-out reference, only the inherited parts are used; the builder is
				// empty here, so the Insert acts as an Append.
				builder.Insert( 0, "(" );
				builder.Append( builderInherited.ToString() );
			}

			builder.Append( ")" );

			return builder;
		}

		/// <summary>
		/// Joins go to the query that owns the term block when it is a select builder, otherwise to
		/// mainQuery; callers also look for existing joins on that same query.
		/// </summary>
		private static SelectQueryBuilder GetQueryToAddJoin( SelectQueryBuilder mainQuery, TermBlock termBlock )
		{
			if( !( termBlock.Query is SelectQueryBuilder termQuery ) )
				return mainQuery;

			return termQuery;
		}

		/// <summary>
		/// Puts the session user first, then copies the group ids, and returns a sorted immutable
		/// set. Duplicates are removed, so each id counts once in CalcUsersHashCode, and the order
		/// is fixed for the IN lists.
		/// </summary>
		private static IList<int> GetUserGroupsIds( Gateway gateway )
		{
			var currentUserId = gateway.Session.UserId;
			var userGroupIds = gateway.Session.Access.UserGroupIDs;

			int[] userIdsArray;
			if( userGroupIds != null )
			{
				userIdsArray = new int[userGroupIds.Count + 1];
				userIdsArray[0] = currentUserId;
				userGroupIds.CopyTo( userIdsArray, 1 );
			}
			else
				userIdsArray = new int[] { currentUserId };

			return userIdsArray.ToImmutableSortedSet();
		}

		/// <summary>
		/// XOR of the ids' hash codes, independent of order; userIds must not be null, and an empty
		/// list gives 0. Example: {7, 12} gives 7 ^ 12 = 11, which becomes the last part of a CTE
		/// name.
		/// </summary>
		private static int CalcUsersHashCode( IList<int> userIds )
		{
			if( userIds.Count == 0 )
				return 0;

			int value = userIds[0].GetHashCode();
			for( int i = 1; i < userIds.Count; i++ )
				value ^= userIds[i].GetHashCode();

			return value;
		}

		/// <summary>
		/// Chooses the join conditions CreateMainSubQuery uses between xAccessRights and
		/// AccessRightsCache.
		/// </summary>
		private enum AccessCheckConditionsTypes
		{
			AccessObject,
			Stage
		}

		/// <summary>
		/// Keys, in string form, that BuildObjectsByLinksAccessQuery looks up in the main query's
		/// context.
		/// </summary>
		public enum TermKeysInContext
		{
			FilterByField,
			FilterWithValues,
			FilterWithTable
		}
	}
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using AccessRightsOptions = SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights.AccessRightsOptions;


namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Keeps no state of its own. Everything comes from parameters, from static AccessGateway
	/// settings read while the SQL is built, and from entries stored in the root query's Context,
	/// so the same inputs can give different SQL when those settings change.
	/// </summary>
	internal static class AccessTermsBuilder
	{
		/// <summary>
		/// Read from AccessGateway.UseCteAndUseExistsInCaseOptimization and used only by
		/// AlgorithmCteAndUseExistsInCase and by QuerySettings.GetCteNameForNotEnabled. Callers
		/// test two things: whether any flag is set, which drops the deny branches of the CASE and
		/// some AccessValue columns, and whether particular flags are set.
		/// </summary>
		[Flags]
		public enum UseCteAndUseExistsInCaseOptimizationType
		{
			/// <summary>
			/// With no flags the check is a CASE expression whose deny branches come before its
			/// allow branches, and each access set carries an AccessValue column that is compared
			/// with 1 or 0.
			/// </summary>
			None = 0x0,

			/// <summary>
			/// Makes AddCheckAccessRules also build NOT EXISTS tests against the disabled rows of
			/// each set, collected in condition2, next to the EXISTS tests on enabled rows.
			/// </summary>
			ExistsNotExists = 0x1,

			/// <summary>
			/// Makes AddCheckAccessRules put the EXISTS conditions into an OR block and return,
			/// instead of wrapping them in CASE ... THEN 1 ... ELSE 0 and comparing with 1.
			/// </summary>
			OrInsteadOfCase = 0x2,

			/// <summary>
			/// Splits every access set into an enabled set and a disabled set. Disabled sets use
			/// the AF_NE_ names, and a check picks the set by name instead of comparing
			/// AccessValue. BuildGetAccessForObjectBaseQuery throws for links when this flag is
			/// set.
			/// </summary>
			SeparateNotEnabled = 0x4
		}

		/// <summary>
		/// Read from AccessGateway.AccessCheckLinkedReferencesOptimization. It only matters for
		/// calls made with isLinkedReference true, and only in CanCacheAccessRights and
		/// AddCteToRootQuery.
		/// </summary>
		[Flags]
		public enum AccessCheckLinkedReferencesOptimizationType
		{
			None = 0,

			/// <summary>
			/// Materialises access sets as temporary tables through the query's pre/post queries
			/// engine instead of CTEs. This happens only when CanCacheAccessRights also finds such
			/// an engine in a query context.
			/// </summary>
			UseTemporaryTable = 0x1,

			/// <summary>
			/// Adds a pre-query that creates an index on each temporary table over the set's column
			/// list. It has no effect without temporary tables, because the CTE path never reads
			/// it.
			/// </summary>
			CreateIndexOnTemporaryTable = 0x2
		}

		/// <summary>
		/// Добавляет в фильтр условия на проверку доступа.<para/>
		/// В случае, если указывается номер связи, то в фильтр добавляется условие на наличие в таблице
		/// доступов необходимых записей.
		/// </summary>
		/// <param name="parameterGroup">Группа таблиц, для которой включается проверка прав доступа.</param>
		/// <param name="tableAlias">Таблица, содержащая поля, определяющие права: id объекта, состояние, автор.</param>
		/// <param name="command">Команда доступов, по которой производится проверка прав.</param>
		internal static bool AddAccessTerms(
			Gateway gateway,
			ParameterGroup parameterGroup,
			string tableAlias,
			SelectQueryBuilder rootQuery,
			TermBlock termBlock,
			AccessCommandId command,
			bool isLinkedReference = false,
			IReadOnlyCollection<Int32> objectIds = null,
			Int32 linkId = 0,
			AccessRightsManager.CredentialAccessState? credentialAccessState = null)
		{
			// Validates the platform, gateway, group and term block before anything is built.
			// termBlock.Query must be set because every branch builds its fields and subqueries
			// from it. The method returns true when it adds access terms of its own and false when
			// it leaves the filter as it was, apart from the mandatory level term.
			DatabasePlatformValidator.ThrowIfDatabaseNotSupported(gateway.DatabaseServer);
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
			ArgumentsValidator.ThrowIfTermBlockIsNull(termBlock);
			ArgumentsValidator.ThrowIfQueryIsNull(termBlock.Query, nameof(termBlock) + "." + nameof(termBlock.Query));

			// A non-zero linkId always takes the access rights path, whatever the command or group
			// type. There the row's ParentObjectID, or a literal 0, is tested with IN against the
			// object ids granted through that link.
			if(linkId != 0)
			{
				return BaseFunctions.AddAccessTermsFromAccessRights(gateway, parameterGroup, tableAlias, rootQuery, termBlock, command, objectIds, linkId, credentialAccessState);
			}

			// Only object reads continue to the configurable algorithms below. Every other
			// command, for example delete, is answered by the access rights path with linkId 0.
			bool processConstraints = command == AccessCommandId.ObjectRead || command == AccessCommandId.ObjectRead;
			if(!processConstraints)
			{
				return BaseFunctions.AddAccessTermsFromAccessRights(gateway, parameterGroup, tableAlias, rootQuery, termBlock, command, objectIds, linkId, credentialAccessState);
			}

			// The mandatory level term is added before the early returns below. Administrators and
			// groups other than references and links therefore still get the ObjectAccessLevel
			// filter.
			if(parameterGroup.SupportsMandatoryAccess)
			{
				AddMandatoryAccessTerms(gateway, termBlock, parameterGroup, tableAlias);
			}

			// && binds tighter than ||, so this returns false for any group that is neither
			// Reference nor Link. It also returns false for an administrator session when
			// AccessGateway.AccessRightsChecksAdmins is off.
			if(parameterGroup.GroupType != ParameterGroupType.Reference && parameterGroup.GroupType != ParameterGroupType.Link
				|| gateway.Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
			{
				return false;
			}

			// A link group whose access is disabled gets no further terms.
			if(parameterGroup.GroupType == ParameterGroupType.Link && parameterGroup.IsAccessDisabled())
			{
				return false;
			}

			// Only IncludeInToMainQuery receives linkId and credentialAccessState, and linkId is
			// always 0 here because non-zero values returned earlier. Only
			// AlgorithmCteAndUseExistsInCase receives isLinkedReference. An unknown algorithm
			// value throws NotImplementedException.
			switch(AccessGateway.AccessCheckAlgorithm)
			{
				case AccessCheckAlgorithms.IncludeInToMainQuery:
					return AlgorithmIncludeInToMainQuery.AddAccessTerms(gateway, parameterGroup, tableAlias, rootQuery, termBlock, command, objectIds, linkId, credentialAccessState);
				case AccessCheckAlgorithms.UseCteAndExists:
					return AlgorithmUseCteAndExists.AddAccessTerms(gateway, parameterGroup, tableAlias, rootQuery, termBlock, command, objectIds);
				case AccessCheckAlgorithms.UseCteAndJoin:
					return AlgorithmUseCteAndJoin.AddAccessTerms(gateway, parameterGroup, tableAlias, rootQuery, termBlock, command, objectIds);
				case AccessCheckAlgorithms.UseCteAndUseExistsInCase:
					return AlgorithmCteAndUseExistsInCase.AddAccessTerms(gateway, parameterGroup, tableAlias, rootQuery, termBlock, command, isLinkedReference, objectIds);
				default:
					throw new NotImplementedException(nameof(AccessGateway.AccessCheckAlgorithm));
			}
		}

		/// <summary>
		/// Adds "alias.ObjectAccessLevel &lt;= session level" to termBlock. For example, a session
		/// level of 3 keeps rows with levels up to 3 and drops a row with level 4.
		/// </summary>
		internal static void AddMandatoryAccessTerms(
			Gateway gateway,
			TermBlock termBlock,
			ParameterGroup group,
			string tableAlias)
		{
			// A missing block, query or group is ignored silently instead of throwing, unlike the
			// validating callers.
			if(termBlock?.Query == null || group == null)
			{
				return;
			}

			// The column check goes through TableColumnsExistCache. A table without the
			// ObjectAccessLevel column gets no level term at all, so all its rows pass this step.
			if(!TableColumnsExistCache.Instance.CheckColumnExists(gateway.Database, group.TableName, SystemFields.ObjectAccessLevel, true))
			{
				return;
			}

			// Without a session the level falls back to 0, so only rows whose level is 0 or lower
			// pass.
			Int32 accessLevel = gateway.Session?.AccessLevel ?? 0;

			termBlock.AddTerm(termBlock.Query.Field(tableAlias, SystemFields.ObjectAccessLevel), OperationType.LessThanOrEqual, accessLevel);
		}

		/// <summary>
		/// Joins the derived access sets straight into rootQuery and filters with a CASE in
		/// rootQuery.Where. The CTE algorithms reuse the same BaseFunctions steps, but on a
		/// separate query over the group table.
		/// </summary>
		private static class AlgorithmIncludeInToMainQuery
		{
			internal static bool AddAccessTerms(
				Gateway gateway,
				ParameterGroup parameterGroup,
				string tableAlias,
				SelectQueryBuilder rootQuery,
				TermBlock termBlock,
				AccessCommandId command,
				IReadOnlyCollection<Int32> objectIds = null,
				Int32 linkId = 0,
				AccessRightsManager.CredentialAccessState? credentialAccessState = null)
			{
				// The QuerySettings constructor resolves the join for tableAlias. It throws
				// InvalidOperationException when the alias is neither the root alias nor the alias
				// of exactly one join.
				var settings = new QuerySettings(command, gateway, parameterGroup, tableAlias, rootQuery);
				Join joinSection = settings.JoinSection;

				// Links get one inner-joined access set that requires AccessValue = 1, and no
				// CASE.
				if(parameterGroup.GroupType == ParameterGroupType.Link)
				{
					BaseFunctions.BuildTermsForLink(rootQuery, tableAlias, joinSection, settings);
					return true;
				}

				// Without per-object access only reference-wide rights count. The set is
				// inner-joined with AccessObjectId = 0 and AccessValue = 1, so every row passes or
				// every row is removed together.
				if(!settings.SupportsAccess)
				{
					BaseFunctions.BuildTermsForReferenceWithOutSupportAccess(rootQuery, tableAlias, joinSection, settings);
				}
				else
				{
					// The order matters: BuildTermsForReferenceWithSupportAccess assigns the
					// objects, relation, owner and stage aliases in settings, and
					// BuildAddTermsCase reads them to name the CASE columns.
					BaseFunctions.BuildTermsForReferenceWithSupportAccess(rootQuery, tableAlias, settings);

					BaseFunctions.BuildAddTermsCase(rootQuery, tableAlias, settings);
				}

				return true;
			}
		}

		/// <summary>
		/// Builds the access sets once per root query as named CTEs or temporary tables, then tests
		/// rows against them with EXISTS and NOT EXISTS subqueries. The subqueries sit inside a
		/// CASE or an OR block, depending on the optimisation flags.
		/// </summary>
		private static class AlgorithmCteAndUseExistsInCase
		{
			/// <summary>
			/// Alias of the access set inside each EXISTS subquery and of the inner join in
			/// AddCheckAccessRulesNoAccessRules. With SeparateNotEnabled it is also the column name
			/// of the owner set's constant column.
			/// </summary>
			private const string _tmpAlias = "t";

			internal static bool AddAccessTerms(
				Gateway gateway,
				ParameterGroup parameterGroup,
				string tableAlias,
				SelectQueryBuilder rootQuery,
				TermBlock termBlock,
				AccessCommandId command,
				bool isLinkedReference,
				IReadOnlyCollection<Int32> objectIds = null)
			{
				// The same checks as the entry point are repeated, because this method is internal
				// to its nested class and reads gateway, termBlock and the query directly.
				DatabasePlatformValidator.ThrowIfDatabaseNotSupported(gateway.DatabaseServer);
				ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
				ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
				ArgumentsValidator.ThrowIfTermBlockIsNull(termBlock);
				ArgumentsValidator.ThrowIfQueryIsNull(termBlock.Query, nameof(termBlock) + "." + nameof(termBlock.Query));

				DatabaseGateway database = gateway.Database;
				string tableName = parameterGroup.TableName;
				var settings = new QuerySettings(command, gateway, parameterGroup, tableAlias, rootQuery, isLinkedReference);

				string tmpPrefix;
				string tmpPostfix;

				// When a pre/post queries engine is available, the set names get the prefix "tt$"
				// and the suffix "$" plus the engine key, so temporary tables of different engines
				// do not collide. For table Docs and key K7 this gives "tt$AF_Objects_Docs$K7"
				// before PrepareName. Otherwise both parts are empty.
				if(CanCacheAccessRights(rootQuery, settings, out BasePrePostQueriesEngine baseEngine))
				{
					tmpPrefix = $"tt$";
					tmpPostfix = $"${baseEngine.EngineUniqueKey}";
				}
				else
				{
					tmpPostfix = tmpPrefix = String.Empty;
				}

				// The names depend only on the table name and the engine key, not on the call. A
				// second check of the same table on the same root query therefore finds the CTEs
				// it needs, and the RecursiveQueriesList tests below skip building them again.
				settings.AccessForObjects1Alias = PrepareName(database, tmpPrefix + "AF_Objects_" + tableName + tmpPostfix);
				settings.AccessForObjects2Alias = PrepareName(database, tmpPrefix + "AF_Children_" + tableName + tmpPostfix);
				settings.AccessFromRelationObjectsAlias = PrepareName(database, tmpPrefix + "AF_RelationObjects_" + tableName + tmpPostfix);
				settings.AccessForOwnerAlias = PrepareName(database, tmpPrefix + "AF_Owner_" + tableName + tmpPostfix);
				settings.AccessForStagesAlias = PrepareName(database, tmpPrefix + "AF_Stages_" + tableName + tmpPostfix);

				// Flags are read once per call. hasFlags here means that any flag is set, while
				// BuildGetAccessForObjectBaseQuery and BuildCheckAccessQuery use a local of the
				// same name for SeparateNotEnabled alone.
				UseCteAndUseExistsInCaseOptimizationType useCteAndUseExistsInCaseOptimization = AccessGateway.UseCteAndUseExistsInCaseOptimization;
				bool hasFlags = useCteAndUseExistsInCaseOptimization != UseCteAndUseExistsInCaseOptimizationType.None;
				bool hasSeparateAccessForObjects = useCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled);
				// The AF_NE_ names are assigned only with SeparateNotEnabled.
				// GetCteNameForNotEnabled throws if it is asked for a name that is still empty.
				if(hasSeparateAccessForObjects)
				{
					settings.AccessForObjects1NotEnabledAlias = PrepareName(database, tmpPrefix + "AF_NE_Objects_" + tableName + tmpPostfix);
					settings.AccessForObjects2NotEnabledAlias = PrepareName(database, tmpPrefix + "AF_NE_Children_" + tableName + tmpPostfix);
					settings.AccessFromRelationObjectsNotEnabledAlias = PrepareName(database, tmpPrefix + "AF_NE_RelationObjects_" + tableName + tmpPostfix);
					settings.AccessForOwnerNotEnabledAlias = PrepareName(database, tmpPrefix + "AF_NE_Owner_" + tableName + tmpPostfix);
					settings.AccessForStagesNotEnabledAlias = PrepareName(database, tmpPrefix + "AF_NE_Stages_" + tableName + tmpPostfix);
				}

				// Groups implemented as object instances get no sets. The whole block, owner and
				// stage sets included, is also skipped when a CTE with the objects alias already
				// exists on the root query.
				if(!parameterGroup.IsObjectsInstancesImpl
				&& !rootQuery.RecursiveQueriesList.Any(x => x.Table == settings.AccessForObjects1Alias))
				{
					// The column list must match the select order of
					// BuildGetAccessForObjectBaseQuery: the object id, then the enabled value only
					// without SeparateNotEnabled, because AddFieldIf(!hasFlags) drops it, then the
					// reference id for links.
					var fieldNames = new List<String> { settings.FieldNameAccessObjectId };
					if(!hasSeparateAccessForObjects)
					{
						fieldNames.Add(settings.FieldNameAccessValue);
					}
					if(settings.ParameterGroup.IsLink)
					{
						fieldNames.Add(settings.FieldNameReferenceId);
					}

					// The objects set filters on access directions 0 and 2, and the children set
					// below on 0 and 1. An empty array removes the direction filter, as the
					// relation set does.
					var directions = new[] { 0, 2 };
					SelectQueryBuilder getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, directions, settings);

					AddCteToRootQuery(rootQuery, settings.AccessForObjects1Alias, fieldNames, getAccessForObjectQuery, settings);

					// With SeparateNotEnabled the enabled-only term is added to the query object
					// already handed to AddCteToRootQuery. The disabled set is built from a fresh
					// query with arc_Enabled = 0.
					if(hasSeparateAccessForObjects)
					{
						getAccessForObjectQuery.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 1);
						getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, directions, settings)
							.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 0);
						AddCteToRootQuery(rootQuery, settings.AccessForObjects1NotEnabledAlias, fieldNames, getAccessForObjectQuery, settings);
					}

					// Children and relation sets exist only for access-enabled groups that are not
					// links, matching the only branch that reads them, AddCheckAccessRules.
					if(settings.SupportsAccess && !parameterGroup.IsLink)
					{
						// The children set is built only for hierarchical groups. With any flag
						// set, rights whose arc_s_AccessObjectID is 0 are left out of it.
						if(parameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
						{
							getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, new[] { 0, 1 }, settings)
								.WithTermIf(hasFlags, Fields.AccessRightsCache.arc_s_AccessObjectID, OperationType.NotEqual, 0);
							AddCteToRootQuery(rootQuery, settings.AccessForObjects2Alias, fieldNames, getAccessForObjectQuery, settings);

							if(hasSeparateAccessForObjects)
							{
								getAccessForObjectQuery.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 1);
								getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, new[] { 0, 1 }, settings)
									.WithTermIf(hasFlags, Fields.AccessRightsCache.arc_s_AccessObjectID, OperationType.NotEqual, 0)
									.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 0);
								AddCteToRootQuery(rootQuery, settings.AccessForObjects2NotEnabledAlias, fieldNames, getAccessForObjectQuery, settings);
							}
						}

						// The relation set holds rights that reach this reference from other
						// references (FromReferenceID differs). It has no direction filter.
						if(AccessGateway.EnableRelatedObjectsAccessCheck)
						{
							getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.RelationAccessesForObject, Array.Empty<int>(), settings);
							AddCteToRootQuery(rootQuery, settings.AccessFromRelationObjectsAlias, fieldNames, getAccessForObjectQuery, settings);

							if(hasSeparateAccessForObjects)
							{
								getAccessForObjectQuery.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 1);
								getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.RelationAccessesForObject, Array.Empty<int>(), settings)
									.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 0);
								AddCteToRootQuery(rootQuery, settings.AccessFromRelationObjectsNotEnabledAlias, fieldNames, getAccessForObjectQuery, settings);
							}
						}
					}

					// The owner set has its own existence test and columns. With flags but not
					// SeparateNotEnabled it has only the value column. With SeparateNotEnabled it
					// has a constant 1 named "t". Without flags it has a constant 0 as the object
					// id plus the minimum enabled value.
					if(settings.SupportsOwner && !rootQuery.RecursiveQueriesList.Any(x => x.Table == settings.AccessForOwnerAlias))
					{
						var fieldNames2 = new List<String>(2);
						if(hasFlags)
						{
							if(!hasSeparateAccessForObjects)
							{
								fieldNames2.Add(settings.FieldNameAccessValue);
							}
							else
							{
								fieldNames2.Add(_tmpAlias);
							}
						}
						else
						{
							fieldNames2.Add(settings.FieldNameAccessObjectId);
							fieldNames2.Add(settings.FieldNameAccessValue);
						}

						// new int[1] is {0}, so the owner and stage sets keep only rights with
						// access direction 0.
						getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForOwner, new int[1], settings);
						AddCteToRootQuery(rootQuery, settings.AccessForOwnerAlias, fieldNames2, getAccessForObjectQuery, settings);
						if(hasSeparateAccessForObjects)
						{
							getAccessForObjectQuery.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 1);
							getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForOwner, new int[1], settings)
								.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 0);
							AddCteToRootQuery(rootQuery, settings.AccessForOwnerNotEnabledAlias, fieldNames2, getAccessForObjectQuery, settings);
						}
					}

					// The stage set reuses the objects column list, but its object id column holds
					// arc_s_StageID, which BuildCheckAccessQuery compares with the row's StageID.
					if(settings.SupportsStages && !rootQuery.RecursiveQueriesList.Any(x => x.Table == settings.AccessForStagesAlias))
					{
						getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForStages, new int[1], settings);
						AddCteToRootQuery(rootQuery, settings.AccessForStagesAlias, fieldNames, getAccessForObjectQuery, settings);
						if(hasSeparateAccessForObjects)
						{
							getAccessForObjectQuery.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 1);
							getAccessForObjectQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForStages, new int[1], settings)
								.WithTerm(Fields.AccessRightsCache.arc_Enabled, OperationType.Equal, 0);
							AddCteToRootQuery(rootQuery, settings.AccessForStagesNotEnabledAlias, fieldNames, getAccessForObjectQuery, settings);
						}
					}
				}

				// All set names pass through DbSystemObjectsNameFactory.GenerateSystemName, so the
				// names stored in settings are the platform forms. BuildCheckAccessQuery and
				// GetCteNameForNotEnabled compare against these exact strings.
				string PrepareName(DatabaseGateway database, String name)
				{
					return DbSystemObjectsNameFactory.GenerateSystemName(database, name, String.Empty);
				}

				// Conditions go into the ON clause of the join that brings in tableAlias, so an
				// outer join keeps its left rows. Otherwise they go into the caller's termBlock.
				TermBlock tb = rootQuery.Where;
				if(settings.JoinSection != null)
				{
					tb = settings.JoinSection.On;
				}
				else if(termBlock != null)
				{
					tb = termBlock;
				}

				// Access-enabled references get the per-object rules. Access-enabled links swap
				// their join source for a filtered subquery. All other groups get only the
				// reference-wide rules.
				if(settings.SupportsAccess && !parameterGroup.IsLink)
				{
					AddCheckAccessRules(tb, tableAlias, settings.JoinSection, settings);
				}
				else if(settings.SupportsAccess && parameterGroup.IsLink)
				{
					// For links nothing is added to tb. The join's source becomes a subquery,
					// which requires tableAlias to be a joined table. JoinSection is null when
					// tableAlias is the root alias.
					BuildCheckAccessQueryForLink(settings.AccessForObjects1Alias, settings);
				}
				else
				{
					AddCheckAccessRulesNoAccessRules(tb, tableAlias, settings.JoinSection, settings);
				}

				// Returns true on every path that reaches here, including object-instance groups.
				return true;
			}

			/// <summary>
			/// Every set starts as a SELECT on the access rights cache filtered by command, by
			/// optional direction and by arc_StartDate &lt;= now &lt;= arc_EndDate. The query name
			/// records the type and the three settings. With OrInsteadOfCase and
			/// SeparateNotEnabled, for example, its Type part reads 6.
			/// </summary>
			internal static SelectQueryBuilder BuildGetAccessForObjectBaseQuery(QueryTypeForAccess queryType, Int32[] directions, QuerySettings settings)
			{
				SystemFunctions sf = settings.Gateway.Database.SystemFunctions;
				DatabaseNaming nm = settings.Gateway.Database.Naming;
				var isLink = settings.ParameterGroup.IsLink;
				var supportsAccess = settings.SupportsAccess;
				string nowFunc = sf.Now();
				// hasFlags here means SeparateNotEnabled alone. It decides whether the value
				// column is dropped and whether links must throw.
				bool hasFlags = AccessGateway.UseCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled);

				var name = queryType.EnumToString()
					+ ": " + $"{{Type: {(Int32)AccessGateway.UseCteAndUseExistsInCaseOptimization}}} "
					+ $"{{LinkedType: {(Int32)AccessGateway.AccessCheckLinkedReferencesOptimization}}} "
					+ $"{{InMainQuery: {AccessGateway.AccessCheckInMainQuery}}}"
					;

				// now is the database's own time function text, so the validity window is
				// evaluated by the server when the query runs, not when it is built.
				SelectQueryBuilder subSubQuery = SelectQueryBuilder.Create(SystemTables.AccessRightsCache, settings.Gateway.Database)
					.SetQueryName(name)
					.WithTerm(Fields.AccessRightsCache.arc_CommandID, OperationType.Equal, (int)settings.Command)
					.WithOneOfTermIf(
						directions.Length > 0,
						Fields.AccessRightsCache.arc_AccessDirection, directions)
					.WithTerm(Fields.AccessRightsCache.arc_StartDate, OperationType.LessThanOrEqual, nowFunc)
					.WithTerm(Fields.AccessRightsCache.arc_EndDate, OperationType.GreaterThanOrEqual, nowFunc);

				switch(queryType)
				{
					// Object rights: the user is one of the session's groups, the reference is
					// this group, and the rights are tied to no author and no stage (both 0).
					// FromReferenceID must equal this group only for non-links.
					case QueryTypeForAccess.AccessesForObject:
						{
							subSubQuery
							.WithOneOfTerm(
								Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs)
							.WithTerm(
								Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTermIf(!settings.ParameterGroup.IsLink,
								Fields.AccessRightsCache.arc_FromReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(
								Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0)
							.WithTerm(
								Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
							;

							// For links the set is grouped per source object and source reference.
							// Rows with FromObjectID 0 are grouped under reference 0. Rows (55,
							// ref 12, enabled 1) and (55, ref 12, enabled 0) become one row (55,
							// value 0, ref 12), so one disabled row decides.
							if(isLink)
							{
								if(hasFlags)
								{
									throw new InvalidOperationException(nameof(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled));
								}

								// The CASE maps FromObjectID 0 to 0 and any other row to its
								// FromReferenceID. BuildCheckAccessQueryForLinkRaw joins the
								// fallback row "d" on ReferenceId 0 and AccessObjectId 0.
								var caseField = CaseFieldBuilder.BuildTemplate(subSubQuery);
								caseField
									.When(new Term(nm.GetFieldName(
											String.Empty
											, Fields.AccessRightsCache.arc_FromObjectID
										)
										, OperationType.Equal, 0)).Then(0)
									.Else(nm.GetFieldName(
											String.Empty
											, Fields.AccessRightsCache.arc_FromReferenceID
										)
										, false
									);
								// The user, reference, author and stage terms are repeated here
								// with an empty alias, next to the ones added above. The CASE text
								// is used both as a selected column and as a GROUP BY expression.
								subSubQuery
									.AddField(
										String.Empty
										, Fields.AccessRightsCache.arc_FromObjectID
										, settings.FieldNameAccessObjectId
									)
									.AddField(
										String.Empty
										, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
										, settings.FieldNameAccessValue
									)
									.AddField(
										String.Empty
										, caseField.ToString()
										, settings.FieldNameReferenceId
									)
									.WithOneOfTerm(
										String.Empty
										, Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs
									)
									.WithTerm(
										String.Empty
										, Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId
									)
									.WithTerm(
										String.Empty
										, Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0
									)
									.WithTerm(
										String.Empty
										, Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0
									)
									.AddGroup(Fields.AccessRightsCache.arc_FromObjectID)
									.AddGroup(caseField.ToString())
									;
							}
							else
							{
								// Non-link object sets key their rows on arc_s_AccessObjectID,
								// which checks compare with the row's ParentObjectID or ObjectID.
								subSubQuery
									.AddField(
										String.Empty
										, Fields.AccessRightsCache.arc_s_AccessObjectID
										, settings.FieldNameAccessObjectId
									);

								// With per-object access or SeparateNotEnabled the raw rows are
								// kept without grouping, so enabled and disabled rows stay apart
								// for EXISTS. Otherwise rows are grouped per object with
								// MIN(arc_Enabled), so any disabled right makes the value 0.
								if(supportsAccess || hasFlags)
								{
									subSubQuery
										.AddFieldIf(!hasFlags,
											String.Empty
											, nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled)
											, settings.FieldNameAccessValue
										);
								}
								else
								{
									// In this case the query is grouped by arc_s_AccessObjectID,
									// so one disabled row makes the value 0.
									subSubQuery
										.AddField(
											String.Empty
											, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
											, settings.FieldNameAccessValue
										)
										.AddGroup(Fields.AccessRightsCache.arc_s_AccessObjectID);
								}
							}
						}
						break;
					// Relation rights are rights on this reference that come from another
					// reference. They are not grouped and are matched later on the row's ObjectID.
					case QueryTypeForAccess.RelationAccessesForObject:
						subSubQuery
							.WithOneOfTerm(Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs)
							.WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(Fields.AccessRightsCache.arc_FromReferenceID, OperationType.NotEqual, settings.ReferenceId)
							.WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
							.AddField(
								String.Empty
								, Fields.AccessRightsCache.arc_s_AccessObjectID
								, settings.FieldNameAccessObjectId
							)
							.AddFieldIf(!hasFlags,
								String.Empty
								, nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled)
								, settings.FieldNameAccessValue
							);
						break;
					// Stage rights are global to references (ReferenceID 0) and need a positive
					// stage id, with no author.
					case QueryTypeForAccess.AccessesForStages:
						subSubQuery
							.AddField(
								String.Empty
								, Fields.AccessRightsCache.arc_s_StageID
								, settings.FieldNameAccessObjectId
							)
							.AddFieldIf(!hasFlags,
								String.Empty
								, nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled)
								, settings.FieldNameAccessValue
							)
							.WithOneOfTerm(Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs)
							.WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.GreaterThan, 0);
						break;
					// No arc_UserID filter is added here. BuildCheckAccessQuery applies the user
					// side instead, by testing the row's AuthorID against the session's groups.
					case QueryTypeForAccess.AccessesForOwner:
						if(AccessGateway.UseCteAndUseExistsInCaseOptimization != UseCteAndUseExistsInCaseOptimizationType.None)
						{
							if(!hasFlags)
							{
								subSubQuery
									.AddField(
										String.Empty
										, Fields.AccessRightsCache.arc_Enabled
										, settings.FieldNameAccessValue
									);
							}
							else
							{
								subSubQuery
									.AddValueField(1
										, String.Empty
										, true
									);
							}
						}
						else
						{
							// Without flags the owner set is one aggregated row: a constant 0 as
							// the object id and MIN(arc_Enabled) as the value, so one disabled
							// author right denies.
							subSubQuery
							.AddValueField(0
								, settings.FieldNameAccessObjectId
								, true
							)
							.AddField(
								String.Empty
								, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
								, settings.FieldNameAccessValue
							);
						}
						// Owner rights must be tied to some author (arc_s_AuthorID > 0) and to no
						// stage.
						subSubQuery
							.WithTerm(
								Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(
								Fields.AccessRightsCache.arc_s_AuthorID, OperationType.GreaterThan, 0)
							.WithTerm(
								Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
							;
						break;
					default:
						// Any type not handled above throws NotSupportedException.
						throw new NotSupportedException(nameof(queryType));
				}

				return subSubQuery;
			}

			/// <summary>
			/// Creates one named set, either as a temporary table in the engine or as a CTE with an
			/// explicit column list whose body is query under RecursiveUnion. fieldNames must name
			/// the columns of query in order.
			/// </summary>
			private static void AddCteToRootQuery(SelectQueryBuilder rootQuery, String cteName, IEnumerable<String> fieldNames, SelectQueryBuilder query, QuerySettings settings)
			{
				if(CanCacheAccessRights(rootQuery, settings, out BasePrePostQueriesEngine baseEngine))
				{
					// When the engine reports false for the temporary table, no index query is
					// added either.
					if(!baseEngine.AddCreateTempTableQuery(query, cteName, true, true, false, true, true))
					{
						return;
					}

					// The index is added only with CreateIndexOnTemporaryTable. Its name is a new
					// global unique alias, and its fields are the same column list as the table.
					if(!AccessGateway.AccessCheckLinkedReferencesOptimization.HasFlag(AccessCheckLinkedReferencesOptimizationType.CreateIndexOnTemporaryTable))
					{
						return;
					}

					// SetSkipCreateIfIndexExists(false) and SetShowIndexExistsAssert(false) are
					// set on the builder before the index query is queued as a pre-query.
					var createIndexQuery = CreateIndexQueryBuilder.CreateTemporary(UniqueNaming.GenerateGlobalUniqueAlias(String.Empty), cteName, rootQuery.Database)
						.AddFields(fieldNames)
						.SetShowIndexExistsAssert(false)
						.SetSkipCreateIfIndexExists(false);
					baseEngine.AddPreQuery(createIndexQuery);
				}
				else
				{
					// On the CTE path the set becomes part of rootQuery's WITH clause, which is
					// why the callers test RecursiveQueriesList before building it again.
					rootQuery.CreateRecursiveQuery(cteName)
						.AddFields(fieldNames.ToArray())
						.RecursiveUnion.AddSelectQuery(query, true);
				}
			}

			/// <summary>
			/// Temporary tables are allowed only for linked-reference calls, with
			/// AccessCheckLinkedReferences on and UseTemporaryTable set, and with a pre/post
			/// queries engine stored in a query context. The parent query's context is checked
			/// first, then the query's own.
			/// </summary>
			private static Boolean CanCacheAccessRights(SelectQueryBuilder query, QuerySettings settings, out BasePrePostQueriesEngine basePrePostQueriesEngine)
			{
				Object context = null;
				QueryContext queryContext = query.Context,
					parentQueryContext = query.ParentQuery?.Context;
				// This is evaluated once for naming and again for each set in AddCteToRootQuery.
				// Both must give the same answer, otherwise names carrying an engine key would be
				// created as CTEs or the reverse.
				if(settings.IsLinkedReference
				&& AccessGateway.AccessCheckLinkedReferences
				&& AccessGateway.AccessCheckLinkedReferencesOptimization.HasFlag(AccessCheckLinkedReferencesOptimizationType.UseTemporaryTable)
				&& ((parentQueryContext?.TryGetValue(nameof(QueryContextKeys.BasePrePostQueriesEngine), out context) == true && context is BasePrePostQueriesEngine)
					|| (queryContext?.TryGetValue(nameof(QueryContextKeys.BasePrePostQueriesEngine), out context) == true && context is BasePrePostQueriesEngine)
					)
					)
				{
					basePrePostQueriesEngine = context as BasePrePostQueriesEngine;
					return true;
				}
				basePrePostQueriesEngine = null;
				return false;
			}

			/// <summary>
			/// Applies reference-wide rights to groups without per-object access. Object-instance
			/// groups return before any term is added.
			/// </summary>
			private static void AddCheckAccessRulesNoAccessRules(TermBlock termBlock, String tableAlias, Join joinSection, QuerySettings settings)
			{
				if(settings == null)
				{
					throw new ArgumentNullException(nameof(settings));
				}

				if(settings.ParameterGroup == null)
				{
					throw new ArgumentNullException(nameof(settings.ParameterGroup));
				}

				// Object-instance groups get no sets in AddAccessTerms, so there is nothing here
				// to test against.
				if(settings.ParameterGroup.IsObjectsInstancesImpl)
				{
					return;
				}

				var hasSeparateAccessForObjects = AccessGateway.UseCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled);
				// When tableAlias is the root table and the sets are not split, the objects set is
				// inner-joined as "t" with AccessObjectId = 0 and AccessValue = 1, which keeps all
				// rows or none.
				if(joinSection == null && !hasSeparateAccessForObjects)
				{
					var cteRootAccessQuery = settings.RootQuery
						.AddJoin(settings.AccessForObjects1Alias, _tmpAlias, JoinType.Inner, isTemporary: true)
						.On;
					cteRootAccessQuery.AddTerm(_tmpAlias, settings.FieldNameAccessObjectId, OperationType.Equal, 0);
					cteRootAccessQuery.AddTerm(_tmpAlias, settings.FieldNameAccessValue, OperationType.Equal, 1);
				}
				else
				{
					// Otherwise the rows need an enabled reference-wide right (EXISTS) and no
					// disabled one (NOT EXISTS), both built by BuildCheckAccessQuery against the
					// objects set.
					var tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
					{
						new OneOfTerm(BuildCheckAccessQuery(settings.AccessForObjects1Alias, true, tableAlias, settings)) { ExistsInSelect = true },
						new OneOfTerm(BuildCheckAccessQuery(settings.AccessForObjects1Alias, false, tableAlias, settings)) { ExistsInSelect = true, Not = true },
					};
					termBlock.Add(tmpTermBlock);
				}
			}

			/// <summary>
			/// Builds the per-object rule for access-enabled references from the objects, children,
			/// relation, owner and stage sets. Without flags it is a CASE whose deny branches (THEN
			/// 0) come first, then the EXISTS-on-enabled branches (THEN 1), then ELSE 0, compared
			/// with 1.
			/// </summary>
			private static void AddCheckAccessRules(TermBlock termBlock, String tableAlias, Join joinSection, QuerySettings settings)
			{
				DatabaseNaming nm = settings.nm;

				var objectIdField = nm.GetFieldName(tableAlias, SystemFields.ObjectID);
				var parentObjectIdField = nm.GetFieldName(tableAlias, SystemFields.ParentObjectID);
				// ParentObjectID IN (0, ObjectID) marks a top-level row, whose rights come from
				// the objects set. Other rows are checked against the children set.
				var valuesEquals = new List<Object> { 0, objectIdField };
				UseCteAndUseExistsInCaseOptimizationType useCteAndUseExistsInCaseOptimization = AccessGateway.UseCteAndUseExistsInCaseOptimization;
				bool hasFlags = useCteAndUseExistsInCaseOptimization != UseCteAndUseExistsInCaseOptimizationType.None;
				bool forceExistsNotExists = useCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.ExistsNotExists);
				bool newBlock = useCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.OrInsteadOfCase);
				bool hasSeparateAccessForObjects = useCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled);

				// The CASE is built on termBlock.Query, so its text uses that query's naming and
				// parameters.
				var accessCase = CaseFieldBuilder.BuildTemplate((QueryBuilder)termBlock.Query);
				// Deny branches are added only without flags. Because a CASE returns its first
				// matching branch, a top-level row with both an enabled and a disabled object
				// right matches the first WHEN, gets 0 and is dropped.
				if(!hasFlags)
				{
					accessCase
						.When(new TermBlock(termBlock.Query, LogicalOperatorType.And)
						{
							new OneOfTerm(parentObjectIdField, valuesEquals),
							new OneOfTerm(BuildCheckAccessQuery(settings.AccessForObjects1Alias, false, tableAlias, settings))
							{
								ExistsInSelect = true,
							}
						}).Then(0);

					if(settings.ParameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
					{
						accessCase
							.When(new TermBlock(termBlock.Query, LogicalOperatorType.And)
							{
								new OneOfTerm(parentObjectIdField, valuesEquals) { Not = true },
								new OneOfTerm(BuildCheckAccessQuery(settings.AccessForObjects2Alias, false, tableAlias, settings))
								{
									ExistsInSelect = true,
								}
							}).Then(0);
					}

					if(AccessGateway.EnableRelatedObjectsAccessCheck)
					{
						accessCase
							.When(new TermBlock(termBlock.Query, LogicalOperatorType.And)
							{
								new OneOfTerm(BuildCheckAccessQuery(settings.AccessFromRelationObjectsAlias, false, tableAlias, settings))
								{
									ExistsInSelect = true,
								}
							}).Then(0);
					}

					if(settings.SupportsOwner)
					{
						accessCase
							.When(new TermBlock(termBlock.Query, LogicalOperatorType.And)
							{
								new OneOfTerm(BuildCheckAccessQuery(settings.AccessForOwnerAlias, false, tableAlias, settings))
								{
									ExistsInSelect = true,
								}
							}).Then(0);
					}

					if(settings.SupportsStages)
					{
						accessCase
							.When(new TermBlock(termBlock.Query, LogicalOperatorType.And)
							{
								new OneOfTerm(BuildCheckAccessQuery(settings.AccessForStagesAlias, false, tableAlias, settings))
								{
									ExistsInSelect = true,
								}
							}).Then(0);
					}
				}

				// The AND block collects the NOT EXISTS tests and the OR block the EXISTS tests.
				// They stay null unless SeparateNotEnabled or OrInsteadOfCase is set.
				TermBlock accessOrBlock = null;
				TermBlock accessAndBlock = null;
				var condition1 = new List<TermBlockItem>(5);
				var condition2 = new List<TermBlockItem>(5);
				// With SeparateNotEnabled the structure is (NOT ENABLED: all NOT EXISTS) AND
				// (ENABLED: any EXISTS), so a row passes only with no disabled right in any set
				// and at least one enabled right.
				if(hasSeparateAccessForObjects)
				{
					TermBlock tb = termBlock.AddBlock(LogicalOperatorType.And);
					accessAndBlock = tb.AddBlock(LogicalOperatorType.And, "NOT ENABLED");
					accessOrBlock = tb.AddBlock(LogicalOperatorType.Or, "ENABLED");
				}
				else if(newBlock)
				{
					// Without split sets the OR block gets condition1. With ExistsNotExists each
					// of those blocks also carries its own NOT EXISTS, so each branch reads
					// "exists enabled and not exists disabled".
					accessOrBlock = termBlock.AddBlock(LogicalOperatorType.Or);
				}

				// The same oneOf term object is placed in the EXISTS block and, under
				// SeparateNotEnabled, in a second block for the NOT EXISTS test.
				var oneOf = new OneOfTerm(parentObjectIdField, valuesEquals);
				TermBlock tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
				{
					oneOf,
					new OneOfTerm(BuildCheckAccessQuery(settings.AccessForObjects1Alias, true, tableAlias, settings))
					{
						ExistsInSelect = true,
					}
				};
				condition1.Add(tmpTermBlock);
				// Without SeparateNotEnabled, tmpTermBlock is still the block already in
				// condition1, so the NOT EXISTS test is appended to it. Only the split case
				// creates a separate block for condition2.
				if(forceExistsNotExists)
				{
					if(hasSeparateAccessForObjects)
					{
						tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
						{
							oneOf,
						};
					}
					tmpTermBlock.AddOneOfNotExistsTerm(BuildCheckAccessQuery(settings.AccessForObjects1Alias, false, tableAlias, settings));
					condition2.Add(tmpTermBlock);
				}

				// Non-top-level rows of hierarchical groups are checked against the children set.
				if(settings.ParameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
				{
					TermBlockItem notOneOf;
					// Without flags the child test is ParentObjectID NOT IN (0, ObjectID). With
					// flags it is only ParentObjectID <> ObjectID, so a row with parent 0 and its
					// own non-zero id is also checked against the children set.
					if(!hasFlags)
					{
						notOneOf = new OneOfTerm(parentObjectIdField, valuesEquals)
						{
							Not = true,
						};
					}
					else
					{
						notOneOf = new Term(parentObjectIdField, OperationType.NotEqual, objectIdField);
					}
					tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
					{
						notOneOf,
						new OneOfTerm(BuildCheckAccessQuery(settings.AccessForObjects2Alias, true, tableAlias, settings))
						{
							ExistsInSelect = true,
						}
					};
					condition1.Add(tmpTermBlock);

					if(forceExistsNotExists)
					{
						if(hasSeparateAccessForObjects)
						{
							tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
							{
								notOneOf,
							};
						}
						tmpTermBlock.AddOneOfNotExistsTerm(BuildCheckAccessQuery(settings.AccessForObjects2Alias, false, tableAlias, settings));
						condition2.Add(tmpTermBlock);
					}
				}

				// Relation rights are matched on the row's ObjectID, not its parent. They are
				// checked only when AccessGateway.EnableRelatedObjectsAccessCheck is on.
				if(AccessGateway.EnableRelatedObjectsAccessCheck)
				{
					tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
					{
						new OneOfTerm(BuildCheckAccessQuery(settings.AccessFromRelationObjectsAlias, true, tableAlias, settings))
						{
							ExistsInSelect = true,
						}
					};
					condition1.Add(tmpTermBlock);

					if(forceExistsNotExists)
					{
						if(hasSeparateAccessForObjects)
						{
							tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And);
						}
						tmpTermBlock.AddOneOfNotExistsTerm(BuildCheckAccessQuery(settings.AccessFromRelationObjectsAlias, false, tableAlias, settings));
						condition2.Add(tmpTermBlock);
					}
				}

				// Owner rights apply when the row's AuthorID is one of the session's groups.
				// BuildCheckAccessQuery adds that test and no object match.
				if(settings.SupportsOwner)
				{
					tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
					{
						new OneOfTerm(BuildCheckAccessQuery(settings.AccessForOwnerAlias, true, tableAlias, settings))
						{
							ExistsInSelect = true,
						}
					};
					condition1.Add(tmpTermBlock);
					if(forceExistsNotExists)
					{
						if(hasSeparateAccessForObjects)
						{
							tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And);
						}
						tmpTermBlock.AddOneOfNotExistsTerm(BuildCheckAccessQuery(settings.AccessForOwnerAlias, false, tableAlias, settings));
						condition2.Add(tmpTermBlock);
					}
				}

				// Stage rights are matched on the row's StageID against the stage set.
				if(settings.SupportsStages)
				{
					tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And)
					{
						new OneOfTerm(BuildCheckAccessQuery(settings.AccessForStagesAlias, true, tableAlias, settings))
						{
							ExistsInSelect = true,
						}
					};
					condition1.Add(tmpTermBlock);
					if(forceExistsNotExists)
					{
						if(hasSeparateAccessForObjects)
						{
							tmpTermBlock = new TermBlock(termBlock.Query, LogicalOperatorType.And);
						}
						tmpTermBlock.AddOneOfNotExistsTerm(BuildCheckAccessQuery(settings.AccessForStagesAlias, false, tableAlias, settings));
						condition2.Add(tmpTermBlock);
					}
				}

				// With OrInsteadOfCase no CASE is emitted. The NOT EXISTS tests go to the AND
				// block only when the sets are split.
				if(newBlock)
				{
					if(hasSeparateAccessForObjects)
					{
						condition2.ForEach(x => accessAndBlock.Add(x));
					}
					condition1.ForEach(x => accessOrBlock.Add(x));
					return;
				}

				// Each condition1 block becomes WHEN ... THEN 1, after any deny branches added
				// above. The final term CASE ... = 1 keeps a row only if its first matching branch
				// is an allow branch.
				condition1.ForEach(x => accessCase.When(x, true).Then(1));

				accessCase.Else(0);

				termBlock.AddTerm(accessCase.ToString(), OperationType.Equal, 1);
			}

			/// <summary>
			/// Builds "SELECT 1 FROM &lt;set&gt; t WHERE ..." for EXISTS tests. With table alias d,
			/// the objects set and stateValue true it gives: SELECT 1 FROM &lt;objects set&gt; t
			/// WHERE t.AccessValue = 1 AND t.AccessObjectId = d.ParentObjectID. Links throw,
			/// because their sets have a different shape.
			/// </summary>
			private static SelectQueryBuilder BuildCheckAccessQuery(String fromCteName, Boolean stateValue, String tableAlias, QuerySettings settings)
			{
				if(settings.ParameterGroup.IsLink)
				{
					throw new NotSupportedException(nameof(settings.ParameterGroup.IsLink));
				}

				bool hasFlags = AccessGateway.UseCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled);
				// The row column compared with the set's AccessObjectId is ParentObjectID by
				// default, ObjectID for the relation set and StageID for the stage set. Names are
				// compared ignoring case.
				SystemFields id = SystemFields.ParentObjectID;
				if(String.Equals(fromCteName, settings.AccessFromRelationObjectsAlias, StringComparison.OrdinalIgnoreCase))
				{
					id = SystemFields.ObjectID;
				}
				else if(String.Equals(fromCteName, settings.AccessForStagesAlias, StringComparison.OrdinalIgnoreCase))
				{
					id = SystemFields.StageID;
				}

				// The owner set is not matched on any object column. The row's AuthorID must
				// instead be in the session's groups.
				var forOwnerAlias = String.Equals(fromCteName, settings.AccessForOwnerAlias, StringComparison.OrdinalIgnoreCase);

				// With SeparateNotEnabled, a test for disabled rights (stateValue false) reads the
				// matching AF_NE_ set through GetCteNameForNotEnabled. Tests for enabled rights
				// read the named set.
				SelectQueryBuilder subQuery = SelectQueryBuilder.Create(
					hasFlags && !stateValue ? settings.GetCteNameForNotEnabled(fromCteName) : fromCteName,
					_tmpAlias,
					settings.Gateway.Database,
					false,
					true
				)
					.AddValueField(1)
					.WithOneOfTermIf(forOwnerAlias, settings.TableAlias, SystemFields.AuthorID, settings.Gateway.Session.Access.UserGroupIDs)
				;
				// Only unsplit sets carry AccessValue, so only they are filtered on 1 or 0 here.
				if(!hasFlags)
				{
					subQuery.WithTerm(_tmpAlias, settings.FieldNameAccessValue, OperationType.Equal, stateValue ? 1 : 0);
				}
				// For groups without per-object access, the reference-wide row (AccessObjectId 0)
				// is required only when no optimisation flag is set. With flags every row of the
				// set counts.
				if(settings.SupportsAccess && !forOwnerAlias)
				{
					subQuery
						.WithTerm(_tmpAlias, settings.FieldNameAccessObjectId, OperationType.Equal, subQuery.Field(tableAlias, id));
				}
				else if(AccessGateway.UseCteAndUseExistsInCaseOptimization == UseCteAndUseExistsInCaseOptimizationType.None)
				{
					subQuery.Where
						.AddTermEquals(_tmpAlias, settings.FieldNameAccessObjectId, 0);
				}

				return subQuery;
			}

			/// <summary>
			/// Replaces the link join's source with the filtered subquery and clears the join
			/// hints, so only link rows that pass the check are joined.
			/// </summary>
			private static void BuildCheckAccessQueryForLink(String fromCteName, QuerySettings settings)
			{
				var subQuery = BuildCheckAccessQueryForLinkRaw(fromCteName, settings);
				settings.JoinSection.JoinByQuery = subQuery;
				settings.JoinSection.Hints = String.Empty;
			}

			/// <summary>
			/// Selects lnk.* from the link table and joins the link set three times. "a" matches
			/// the master object, "b" the slave object, and "d" the fallback row with ReferenceId 0
			/// and AccessObjectId 0.
			/// </summary>
			private static SelectQueryBuilder BuildCheckAccessQueryForLinkRaw(String fromCteName, QuerySettings settings)
			{
				DatabaseNaming nm = settings.nm;
				SystemFunctions sf = settings.Gateway.Database.SystemFunctions;
				// ISNULL(a, d) = 1 requires an enabled master right, object-specific first and
				// fallback second. ISNULL(b, d) <> 0 rejects a disabled slave right. With a
				// missing, d = 1 and b = 0, the second test fails and the link row is dropped. If
				// all three are missing, both comparisons are NULL and the row is dropped.
				var subQuery = SelectQueryBuilder.Create(settings.ParameterGroup, "lnk", settings.Gateway.Database)
					.AddSelectAllField("lnk")
					.WithTerm(sf.IsNull(nm.GetFieldName("a", settings.FieldNameAccessValue), nm.GetFieldName("d", settings.FieldNameAccessValue)), OperationType.Equal, 1)
					.WithTerm(sf.IsNull(nm.GetFieldName("b", settings.FieldNameAccessValue), nm.GetFieldName("d", settings.FieldNameAccessValue)), OperationType.NotEqual, 0)
					;

				// The master side is matched on the master group id and the unqualified MasterID
				// field of the link row. The slave side below uses the slave group id and SlaveID.
				subQuery.AddJoin(fromCteName, "a", JoinType.LeftOuter, isTemporary: true)
					.On.Add(new TermBlock(subQuery)
						{
							new Term(nm.GetFieldName("a", settings.FieldNameReferenceId), OperationType.Equal, settings.ParameterGroup.MasterGroupId),
							new Term(nm.GetFieldName("a", settings.FieldNameAccessObjectId), OperationType.Equal, nm.GetFieldName(LinkSystemFields.MasterID))
						}
					);
				subQuery.AddJoin(fromCteName, "b", JoinType.LeftOuter, isTemporary: true)
					.On.Add(new TermBlock(subQuery)
						{
							new Term(nm.GetFieldName("b", settings.FieldNameReferenceId), OperationType.Equal, settings.ParameterGroup.SlaveGroupId),
							new Term(nm.GetFieldName("b", settings.FieldNameAccessObjectId), OperationType.Equal, nm.GetFieldName(LinkSystemFields.SlaveID))
						}
					);
				// The fallback join comes from the CASE in BuildGetAccessForObjectBaseQuery, which
				// maps FromObjectID 0 to ReferenceId 0.
				subQuery.AddJoin(fromCteName, "d", JoinType.LeftOuter, isTemporary: true)
					.On.Add(new TermBlock(subQuery)
						{
							new Term(nm.GetFieldName("d", settings.FieldNameReferenceId), OperationType.Equal, 0),
							new Term(nm.GetFieldName("d", settings.FieldNameAccessObjectId), OperationType.Equal, 0),
						}
					);

				return subQuery;
			}

			/// <summary>
			/// Selects the branch of the CTE version of BuildGetAccessForObjectBaseQuery.
			/// BaseFunctions declares its own enum with the same member names, and the two types do
			/// not convert implicitly.
			/// </summary>
			internal enum QueryTypeForAccess
			{
				AccessesForObject,

				AccessesForStages,

				AccessesForOwner,

				RelationAccessesForObject,
			}
		}

		/// <summary>
		/// The shared building blocks. They join grouped access sets and a CASE into a query, which
		/// IncludeInToMainQuery and both CTE filter algorithms use. They also build the access
		/// rights path based on table functions, used for non-read commands and link ids.
		/// </summary>
		private class BaseFunctions
		{
			/// <summary>
			/// The single-element array {0}, used as the group list when the session has none.
			/// </summary>
			private static readonly Int32[] _zeroIntArray = new Int32[1];

			/// <summary>
			/// Branch selector for BaseFunctions.BuildGetAccessForObjectBaseQuery. Unlike the CTE
			/// version, every branch here groups with MIN(arc_Enabled).
			/// </summary>
			internal enum QueryTypeForAccess
			{
				AccessesForObject,

				AccessesForStages,

				AccessesForOwner,

				RelationAccessesForObject,
			}

			/// <summary>
			/// For groups without per-object access, joins the combined objects and children set
			/// under a new "afo" alias. Only its reference-wide row (AccessObjectId 0) with
			/// AccessValue 1 can satisfy the inner join.
			/// </summary>
			internal static void BuildTermsForReferenceWithOutSupportAccess(SelectQueryBuilder rootQuery, string tableAlias, Join joinSection, QuerySettings settings)
			{
				void AddFilterTermsForNoAccessReference(TermBlock tb, QuerySettings querySettings)
				{
					DatabaseNaming nm = querySettings.Gateway.Database.Naming;
					tb.AddTerm(nm.GetFieldName(querySettings.AccessForObjects1Alias, querySettings.FieldNameAccessObjectId), OperationType.Equal, 0);
					tb.AddTerm(nm.GetFieldName(querySettings.AccessForObjects1Alias, querySettings.FieldNameAccessValue), OperationType.Equal, 1);
				}

				string aliasPrefix = "afo";
				SelectQueryBuilder accessQuery = BuildGetAccessForObjectQuery(settings)
					.SetQueryName("SupportAccess: Off");
				// The alias must be in settings before the local function runs, because the filter
				// terms are written against settings.AccessForObjects1Alias.
				settings.AccessForObjects1Alias = UniqueNaming.GenerateGlobalUniqueAlias(aliasPrefix);

				// When tableAlias comes in through a LEFT OUTER join, the joined table is replaced
				// by a subquery of that table inner-joined to the access set. Denied rights then
				// null the joined columns instead of removing the root rows.
				if(settings.DataCanBeNull)
				{
					SelectQueryBuilder joinQuery = SelectQueryBuilder.Create(joinSection.Table, String.Empty, settings.Gateway.Database, false, false);
					AddFilterTermsForNoAccessReference(joinQuery.AddJoinQuery(accessQuery, settings.AccessForObjects1Alias, JoinType.Inner).On, settings);
					joinSection.JoinByQuery = joinQuery;
					joinSection.Hints = String.Empty;
					return;
				}

				// Otherwise the inner join goes on the given query itself, so all its rows are
				// removed when the user has no enabled reference-wide right.
				AddFilterTermsForNoAccessReference(rootQuery.AddJoinQuery(accessQuery, settings.AccessForObjects1Alias, JoinType.Inner).On, settings);
			}

			/// <summary>
			/// Left-joins the per-object sets onto rootQuery so that BuildAddTermsCase can read
			/// their values. Rows without a matching right get NULL and fall through to ELSE 0.
			/// </summary>
			internal static void BuildTermsForReferenceWithSupportAccess(SelectQueryBuilder rootQuery, string tableAlias, QuerySettings settings)
			{
				string aliasPrefix = "afo";
				DatabaseNaming nm = settings.Gateway.Database.Naming;
				// The query name records the algorithm and the relevant static settings, so
				// generated SQL shows which configuration produced the access subquery.
				string queryName = "SupportAccess: On; "
					+ $"{nameof(AccessGateway.AccessCheckAlgorithm)}: {AccessGateway.AccessCheckAlgorithm}; "
					+ $"{nameof(AccessGateway.AccessCheckInMainQuery)}: {AccessGateway.AccessCheckInMainQuery}; "
					+ $"{nameof(AccessGateway.EnableAdditionalReferencesAccessCheck)}:{AccessGateway.EnableAdditionalReferencesAccessCheck}; "
					+ $"{nameof(AccessGateway.EnableRelatedObjectsAccessCheck)}:{AccessGateway.EnableRelatedObjectsAccessCheck};";

				SelectQueryBuilder accessQuery = BuildGetAccessForObjectQuery(settings)
					.SetQueryName(queryName);
				settings.AccessForObjects1Alias = UniqueNaming.GenerateGlobalUniqueAlias(aliasPrefix);
				settings.AccessForObjects2Alias = UniqueNaming.GenerateGlobalUniqueAlias(aliasPrefix);

				// The objects set is matched on the row's ParentObjectID. Its AccessForChildren
				// column carries the children rights, so no separate children join is needed.
				rootQuery.AddJoinQuery(accessQuery, settings.AccessForObjects1Alias, JoinType.LeftOuter)
					.On.AddTerm(nm.GetFieldName(settings.AccessForObjects1Alias, settings.FieldNameAccessObjectId), OperationType.Equal, nm.GetFieldName(tableAlias, SystemFields.ParentObjectID));

				// AccessForObjects2Alias is used here for the relation set, which is matched on
				// the row's own ObjectID.
				if(AccessGateway.EnableRelatedObjectsAccessCheck)
				{
					accessQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.RelationAccessesForObject, Array.Empty<int>(), settings);
					rootQuery.AddJoinQuery(accessQuery, settings.AccessForObjects2Alias, JoinType.LeftOuter)
						.On.AddTerm(nm.GetFieldName(settings.AccessForObjects2Alias, settings.FieldNameAccessObjectId), OperationType.Equal, nm.GetFieldName(tableAlias, SystemFields.ObjectID));
				}

				// The owner set is one aggregated row (no GROUP BY, constant object id), so a
				// cross join adds its value to every row without multiplying them.
				if(settings.SupportsOwner)
				{
					settings.AccessForOwnerAlias = UniqueNaming.GenerateGlobalUniqueAlias("afowner");
					accessQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForOwner, new int[1], settings);
					rootQuery.AddJoinQuery(accessQuery, settings.AccessForOwnerAlias, JoinType.CrossJoin);
				}

				// The stage set is grouped per stage and matched on the row's StageID through the
				// StageID column.
				if(settings.SupportsStages)
				{
					settings.AccessForStagesAlias = UniqueNaming.GenerateGlobalUniqueAlias("afs");
					accessQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForStages, new int[1], settings);
					rootQuery.AddJoinQuery(accessQuery, settings.AccessForStagesAlias, JoinType.LeftOuter)
						.On.AddTerm(nm.GetFieldName(settings.AccessForStagesAlias, settings.FieldNameStageID), OperationType.Equal, nm.GetFieldName(tableAlias, SystemFields.StageID));
				}
			}

			/// <summary>
			/// Joins a link set (direction 0) that requires AccessValue = 1. The alias includes the
			/// reference id, for example "aflink_12" plus a unique suffix. The ON clause tests only
			/// the value and matches no object id.
			/// </summary>
			internal static void BuildTermsForLink(SelectQueryBuilder rootQuery, string tableAlias, Join joinSection, QuerySettings settings)
			{
				string alias = UniqueNaming.GenerateGlobalUniqueAlias($"aflink_{settings.ReferenceId}");
				SelectQueryBuilder accessQuery = BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, new int[1], settings)
					.SetQueryName("Check access for Link");

				// As for references, an outer-joined link table is wrapped in a subquery, so
				// failed access nulls the joined columns instead of dropping root rows.
				if(settings.DataCanBeNull)
				{
					SelectQueryBuilder joinQuery = SelectQueryBuilder.Create(joinSection.Table, String.Empty, settings.Gateway.Database, false, false);
					joinQuery.AddJoinQuery(accessQuery, alias, JoinType.Inner)
						.On.AddTerm(settings.nm.GetFieldName(alias, settings.FieldNameAccessValue), OperationType.Equal, 1);
					joinSection.JoinByQuery = joinQuery;
					joinSection.Hints = String.Empty;
					return;
				}

				rootQuery.AddJoinQuery(accessQuery, alias, JoinType.Inner)
					.On.AddTerm(settings.nm.GetFieldName(alias, settings.FieldNameAccessValue), OperationType.Equal, 1);
			}

			/// <summary>
			/// Combines two grouped sets with a FULL OUTER JOIN on object id: "afo_o" (directions 0
			/// and 2) and "afo_c" (directions 0 and 1). Each output row has one object id with
			/// separate values for the object itself and for its children.
			/// </summary>
			private static SelectQueryBuilder BuildGetAccessForObjectQuery(QuerySettings settings)
			{
				DatabaseNaming nm = settings.Gateway.Database.Naming;
				SystemFunctions sf = settings.Gateway.Database.SystemFunctions;
				// The object id comes from whichever side has it, the children side first.
				string accessObjectIdField = sf.IsNull(nm.GetFieldName("afo_c", settings.FieldNameAccessObjectId), nm.GetFieldName("afo_o", settings.FieldNameAccessObjectId));

				// Missing values become -1, which matches neither 0 nor 1 in BuildAddTermsCase. An
				// object with only an enabled children right gives (id, -1, 1), so its own row
				// falls through and its children pass.
				SelectQueryBuilder query = SelectQueryBuilder.Create(BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, new[] { 0, 2 }, settings), "afo_o", settings.Gateway.Database, false)
					.SetQueryName("BaseAccesses")
					.AddField(String.Empty, accessObjectIdField, settings.FieldNameAccessObjectId)
					.AddField(String.Empty, sf.IsNull(nm.GetFieldName("afo_o", settings.FieldNameAccessValue), -1), settings.FieldNameAccessValue)
					.AddField(String.Empty, sf.IsNull(nm.GetFieldName("afo_c", settings.FieldNameAccessValue), -1), settings.FieldNameAccessForChildren);

				// The FULL OUTER JOIN keeps objects that have only one kind of right.
				query.AddJoinQuery(BuildGetAccessForObjectBaseQuery(QueryTypeForAccess.AccessesForObject, new[] { 0, 1 }, settings), "afo_c", JoinType.FullOuter)
					.On.AddTerm(nm.GetFieldName("afo_o", settings.FieldNameAccessObjectId), OperationType.Equal, nm.GetFieldName("afo_c", settings.FieldNameAccessObjectId));

				// This name replaces "BaseAccesses", and both callers set their own name
				// afterwards.
				query.QueryName = $"{nameof(AccessGateway.EnableRelatedObjectsAccessCheck)} = {AccessGateway.EnableRelatedObjectsAccessCheck}; "
					+ $"{nameof(AccessGateway.AccessCheckAlgorithm)} = {AccessGateway.AccessCheckAlgorithm}";
				return query;
			}

			/// <summary>
			/// Builds the CASE that decides each row from the joined sets and adds "CASE = 1" to
			/// rootQuery.Where. The order of branches is: a missing outer-join row passes, then
			/// every deny, then every allow, then ELSE 0, so any matching deny wins.
			/// </summary>
			internal static void BuildAddTermsCase(SelectQueryBuilder rootQuery, string tableAlias, QuerySettings settings)
			{
				DatabaseNaming nm = settings.Gateway.Database.Naming;
				// Without owner support the author column text is the database NULL literal. Only
				// the SupportsOwner branches use it.
				string authorIdField = settings.SupportsOwner
					? nm.GetFieldName(tableAlias, SystemFields.AuthorID)
					: settings.Gateway.Database.ValuesManager.NullValueString;
				string objectIdField = nm.GetFieldName(tableAlias, SystemFields.ObjectID);
				string parentObjectIdField = nm.GetFieldName(tableAlias, SystemFields.ParentObjectID);
				string accessValueField = nm.GetFieldName(settings.AccessForObjects1Alias, settings.FieldNameAccessValue);
				string accessForChildrenField = nm.GetFieldName(settings.AccessForObjects1Alias, settings.FieldNameAccessForChildren);
				string relatedAccessValueField = nm.GetFieldName(settings.AccessForObjects2Alias, settings.FieldNameAccessValue);

				CaseField accessCase = CaseFieldBuilder.BuildTemplate(rootQuery);

				// A NULL ObjectID means the outer join found no row. It maps to 1, so the root row
				// is not removed by the access term.
				if(settings.DataCanBeNull)
				{
					accessCase.When(new TermBlock(rootQuery)
					{
						new Term(objectIdField, OperationType.Is, "NULL")
					}).Then(1);
				}

				// A disabled relation right is tested first, so it denies even when the row's own
				// rights allow.
				if(AccessGateway.EnableRelatedObjectsAccessCheck)
				{
					accessCase.When(new TermBlock(rootQuery, LogicalOperatorType.And, "LinkedAccess_Object")
					{
						new Term(relatedAccessValueField, OperationType.Equal, 0)
					}).Then(0);
				}

				// Top-level rows (parent equals self, or parent 0) are denied when the object
				// value is 0. Child rows are denied when the parent's AccessForChildren is 0. A
				// value of -1 matches neither and falls through.
				accessCase.When(new TermBlock(rootQuery)
				{
					new Term(parentObjectIdField, OperationType.Equal, objectIdField),
					new Term(accessValueField, OperationType.Equal, 0)
				}).Then(0);
				accessCase.When(new TermBlock(rootQuery)
				{
					new Term(parentObjectIdField, OperationType.Equal, 0),
					new Term(accessValueField, OperationType.Equal, 0)
				}).Then(0);
				// For a child row with id 10 and parent 3, the value read is the AccessForChildren
				// of object 3. If that is 1 and no earlier deny matched, the allow branch further
				// down returns 1.
				accessCase.When(new TermBlock(rootQuery)
				{
					new Term(objectIdField, OperationType.NotEqual, parentObjectIdField),
					new Term(accessForChildrenField, OperationType.Equal, 0)
				}).Then(0);

				// The owner deny applies only when the row's author is one of the session's groups
				// and the owner set's value is 0.
				if(settings.SupportsOwner)
				{
					var ownerDeniedBlock = new TermBlock(rootQuery)
					{
						new Term(nm.GetFieldName(settings.AccessForOwnerAlias, settings.FieldNameAccessForOwner), OperationType.Equal, 0)
					};
					ownerDeniedBlock.AddOneOfTerm(authorIdField, settings.Gateway.Session.Access.UserGroupIDs);
					accessCase.When(ownerDeniedBlock).Then(0);
				}

				if(settings.SupportsStages)
				{
					accessCase.When(new TermBlock(rootQuery)
					{
						new Term(nm.GetFieldName(settings.AccessForStagesAlias, settings.FieldNameAccessForStage), OperationType.Equal, 0)
					}).Then(0);
				}

				// The allow branches repeat the deny tests with 1. A row passes only through one
				// of them, so a row with no rights anywhere gets ELSE 0.
				if(AccessGateway.EnableRelatedObjectsAccessCheck)
				{
					accessCase.When(new TermBlock(rootQuery, LogicalOperatorType.And, "LinkedAccess_Object")
					{
						new Term(relatedAccessValueField, OperationType.Equal, 1)
					}).Then(1);
				}

				accessCase.When(new TermBlock(rootQuery)
				{
					new Term(parentObjectIdField, OperationType.Equal, objectIdField),
					new Term(accessValueField, OperationType.Equal, 1)
				}).Then(1);
				accessCase.When(new TermBlock(rootQuery)
				{
					new Term(parentObjectIdField, OperationType.Equal, 0),
					new Term(accessValueField, OperationType.Equal, 1)
				}).Then(1);
				accessCase.When(new TermBlock(rootQuery)
				{
					new Term(objectIdField, OperationType.NotEqual, parentObjectIdField),
					new Term(accessForChildrenField, OperationType.Equal, 1)
				}).Then(1);

				if(settings.SupportsOwner)
				{
					var ownerAllowedBlock = new TermBlock(rootQuery)
					{
						new Term(nm.GetFieldName(settings.AccessForOwnerAlias, settings.FieldNameAccessForOwner), OperationType.Equal, 1)
					};
					ownerAllowedBlock.AddOneOfTerm(authorIdField, settings.Gateway.Session.Access.UserGroupIDs);
					accessCase.When(ownerAllowedBlock).Then(1);
				}

				if(settings.SupportsStages)
				{
					accessCase.When(new TermBlock(rootQuery)
					{
						new Term(nm.GetFieldName(settings.AccessForStagesAlias, settings.FieldNameAccessForStage), OperationType.Equal, 1)
					}).Then(1);
				}

				// Every row that matches no branch is denied.
				accessCase.Else(0);

				// Several tables checked in one root query share a single WHERE term. The first
				// call stores its term under a key built from the root query's hash code, and
				// later calls extend that term instead of adding another.
				rootQuery.WithContext();
				// The key combines QueryContextKeys.AccessTerm with rootQuery.GetHashCode(), so it
				// stays per root query while that hash is stable.
				string contextKey = $"{QueryContextKeys.AccessTerm}_{rootQuery.GetHashCode()}";
				// Each later call appends " + CASE" and raises the right side by one. After three
				// tables the term reads CASE1 + CASE2 + CASE3 = 3, which holds only if every
				// table's CASE is 1. A stored right side that is not an int throws.
				if(rootQuery.Context.TryGetValue(contextKey, out Object contextValue))
				{
					var accessTerm = (Term)contextValue;
					Int32? termsCount = accessTerm.SecondOperand as Int32?;
					if(!termsCount.HasValue)
					{
						throw new NullReferenceException(nameof(accessTerm.SecondOperand));
					}
					accessTerm.SecondOperand = termsCount.Value + 1;
					accessTerm.FirstOperand = accessTerm.FirstOperand + $" + {accessCase}";
					return;
				}

				// The first term is CASE = 1 and is stored for later calls to extend.
				Term term = rootQuery.Where.AddTerm(accessCase.ToString(), OperationType.Equal, 1);
				rootQuery.Context[contextKey] = term;
			}

			/// <exception cref="NotSupportedException"><paramref name="queryType"/> нельзя обработать.</exception>
			internal static SelectQueryBuilder BuildGetAccessForObjectBaseQuery(QueryTypeForAccess queryType, Int32[] directions, QuerySettings settings)
			{
				// The same base filters as the CTE version: command, optional directions and the
				// validity window. Every branch here is aggregated with MIN(arc_Enabled), so one
				// disabled right makes the value 0. The stage and owner branches use their own
				// column names, AccessForStage and AccessForOwner.
				SystemFunctions sf = settings.Gateway.Database.SystemFunctions;
				DatabaseNaming nm = settings.Gateway.Database.Naming;
				string nowFunc = sf.Now();

				SelectQueryBuilder subSubQuery = SelectQueryBuilder.Create(SystemTables.AccessRightsCache, settings.Gateway.Database)
					.WithTerm(Fields.AccessRightsCache.arc_CommandID, OperationType.Equal, (Int32)settings.Command)
					.WithOneOfTermIf(
						directions.Length > 0,
						Fields.AccessRightsCache.arc_AccessDirection, directions)
					.WithTerm(Fields.AccessRightsCache.arc_StartDate, OperationType.LessThanOrEqual, nowFunc)
					.WithTerm(Fields.AccessRightsCache.arc_EndDate, OperationType.GreaterThanOrEqual, nowFunc);

				switch(queryType)
				{
					// Object rights from this reference itself (FromReferenceID equal to
					// ReferenceID), not tied to an author or stage, grouped per access object.
					case QueryTypeForAccess.AccessesForObject:
						subSubQuery
							.AddField(
								String.Empty
								, Fields.AccessRightsCache.arc_s_AccessObjectID
								, settings.FieldNameAccessObjectId
							)
							.AddField(
								String.Empty
								, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
								, settings.FieldNameAccessValue
							)
							.WithOneOfTerm(Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs)
							.WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(Fields.AccessRightsCache.arc_FromReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
							.AddGroup(Fields.AccessRightsCache.arc_s_AccessObjectID);
						break;
					// Relation rights come from other references. Grouped per object, they are
					// matched by BuildTermsForReferenceWithSupportAccess on the row's ObjectID.
					case QueryTypeForAccess.RelationAccessesForObject:
						subSubQuery
							.SetQueryName("RelationAccessForObjects")
							.AddField(
								String.Empty
								, Fields.AccessRightsCache.arc_s_AccessObjectID
								, settings.FieldNameAccessObjectId
							)
							.AddField(
								String.Empty
								, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
								, settings.FieldNameAccessValue
							)
							.WithOneOfTerm(Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs)
							.WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(Fields.AccessRightsCache.arc_FromReferenceID, OperationType.NotEqual, settings.ReferenceId)
							.WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
							.AddGroup(Fields.AccessRightsCache.arc_s_AccessObjectID);
						break;
					// Stage rights are reference-independent (ReferenceID 0), grouped per positive
					// stage id and exposed as StageID and AccessForStage.
					case QueryTypeForAccess.AccessesForStages:
						subSubQuery
							.SetQueryName("StagesAccess")
							.AddField(
								String.Empty
								, Fields.AccessRightsCache.arc_s_StageID
								, settings.FieldNameStageID
							)
							.AddField(
								String.Empty
								, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
								, settings.FieldNameAccessForStage
							)
							.WithOneOfTerm(Fields.AccessRightsCache.arc_UserID, settings.Gateway.Session.Access.UserGroupIDs)
							.WithTerm(Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_AuthorID, OperationType.Equal, 0)
							.WithTerm(Fields.AccessRightsCache.arc_s_StageID, OperationType.GreaterThan, 0)
							.AddGroup(Fields.AccessRightsCache.arc_s_StageID);
						break;
					// One aggregated row with no user filter and no grouping. The user side is
					// checked in BuildAddTermsCase by testing the row's AuthorID against the
					// session's groups.
					case QueryTypeForAccess.AccessesForOwner:
						subSubQuery
							.SetQueryName("AccessForOwner")
							.AddValueField(0
								, settings.FieldNameAccessObjectId
								, true
							)
							.AddField(
								String.Empty
								, sf.Min(nm.GetFieldName(Fields.AccessRightsCache.arc_Enabled))
								, settings.FieldNameAccessForOwner
							)
							.WithTerm(
								Fields.AccessRightsCache.arc_ReferenceID, OperationType.Equal, settings.ReferenceId)
							.WithTerm(
								Fields.AccessRightsCache.arc_s_AuthorID, OperationType.GreaterThan, 0)
							.WithTerm(
								Fields.AccessRightsCache.arc_s_StageID, OperationType.Equal, 0)
							;
						break;
					default:
						throw new NotSupportedException(nameof(queryType));
				}

				return subSubQuery;
			}

			/// <summary>
			/// Adds the cached-rights check for object reads. It delegates to
			/// CachedAccessTermsBuilder for generation-2 caches on full selects outside joins.
			/// Otherwise it builds a scalar subquery over the rights cache, optionally multiplied
			/// by a link-rights function, and requires its value to exceed 1.
			/// </summary>
			internal static void AddMainObjectAccessTermsCache(
				Gateway gateway,
				SelectQueryBuilder mainQuery,
				TermBlock termBlock,
				ParameterGroup group,
				IReadOnlyCollection<Int32> objectIds,
				AccessCommandId command,
				String tableAlias,
				AccessRightsManager.CredentialAccessState credentialAccessState = AccessRightsManager.CredentialAccessState.None)
			{
				// The options decide whether inherited links, stages and objects take part. They
				// are computed once and used throughout the rest of the method.
				AccessRightsOptions accessRightsOptions = CreateAccessCheckingOptions(group, gateway.Database, command, gateway.UserId, credentialAccessState, objectIds);

				// Count-only selects and term blocks belonging to a join keep the inline subquery
				// built below.
				if(AccessRightsCacheGateway.ReadCacheGeneration == 2
				&& mainQuery != null && mainQuery.SelectMode != SelectMode.CountOnly
				&& termBlock.Join == null
				)
				{
					CachedAccessTermsBuilder.AddCachedAccessTerms(gateway, mainQuery, termBlock, group, command, tableAlias, accessRightsOptions);
					return;
				}

				// Parameters are added to the query that owns termBlock, because the subqueries
				// below are embedded as text in its terms.
				QueryBuilder queryBuilder = (QueryBuilder)termBlock.Query;

				var userId = gateway.Session.UserId;

				// A session without groups is treated as the single group 0. Sorting gives the
				// group parameter a stable order.
				var groupsIds = (gateway.Session.Access.UserGroupIDs
					?? new List<Int32> { 0 }
					).ToList();
				groupsIds.Sort();

				// usersIds is the group list with the user id put first when it is missing. For
				// groups {7, 3} and user 5 it becomes [5, 3, 7].
				var usersIds = new List<Int32>(groupsIds);
				if(!usersIds.Contains(userId))
				{
					usersIds.Insert(0, userId);
				}

				// groupList is created only when inherited links are checked. The later use of
				// groupList.ParameterName is guarded by the same option, so it is never read while
				// still null.
				DbParameter groupList = null, commandTable = null;

				//Список групп на которых проверяется наследование линков
				if((accessRightsOptions & AccessRightsOptions.CheckInheritedLinks) == AccessRightsOptions.CheckInheritedLinks)
				{
					// On platforms other than Oracle the sorted groups are sent as a table-valued
					// parameter of type xRefsIntArrayTable.
					using(DataTable dtxRefsIntArrayTable = LinkInheritedAccessHelper.CreateXrefsIntArrayTable(groupsIds))
					{
						DatabaseValuesManager vm = gateway.Database.ValuesManager;
						// On Oracle two scalar parameters are added instead, the user id and the
						// command id. The link function receives the first of them as its users
						// argument.
						if(gateway.Database.DatabaseServer != DatabaseServerType.Oracle)
						{
							groupList = vm.CreateParameter(ParameterTypeId.DataTable, -1, dtxRefsIntArrayTable,
								false, ParameterTypeId.DataTable, false, typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name);
						}
						else
						{
							groupList = vm.CreateParameter(ParameterTypeId.Int, -1, userId,
								false, ParameterTypeId.Int, false, "");
							commandTable = vm.CreateParameter(ParameterTypeId.Int, -1, (Int32)command,
								false, ParameterTypeId.Int, false, "");
						}

						queryBuilder.Parameters.Add(groupList);
						if(gateway.Database.DatabaseServer == DatabaseServerType.Oracle)
						{
							queryBuilder.Parameters.Add(commandTable);
						}
					}
				}

				// The final comparison goes into a new sub-block of termBlock.
				TermBlock supportAccessBlock = termBlock.AddBlock();
				var statementBuilder = new StringBuilder();

				// The scalar subquery aliases the rights cache as "acr".
				var queryGetXObjectAccessLevel = SelectQueryBuilder.Create<SystemTables>(SystemTables.AccessRightsCache, "acr", gateway.Database);
				// The selected expression is CASE WHEN MIN(enabled) IS NULL THEN 1 WHEN
				// MIN(enabled) = 0 THEN NULL ELSE 2 END. No matching right gives 1, which fails "1
				// < value". Any disabled right gives NULL, which also fails. Only all-enabled
				// rights give 2 and pass.
				var excludeDisabledCommands = $" (CASE WHEN (MIN({queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_Enabled)}) IS NULL) THEN {queryGetXObjectAccessLevel.Escape(1)} WHEN (MIN({queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_Enabled)}) = {queryGetXObjectAccessLevel.Escape(0)}) THEN NULL ELSE {queryGetXObjectAccessLevel.Escape(2)} END)";

				queryGetXObjectAccessLevel.AddField(gateway.Database.Naming.GetFieldName(String.Empty, excludeDisabledCommands, "Enabled"));

				queryGetXObjectAccessLevel.Where
					.AddTerm(queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_CommandID), "=", queryGetXObjectAccessLevel.Escape((Int32)command));

				// The rights taken into account are the OR of these alternatives: stage rights
				// matching the row's stage, author rights matching the row's author, and the base
				// reference or object rights.
				TermBlock statementWhereBlock = queryGetXObjectAccessLevel.Where.AddBlock(LogicalOperatorType.Or);

				// Stage rights count only for rows with a non-zero StageID and only when the cache
				// row's stage equals it.
				if(group.SupportsStages)
				{
					TermBlock orBlock = statementWhereBlock.AddBlock();
					orBlock.AddTerm(
						gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.StageID.EnumToString()),
						"<>",
						queryGetXObjectAccessLevel.Escape(0));
					orBlock.AddTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_s_StageID),
						"=",
						gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.StageID.EnumToString()));
				}

				// Author rights need a positive author access group. The cache row must belong to
				// this reference and carry the row's AuthorID.
				if(group.AuthorAccessGroupId > 0)
				{
					TermBlock orBlock = statementWhereBlock.AddBlock();
					orBlock.AddTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_ReferenceID),
						"=",
						queryGetXObjectAccessLevel.Escape(group.Key.Id));
					orBlock.AddTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_s_AuthorID),
						"<>",
						queryGetXObjectAccessLevel.Escape(0));
					orBlock.AddTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_s_AuthorID),
						"=",
						gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.AuthorID.EnumToString()));
				}

				// условие для обязательного (для верхних объектов) или запасного (для нижних объектов) выполнения условия проверки доступа до объекта
				TermBlock enabledCommandBlock = statementWhereBlock.AddBlock();

				// With CheckStages, reference-wide rights stored under reference 0 also count.
				// Otherwise only rights of this reference count.
				if((accessRightsOptions & AccessRightsOptions.CheckStages) == AccessRightsOptions.CheckStages)
				{
					enabledCommandBlock.AddOneOfTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_ReferenceID)
						, new[] { 0, group.Key.Id });
				}
				else
				{
					enabledCommandBlock.AddTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_ReferenceID),
						"=",
						group.Key.Id);
				}

				enabledCommandBlock.AddTerm(
					queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_s_StageID),
					"=",
					queryGetXObjectAccessLevel.Escape(0));

				enabledCommandBlock.AddTerm(
					queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_s_AuthorID),
					"=",
					queryGetXObjectAccessLevel.Escape(0));

				// With CheckObjects the base rights must target the row's ParentObjectID, and for
				// complex hierarchies the direction rules below are added.
				if((accessRightsOptions & AccessRightsOptions.CheckObjects) == AccessRightsOptions.CheckObjects)
				{
					enabledCommandBlock.AddTerm(
						queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_s_AccessObjectID),
						"=",
						gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.ParentObjectID.EnumToString()));

					// The direction rule applies only when the group's cached options contain a
					// non-"0" arc_AccessDirection and the hierarchy is Complex.
					var options = ParameterGroupOptionsCache.FindOptions(group.Key.Id);
					if(options != null
						&& options.TryGetValue(Fields.AccessRightsCache.arc_AccessDirection.EnumToString(), out var accessDirection)
						&& accessDirection != "0")
					{
						// Two sub-blocks are created with AddBlockInversed inside an OR block. One
						// pairs ParentObjectID <> ObjectID with directions 0 and 1, the other
						// pairs ParentObjectID = ObjectID with directions 0 and 2.
						if(group.HierarchyType == ParameterGroupHierarchyType.Complex)
						{
							var refAlias = tableAlias;
							var tmpTermBlock1 = enabledCommandBlock.AddBlock(LogicalOperatorType.Or, "Направление доступов");
							var tmpTermBlock2 = tmpTermBlock1.AddBlockInversed();
							tmpTermBlock2.AddTerm(
								queryGetXObjectAccessLevel.Field(refAlias, SystemFields.ParentObjectID),
								"<>",
								queryGetXObjectAccessLevel.Field(refAlias, SystemFields.ObjectID)
								);
							tmpTermBlock2.AddOneOfTerm(
								queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_AccessDirection),
								new[] { 0, 1 });
							var tmpTermBlock3 = tmpTermBlock1.AddBlockInversed();
							tmpTermBlock3.AddTerm(
								queryGetXObjectAccessLevel.Field(refAlias, SystemFields.ParentObjectID),
								"=",
								queryGetXObjectAccessLevel.Field(refAlias, SystemFields.ObjectID)
								);
							tmpTermBlock3.AddOneOfTerm(
								queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_AccessDirection),
								new[] { 0, 2 });
						}
					}
				}

				// Rights count for the user id itself as well as for every group in usersIds.
				queryGetXObjectAccessLevel.Where.AddOneOfTerm(
					queryGetXObjectAccessLevel.Field(Fields.AccessRightsCache.arc_UserID), usersIds);

				// The subquery is embedded as parenthesised SQL text.
				statementBuilder.Append($"({queryGetXObjectAccessLevel})");

				// тут последовательность выполнения условий проверки важна, сначала проверяются наследуемые линки потом обычные
				if((accessRightsOptions & AccessRightsOptions.CheckInheritedLinks) == AccessRightsOptions.CheckInheritedLinks)
				{
					// The link-rights statement is appended after the cache subquery with " * ". A
					// value of 2 multiplied by a link value of 1 stays 2 and passes, while a link
					// value of 0 gives 0 and fails.
					Query getLinkStatement = BuildSelectGetLinkAccessRights(gateway, group, command, tableAlias, groupList.ParameterName);
					String addLinkStatement = $" ({getLinkStatement}) ";

					// The builder already holds the cache subquery at this point, so the
					// multiplication sign is always written.
					if(statementBuilder.Length > 0)
					{
						statementBuilder.Append(" * ");
					}
					statementBuilder.Append(addLinkStatement);
				}

				// The term is written as "1 < (expression)", so NULL or values up to 1 exclude the
				// row.
				supportAccessBlock.AddTerm((String)queryGetXObjectAccessLevel.Escape(1), "<", statementBuilder.ToString());
			}

			/// <summary>
			/// Builds allow and deny tests from database table functions. When disabled command
			/// groups exist, no denying group may be found. At least one allowing group must be
			/// found, and with inherited links both kinds of test are repeated through
			/// xGetAccessObjectGroupsAll.
			/// </summary>
			internal static void AddMainObjectAccessTerms(
				Gateway gateway, TermBlock termBlock, ParameterGroup parameterGroup,
				AccessCommandId command, String tableAlias,
				AccessRightsManager.CredentialAccessState credentialAccessState = AccessRightsManager.CredentialAccessState.None,
				IReadOnlyCollection<Int32> objectIds = null)
			{
				// A missing query or group adds nothing and does not throw.
				if(termBlock?.Query == null || parameterGroup == null)
				{
					return;
				}

				DatabaseGateway database = gateway.Database;

				var referenceId = parameterGroup.Key.Id;

				// The options decide below whether the inherited-link tests are added.
				AccessRightsOptions accessRightsOptions = CreateAccessCheckingOptions(parameterGroup, database, command, gateway.UserId, credentialAccessState, objectIds);

				// On Oracle the function results are joined on the T_FullAccessRight ONE_ column
				// instead of AccessGroupID.
				var isOracle = database.DatabaseServer == DatabaseServerType.Oracle;
				var value = isOracle ? SystemTypes.Oracle.T_FullAccessRight.ONE_.EnumToString() : Fields.xAccessRights.AccessGroupID.EnumToString();
				var userId = gateway.Session.UserId;

				// Groups the user may act on behalf of, through credentials, are merged with the
				// session groups into the combined list, without duplicates.
				IEnumerable<Int32> credentialUserGroupIds = CredentialAccessRightsManager.GetOnBehalfOf(database, userId, credentialAccessState,
					CredentialTargetTypesExtensions.GetCredentialTargetType(command), command, true, referenceId, objectIds);

				IList<Int32> userGroupIds = gateway.Session.Access.UserGroupIDs;
				// combinedIds feeds only the combined-users parameter. The plain users parameter
				// keeps the session groups alone.
				List<Int32> combinedIds = userGroupIds.Concat(credentialUserGroupIds).Distinct().ToList();
				// Table-valued parameters exist only off Oracle, so on Oracle both tables stay
				// null.
				DataTable dtxUsersIntArrayTable = isOracle ? null : LinkInheritedAccessHelper.CreateXrefsIntArrayTable(userGroupIds);
				DataTable dtxCombinedIntArrayTable = isOracle ? null : LinkInheritedAccessHelper.CreateXrefsIntArrayTable(combinedIds);

				QueryBuilder queryBuilder = (QueryBuilder)termBlock.Query;
				// On Oracle these names are literal arguments: the user id for both user lists,
				// "1" and "0" for the enabled and disabled group lists, and the command number.
				// Off Oracle they are replaced by parameter names, and the command argument is
				// dropped.
				var name_t_xUsers = userId.ToString();
				var name_t_xCombinedUsers = userId.ToString();
				var name_t_xGroups = "1";
				var name_t_xAccessGroups = "0";
				var tmpAllReadCommand = ((Int32)command).ToString();

				DbParameter[] dbParams = null;

				if(!isOracle)
				{
					DatabaseValuesManager vm = database.ValuesManager;

					// The four parameters are, in order, session groups, enabled command groups,
					// disabled command groups and combined groups. The names read from
					// dbParams[0..3] rely on this order.
					dbParams = new[]
					{
						vm.CreateParameter(ParameterTypeId.DataTable, -1, dtxUsersIntArrayTable,
							false, ParameterTypeId.DataTable, false, typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name),
						vm.CreateParameter(ParameterTypeId.DataTable, -1,
							AccessCache.Instance.GetCommandGroups((Int32)command, true),
							false, ParameterTypeId.DataTable, false, typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name),
						vm.CreateParameter(ParameterTypeId.DataTable, -1,
							AccessCache.Instance.GetCommandGroups((Int32)command, false),
							false, ParameterTypeId.DataTable, false, typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name),
						vm.CreateParameter(ParameterTypeId.DataTable, -1, dtxCombinedIntArrayTable,
							false, ParameterTypeId.DataTable, false, typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name),
					};

					// Clearing tmpAllReadCommand makes Select_from_f_ObjectMainAccessGroups leave
					// out the command argument on these platforms.
					name_t_xUsers = dbParams[0].ParameterName;
					name_t_xGroups = dbParams[1].ParameterName;
					name_t_xAccessGroups = dbParams[2].ParameterName;
					name_t_xCombinedUsers = dbParams[3].ParameterName;
					tmpAllReadCommand = null;
				}

				// Id lists for the command. PostgreSQL unnests them into a table to join with,
				// because it does not take the table-valued parameters used on SQL Server.
				var enabledGroupIds = AccessCache.Instance.GetCommandGroupIDs((Int32)command, true);
				var disabledGroupIds = AccessCache.Instance.GetCommandGroupIDs((Int32)command, false);

				if(dbParams != null)
				{
					queryBuilder.Parameters.AddRange(dbParams);
				}

				// mainBlock holds the deny block first, then the allow block.
				TermBlock mainBlock = termBlock.AddBlock();
				// block 1 (условия проверки доступов, определяющие запрет доступа)
				if(!AccessCache.Instance.IsEmptyCommandGroups((Int32)command, false))
				{
					// The deny block is added only if the command has disabled groups. Its NOT
					// EXISTS removes rows where the function finds any disabled group.
					TermBlock disabledCommandBlock = mainBlock.AddBlock(name: "BlockDisabledCommands");
					SelectQueryBuilder selectMainAccessGroupsQuery = Select_from_f_ObjectMainAccessGroups(gateway, parameterGroup, userId, tableAlias,
						name_t_xUsers, name_t_xCombinedUsers, name_t_xAccessGroups, tmpAllReadCommand);
					disabledCommandBlock.AddTerm("NOT EXISTS", "", $"({selectMainAccessGroupsQuery})");

					// Inherited-link groups are restricted to the disabled groups by a
					// platform-specific join: unnest on PostgreSQL, the table parameter on SQL
					// Server, and otherwise the group query joined as "agc" on COLUMN_VALUE.
					if((accessRightsOptions & AccessRightsOptions.CheckInheritedLinks) == AccessRightsOptions.CheckInheritedLinks)
					{
						SelectQueryBuilder selectxGetAccessObjectGroupsAllQuery = Select_from_f_xGetAccessObjectGroupsAll(gateway, parameterGroup, tableAlias, name_t_xUsers, name_t_xCombinedUsers);
						if(database.DatabaseServer == DatabaseServerType.PostgreSql)
						{
							var unnestSubquery = PostgreSqlExtensions.GetAsTable(disabledGroupIds, "int", String.Empty);

							var alias = UniqueNaming.GenerateGlobalUniqueAlias(String.Empty);
							Join join = selectxGetAccessObjectGroupsAllQuery.AddJoin(unnestSubquery, alias, JoinType.Inner, isTemporary: true);
							join.On.AddTerm(selectxGetAccessObjectGroupsAllQuery.Field(Fields.xAccessRights.AccessGroupID), "=", selectxGetAccessObjectGroupsAllQuery.Field(join.Alias, "unnest"));
						}
						else if(database.DatabaseServer == DatabaseServerType.SqlServer)
						{
							selectxGetAccessObjectGroupsAllQuery.AddJoin(name_t_xAccessGroups, JoinType.Inner)
								.On.AddTerm(selectxGetAccessObjectGroupsAllQuery.Field(Fields.xAccessRights.AccessGroupID), "=", SystemTypes.SqlServer.xRefsIntArrayTable.value.EnumToString());
						}
						else
						{
							selectxGetAccessObjectGroupsAllQuery.AddJoinQuery(
								AccessRightsCommonQueries.BuildGetAccessGroupsQuery(database, command, false, userId, 
								AccessRightsManager.CredentialAccessState.None, CredentialTargetTypes.System
								, 0, termBlock.Query as SelectQueryBuilder)
								, "agc", JoinType.Inner)
								.On.AddTerm(value, "=", "agc.COLUMN_VALUE");
						}
						disabledCommandBlock.AddTerm("NOT EXISTS", "", $"({selectxGetAccessObjectGroupsAllQuery})");
					}
				}

				// The allow block requires EXISTS over the same function, with the enabled-groups
				// list.
				TermBlock accessEnabledBlock = mainBlock.AddBlockInversed("BlockAllowedCommands");

				SelectQueryBuilder selectMainAccessGroupsQuery2 = Select_from_f_ObjectMainAccessGroups(gateway, parameterGroup, userId, tableAlias,
					name_t_xUsers, name_t_xCombinedUsers, name_t_xGroups, tmpAllReadCommand);
				accessEnabledBlock.AddTerm("EXISTS", "", $"({selectMainAccessGroupsQuery2})");

				// With inherited links an EXISTS over the link groups restricted to enabled groups
				// is required as well.
				if((accessRightsOptions & AccessRightsOptions.CheckInheritedLinks) == AccessRightsOptions.CheckInheritedLinks)
				{
					SelectQueryBuilder selectxGetAccessObjectGroupsAllQuery2 = Select_from_f_xGetAccessObjectGroupsAll(gateway, parameterGroup, tableAlias, name_t_xUsers, name_t_xCombinedUsers);
					if(database.DatabaseServer == DatabaseServerType.PostgreSql)
					{
						var unnestSubquery = PostgreSqlExtensions.GetAsTable(enabledGroupIds, "int", String.Empty);

						var alias = UniqueNaming.GenerateGlobalUniqueAlias(String.Empty);
						Join join = selectxGetAccessObjectGroupsAllQuery2.AddJoin(unnestSubquery, alias, JoinType.Inner, isTemporary: true);
						join.On.AddTerm(selectxGetAccessObjectGroupsAllQuery2.Field(Fields.xAccessRights.AccessGroupID), "=", selectxGetAccessObjectGroupsAllQuery2.Field(join.Alias, "unnest"));
					}
					else if(database.DatabaseServer == DatabaseServerType.SqlServer)
					{
						selectxGetAccessObjectGroupsAllQuery2.AddJoin(name_t_xGroups, JoinType.Inner).On.AddTerm(selectxGetAccessObjectGroupsAllQuery2.Field(Fields.xAccessRights.AccessGroupID), "=", SystemTypes.SqlServer.xRefsIntArrayTable.value.EnumToString());
					}
					else
					{
						selectxGetAccessObjectGroupsAllQuery2.AddJoinQuery(
							AccessRightsCommonQueries.BuildGetAccessGroupsQuery(
								database, command, true, userId, AccessRightsManager.CredentialAccessState.None, CredentialTargetTypes.System, 0, termBlock.Query as SelectQueryBuilder)
							, "agc", JoinType.Inner)
							.On.AddTerm(value, "=", "agc.COLUMN_VALUE");
					}
					accessEnabledBlock.AddTerm("EXISTS", "", $"({selectxGetAccessObjectGroupsAllQuery2})");
				}
			}

			/// <summary>
			/// Derives which kinds of rights apply to the group. A group with access enabled,
			/// author group 5, no stages and no links gets CheckReferences | CheckObjects |
			/// CheckAuthors. A group with none of these gets CheckReferences alone.
			/// </summary>
			private static AccessRightsOptions CreateAccessCheckingOptions(ParameterGroup group, DatabaseGateway database, AccessCommandId command, int userOrGroupId, 
				AccessRightsManager.CredentialAccessState? credentialAccessState, IReadOnlyCollection<int> objectIds = null)
			{
				var accessRightsOptions = AccessRightsOptions.None;

				// Either B-to-A access checking on the group or reference access-rights links turn
				// on inherited-link checks.
				if(AccessRightsHelper.CheckFromBtoA(group.CheckAccess))
				{
					accessRightsOptions |= AccessRightsOptions.CheckInheritedLinks;
				}

				if(LinkInheritedAccessHelper.HasReferenceAccessRightsLinks(database, group))
				{
					accessRightsOptions |= AccessRightsOptions.CheckInheritedLinks;
				}

				if(group.IsAccessEnabled())
				{
					accessRightsOptions |= AccessRightsOptions.CheckReferences | AccessRightsOptions.CheckObjects;

					if(group.AuthorAccessGroupId != 0)
					{
						accessRightsOptions |= AccessRightsOptions.CheckAuthors;
					}
				}


				if(group.SupportsStages)
				{
					accessRightsOptions |= AccessRightsOptions.CheckStages;
				}

				// CheckReferences is the minimum, so callers always have some kind of rights to
				// test.
				if(accessRightsOptions == AccessRightsOptions.None)
				{
					accessRightsOptions = AccessRightsOptions.CheckReferences;
				}

				// The credential state is looked up only when the caller gave none. With no object
				// ids it asks about object 0, otherwise whether any of the ids is allowed. Only
				// Allowed adds CheckCredentialAccess.
				if(AccessRightsManager.CredentialAccessesEnabled
				&& (credentialAccessState ?? (objectIds == null
					? CredentialAccessRightsManager.GetUserCredentialAccessState(database, userOrGroupId, group.Key.Id, 0, command)
					: CredentialAccessRightsManager.GetUserAnyCredentialAccessState(database, userOrGroupId, group.Key.Id, objectIds, command))) == AccessRightsManager.CredentialAccessState.Allowed)
				{
					accessRightsOptions |= AccessRightsOptions.CheckCredentialAccess;
				}

				return accessRightsOptions;
			}

			/// <summary>
			/// Returns the object ids that the session's groups may reach through linkId for the
			/// command. It reads access rights rows of this reference or of reference 0, with stage
			/// 0 and a validity window around now, and joins them to the GetAccessGroups function
			/// for the allowed or denied groups.
			/// </summary>
			internal static SelectQueryBuilder BuildObjectAccessQuery(Gateway gateway, AccessCommandId command, Int32 referenceId, Int32 linkId, Boolean allowed)
			{
				var tabXAccessRights = AliasBuilder.BuildForEnumTable(SystemTables.xAccessRights);
				tabXAccessRights = gateway.Field(UniqueNaming.GenerateGlobalUniqueAlias(tabXAccessRights));
				var nowFunc = gateway.SysFunc.Now();

				// The rights table is read with NOLOCK under a newly generated alias.
				SelectQueryBuilder subQuery = SelectQueryBuilder.Create(SystemTables.xAccessRights, tabXAccessRights, gateway.Database)
					.WithNoLock()
					.AddField(tabXAccessRights, Fields.xAccessRights.ObjectID)
					.WithOneOfTerm(tabXAccessRights, Fields.xAccessRights.ReferenceID, new[] { 0, referenceId })
					.WithTerm(tabXAccessRights, Fields.xAccessRights.AccessTypeID, "<>", 5)
					.WithTerm(tabXAccessRights, Fields.xAccessRights.StageID, "=", 0)
					.WithTerm(tabXAccessRights, Fields.xAccessRights.LinkID, "=", linkId)
					.WithOneOfTerm(tabXAccessRights, Fields.xAccessRights.UserID, gateway.Session.Access.UserGroupIDs ?? new List<Int32>(_zeroIntArray))
					.WithTerm(tabXAccessRights, Fields.xAccessRights.StartDate, OperationType.LessThanOrEqual, nowFunc)
					.WithTerm(tabXAccessRights, Fields.xAccessRights.EndDate, OperationType.GreaterThanOrEqual, nowFunc)
					;

				// The GetAccessGroups table function gets its own unique alias. Its result column
				// is named value, or column_value on Oracle.
				var outerAlias = UniqueNaming.GenerateGlobalUniqueAlias(String.Empty);
				Join join = subQuery.AddJoin(gateway.TabFunc(Functions.GetAccessGroups, null, (Int32)command, (allowed ? 1 : 0)), outerAlias, JoinType.Inner, isTemporary: true);
				var colValueName = gateway.Database.DatabaseServer != DatabaseServerType.Oracle ? "value" : "column_value";
				join.On.AddTerm(tabXAccessRights, Fields.xAccessRights.AccessGroupID, "=", colValueName);

				return subQuery;
			}

			/// <summary>
			/// Oracle calls the link function as a scalar from DUAL. The other platforms select
			/// arc_Enabled from it as a table function. Both forms are embedded in the same
			/// arithmetic term.
			/// </summary>
			private static Query BuildSelectGetLinkAccessRights(Gateway gateway, ParameterGroup group, AccessCommandId commandID, string tableAlias, string usersParamName)
			{
				if(gateway.DatabaseServer != DatabaseServerType.Oracle)
				{
					return BuildTableSelectGetLinkAccessRights(gateway, group, commandID, tableAlias, usersParamName);
				}
				else
				{
					return BuildScalarSelectGetLinkAccessRights(gateway, group, commandID, tableAlias, usersParamName);
				}
			}

			/// <summary>
			/// The result is raw SQL text with the group id, the row's ObjectID, the command and
			/// the users parameter.
			/// </summary>
			[DatabasePlatform(DatabaseEngine.Oracle)]
			private static Query BuildScalarSelectGetLinkAccessRights(Gateway gateway, ParameterGroup group, AccessCommandId commandID, string tableAlias, string usersParamName)
			{
				var strFunc = gateway.Func(Functions.f_xGetLinkAccessRights,
					gateway.Database.Escape(group.Key.Id),
					gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.ObjectID.EnumToString()),
					gateway.Database.Escape((Int32)commandID),
					usersParamName);
				return new RawQuery(gateway.Database, $"SELECT {strFunc} FROM DUAL");
			}

			[DatabasePlatform(DatabaseEngine.PostgreSql | DatabaseEngine.MSSQL)]
			private static Query BuildTableSelectGetLinkAccessRights(Gateway gateway, ParameterGroup group, AccessCommandId commandID, string tableAlias, string usersParamName)
			{
				return SelectQueryBuilder.Create(
						gateway.TabFunc(Functions.f_xGetLinkAccessRights,
						null,
						gateway.Database.Escape(group.Key.Id),
						gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.ObjectID.EnumToString()),
						gateway.Database.Escape((Int32)commandID),
						usersParamName),
					gateway.Database)
				.AddField(Fields.AccessRightsCache.arc_Enabled);
			}

			/// <summary>
			/// Builds SELECT over f_ObjectMainAccessGroups. The argument order must match the
			/// function signature. Off Oracle with no command name there are 10 arguments. On
			/// Oracle there are 9: seven fixed ones, the groups literal and the command.
			/// </summary>
			private static SelectQueryBuilder Select_from_f_ObjectMainAccessGroups(
				Gateway gateway, ParameterGroup group, Int32 userID, String tableAlias, String usersParamName, String combinedUsersParamName, String groupsParamName, String commandParamName)
			{
				// When access is disabled the parent argument is the literal 0, so the function
				// cannot match rights to a parent object.
				var value = group.IsAccessEnabled() ? gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.ParentObjectID.EnumToString()) : "0";
				var param = new List<Object>(9)
				{
					gateway.Database.Escape(group.Key.Id),
					gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.ObjectID.EnumToString()),
					value,
					group.SupportsStages ? gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.StageID.EnumToString()) : gateway.Database.Escape(0),
					group.AuthorAccessGroupId != 0 ? gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.AuthorID.EnumToString()) : gateway.Database.Escape(0),
					gateway.Database.Escape(group.AuthorAccessGroupId),
					gateway.Database.Escape(userID),
				};

				// Only off Oracle are the users and combined-users table parameters passed.
				if(gateway.Database.DatabaseServer != DatabaseServerType.Oracle)
				{
					param.Add(usersParamName);
				}

				param.Add(groupsParamName);

				if(gateway.Database.DatabaseServer != DatabaseServerType.Oracle)
				{
					param.Add(combinedUsersParamName);
				}

				// The command argument is present only when a name was supplied, which
				// AddMainObjectAccessTerms does only on Oracle.
				if(!String.IsNullOrEmpty(commandParamName))
				{
					param.Add(commandParamName);
				}

				var subQuery = SelectQueryBuilder.Create(gateway.TabFunc(
					Functions.f_ObjectMainAccessGroups, null, param.ToArray()), gateway.Database);

				// Off Oracle the AccessGroupID column is selected so that joins can refer to it.
				if(gateway.Database.DatabaseServer != DatabaseServerType.Oracle)
				{
					subQuery.AddField(Fields.xAccessRights.AccessGroupID);
				}

				return subQuery;
			}

			/// <summary>
			/// Builds SELECT over xGetAccessObjectGroupsAll for the row's ObjectID, with the two
			/// user lists and a trailing 0. Callers then join it to the enabled or disabled groups.
			/// </summary>
			private static SelectQueryBuilder Select_from_f_xGetAccessObjectGroupsAll(
				Gateway gateway, ParameterGroup group, String tableAlias, String usersParamName, String combinedUsersParamName)
			{
				SelectQueryBuilder selectxGetAccessObjectGroupsAllQuery = SelectQueryBuilder.Create(gateway.TabFunc(
						Functions.xGetAccessObjectGroupsAll,
						null,
						gateway.Database.Escape(group.Key.Id),
						gateway.Database.Naming.GetFieldName(tableAlias, SystemFields.ObjectID.EnumToString()),
						usersParamName,
						combinedUsersParamName,
						gateway.Database.Escape(0)),
					gateway.Database);

				if(gateway.Database.DatabaseServer != DatabaseServerType.Oracle)
				{
					selectxGetAccessObjectGroupsAllQuery.AddField(Fields.xAccessRights.AccessGroupID);
				}
				return selectxGetAccessObjectGroupsAllQuery;
			}

			/// <exception cref="ArgumentNullException">Параметр <paramref name="gateway"/> равен <c>null</c>.</exception>
			/// <exception cref="ArgumentNullException">Параметр <paramref name="parameterGroup"/> равен <c>null</c>.</exception>
			/// <exception cref="ArgumentNullException">Параметр <paramref name="termBlock"/> равен <c>null</c>.</exception>
			/// <exception cref="ArgumentNullException">Параметр <paramref name="termBlock"/> имеет свойство <see cref="TermBlock.Query"/>, равное <c>null</c>.</exception>
			internal static Boolean AddAccessTermsFromAccessRights(
				Gateway gateway, ParameterGroup parameterGroup, string tableAlias,
				SelectQueryBuilder rootQuery,
				TermBlock termBlock, AccessCommandId command, IReadOnlyCollection<Int32> objectIds = null, Int32 linkId = 0,
				AccessRightsManager.CredentialAccessState? credentialAccessState = null)
			{
				// Adds rights-based terms for reference groups only, and returns true when it did.
				// Unlike the entry point it checks the arguments before the platform. Links, and
				// administrators when admins are not checked, get false after the mandatory level
				// term.
				ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
				ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
				ArgumentsValidator.ThrowIfTermBlockIsNull(termBlock);
				ArgumentsValidator.ThrowIfQueryIsNull(termBlock.Query, nameof(termBlock) + "." + nameof(termBlock.Query));
				DatabasePlatformValidator.ThrowIfDatabaseNotSupported(gateway.DatabaseServer);

				if(parameterGroup.SupportsMandatoryAccess)
				{
					AddMandatoryAccessTerms(gateway, termBlock, parameterGroup, tableAlias);
				}

				// Here only Reference passes, so a link group that reaches this method through a
				// link id or a non-read command gets no rights terms.
				if(parameterGroup.GroupType != ParameterGroupType.Reference
					|| (gateway.Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins))
				{
					return false;
				}

				// When any per-object feature exists, the rights go into a new sub-block created
				// with AddBlockInversed. Otherwise they go straight into termBlock, whose logical
				// operator is then set to And.
				Boolean linksRights = parameterGroup.IsAccessEnabled() || parameterGroup.SupportsStages || parameterGroup.AuthorAccessGroupId > 0;
				TermBlock mainBlock = linksRights ? termBlock.AddBlockInversed() : termBlock;
				mainBlock.LogicalOperator = LogicalOperatorType.And;
				// With no link id, the credential state is looked up once here and passed on, so
				// the helpers do not look it up again.
				if(linkId == 0)
				{
					if(!credentialAccessState.HasValue)
					{
						credentialAccessState = CredentialAccessRightsManager.GetUserAnyCredentialAccessState(gateway.Database, gateway.UserId, parameterGroup.Key.Id,
							objectIds, command, CredentialTargetTypes.ReferenceObjects);
					}

					// Non-read commands, and reads with the rights cache disabled, use the
					// table-function check. It is added only when per-object features exist or the
					// command is delete, so plain references stay unfiltered yet still return
					// true.
					if(command != AccessCommandId.ObjectRead || !AccessRightsCacheGateway.Enabled)
					{
						if(linksRights || command == AccessCommandId.ObjectDelete)
						{
							AddMainObjectAccessTerms(gateway, mainBlock, parameterGroup, command, tableAlias, credentialAccessState.Value, objectIds);
						}
					}
					else
					{
						// Reads with the rights cache enabled use the cache subquery, which needs
						// rootQuery to decide whether the cached builder can be used.
						AddMainObjectAccessTermsCache(gateway, rootQuery, mainBlock, parameterGroup, objectIds, command, tableAlias, credentialAccessState.Value);
					}
				}
				else
				{
					// With a link id, the row's ParentObjectID, or the literal 0 when access is
					// disabled, must be among the object ids granted through that link.
					var accessOrBlock = mainBlock.AddBlockInversed();
					var leftThing = parameterGroup.IsAccessEnabled() ? gateway.Field(tableAlias, SystemFields.ParentObjectID) : "0";
					accessOrBlock.AddOneOfTerm(
						leftThing,
						BuildObjectAccessQuery(gateway, command, parameterGroup.Key.Id, linkId, true)
					);
				}

				return true;
			}
		}

		/// <summary>
		/// Runs the main-query algorithm on a separate SELECT of the group's table aliased
		/// "baseObjects". Its allowed ObjectIDs become the CTE "AccessFilter&lt;table&gt;", and
		/// each row is kept through EXISTS on that CTE.
		/// </summary>
		private static class AlgorithmUseCteAndExists
		{
			internal static Boolean AddAccessTerms(
				Gateway gateway,
				ParameterGroup parameterGroup,
				string tableAlias,
				SelectQueryBuilder rootQuery,
				TermBlock termBlock,
				AccessCommandId command,
				IReadOnlyCollection<Int32> objectIds = null)
			{
				DatabasePlatformValidator.ThrowIfDatabaseNotSupported(gateway.DatabaseServer);
				ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
				ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
				ArgumentsValidator.ThrowIfTermBlockIsNull(termBlock);
				ArgumentsValidator.ThrowIfQueryIsNull(termBlock.Query, nameof(termBlock) + "." + nameof(termBlock.Query));

				var settings = new QuerySettings(command, gateway, parameterGroup, tableAlias, rootQuery);
				// The CTE name comes from the naming service. On Oracle it is uppercased and
				// turned into the platform alias.
				string cteAccessFilterName = settings.nm.GetTableName("AccessFilter" + parameterGroup.TableName, true);

				if(gateway.Database.DatabaseServer == DatabaseServerType.Oracle)
				{
					cteAccessFilterName = DbSystemObjectsNameFactory.GetPlatformAlias(gateway.Database, cteAccessFilterName.ToUpper());
				}

				// The CTE is built once per root query. Later tables of the same group reuse it
				// and add only their EXISTS test.
				if(!rootQuery.RecursiveQueriesList.Any(x => x.Table == cteAccessFilterName))
				{
					var subQueryAlias = "baseObjects";
					SelectQueryBuilder subQuery = SelectQueryBuilder.Create(parameterGroup, subQueryAlias, gateway.Database)
					.AddField(SystemFields.ObjectID);
					Join joinSection = settings.JoinSection;

					// Links are joined directly onto rootQuery and return without a CTE or an
					// EXISTS test.
					if(parameterGroup.GroupType == ParameterGroupType.Link)
					{
						BaseFunctions.BuildTermsForLink(rootQuery, tableAlias, joinSection, settings);
						return true;
					}
					else if(!settings.SupportsAccess)
					{
						subQuery.SetQueryName("CheckAccess: Off");
						BaseFunctions.BuildTermsForReferenceWithOutSupportAccess(subQuery, subQueryAlias, joinSection, settings);
					}
					else
					{
						subQuery.SetQueryName("CheckAccess: On");
						BaseFunctions.BuildTermsForReferenceWithSupportAccess(subQuery, subQueryAlias, settings);

						BaseFunctions.BuildAddTermsCase(subQuery, subQueryAlias, settings);
					}

					// The CTE exposes only ObjectID, with the filtered subquery as its body.
					CTEQueryBuilder rootAccessFilterCteQuery = new CTEQueryBuilder(cteAccessFilterName, rootQuery)
						.AddField(SystemFields.ObjectID);

					rootAccessFilterCteQuery.RecursiveUnion
					.AddSelectQuery(subQuery, true);
					rootQuery.RecursiveQueries.AddCteQuery(rootAccessFilterCteQuery);
				}

				// Adds EXISTS (SELECT 1 FROM cte WHERE cte.ObjectID = alias.ObjectID) to
				// termBlock.
				SelectQueryBuilder subSubQuery = SelectQueryBuilder.Create(cteAccessFilterName, cteAccessFilterName, gateway.Database, false, true)
					.AddValueField(1, String.Empty, true)
					.WithTerm(cteAccessFilterName, SystemFields.ObjectID, OperationType.Equal, tableAlias, SystemFields.ObjectID);

				termBlock.AddOneOfExistsTerm(subSubQuery);
				return true;
			}
		}

		/// <summary>
		/// Builds the same per-table CTE as AlgorithmUseCteAndExists, here with DISTINCT object
		/// ids. Rows are then kept through an inner join on it, or through EXISTS in the ON clause
		/// when the checked table comes from an outer join.
		/// </summary>
		private static class AlgorithmUseCteAndJoin
		{
			internal static Boolean AddAccessTerms(
				Gateway gateway,
				ParameterGroup parameterGroup,
				string tableAlias,
				SelectQueryBuilder rootQuery,
				TermBlock termBlock,
				AccessCommandId command,
				IReadOnlyCollection<Int32> objectIds = null)
			{
				DatabasePlatformValidator.ThrowIfDatabaseNotSupported(gateway.DatabaseServer);
				ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
				ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
				ArgumentsValidator.ThrowIfTermBlockIsNull(termBlock);
				ArgumentsValidator.ThrowIfQueryIsNull(termBlock.Query, nameof(termBlock) + "." + nameof(termBlock.Query));

				var settings = new QuerySettings(command, gateway, parameterGroup, tableAlias, rootQuery);
				string cteAccessFilterName = settings.nm.GetTableName("AccessFilter" + parameterGroup.TableName, true);

				if(gateway.Database.DatabaseServer == DatabaseServerType.Oracle)
				{
					cteAccessFilterName = DbSystemObjectsNameFactory.GetPlatformAlias(gateway.Database, cteAccessFilterName.ToUpper());
				}

				Join joinSection = settings.JoinSection;

				// The CTE is built once per root query. The link branch inside returns before any
				// join or EXISTS is added.
				if(!rootQuery.RecursiveQueriesList.Any(x => x.Table == cteAccessFilterName))
				{
					var subQueryAlias = "baseObjects";
					SelectQueryBuilder subQuery = SelectQueryBuilder.Create(parameterGroup, subQueryAlias, gateway.Database)
						.Distinct(true)
						.AddField(SystemFields.ObjectID);

					if(parameterGroup.GroupType == ParameterGroupType.Link)
					{
						BaseFunctions.BuildTermsForLink(rootQuery, tableAlias, joinSection, settings);
						return true;
					}

					if(!settings.SupportsAccess)
					{
						subQuery.SetQueryName("CheckAccess: Off");
						BaseFunctions.BuildTermsForReferenceWithOutSupportAccess(subQuery, subQueryAlias, joinSection, settings);
					}
					else
					{
						subQuery.SetQueryName("CheckAccess: On");
						BaseFunctions.BuildTermsForReferenceWithSupportAccess(subQuery, subQueryAlias, settings);

						BaseFunctions.BuildAddTermsCase(subQuery, subQueryAlias, settings);
					}

					if(parameterGroup.GroupType != ParameterGroupType.Link)
					{
						CTEQueryBuilder rootAccessFilterCteQuery = new CTEQueryBuilder(cteAccessFilterName, rootQuery)
							.AddField(SystemFields.ObjectID);
						rootAccessFilterCteQuery.RecursiveUnion
							.AddSelectQuery(subQuery, true);
						rootQuery.RecursiveQueries.AddCteQuery(rootAccessFilterCteQuery);
					}
				}

				// An inner join on the CTE removes root rows whose object is not allowed. It uses
				// a unique "AccessFilter" alias, so two checks of the same table can both join.
				if(!settings.DataCanBeNull)
				{
					var alias = UniqueNaming.GenerateGlobalUniqueAlias("AccessFilter");
					rootQuery.AddJoin(cteAccessFilterName, alias, JoinType.Inner, isTemporary: true)
						.On.AddTerm(alias, SystemFields.ObjectID, OperationType.Equal, tableAlias, SystemFields.ObjectID);
				}
				else
				{
					// For an outer-joined table the EXISTS test goes into that join's ON clause,
					// so rows that fail only lose the joined columns.
					SelectQueryBuilder subSubQuery = SelectQueryBuilder.Create(cteAccessFilterName, settings.Gateway.Database)
						.AddValueField(1, String.Empty, true)
						.WithTerm(cteAccessFilterName, SystemFields.ObjectID, OperationType.Equal, tableAlias, SystemFields.ObjectID);

					joinSection.On.AddOneOfExistsTerm(subSubQuery);
				}
				return true;
			}
		}

		/// <summary>
		/// Per-call settings shared by the builder methods. The field-name constants are the column
		/// aliases that the access sets produce and that the checks read, so changing one must
		/// change both sides.
		/// </summary>
		private class QuerySettings
		{
			public readonly String FieldNameAccessObjectId = "AccessObjectId";
			public readonly String FieldNameStageID = "StageID";
			public readonly String FieldNameAccessValue = "AccessValue";
			public readonly String FieldNameAccessForChildren = "AccessForChildren";
			public readonly String FieldNameAccessForStage = "AccessForStage";
			public readonly String FieldNameAccessForOwner = "AccessForOwner";
			public readonly String FieldNameReferenceId = "ReferenceId";
			/// <summary>
			/// RootQuery and TableAlias are assigned before GetJoinSection runs, because it reads
			/// both. The constructor throws when the alias cannot be resolved to the root or to
			/// exactly one join.
			/// </summary>
			public QuerySettings(
				AccessCommandId commandId,
				Gateway gateway,
				ParameterGroup parameterGroup,
				String tableAlias,
				SelectQueryBuilder rootQuery,
				Boolean isLinkedReference = false)
			{
				Gateway = gateway;
				RootQuery = rootQuery;
				ParameterGroup = parameterGroup;
				Command = commandId;
				TableAlias = tableAlias;
				JoinSection = GetJoinSection();
				// DataCanBeNull is true only for a LEFT OUTER join. It switches several builders
				// to wrapping the joined table or filtering in its ON clause.
				DataCanBeNull = JoinSection?.Type == JoinType.LeftOuter;
				IsLinkedReference = isLinkedReference;
			}

			public Gateway Gateway { get; }
			public SelectQueryBuilder RootQuery { get; }
			public AccessCommandId Command { get; }
			public ParameterGroup ParameterGroup { get; }
			public Boolean IsLinkedReference { get; }

			public DatabaseNaming nm => this.Gateway.Database.Naming;

			public Int32 ReferenceId => ParameterGroup.Key.Id;

			public Boolean SupportsAccess => ParameterGroup.IsAccessEnabled();

			public Boolean SupportsOwner => ParameterGroup.SupportsOwner;

			public Boolean SupportsStages => ParameterGroup.SupportsStages;

			/// <summary>
			/// Set aliases are written by whichever builder creates the sets, and read afterwards
			/// by the check builders and GetCteNameForNotEnabled.
			/// </summary>
			public String AccessForObjects1Alias { get; set; }

			public String AccessForObjects2Alias { get; set; }

			public String AccessFromRelationObjectsAlias { get; set; }

			public String AccessForStagesAlias { get; set; }

			public String AccessForOwnerAlias { get; set; }

			/// <summary>
			/// The AF_NE_ aliases are assigned only under SeparateNotEnabled and stay null
			/// otherwise.
			/// </summary>
			public String AccessForObjects1NotEnabledAlias { get; set; }

			public String AccessForObjects2NotEnabledAlias { get; set; }

			public String AccessFromRelationObjectsNotEnabledAlias { get; set; }

			public String AccessForStagesNotEnabledAlias { get; set; }

			public String AccessForOwnerNotEnabledAlias { get; set; }

			public Boolean DataCanBeNull { get; set; }

			public String TableAlias { get; }

			public Join JoinSection { get; }

			/// <summary>
			/// Maps an enabled set name to its disabled counterpart. It throws
			/// InvalidOperationException when SeparateNotEnabled is off, or when the name is
			/// unknown or its counterpart is empty.
			/// </summary>
			public String GetCteNameForNotEnabled(String enabledCteName)
			{
				if(!AccessGateway.UseCteAndUseExistsInCaseOptimization.HasFlag(UseCteAndUseExistsInCaseOptimizationType.SeparateNotEnabled))
				{
					throw new InvalidOperationException("NOT SeparateNotEnabled");
				}

				// The map is filled on the first call from the aliases as they are at that moment,
				// and later changes to those properties are not seen. Equal or null aliases make
				// the initializer throw.
				if(this._notEnabledCteNamesMap == null)
				{
					this._notEnabledCteNamesMap = new Dictionary<String, String>
					{
						{ this.AccessForObjects1Alias, this.AccessForObjects1NotEnabledAlias },
						{ this.AccessForObjects2Alias, this.AccessForObjects2NotEnabledAlias },
						{ this.AccessFromRelationObjectsAlias, this.AccessFromRelationObjectsNotEnabledAlias },
						{ this.AccessForStagesAlias, this.AccessForStagesNotEnabledAlias },
						{ this.AccessForOwnerAlias, this.AccessForOwnerNotEnabledAlias },
					};
				}
				// Lookup in this map is case-sensitive.
				if(!this._notEnabledCteNamesMap.TryGetValue(enabledCteName, out String cteName) || String.IsNullOrEmpty(cteName))
				{
					throw new InvalidOperationException();
				}
				return cteName;
			}

			private Dictionary<String, String> _notEnabledCteNamesMap;

			/// <summary>
			/// Returns null when TableAlias is the root query's alias, ignoring case. Otherwise it
			/// returns the single join with that alias, and it throws when there are none or
			/// several.
			/// </summary>
			private Join GetJoinSection()
			{
				if(String.Equals(RootQuery.TableAlias, TableAlias, StringComparison.InvariantCultureIgnoreCase))
				{
					return null;
				}

				List<Join> joins = RootQuery.FindJoins(x => String.Equals(x.Alias, TableAlias, StringComparison.InvariantCultureIgnoreCase));
				if(joins.Count == 1)
				{
					return joins[0];
				}

				throw new InvalidOperationException();
			}
		}
	}
}

/*
 * Reads and changes the objects of one reference, or of its complex hierarchy when it has one, as
 * seen through design contexts that form a parent chain. The constructor loads the reference group
 * and its related groups once. GetSubstitutesForDesignContext and UpdateOriginal then work on the
 * hierarchy group when it exists and on the reference group otherwise. Context ancestry comes from
 * a recursive CTE built by AddGetDesignContextHierarchyCte. CopyMoveChanges chooses a copy/move
 * routine by reference kind; the hierarchy-link routine works out deletions, copies and substitute
 * links in memory and saves them inside one database session.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using Common;
	using Data;
	using Data.DesignContexts.Events;
	using Data.Search;
	using Database;
	using Database.ChangingData;
	using Database.Select;
	using Database.Select.Fields;
	using Database.Terms;
	using JetBrains.Annotations;
	using ReferenceHierarchy;
	using Resources;

	public partial class DesignContextsGateway : Gateway
	{
		private const int _emptyId = 0;

		public DesignContextsGateway(DatabaseGateway database, int referenceId, ClientSessionData sessionData)
			: this(database, referenceId, sessionData, false)
		{
		}

		public DesignContextsGateway(Gateway gateway, int referenceId)
			: this(gateway.Database, referenceId, gateway.Session, false)
		{
		}

		/// <summary>
		/// Checks run in a fixed order: a missing reference throws ObjectNotFound before its
		/// activity is looked at, and an inactive one throws unless ignoreReferenceDeactivated is
		/// set, which both public constructors pass as false.
		/// </summary>
		private DesignContextsGateway(DatabaseGateway database, int referenceId, ClientSessionData sessionData, bool ignoreReferenceDeactivated)
			: base(database, sessionData)
		{
			ParameterGroupsGateway parameterGroupGateway = new ParameterGroupsGateway(database, sessionData);
			ReferenceGroup = parameterGroupGateway.GetParameterGroup(referenceId, true, true, true);
			if (ReferenceGroup == null)
				throw Fault.Build(FaultType.ObjectNotFound);
			if (ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal && !ignoreReferenceDeactivated)
				throw Fault.Build(FaultType.ReferenceIsNotActiveError, ReferenceGroup.Caption);
			HierarchyGroup = parameterGroupGateway.GetHierarchyGroup(referenceId);

			// The same group tree is loaded twice and filtered two ways; a non-link table group
			// that is also an objects list ends up in both lists.
			ReferenceLinkGroups = parameterGroupGateway.GetParameterGroupTree(ReferenceGroup.Key.Guid, LoadChildParameterGroupsMode.All, true).Where(l => l.IsLink || l.IsObjectsList).ToList();
			NotBasicParameterGroups = parameterGroupGateway.GetParameterGroupTree(ReferenceGroup.Key.Guid, LoadChildParameterGroupsMode.All, true).Where(l => l.GroupType == ParameterGroupType.Table && !l.IsLink).ToList();
			ReferenceGateway = new ReferenceGateway(parameterGroupGateway, ReferenceGroup);

			// The complex-hierarchy gateway and HierarchyLinkGroups stay null for a reference
			// without a hierarchy group, and CopyMoveChanges tests that null to pick its path.
			if (HierarchyGroup != null)
			{
				ComplexHierarchyReferenceGateway = new ComplexHierarchyReferenceGateway(ReferenceGroup, Database, Session);
				HierarchyLinkGroups = parameterGroupGateway.GetParameterGroupTree(HierarchyGroup.Key.Guid, LoadChildParameterGroupsMode.All, true).GetLinks();
			}

			ApplicabilityGateway = new ApplicabilityGateway(this);
			DesignContextsGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.DesignContexts, true);
			ProductCategoriesLinkGroup = parameterGroupGateway.GetParameterGroup(_categoriesLink, true);
		}

		private ReferenceGateway ReferenceGateway { get; }

		private ComplexHierarchyReferenceGateway ComplexHierarchyReferenceGateway { get; set; }

		private ParameterGroup ProductCategoriesLinkGroup { get; }

		public ParameterGroup ReferenceGroup { get; private set; }

		public ParameterGroup HierarchyGroup { get; private set; }

		private List<ParameterGroup> ReferenceLinkGroups { get; set; }

		private List<ParameterGroup> HierarchyLinkGroups { get; set; }

		private List<ParameterGroup> NotBasicParameterGroups { get; }

		private ApplicabilityGateway ApplicabilityGateway { get; set; }

		private ParameterGroup DesignContextsGroup { get; set; }

		/// <summary>
		/// Returns ids of objects visible in the context and its ancestors that another visible
		/// object replaces; the caller hides them. With a date, an object that nothing replaces is
		/// returned too when it is neither active nor in this exact context.
		/// </summary>
		public List<int> GetSubstitutesForDesignContext(int contextId, DateTime? date)
		{
			using (new DatabaseSession(Database, nameof(GetSubstitutesForDesignContext)))
			{
				// The table and its id column are switched together, so that the id field always
				// belongs to the group being queried.
				var parameterGroup = HierarchyGroup ?? ReferenceGroup;
				var idField = HierarchyGroup != null ? SystemFields.ComplexHierarchyObjectId : SystemFields.ReferenceObjectId;

				// Holds the context followed by its ancestors; for example, context 7 with parent
				// 3 and root 1 yields 7, 3, 1.
				var designContextHierarchy = GetDesignContextHierarchy(contextId);
				ValidateReadAccessInDesignContexts(designContextHierarchy);

				var substitutingTableName = GetTempTableName("Substituting");
				// Both sides use the same visible-object query; the left-joined right side finds a
				// visible object whose Original points at the left row, which means that row has
				// been replaced.
				var substitutingQuery = SelectQueryBuilder.Create(BuildObjectsInDesignContextHierarchyQuery(parameterGroup, date, designContextHierarchy, idField), substitutingTableName, Database)
					.AddField(substitutingTableName, idField);

				var substitutedTableName = GetTempTableName("Substituted");
				var substitutedQuery = BuildObjectsInDesignContextHierarchyQuery(parameterGroup, date, designContextHierarchy, idField);
				substitutingQuery.AddJoinQuery(substitutedQuery, substitutedTableName, JoinType.LeftOuter)
					.On.AddTerm(substitutingTableName, idField, OperationType.Equal, substitutedTableName, SystemFields.Original);

				var substitutesTerms = substitutingQuery.Where;
				// The negated block keeps every row whose join produced a replacing row; a row
				// without a replacement is kept only when neither date condition holds.
				substitutesTerms.Not = true;
				var substitutesConditionBlock = substitutesTerms.AddBlock(LogicalOperatorType.And);
				var databaseValuesManager = Database.ValuesManager;
				substitutesConditionBlock.AddTerm(substitutedTableName, SystemFields.Original, OperationType.Is, databaseValuesManager.NullValueString);

				// Without a date, or when the group has no activity dates, the block holds only
				// the null test, so the negation returns only replaced objects.
				if (date.HasValue && parameterGroup.SupportsActivityDates)
				{
					var dateBlock = substitutesConditionBlock.AddBlock(LogicalOperatorType.Or);
					dateBlock.AddTerm(substitutingTableName, SystemFields.Activity, OperationType.Equal, (int)TriStateSearchValue.Yes);
					dateBlock.AddTerm(substitutingTableName, SystemFields.DesignContextId, OperationType.Equal, contextId);
				}

				return substitutingQuery.Get<List<int>>();
			}
		}

		/// <summary>
		/// Builds the set of objects visible from a context chain: rows not excluded by Deleted,
		/// valid on the date when one applies, limited to the current version for desktop
		/// non-complex references, and owned by no context or by a context in the chain.
		/// </summary>
		private SelectQueryBuilder BuildObjectsInDesignContextHierarchyQuery(ParameterGroup parameterGroup,
			DateTime? date,
			List<int> designContextHierarchy,
			SystemFields idField)
		{
			var tableName = ReferenceGateway.Alias(parameterGroup);
			var query = SelectQueryBuilder.Create(parameterGroup, tableName, Database)
				.AddField(tableName, idField)
				.AddField(tableName, SystemFields.Original)
				.AddField(tableName, SystemFields.DesignContextId)
				.AddField(tableName, SystemFields.Activity)
				.WithTerm(tableName, SystemFields.Deleted, OperationType.NotEqual, 4);

			if (date.HasValue && parameterGroup.SupportsActivityDates)
			{
				// The date is escaped once and reused for both bounds, so an object whose start
				// equals the date is included.
				var parameterManager = Database.Escape(date.Value);
				query.WithTerm(tableName, SystemFields.ActivityStartDate, OperationType.LessThanOrEqual, parameterManager)
					.WithTerm(tableName, SystemFields.ActivityEndDate, _greaterThan, parameterManager);
			}

			if (ReferenceGroup.SupportsDesktop && ReferenceGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
				Readers.ReferenceTermsBuilder.AddActualVersionTerms(tableName, query.Where, ClientViewId);

			// The OR block sits among the AND terms, so the row must also meet every earlier term;
			// objects with the empty context are visible from every chain.
			var whereTerm = query.Where.AddBlock(LogicalOperatorType.Or);
			var emptyValue = ObjectDesignContextId.Empty.Value;
			whereTerm.AddTerm(tableName, SystemFields.DesignContextId, OperationType.Equal, emptyValue);
			whereTerm.AddOneOfTerm(tableName, SystemFields.DesignContextId, designContextHierarchy);

			return query;
		}

		/// <summary>
		/// Returns the ids produced by the ancestor CTE; an unknown context id gives an empty list
		/// because the anchor select finds no row.
		/// </summary>
		private List<int> GetDesignContextHierarchy(int designContextId)
		{
			var cteTableName = Table("DesignContextHierarchy", true);

			var query = SelectQueryBuilder
				.Create(cteTableName, string.Empty, Database)
				.AddField(SystemFields.ReferenceObjectId);

			AddGetDesignContextHierarchyCte(designContextId, cteTableName, Database, query);

			return query.Get<List<int>>();
		}

		/// <summary>
		/// Adds to mainQuery a recursive CTE with ReferenceObjectId and Parent columns. The anchor
		/// row is the given context, and each recursive step joins the contexts table on CTE.Parent
		/// = context id, so the chain climbs one parent per step. With replaceMainContextId, the
		/// row whose Id equals DefaultContextGuid reports 0 as its id. Parent is left unchanged, so
		/// the climb still works; a chain 7, 3, 1 with 1 as that context yields 7, 3, 0.
		/// </summary>
		internal static void AddGetDesignContextHierarchyCte(int designContextId, [NotNull] string cteTableName, [NotNull] DatabaseGateway database, [NotNull] SelectQueryBuilder mainQuery, bool replaceMainContextId = false)
		{
			var naming = database.Naming;
			var contextsObjectName = naming.GetFieldName(nameof(SystemParameterGroups.DesignContexts));
			var tableName = naming.GetTableName(contextsObjectName);

			var initialSelect = SelectQueryBuilder.Create(tableName, database).WithNoLock();
			if (replaceMainContextId)
			{
				initialSelect.AddCaseField(BuildReplaceMainContextIdCaseField(initialSelect));
			}
			else
			{
				initialSelect.AddField(SystemFields.ReferenceObjectId);
			}

			initialSelect
				.AddField(SystemFields.Parent)
				.WithTerm(SystemFields.ReferenceObjectId, OperationType.Equal, designContextId);

			var recursiveSelect = SelectQueryBuilder.Create(tableName, database).WithNoLock();
			if (replaceMainContextId)
			{
				recursiveSelect.AddCaseField(BuildReplaceMainContextIdCaseField(recursiveSelect, contextsObjectName));
			}
			else
			{
				recursiveSelect.AddField(contextsObjectName, SystemFields.ReferenceObjectId);
			}

			// The recursive select qualifies its columns with the contexts table name because the
			// joined CTE has columns of the same names.
			recursiveSelect.AddField(contextsObjectName, SystemFields.Parent)
				.AddTemporaryTableJoin(cteTableName, cteTableName, JoinType.Inner).On
				.AddTermEquals(cteTableName, SystemFields.Parent, contextsObjectName, SystemFields.ReferenceObjectId);

			// Both unions are UNION ALL, so no duplicate-removal step runs between recursion
			// levels.
			initialSelect.All = true;
			initialSelect.AddUnion(true).AddSelectQuery(recursiveSelect, true);

			var recursiveQuery = mainQuery
				.CreateRecursiveQuery(cteTableName)
				.AddFields(new[] { SystemFields.ReferenceObjectId, SystemFields.Parent })
				.RecursiveUnion;

			recursiveQuery.AddSelectQuery(initialSelect, true);
		}

		/// <summary>
		/// CASE id WHEN Id = DefaultContextGuid THEN 0 ELSE ReferenceObjectId; ownerTableName is
		/// empty for the anchor select and is the contexts table name in the recursive select.
		/// </summary>
		private static CaseField BuildReplaceMainContextIdCaseField(SelectQueryBuilder owner, string ownerTableName = "")
			=> CaseFieldBuilder.BuildTemplate(owner, owner.Field(SystemFields.ReferenceObjectId))
				.When(new Term(owner.Field(ownerTableName, SystemFields.Id), OperationType.Equal, owner.Escape(DefaultContextGuid)))
				.Then(0)
				.Else(owner.Field(ownerTableName, SystemFields.ReferenceObjectId));

		private string GetTempTableName(string tableName) => Database.Naming.GetTableName(tableName, true);

		/// <summary>
		/// Each dictionary value is true for a copy and false for a move of the link or object with
		/// that key.
		/// </summary>
		public List<DesignContextEvent> CopyMoveChanges(Dictionary<int, bool> objectIds, int designContextId, DateTime date)
		{
			var targetContext = new ObjectDesignContextId(designContextId);

			if (ComplexHierarchyReferenceGateway == null)
			{
				if (ReferenceGroup.Key.Guid == SystemParameterGroups.ApplicabilityInProducts)
					CopyMoveApplicabilityChanges(objectIds, targetContext, date);
				else
					return CopyMoveReferenceObjectChanges(objectIds, targetContext, date);
			}
			else
			{
				CopyMoveHierarchyLinkChanges(objectIds, targetContext, date);
			}

			// Only the reference-object path produces events; the applicability and hierarchy-link
			// paths return this empty list.
			return new List<DesignContextEvent>();
		}

		private void CopyMoveHierarchyLinkChanges(Dictionary<int, bool> copyMoveChangeActions, ObjectDesignContextId targetContext, DateTime date)
		{
			// A null or empty request returns before any session is opened.
			if (copyMoveChangeActions.IsNullOrEmpty())
				return;

			using (var databaseSession = new DatabaseSession(Database, nameof(CopyMoveHierarchyLinkChanges)))
			{
				var newObjectLinkData = new List<HierarchyLinkData>();
				var deletedObjectLinkData = new List<HierarchyLinkData>();
				var contextSubstituteLinks = new List<(HierarchyLinkData HierarchyLinkData, int SubstituteId)>();
				var downstreamNotConflictLinks = new List<(HierarchyLinkData HierarchyLinkData, int SubstituteId)>();
				var guidMapping = new Dictionary<Guid, Guid>();
				var linkIdsToDelete = new List<int>();

				var copyMoveChanges = GetLinkData(copyMoveChangeActions.Keys.ToList());
				ValidateChangesExist(copyMoveChanges, copyMoveChangeActions.Keys);

				// The source context comes from the first link alone, so every requested link is
				// expected to share it. A request whose target equals the source returns here
				// without saving anything or calling Commit.
				var sourceContext = ObjectDesignContextId.NewId(copyMoveChanges.First().DesignContextId);
				if (sourceContext == targetContext)
					return;

				// Local helpers keep the entries of a substitute chain whose design context is in
				// the given context list, and they keep the chain's order.
				Func<Change, bool> CommonSubstituteHierarchyPredicate(ICollection<ObjectDesignContextId> designContexts)
				{
					return ch => designContexts.Contains(ch.DesignContext);
				}

				List<Change> FindCommonSubstituteHierarchy(IEnumerable<Change> substitutesHierarchy, ICollection<ObjectDesignContextId> designContexts)
				{
					return substitutesHierarchy.Where(CommonSubstituteHierarchyPredicate(designContexts)).ToList();
				}

				// Ancestor and descendant sets are computed once for both contexts and reused for
				// every link in the loop.
				var defaultObjectId = GetDesignContextObjectId(ObjectDesignContextId.Empty);
				var sourceContextHierarchy = GetContextHierarchy(sourceContext, defaultObjectId);
				var sourceContextDescendants = GetDesignContextDescendants(sourceContext, defaultObjectId);

				var targetContextHierarchy = GetContextHierarchy(targetContext, defaultObjectId);
				var targetContextDescendants = GetDesignContextDescendants(targetContext, defaultObjectId);

				var linkCopyFactory = new HierarchyLinkDataCopyFactory(HierarchyLinkGroups);

				foreach (var copyMoveChange in copyMoveChanges)
				{
					var isMoveObjectLink = !copyMoveChangeActions[copyMoveChange.Id];

					// Each copy is placed in the target context, starts on the given date and
					// begins with no substituted link; a substitute is set below only when a
					// conflict is found.
					var toCopyLink = linkCopyFactory.CreateCopy(copyMoveChange);
					toCopyLink.DesignContextId = targetContext.Value;
					toCopyLink.StartDate = date;
					toCopyLink.SubstitutedLinkId = 0;
					newObjectLinkData.Add(toCopyLink);

					// Maps old guids to the copies' guids so that product applicability can be
					// copied to the new links afterwards; Dictionary.Add throws if a guid repeats.
					guidMapping.Add(copyMoveChange.Guid, toCopyLink.Guid);

					// After the reversal and the append, the chain ends with the requested link
					// itself.
					var originalHierarchy = GetOriginalHierarchy(copyMoveChange.Id)
						.Reverse()
						.ToList();
					originalHierarchy.Add(new Change(copyMoveChange.Id, copyMoveChange.DesignContextId));

					// Chain entries whose context is the target or one of its ancestors are ones
					// the copy would conflict with in the target.
					var commonSubstituteHierarchy = FindCommonSubstituteHierarchy(originalHierarchy, targetContextHierarchy);
					if (commonSubstituteHierarchy.Any())
					{
						// Substitutes Target and Source Contexts
						var toDeactivateHierarchy = commonSubstituteHierarchy.ToList();
						// The chain is extended with what substitutes its last common entry inside
						// the target hierarchy, so later replacements are counted too.
						toDeactivateHierarchy.AddRange(GetSubstituteHierarchy(toDeactivateHierarchy.Last().Id, targetContextHierarchy));

						// The first entry owned by a proper ancestor of the source is deleted and
						// dropped from the chain; it becomes the substitute recorded for the copy.
						Func<Change, bool> toRemoveFromDeactivateListCondition = ch => ch.DesignContext != sourceContext && sourceContextHierarchy.Contains(ch.DesignContext);

						var notConflictHierarchyObject = toDeactivateHierarchy.FirstOrDefault(toRemoveFromDeactivateListCondition);
						if (notConflictHierarchyObject != null)
						{
							linkIdsToDelete.Add(notConflictHierarchyObject.Id);
							toDeactivateHierarchy.Remove(notConflictHierarchyObject);
						}

						// On a move, the requested link is deleted below and cannot be what the
						// copy substitutes, so the previous chain entry is used instead.
						var replacementLiveLink = toDeactivateHierarchy.LastOrDefault();
						if (isMoveObjectLink && replacementLiveLink != null && replacementLiveLink.Id == copyMoveChange.Id)
						{
							toDeactivateHierarchy.Remove(replacementLiveLink);
							replacementLiveLink = toDeactivateHierarchy.LastOrDefault();
						}

						toCopyLink.SubstitutedLinkId = replacementLiveLink?.Id ?? 0;
						var substituteChange = notConflictHierarchyObject ?? replacementLiveLink;
						contextSubstituteLinks.Add((toCopyLink, substituteChange?.Id ?? 0));
					}
					else if (originalHierarchy.Any() && sourceContextHierarchy.Contains(targetContext))
					{
						// Applies when the target is an ancestor of the source and no conflict was
						// found; the copy is paired with the head of the original chain.
						downstreamNotConflictLinks.Add((toCopyLink, originalHierarchy.First().Id));
					}

					if (isMoveObjectLink)
					{
						copyMoveChange.Deleted = true;
						deletedObjectLinkData.Add(copyMoveChange);

						// A move also deactivates related objects owned by proper ancestors of the
						// target, which are looked up among the source's descendants.
						Func<Change, bool> hierarchyObjectFilter = ch => ch.DesignContext != targetContext && targetContextHierarchy.Contains(ch.DesignContext);
						linkIdsToDelete.AddRange(GetObjectIdsToDeactivate(copyMoveChange, sourceContextDescendants, hierarchyObjectFilter));
					}
				}

				// Ids gathered for deletion are reloaded and flagged Deleted, so they are saved in
				// the same batch as the moved originals.
				if (linkIdsToDelete.Any())
				{
					var toDeleteObjectLinksData = GetLinkData(linkIdsToDelete);
					foreach (var toDeleteObjectLinkData in toDeleteObjectLinksData)
					{
						toDeleteObjectLinkData.Deleted = true;
					}

					deletedObjectLinkData.AddRange(toDeleteObjectLinksData);
				}

				// Applicability is copied first, deletions are saved before new links, and
				// substitute and modified links are saved after both; Commit runs last, so a
				// failure in any step skips it.
				ApplicabilityGateway.CopyProductsApplicability(guidMapping, sourceContext.Value, targetContext.Value);
				SaveHierarchyLinks(deletedObjectLinkData);
				SaveHierarchyLinks(newObjectLinkData);

				SaveSubstitutedLinks(contextSubstituteLinks, targetContextDescendants);

				SaveModifiedLinks(downstreamNotConflictLinks);

				databaseSession.Commit();
			}
		}

		/// <summary>
		/// Points a substitute row at a new Original under a row lock, and also sets AD_Conflict
		/// when a conflict value is given.
		/// </summary>
		private void UpdateOriginal(int substitute, int newOriginal, ConflictWithOriginal? conflictWithOriginal = null)
		{
			var parameterGroup = HierarchyGroup ?? ReferenceGroup;
			var idField = HierarchyGroup != null ? SystemFields.ComplexHierarchyObjectId : SystemFields.ReferenceObjectId;

			var query = UpdateQueryBuilder.Create(parameterGroup, Database)
				.SetQueryName("C8B7D662-6CA1-4FD0-8F87-4F503B29A111")
				.UpdateWithRowLock()
				.SetFieldValue(SystemFields.Original, newOriginal)
				.WithTerm(idField, OperationType.Equal, substitute);

			if (conflictWithOriginal.HasValue)
				query.SetFieldValue(SystemFields.AD_Conflict, query.Escape((int)conflictWithOriginal.Value));

			// Runs the update through the retry handler configured on Database, so a failed
			// attempt can be tried again before an error reaches the caller.
			ServerRequest.Execute(() => query.ExecuteNonQuery(), RequestHandler.Retry(Database, 4, 4000));
		}
	}
}

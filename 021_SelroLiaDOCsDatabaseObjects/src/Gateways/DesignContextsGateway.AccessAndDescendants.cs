/*
 * Manages how objects behave across a tree of design contexts. It checks whether a substitute's
 * access differs from its original's and enforces rights to change an object's class, access or
 * owner, throwing a Fault when they are denied. It also finds applicability indexes per object in
 * a context, and when a substitute is inserted it repoints every descendant context from the
 * original to the substitute and reparents the original's children there. Descendant contexts come
 * from one recursive CTE query. ApplyChanges sends work to the applicability, reference-object or
 * hierarchy-link path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using SelroLia.DOCs.Data.DesignContexts.Events;

	public partial class DesignContextsGateway : Gateway
	{
		/// <summary>
		/// Decides whether a substitute's access rules differ from its original's. The substitute
		/// is the first in the sequence whose OriginalId equals the original's Id. With no such
		/// substitute, nothing is counted as changed.
		/// </summary>
		private bool IsAccessChanged(ReferenceDataObject original, IEnumerable<ReferenceDataObject> substitutes)
		{
			var substitute = substitutes.FirstOrDefault(s => s.OriginalId == original.Key.Id);
			if
			(
				substitute == null)
			{ 
				return false;
			}

			// Both lookups use the same arguments and differ only in the record Id, so the two
			// results can be compared directly.
			var subAccess = ReferenceGateway.AccessGateway.GetAccess(ReferenceGroup.Key.Id, substitute.Key.Id, 0, AccessTypeID.Object, false, false, AccessRightsLoadOptions.AllowedAccessTypeRights);
			var origAccess = ReferenceGateway.AccessGateway.GetAccess(ReferenceGroup.Key.Id, original.Key.Id, 0, AccessTypeID.Object, false, false, AccessRightsLoadOptions.AllowedAccessTypeRights);

			if (origAccess == null && subAccess == null)
			{
				return false;
			}

			// Exactly one side has its own access record. For example, the original has one and
			// the substitute has none, so the access counts as changed.
			if (origAccess == null || subAccess == null)
			{
				return true;
			}

			if (origAccess.Inherit != subAccess.Inherit)
			{
				return true;
			}

			// SequenceEqual compares in order. The same groups listed in a different order
			// therefore count as a change.
			GuidKey[] origGroups = origAccess.Groups.Select(g => g.Key).ToArray();
			GuidKey[] subGroups = subAccess.Groups.Select(g => g.Key).ToArray();
			if (!origGroups.SequenceEqual(subGroups))
			{
				return true;
			}

			return false;
		}

		/// <exception cref="Fault">Class.
		/// ID=onlineCatExceptions.SERVER_ERROR
		/// GROUP=Исключения
		/// Нет прав на изменение класса.</exception>
		[SuppressMessage("MSDN.Usage", "CA9909:The localizable string 'Class.'", Justification = "Ignore.")]
		private void CheckAccesForChangeObjectsClass(IEnumerable<ReferenceDataObject> objects)
		{
			// A null or empty set needs no rights check and never throws. The two sibling checks
			// below follow the same pattern, each with its own command and fault type.
			if (objects.IsNullOrEmpty())
				return;

			string message = string.Format(Messages.NoRightsToChangeClass, ReferenceGateway.Group.Caption);

			// One IsCommandAllowed call covers every Id in the set, so a denial for any of them
			// fails the whole set. The out value is ignored, and the formatted message is passed
			// as both fault texts.
			if (!ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeClass, ReferenceGateway.Group, objects.Select(o => o.Key.Id), out _))
			{
				throw Fault.Build(FaultType.ChangeReferenceObjectClassDeniedError, message, message);
			}
		}

		/// <exception cref="Fault">Access.
		/// ID=onlineCatExceptions.SERVER_ERROR
		/// GROUP=Исключения
		/// Нет прав на изменение доступа.</exception>
		[SuppressMessage("MSDN.Usage", "CA9909:The localizable string 'Access.'", Justification = "Ignore.")]
		private void CheckAccessForChangeObjectsAccess(IEnumerable<ReferenceDataObject> objects)
		{
			if (objects.IsNullOrEmpty())
				return;

			string message = string.Format(Messages.NoRightsToChangeAccess, ReferenceGateway.Group.Caption);

			if (!ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeAccess, ReferenceGateway.Group, objects.Select(o => o.Key.Id), out _))
			{
				throw Fault.Build(FaultType.ChangeAccessDeniedError, message, message);
			}
		}

		/// <exception cref="Fault">Owner.
		/// ID=onlineCatExceptions.SERVER_ERROR
		/// GROUP=Исключения
		/// Нет прав на владельца объекта.</exception>
		[SuppressMessage("MSDN.Usage", "CA9909:The localizable string 'Owner.'", Justification = "Ignore.")]
		private void CheckAccessForChangeObjectsOwner(IEnumerable<ReferenceDataObject> objects)
		{
			if (objects.IsNullOrEmpty())
				return;

			string message = string.Format(Messages.NoRightsToChangeObjectOwner, ReferenceGateway.Group.Caption);

			if (!ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeOwner, ReferenceGateway.Group, objects.Select(o => o.Key.Id), out _))
			{
				throw Fault.Build(FaultType.ChangeObjectOwnerDeniedError, message, message);
			}
		}

		/// <returns>Ключ: ID объекта в ссылке. Значение: новый ID объекта/ссылки для конкретного объекта в конкретном контексте.</returns>
		public Dictionary<int, int> CheckApplicabilityChangedInContext(List<int> objectIds, int contextId)
		{
			// For each requested object, finds the highest applicability Index recorded in
			// contextId. The result maps the object's Id (or ObjectId in the hierarchy group) to
			// that maximum.
			using (new DatabaseSession(Database, nameof(CheckApplicabilityChangedInContext))) 
			{
				// With a hierarchy group the query runs over link rows, which point to objects
				// through ObjectId. Otherwise it runs over the reference rows themselves, keyed by
				// Id.
				var parentOriginalField = HierarchyGroup == null ?  SystemFields.Id : SystemFields.ObjectId;
				var masterGroup = HierarchyGroup ?? ReferenceGroup;
				var masterGroupQuery = SelectQueryBuilder.Create(masterGroup, "masterGroup", Database)
					.SetQueryName("25FDCC19-EF74-40B5-94A2-2FC3D4BA55C1")
					.AddField("masterGroup", parentOriginalField)
					.AddField(Database.SystemFunctions.Max(Field("applicability", SystemFields.Index)))
					.WithOneOfTerm("masterGroup", parentOriginalField, objectIds);

				// Rows already living in contextId are excluded. This only happens when the group
				// stores a design context at all.
				if (masterGroup.SupportsDesignContexts)
				{
					masterGroupQuery.WithTerm("masterGroup", SystemFields.DesignContextId, OperationType.NotEqual, contextId);
				}

				masterGroupQuery
					.WithTerm("applicability", SystemFields.DesignContextId, OperationType.Equal, contextId)
					.AddGroup("masterGroup", parentOriginalField);

				// Applicability rows are matched to master rows through the object's Guid, not its
				// integer Id.
				masterGroupQuery.AddJoin(ApplicabilityGateway.ApplicabilityGroup, "applicability").On
					.AddTermEquals("applicability", "ObjectGuid", "masterGroup", SystemFields.ObjectGuid);

				return masterGroupQuery.ExecuteDictionary<int, int>();
			}
		}

		/// <summary>
		/// Makes a newly inserted substitute visible in every context below its own. If its context
		/// has no descendants, nothing changes.
		/// </summary>
		public void InsertSubstitute(ReferenceDataObject substitute)
		{
			int mainContextId = GetDesignContextObjectId(ObjectDesignContextId.Empty);
			List<ObjectDesignContextId> descendant = GetDesignContextDescendants(new ObjectDesignContextId(substitute.DesignContextId), mainContextId);

			if (descendant.IsNullOrEmpty())
				return;

			// Descendant contexts that referenced the original are redirected to the substitute's
			// Id.
			ReplaceOriginal(substitute.OriginalId, substitute.Key.Id, descendant);

			// Reparenting applies only to simple hierarchies. Other hierarchy types keep parent
			// links elsewhere and stop here.
			if (ReferenceGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
				return;

			// Children of the original that live in descendant contexts are moved under the
			// substitute. Otherwise they would still hang under the replaced record.
			IEnumerable<ReferenceDataObject> childrenOfOriginalInDescendants = GetChildrenInDesignContexts(substitute.OriginalId, descendant);
			UpdateParent(childrenOfOriginalInDescendants.Select(o => o.Key.Id).ToArray(), substitute.Key.Id);
		}

		private IEnumerable<ReferenceDataObject> GetChildrenInDesignContexts(int parent, IEnumerable<ObjectDesignContextId> designContexts)
		{
			// Loads every child of the parent, then filters in memory to the given contexts. The
			// HashSet keeps each membership test constant-time.
			List<int> objectIds = ReferenceGateway.GetChildObjectIds(new[] { parent }, false);
			var settings = new DataLoadSettings(ReferenceGroup);
			var contexts = designContexts.Select(c => c.Value).ToHashSet();
			IReadOnlyCollection<ReferenceDataObject> objects = ReferenceGateway.GetRecords(objectIds, settings).GetObjects();
			return objects.Where(c => contexts.Contains(c.DesignContextId));

		}

		/// <summary>
		/// Sets ParentId to newParent for every listed row in one update. A null or empty list
		/// issues no query.
		/// </summary>
		private void UpdateParent(ICollection<int> objects, int newParent)
		{
			if (objects.IsNullOrEmpty())
				return;

			FieldValuesQueryBuilder query = UpdateQueryBuilder.Create(ReferenceGroup, Database)
				.SetQueryName("B5D17BFC-C17D-43A7-BA48-84B242659CBB")
				.UpdateWithRowLock()
				.SetFieldValue(SystemFields.ParentId, newParent)
				.WithOneOfTerm(SystemFields.Id, objects);

			// The update runs through a retry handler, so a transient database failure can be
			// retried before it is reported.
			ServerRequest.Execute(() => query.ExecuteNonQuery(), RequestHandler.Retry(Database, 4, 4000));
		}

		/// <summary>
		/// Возвращает список контекстов дочерних контекстам <paramref name="designContext"/>
		/// </summary>
		/// <param name="designContext">собственный ID контекста</param>
		/// <param name="database">Экземпляр DatabaseGateway</param>
		private static List<int> GetDesignContextDescendants(int designContext, DatabaseGateway database)
		{
			// Returns only descendant Ids. The root itself is filtered out by the query.
			SelectQueryBuilder selectQueryBuilder = BuildDesignContextWithDescendantsSelectQuery(designContext, database);

			return selectQueryBuilder.Get<List<int>>();
		}

		/// <summary>
		/// Возвращает список контекстов дочерних контекстам <paramref name="designContext"/>
		/// с их непосредственными родительскими контекстами.
		/// </summary>
		/// <param name="designContext">собственный ID контекста</param>
		/// <param name="database">Экземпляр DatabaseGateway</param>
		private static List<(int designContextId, int parentDesignContextId)> GetDesignContextTree(int designContext, DatabaseGateway database)
		{
			// Same subtree as above, but each row also carries its direct parent. Callers can
			// therefore rebuild the tree shape.
			SelectQueryBuilder selectQueryBuilder = BuildDesignContextWithDescendantsSelectQuery(designContext, database, true);

			return selectQueryBuilder.ExecuteListTuple<int, int>();
		}

		/// <summary>
		/// Строит SQL-запрос для выделения из иерархии d_h_DesignContexts поддерева,
		/// корнем которого является переданный идентификатор.
		/// </summary>
		/// <param name="designContext">собственный ID контекста</param>
		/// <param name="database">Экземпляр DatabaseGateway</param>
		/// <param name="includeParentId">Включить ли в запрос родительские идентификаторы контекстов</param>
		private static SelectQueryBuilder BuildDesignContextWithDescendantsSelectQuery(
			int designContext,
			DatabaseGateway database,
			bool includeParentId = false)
		{
			// The anchor select takes the root row. The recursive select then adds every context
			// whose ParentId matches an Id already collected. The outer query reads the CTE and
			// drops the root. Example: 7 has parent 5 and 9 has parent 7. The anchor gives {5},
			// recursion adds 7 and then 9, and the outer filter returns [7, 9].
			DatabaseNaming naming = database.Naming;

			const string targetTableAlias = "DesignContextWithDescendants";
			string cteTableName = naming.GetTableName(targetTableAlias, true);

			const string originalFieldName = "DesignContexts";
			string selectedTableAlias = naming.GetFieldName(originalFieldName);
			string selectedTableName = naming.GetTableName(selectedTableAlias);

			var queryCTE = SelectQueryBuilder.Create(cteTableName, string.Empty, database, false, true)
				.AddField(SystemFields.Id)
				.WithTerm(SystemFields.Id, OperationType.NotEqual, designContext);

			if (includeParentId)
			{
				queryCTE.AddField(SystemFields.ParentId);
			}

			// The recursive part is attached to the outer query. Filling RecursiveUnion below
			// completes the outer query that is returned.
			var cte = queryCTE
				.CreateRecursiveQuery(cteTableName)
				.AddFields(SystemFields.Id, SystemFields.ParentId);

			var initialSelect = SelectQueryBuilder.Create(selectedTableName, database)
				.WithNoLock()
				.AddFields(SystemFields.Id, SystemFields.ParentId)
				.WithTerm(SystemFields.Id, OperationType.Equal, designContext);

			var recursiveSelect = SelectQueryBuilder.Create(selectedTableName, database)
				.WithNoLock()
				.AddField(selectedTableAlias, SystemFields.Id)
				.AddField(selectedTableAlias, SystemFields.ParentId);

			// This join is the step that walks one level down. A row joins when its ParentId
			// equals an Id already in the CTE.
			recursiveSelect.AddTemporaryTableJoin(cteTableName, cteTableName, JoinType.Inner).On
				.AddTermEquals(cteTableName, SystemFields.Id, selectedTableAlias, SystemFields.ParentId);

			var union = cte.RecursiveUnion;
			union.AddSelectQuery(initialSelect);
			union.AddSelectQuery(recursiveSelect);

			// The outer query is returned, not the CTE builder. Executing it runs the whole
			// recursive statement.
			return queryCTE;
		}

		/// <exception cref="Fault">Design Context.
		/// ID=onlineCatExceptions.SERVER_ERROR
		/// GROUP=Исключения
		/// Контекст заменяемого объекта не найден.</exception>
		[SuppressMessage("MSDN.Usage", "CA9909:The localizable string 'Design Context.'", Justification = "Ignore.")]
		private List<ObjectDesignContextId> GetDesignContextDescendants(ObjectDesignContextId designContext, int mainContext)
		{
			// Converts the context to its object Id relative to the main context and queries the
			// descendants. Each result Id is then mapped back into an ObjectDesignContextId.
			return
				GetDesignContextDescendants(GetDesignContextObjectId(designContext, mainContext), Database)
				.Select(c => GetObjectDesignContextId(c, mainContext)).ToList();
		}

		/// <exception cref="Fault">Design Context.
		/// ID=onlineCatExceptions.SERVER_ERROR
		/// GROUP=Исключения
		/// Контекст заменяемого объекта не найден.</exception>
		[SuppressMessage("MSDN.Usage", "CA9909:The localizable string 'Design Context.'", Justification = "Ignore.")]
		private static List<ObjectDesignContextId> GetDesignContextDescendants(ObjectDesignContextId designContext, int mainContext, DatabaseGateway database)
		{
			// Static twin of the overload above, taking the database gateway explicitly instead of
			// using the instance's.
			return
				GetDesignContextDescendants(GetDesignContextObjectId(designContext, mainContext), database)
				.Select(c => GetObjectDesignContextId(c, mainContext)).ToList();
		}

		/// <summary>
		/// Ids are split into chunks no larger than the database's IN-list limit. Each chunk runs
		/// two queries: one for parents in the main context and one for parents in custom contexts.
		/// </summary>
		public List<int> GetDeletingChildren(IReadOnlyList<int> objects)
		{
			var result = new List<int>();

			foreach (var segment in objects.SplitBySegments(Database.Features.MaxInListItemsCount))
			{
				result.AddRange(GetDeletingChildren(segment, false));
				result.AddRange(GetDeletingChildren(segment, true));
			}

			return result;
		}

		private IEnumerable<int> GetDeletingChildren(IReadOnlyList<int> objects, bool filterByCustomContext)
		{
			string mainAlias = AliasBuilder.BuildForGroup(ReferenceGroup);

			var childrenQuery = SelectQueryBuilder.Create(ReferenceGroup, mainAlias, Database)
				.AddField(mainAlias, SystemFields.Id);

			// Restricts parents to the given Ids. DesignContextId 0 selects main-context parents,
			// and non-zero selects parents in custom contexts.
			var inlineSelect = SelectQueryBuilder.Create(ReferenceGroup, Database)
				.AddFields(SystemFields.Id, SystemFields.DesignContextId)
				.WithOneOfTerm(SystemFields.Id, objects)
				.WithTerm(SystemFields.DesignContextId, filterByCustomContext ? OperationType.NotEqual : OperationType.Equal, 0);

			string parentAlias = Database.Naming.GetTableName("Parents", true);
			TermBlock termBlock = childrenQuery
				.AddJoinQuery(inlineSelect, parentAlias, JoinType.Inner).On
				.AddBlock(LogicalOperatorType.And, string.Empty, string.Empty);

			// A child always matches its parent by ParentId. For custom-context parents, the child
			// must also share the parent's context, so same-Id rows from other contexts are not
			// picked up.
			termBlock.AddTermEquals(mainAlias, SystemFields.ParentId, parentAlias, SystemFields.Id);
			if (filterByCustomContext)
			{
				termBlock.AddTermEquals(mainAlias, SystemFields.DesignContextId, parentAlias, SystemFields.DesignContextId);
			}

			childrenQuery.EncryptionSupported = EncryptionSupported;
			// Adds the group's standard filters with no access-rights filtering and with deleted
			// records not loaded, so already-deleted children are left out.
			ReferenceGateway.AddAdditionalTerms(
				ReferenceGroup,
				mainAlias,
				childrenQuery,
				childrenQuery.Where,
				ReferenceGroup.SupportsDesktop,
				AccessRightsMode.None,
				DeletedLoadSettings.NotLoad);

			return childrenQuery.Get<List<int>>();
		}

		/// <exception cref="Fault">Design Context.
		/// ID=onlineCatExceptions.SERVER_ERROR
		/// GROUP=Исключения
		/// Контекст заменяемого объекта не найден.</exception>
		[SuppressMessage("MSDN.Usage", "CA9909:The localizable string 'Design Context.'", Justification = "Ignore.")]
		internal void ReplaceOriginal(int oldOriginal, int newOriginal, int targetContext, ConflictWithOriginal conflictWithOriginal)
		{
			// Runs the replacement inside one session. Commit is reached only after the
			// replacement finishes, and an early return for no descendants skips it.
			using (DatabaseSession session = new DatabaseSession(Database, nameof(ReplaceOriginal)))
			{
				int mainContextId = GetDesignContextObjectId(ObjectDesignContextId.Empty);
				List<ObjectDesignContextId> descendant = GetDesignContextDescendants(new ObjectDesignContextId(targetContext), mainContextId);

				if (descendant.IsNullOrEmpty())
					return;

				ReplaceOriginal(oldOriginal, newOriginal, descendant, conflictWithOriginal);
				session.Commit();
			}
		}

		/// <summary>
		/// Chooses the path by gateway shape: applicability-in-products, plain reference objects,
		/// or complex hierarchy links. Only the reference-object path returns events; the other two
		/// return an empty list.
		/// </summary>
		public List<DesignContextEvent> ApplyChanges(List<int> substitutes, DateTime date)
		{
			if (ComplexHierarchyReferenceGateway == null)
			{
				if (ReferenceGroup.Key.Guid == SystemParameterGroups.ApplicabilityInProducts)
				{
					ApplyApplicabilityChanges(substitutes, date);
				}
				else
				{
					return ApplyReferenceObjectChanges(substitutes, date);
				}
			}
			else
			{
				ApplyHierarchyLinkChanges(substitutes, date);
			}

			return new List<DesignContextEvent>();
		}
	}
}

/*
 * Tracks which stage each reference object is in and keeps the stages-history table in step with
 * it. A class's default stage is resolved through a cache that falls back to a table-function
 * query. Builders return insert and delete queries for history rows, which callers execute.
 * SetObjectsStage moves objects to a stage: groups are validated, candidates are selected by
 * transition and access rules, and then each group's stage column, history, events, data log and
 * inherited-access rows are updated in that group's own transaction. Every multi-row history
 * insert shares the column order fixed by BuildInsertMultiRowsQueryTemplate.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using NLog;

	using System;
	using System.Collections.Generic;
	using System.Collections.Immutable;
	using System.Data.Common;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Stages;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Caches;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Cache;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Logging.DataLog;
	using SelroLia.DOCs.DatabaseObjects.ServerEvents;

	
	public class ObjectStagesGateway : Gateway
	{
		private const int ProcessActionId = 0;
		/// <summary>
		/// Alias of the reference table that supplies the rows of the initial-history
		/// insert-select.
		/// </summary>
		private const string _tpTable = "TP"; 
		/// <summary>
		/// Alias of the subquery that picks the highest PK for each object ID.
		/// </summary>
		private const string _pkJoin = "PK";
		/// <summary>
		/// Alias of the subquery listing object IDs that already have history rows.
		/// </summary>
		private const string _objJoin = "OBJ";

		public ObjectStagesGateway(Gateway parentGateway) :
			base(parentGateway)
		{
		}

		public ObjectStagesGateway(DatabaseGateway database, ClientSessionData session) :
			base(database, session)
		{
		}
		
		/// <summary>
		/// The cache is read first; on a miss, GetClassStages for the reference is filtered by
		/// class and DefaultStageID is read. The result is cached even when it is 0, so a class
		/// without a default stage does not query the database again.
		/// </summary>
		public int GetDefaultObjectStageId(int referenceId, int classId)
		{
			int? stageId = ParameterGroupDefaultStageCache.Get(referenceId, classId);
			if (stageId != null)
				return stageId.Value;

			var query = SelectQueryBuilder.Create(TabFunc(Functions.GetClassStages, null, referenceId), Database);
			query.AddField(Fields.GetClassStages.DefaultStageID);
			query.Where.AddTerm(Fields.GetClassStages.ClassID, "=", classId);

			using (new DatabaseSession(Database))
			{
				int recordStageId = query.ExecuteInt(false);
				// A missing or non-positive value collapses to 0, so for example -1 is returned
				// and cached as 0.
				stageId = recordStageId > 0 ? recordStageId : 0;
			}

			ParameterGroupDefaultStageCache.Set(referenceId, classId, stageId.Value);

			return stageId.Value;
		}

		/// <summary>
		/// All three tables must exist, and the &amp;&amp; chain skips the later checks once one
		/// table is missing.
		/// </summary>
		internal static bool CheckRequiredTablesExists(DatabaseGateway database)
		{
			return TableExistCache.Instance.CheckTableExists(database, SystemTables.StagesHistory) &&
				TableExistCache.Instance.CheckTableExists(database, SystemTables.SchemeStages) &&
				TableExistCache.Instance.CheckTableExists(database, SystemTables.SchemeStagesGraph);
		}

		/// <summary>
		/// The start date is the object's creation date rather than the current time; the row is
		/// marked actual, with the session user, process action 0 and an empty comment.
		/// </summary>
		internal InsertQueryBuilder BuildStagesHistoryInsertQuery(ReferenceDataObject dataObject)
		{
			var query = InsertQueryBuilder.Create(SystemTables.StagesHistory, Database);
		
			query.SetFieldValue(Fields.StagesHistory.ReferenceId, dataObject.GroupId);
			query.SetFieldValue(Fields.StagesHistory.ObjectId, dataObject.Key.Id);
			query.SetFieldValue(Fields.StagesHistory.StageId, dataObject.StageId);
			query.SetFieldValue(Fields.StagesHistory.StartDate, query.Escape(dataObject.CreationDate));
			query.SetFieldValue(Fields.StagesHistory.IsActual, query.EscapeBool(true));
			query.SetFieldValue(Fields.StagesHistory.UserId, Session.UserId);
			query.SetFieldValue(Fields.StagesHistory.ProcessActionId, 0);
			query.SetFieldValue(Fields.StagesHistory.Comment, query.Escape(string.Empty));

			return query;
		}

		/// <summary>
		/// Each row holds the same values as the single-row version, and the AddRow arguments must
		/// follow the template's field order.
		/// </summary>
		internal InsertMultipleRowsQueryBuilder BuildStagesHistoryInsertQuery(IEnumerable<ReferenceDataObject> objects)
		{
			var insertQuery = BuildInsertMultiRowsQueryTemplate(Database);
			objects.ForEach(objectData => insertQuery.AddRow
				(objectData.GroupId,
				 objectData.Key.Id,
				 objectData.StageId,
				 insertQuery.Escape(objectData.CreationDate),
				 insertQuery.EscapeBool(true),
				 Session.UserId,
				 0,
				 insertQuery.Escape(string.Empty)));

			return insertQuery;
		}
		
		/// <summary>
		/// Removes every history row of the given objects within one reference, actual or not.
		/// </summary>
		internal DeleteQueryBuilder BuildDeleteStagesHistoryQuery(int referenceId, IEnumerable<int> objectsIds)
		{
			return DeleteQueryBuilder.Create(SystemTables.StagesHistory, Database).
				 WithTerm(Fields.StagesHistory.ReferenceId, "=", referenceId).
				 WithOneOfTerm(Fields.StagesHistory.ObjectId, objectsIds);
		}

		/// <summary>
		/// Copies each object's ID, StageID and CreationDate from the reference table into history
		/// as an actual row. The inner join keeps only the row whose PK equals MAX(PK) for its ID,
		/// so an object stored in several rows yields a single history row.
		/// </summary>
		internal InsertSelectQueryBuilder BuildInitialStagesHistoryInsertQuery(ParameterGroup referenceGroup)
		{
			var insertQuery = InsertSelectQueryBuilder.Create(
				Table(SystemTables.StagesHistory), Table(referenceGroup, _tpTable), Database);

			insertQuery.SetFieldValue(Fields.StagesHistory.ReferenceId, insertQuery.Escape(referenceGroup.Key.Id));
			insertQuery.SetFieldValue(Fields.StagesHistory.ObjectId, SystemFields.ID);
			insertQuery.SetFieldValue(Fields.StagesHistory.StageId, SystemFields.StageID);
			insertQuery.SetFieldValue(Fields.StagesHistory.StartDate, SystemFields.CreationDate);
			insertQuery.SetFieldValue(Fields.StagesHistory.IsActual, insertQuery.EscapeBool(true));
			insertQuery.SetFieldValue(Fields.StagesHistory.UserId, insertQuery.Escape(Session.UserId));
			insertQuery.SetFieldValue(Fields.StagesHistory.ProcessActionId, insertQuery.Escape(0));

			var realCountSubQuery = SelectQueryBuilder.Create(referenceGroup, Database).
				AddField("", SysFunc.Max(Field(SystemFields.PK)), Field(SystemFields.PK)).
				AddGroup(SystemFields.ID);

			insertQuery.Select.AddJoinQuery(realCountSubQuery, _pkJoin, JoinType.Inner).On.
			   AddTerm(Field(_pkJoin, SystemFields.PK), "=", Field(_tpTable, SystemFields.PK));
			return insertQuery;
		}

		/// <summary>
		/// The left join plus the IS NULL filter keep only objects of this reference that have no
		/// history row yet, so running the regeneration again does not duplicate existing history.
		/// </summary>
		internal InsertSelectQueryBuilder BuildRegenerateInitialStagesHistoryInsertQuery(ParameterGroup referenceGroup)
		{
			var insertQuery = BuildInitialStagesHistoryInsertQuery(referenceGroup);
			
			var existingStagesSubQuery = SelectQueryBuilder.Create(SystemTables.StagesHistory, Database).
				AddField(Fields.StagesHistory.ObjectId).
				WithTerm(Fields.StagesHistory.ReferenceId, "=", referenceGroup.Key.Id);

			insertQuery.Select.AddJoinQuery(existingStagesSubQuery, _objJoin, JoinType.LeftOuter).On.
			   AddTerm(insertQuery.Field(_objJoin, Fields.StagesHistory.ObjectId), "=", insertQuery.Field(_tpTable, SystemFields.ID));

			insertQuery.Select.WhenIsNull(Field(_objJoin, Fields.StagesHistory.ObjectId));

			return insertQuery;
		}

		/// <summary>
		/// Groups are resolved in a short session, then each group is processed and committed
		/// separately, so when a later group fails, earlier groups stay committed. The result
		/// collects each changed object's stage change date.
		/// </summary>
		public SetObjectsStageResult SetObjectsStage(List<GroupObjects<int>> objects, int stageId, string comment, TransitionCheckType checkTransitions, bool checkAccess = true)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(this);

			IReadOnlyCollection<KeyValuePair<ParameterGroup, List<int>>> groups;
			using (new DatabaseSession(Database))
			{
				IReadOnlyCollection<GroupObjects<int>> fObjects = objects;
				groups = FilterObjectsByGroup(fObjects, parameterGroupsGateway);
			}

			// Loaded lazily for the first group that logs data, then reused for the remaining
			// groups.
			Stage stage = null;
			SetObjectsStageResult result = new SetObjectsStageResult();

			foreach (var groupObjectsPair in groups)
			{
				ParameterGroup group = groupObjectsPair.Key;
				SelectQueryBuilder query = BuildSelectObjectsQuery(group, groupObjectsPair.Value, stageId, checkTransitions, checkAccess);
				List<int> groupObjects = new List<int>(groupObjectsPair.Value.Count);

				using (var session = new DatabaseSession(Database, "SetObjectsStage", true, System.Data.IsolationLevel.Unspecified))
				{
					using (var reader = query.ExecuteReader())
					{
						while (reader.Read())
						{
							int objectId = reader.GetInt32(0);
							groupObjects.Add(objectId);
						}
					}

					// Objects without edit access are dropped; when none remain, continue leaves
					// the session without Commit, and only the select has run in it.
					var allowedObjects = new AccessGateway(this).GetAllowedObjects(AccessCommandId.ObjectEdit, group, groupObjects, 0, AccessTypeID.Object, false);
					if (allowedObjects.Count <= 0)
						continue;

					groupObjects = allowedObjects.Select(x => x.ObjectId).ToList();

					// Sets the new stage and stamps the change date with the database clock,
					// taking row locks on the updated rows.
					UpdateQueryBuilder update = UpdateQueryBuilder.Create(group, Database).
						UpdateWithRowLock();
					update.SetFieldValue(SystemFields.StageID, stageId);
					update.SetFieldValue(SystemFields.StageChangeDate, SysFunc.Now());
					update.Where.AddOneOfTerm(SystemFields.ID, groupObjects);
					update.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);

					// Read back after the update so the result carries the stored database time
					// for every object.
					ReadObjectsStageDateEdit(result, group, groupObjects);
					UpdateStagesHistory(group.Key.Id, groupObjects, stageId, comment);
					RaiseStageChanged(group, groupObjects, stageId);
					
					if (group.LogData)
					{
						if (stage == null)
						{
							var stageGateway = new SchemeStageGateway(this);
							stage = stageGateway.GetStage(new GuidKey(stageId));
						}

						var dataLogWriteStagesGateway = new DataLogWriteStagesGateway(this, group);
						dataLogWriteStagesGateway.LogUpdateObjectStage(stage, groupObjects);
					}
					
					// The helper can return no query, hence the null-conditional call; the access
					// cache is then cleared before commit for every group that was updated.
					var objectsStageQuery = LinkInheritedAccessHelper.xPrepareUpdateStageQuery(Database, group.Key.Id, groupObjects, stageId); 
					objectsStageQuery?.ExecuteNonQuery(false, System.Data.IsolationLevel.Unspecified);
					AccessCache.Instance.ClearAccessRights();
					
					session.Commit();
				}
			}

			return result;
		}

		/// <summary>
		/// Runs inside the caller's transaction and records one entry per object, keyed by group
		/// and object ID.
		/// </summary>
		private void ReadObjectsStageDateEdit(SetObjectsStageResult result, ParameterGroup pGroup, IEnumerable<int> objectsIds)
		{
			var query = BuildSelectObjectsStageDateEdit(pGroup, objectsIds);

			using (var reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int objectId = reader.GetInt32(0);
					DateTime date = reader.GetDateTime(1);
					result.Add(new ObjectKey(pGroup.Key.Id, objectId), date);
				}
			}
		}

		/// <summary>
		/// Objects already at the target stage are always excluded. In the TransitionCheckType.None
		/// branch, non-administrators (or administrators when admin checks are on) may only move
		/// objects whose stage is still 0. In the same cases, or whenever stageId is positive, the
		/// target must be a stage of the scheme tied to the object's class. For example, an
		/// unchecked administrator moving objects to stage 0 gets neither restriction, so any
		/// object can be reset.
		/// </summary>
		private SelectQueryBuilder BuildSelectObjectsQuery(ParameterGroup group, List<int> groupObjects, int stageId, TransitionCheckType checkTransitions, bool checkAccess)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(group, Database);
			query.Distinct = true;
			query.AddField(SystemFields.ID);
			query.Where.AddTerm(SystemFields.StageID, "<>", stageId);
			query.Where.AddOneOfTerm(SystemFields.ID, groupObjects);

			if (checkTransitions == TransitionCheckType.None)
			{
				if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
				{
					query.Where.AddTerm(SystemFields.StageID, "=", 0);
				}

				if (stageId > 0 || !Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
				{
					var stagesSubQuery = SelectQueryBuilder.Create(SystemTables.SchemeStages, "ss", Database);
					stagesSubQuery.AddField("ss", Fields.SchemeStages.StageID);

					var joinSchemeClassesQuery = stagesSubQuery.AddJoin(TabFunc(Functions.GetClassStages, "cs", group.Key.Id), JoinType.LeftOuter).On;
					joinSchemeClassesQuery.AddTerm("ss", Fields.SchemeStages.SchemeID, "=", "cs", Fields.GetClassStages.SchemeID);
					
					// The empty alias compares the class from GetClassStages with the outer
					// object's ParentID, so the subquery is correlated per row.
					stagesSubQuery.Where.AddTerm("cs", Fields.GetClassStages.ClassID, "=", string.Empty, SystemFields.ParentID);

					// Produces "stageId IN (subquery)" with the target stage as a literal, testing
					// the target rather than the object's current stage.
					query.Where.AddOneOfTerm(stageId.ToString(), stagesSubQuery, false);
				}
			}
			else
			{
				// With transition checks, the object's current stage must be the source of a graph
				// edge leading to stageId within its class's scheme.
				var schemeGraphSubQuery = SelectQueryBuilder.Create(SystemTables.SchemeStagesGraph, "ssg", Database);
				schemeGraphSubQuery.AddField("ssg", Fields.SchemeStagesGraph.FromStageID);
				var joinSchemeClassesQuery = schemeGraphSubQuery.AddJoin(TabFunc(Functions.GetClassStages, "cs", group.Key.Id), JoinType.LeftOuter).On;
				joinSchemeClassesQuery.AddTerm("cs", Fields.GetClassStages.SchemeID, "=", "ssg", Fields.SchemeStagesGraph.SchemeID);
				schemeGraphSubQuery.Where.AddTerm("ssg", Fields.SchemeStagesGraph.ToStageID, "=", stageId);
				schemeGraphSubQuery.Where.AddTerm("cs", Fields.GetClassStages.ClassID, "=", string.Empty, SystemFields.ParentID);

				// Automatic and Manual limit the edges by their flag; any other value accepts
				// every edge to the target.
				if (checkTransitions == TransitionCheckType.Automatic)
				{
					schemeGraphSubQuery.Where.AddTerm("ssg", Fields.SchemeStagesGraph.IsAutomatic, "=", 1);
				}
				else if (checkTransitions == TransitionCheckType.Manual)
				{
					schemeGraphSubQuery.Where.AddTerm("ssg", Fields.SchemeStagesGraph.IsManual, "=", 1);
				}

				// OR block: objects that have no stage yet (0) may enter any stage without a
				// matching edge.
				TermBlock block = query.Where.AddBlock(LogicalOperatorType.Or, string.Empty, string.Empty);
				block.AddTerm(SystemFields.StageID, "=", 0);
				block.AddOneOfTerm(SystemFields.StageID, schemeGraphSubQuery);
			}

			return query;
		}

		private SelectQueryBuilder BuildSelectObjectsStageDateEdit(ParameterGroup group, IEnumerable<int> objectIds)
		{
			var query = SelectQueryBuilder.Create(group, Database).
				AddField(SystemFields.ID).
				AddField(SystemFields.StageChangeDate);
			query.Distinct = true;
			query.Where.AddOneOfTerm(SystemFields.ID, objectIds);

			return query;
		}

		/// <summary>
		/// Keeps only groups that exist, support stages, are reference groups with normal activity
		/// status, and have objects. Rejected entries have their object list cleared, which changes
		/// the caller's input. Kept entries hold the caller's own lists.
		/// </summary>
		private IReadOnlyCollection<KeyValuePair<ParameterGroup, List<int>>> FilterObjectsByGroup(IReadOnlyCollection<GroupObjects<int>> objects, ParameterGroupsGateway groupsGateway)
		{
			List<KeyValuePair<ParameterGroup, List<int>>> nonEmptyObjects = new List<KeyValuePair<ParameterGroup, List<int>>>(objects.Count);

			foreach (var objectsInGroup in objects)
			{
				ParameterGroup group = groupsGateway.GetParameterGroup(objectsInGroup.GroupId, true);
				if (group == null ||
					group.SupportsStages == false ||
					group.GroupType != ParameterGroupType.Reference ||
					group.ActivityStatus != GroupActivityStatus.Normal ||
					objectsInGroup.Objects.Count == 0)
				{
					objectsInGroup.Objects.Clear();
					continue;
				}

				nonEmptyObjects.Add(new KeyValuePair<ParameterGroup, List<int>>(group, objectsInGroup.Objects));
			}

			return nonEmptyObjects;
		}

		/// <summary>
		/// Handler presence is checked once per group. Desktop groups get a generic event per
		/// object with -1 as its third argument. Other groups get a Changed event carrying one
		/// parameter, keyed by the negated StageID field value, that holds the new stage.
		/// </summary>
		static void RaiseStageChanged(ParameterGroup group, IEnumerable<int> objects, int stageId)
		{
			bool hasHandler = group.SupportsDesktop ?
				ServerEventsManager.Instance.ContainsHandler(group.Key.Id) :
				ServerEventsManager.Instance.ContainsHandler(group.Key.Id, ServerEventType.Changed);
			if (!hasHandler)
				return;

			foreach (int objectId in objects)
			{
				if (group.SupportsDesktop)
				{
					ServerEventsManager.Instance.ServerEventRaised(group.Key.Id, objectId, -1);
				}
				else
				{
					ChangedReferenceData changedReferenceData = new ChangedReferenceData();
					changedReferenceData.Parameters = new List<Parameter>() {
					ParametersFactory.Create(-(int)SystemFields.StageID, stageId) };

					ServerEventsManager.Instance.ServerEventRaised(group.Key.Id, objectId, changedReferenceData, ServerEventType.Changed);
				}
			}
		}

		/// <summary>
		/// Duplicate IDs are removed so each object receives exactly one new history row.
		/// </summary>
		void UpdateStagesHistory(int referenceId, IReadOnlyCollection<int> objectsIds, int stageId, string comment)
		{
			if (objectsIds.Count == 0)
				return;
			objectsIds = objectsIds.Distinct().ToList();

			Batch batch = new Batch(Database);

			// This update is added to the batch before the inserts; otherwise the newly inserted
			// actual rows would also match IsActual = true and be closed at once.
			UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(SystemTables.StagesHistory, Database).UpdateWithRowLock();
			updateQuery.WithTerm(Fields.StagesHistory.ReferenceId, "=", referenceId).
				WithTerm(Fields.StagesHistory.IsActual, "=", updateQuery.EscapeBool(true)).
				WithOneOfTerm(Fields.StagesHistory.ObjectId, objectsIds);
			updateQuery.SetFieldValue(Fields.StagesHistory.IsActual, updateQuery.EscapeBool(false)).
				SetFieldValue(updateQuery.Field(Fields.StagesHistory.EndDate), Database.SystemFunctions.Now());

			batch.AddQuery(updateQuery);

			// Inserts are split by MaxRowsPerInsert; for example 2500 objects with a limit of 1000
			// produce inserts of 1000, 1000 and 500 rows after the single update.
			foreach (var objectsBatch in objectsIds.Batch(Database.Features.MaxRowsPerInsert))
			{
				InsertMultipleRowsQueryBuilder insertNewStagesQuery = BuildInsertMultiRowsQueryTemplate(Database);
				// The start date is the database's current time, and the caller's comment is
				// escaped into every row.
				objectsBatch.ForEach(objectId => 
					insertNewStagesQuery.AddRow(
						referenceId,
						objectId,
						stageId,
						Database.SystemFunctions.Now(),
						insertNewStagesQuery.EscapeBool(true),
						Session.UserId,
						0,
						insertNewStagesQuery.Escape(comment)));
				batch.AddQuery(insertNewStagesQuery);
			}

			batch.Execute("UpdateStagesHistory");
		}

		/// <summary>
		/// Defines the eight history columns in the order that every AddRow call relies on. EndDate
		/// is not among them, so new rows are left without an end date.
		/// </summary>
		static InsertMultipleRowsQueryBuilder BuildInsertMultiRowsQueryTemplate(DatabaseGateway database)
		{
			InsertMultipleRowsQueryBuilder insertNewStagesQuery = new InsertMultipleRowsQueryBuilder(SystemTables.StagesHistory, database, 9, 4);
			insertNewStagesQuery.AddField(Fields.StagesHistory.ReferenceId);
			insertNewStagesQuery.AddField(Fields.StagesHistory.ObjectId);
			insertNewStagesQuery.AddField(Fields.StagesHistory.StageId);
			insertNewStagesQuery.AddField(Fields.StagesHistory.StartDate);
			insertNewStagesQuery.AddField(Fields.StagesHistory.IsActual);
			insertNewStagesQuery.AddField(Fields.StagesHistory.UserId);
			insertNewStagesQuery.AddField(Fields.StagesHistory.ProcessActionId);
			insertNewStagesQuery.AddField(Fields.StagesHistory.Comment);

			return insertNewStagesQuery;
		}

		/// <summary>
		/// Returns every history row of one object mapped to ObjectStageData; no ordering term is
		/// added, so the row order is whatever the database returns.
		/// </summary>
		public IReadOnlyList<ObjectStageData> GetObjectStagesHistory(int referenceId, int objectId)
		{
			var query = SelectQueryBuilder.Create(SystemTables.StagesHistory, Database).
				WithTerm(Fields.StagesHistory.ReferenceId, "=", referenceId).
				WithTerm(Fields.StagesHistory.ObjectId, "=", objectId).
				AddField(Fields.StagesHistory.StageId).
				AddField(Fields.StagesHistory.StartDate).
				AddField(Fields.StagesHistory.EndDate).
				AddField(Fields.StagesHistory.UserId).
				AddField(Fields.StagesHistory.IsActual).
				AddField(Fields.StagesHistory.Comment);

			using (new DatabaseSession(Database))
			{
				return query.ExecuteTypedList<ObjectStageData>();
			}
		}

		/// <summary>
		/// Maps a stage-related object property to its history column and parameter type; any other
		/// property ID throws NotSupportedException with the ID as its message.
		/// </summary>
		public static (Fields.StagesHistory Field, ParameterTypeId Type) GetStagesHistoryField(int parameterId)
		{
			switch (parameterId)
			{
				case (int)ReferenceObjectProperty.ObjectStageId:
					return (Fields.StagesHistory.StageId, ParameterTypeId.Int);

				case (int)ReferenceObjectProperty.StageDateStart:
					return (Fields.StagesHistory.StartDate, ParameterTypeId.DateTime);

				case (int)ReferenceObjectProperty.StageDateEnd:
					return (Fields.StagesHistory.EndDate, ParameterTypeId.DateTime);

				case (int)ReferenceObjectProperty.StageGetUser:
					return (Fields.StagesHistory.UserId, ParameterTypeId.Int);

				case (int)ReferenceObjectProperty.StageIsCurrent:
					return (Fields.StagesHistory.IsActual, ParameterTypeId.Boolean);

				default:
					throw new NotSupportedException(parameterId.ToString());
			}
		}
	}
}

/*
 * Links objects to a workflow and unlinks them through rows in the cross-link table, and applies a
 * workflow task's outcome to the objects shared by the task and its workflow. SetWorkStage and
 * ApplySolution each read a single row joining the task, its workflow element, the workflow and
 * the stage or solution settings. They then call GetTaskWorkflowObjects to collect the objects
 * linked both to the task and to that workflow. Those objects, optionally widened by
 * GetLinkedFiles with their linked files, go to SignObjects for signature rows and to
 * ChangeObjectsStage for the stage change. Parameter groups are loaded lazily through one
 * ParameterGroupsGateway and cached in fields for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Works against one database and client session; UserId and ClientViewId from the base class
	/// attribute signatures to the user and filter rows by client view.
	/// </summary>
	public class WorkflowGateway : Gateway
	{
		#region Fields
		/// <summary>
		/// Created once per instance with this gateway as owner; it serves every group lookup,
		/// including the lazily cached groups below.
		/// </summary>
		private readonly ParameterGroupsGateway _groupsGateway;

		/// <summary>
		/// Cache fields filled by the matching properties on first read; a null lookup result is
		/// not cached, so it is looked up again on the next read.
		/// </summary>
		private ParameterGroup _messagesReference;
		private ParameterGroup _messageTaskParameters;
		private ParameterGroup _workflowReference;
		private ParameterGroup _workflowWorkParameters;
		private ParameterGroup _workflowElements;
		private ParameterGroup _workflowSolutions;
		private ParameterGroup _workflowObjects;
		#endregion Fields

		#region Constructors
		public WorkflowGateway(SelroLia.DOCs.Database.DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
			this._groupsGateway = new ParameterGroupsGateway(this);
		}
		#endregion Constructors

		#region Methods
		/// <summary>
		/// Issues one insert per object, each guarded by an existence check, and returns only the
		/// keys whose insert reported an affected row. For objects A and B where B is already
		/// linked, the result is [A]. An empty input list yields an empty result without any
		/// insert.
		/// </summary>
		public List<ObjectKey> AddObjects(int workflowId, List<ObjectKey> objects)
		{
			// The capacity is only an upper bound; the list ends up holding just the objects that
			// were actually inserted.
			List<ObjectKey> resultAdded = new List<ObjectKey>(objects.Count);

			// All inserts run inside one DatabaseSession scope, which is disposed even if an
			// insert throws part way through the list.
			using (new DatabaseSession(this.Database))
			{
				foreach (ObjectKey objectKey in objects)
				{
					// Link kind, master group and master id describe the workflow side of the
					// link; slave group and slave id come from the object key.
					InsertQueryBuilder builder = InsertQueryBuilder.Create(SystemTables.CrossLinks, this.Database);

					builder.SetFieldValue(
						Fields.CrossLinks.LinkID,
						WorkflowObjects.Key.Id
					);

					builder.SetFieldValue(
						Fields.CrossLinks.MasterGroupID,
						WorkflowObjects.MasterGroupId
					);

					builder.SetFieldValue(
						Fields.CrossLinks.MasterID,
						workflowId
					);

					builder.SetFieldValue(
						Fields.CrossLinks.SlaveGroupID,
						objectKey.ReferenceId
					);

					builder.SetFieldValue(
						Fields.CrossLinks.SlaveID,
						objectKey.ObjectId
					);

					// The insert runs only when no live link for this object and route already exists, so a
					// repeated call adds no duplicate row and the object is left out of the
					// returned list.
					builder.CheckNotExistsSelect = SelectQueryBuilder.Create(SystemTables.CrossLinks, this.Database);
					builder.CheckNotExistsSelect.AddField(Fields.CrossLinks.LinkID);

					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.LinkID, OperationType.Equal, WorkflowObjects.Key.Id);
					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, WorkflowObjects.MasterGroupId);
					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.MasterID, OperationType.Equal, workflowId);
					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, objectKey.ReferenceId);
					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.SlaveID, OperationType.Equal, objectKey.ObjectId);
					// The zero checks on the two delete markers limit the existence test to live
					// links, so a link already marked deleted does not stop the object from being
					// linked again.
					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);
					builder.CheckNotExistsSelect.Where.AddTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);

					// A result of 0 means the existence check suppressed the insert, so the object
					// is left out of the returned list.
					int res = builder.ExecuteNonQuery();

					if(res > 0)
						resultAdded.Add(objectKey);
				}
			}

			return resultAdded;
		}

		/// <summary>
		/// Deletes links between the workflow and the given objects group by group, splitting each
		/// group's ids into segments no larger than the database's per-delete row limit so each IN
		/// list stays within bounds. For example, 2500 ids with a limit of 1000 give three deletes
		/// of 1000, 1000 and 500. The conditions include no delete markers, so rows already marked
		/// deleted are matched too. Affected counts are discarded and nothing is returned.
		/// </summary>
		public void RemoveObjects(int workflowId, List<GroupObjects<int>> objects)
		{
			using (new DatabaseSession(this.Database))
			{
				foreach (GroupObjects<int> groupObjects in objects)
				{
					foreach (IReadOnlyList<int> segment in groupObjects.Objects.SplitBySegments(this.Database.Features.MaxRowsPerDelete))
					{
						DeleteQueryBuilder builder = DeleteQueryBuilder.Create(SystemTables.CrossLinks, this.Database);

						builder.Where.AddTerm(Fields.CrossLinks.LinkID, OperationType.Equal, WorkflowObjects.Key.Id);
						builder.Where.AddTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, WorkflowObjects.MasterGroupId);
						builder.Where.AddTerm(Fields.CrossLinks.MasterID, OperationType.Equal, workflowId);

						builder.Where.AddTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, groupObjects.GroupId);
						builder.Where.AddOneOfTerm(Fields.CrossLinks.SlaveID, segment);

						builder.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Выполняет действие "Задать стадию" между объектами задачи.
		/// </summary>
		/// <param name="taskId">Код задачи для маршрута.</param>
		/// <returns>Список объектов, участвующих в объекте согласования, с признаком возможности накладываемого изменения статуса.</returns>
		public List<ObjectFlag> SetWorkStage(int taskId)
		{
			// Join chain: task message m, its task parameters mt, the workflow element we, the
			// workflow w, the element's working parameters wwp and the stage s matched by GUID.
			// All joins are inner, so a missing link anywhere yields no row and the method returns
			// null.
			SelectQueryBuilder builder = SelectQueryBuilder.Create(this.MessagesReference, "m", this.Database);

			// Соединение по задачи маршрута.
			Join taskWorkflowJoin = builder.AddJoin(this.MessageTaskParameters, "mt", JoinType.Inner);

			// Rows are matched on both code and workspace; every join between these groups follows
			// the same pattern.
			taskWorkflowJoin.On.AddTerm("mt", SystemFields.Code, OperationType.Equal, "m", SystemFields.Code);
			taskWorkflowJoin.On.AddTerm("mt", SystemFields.Workspace, OperationType.Equal, "m", SystemFields.Workspace);

			// Соединение с заданием
			Join taskJoin = builder.AddJoin(this.WorkflowElements, "we", JoinType.Inner);
			taskJoin.On.AddTerm("we", this.WorkflowElementID, OperationType.Equal, "mt", this.TaskWorkflowWorkID);

			// Соединение с маршрутом.
			Join workflowJoin = builder.AddJoin(this.WorkflowReference, "w", JoinType.Inner);

			workflowJoin.On.AddTerm("w", SystemFields.Code, OperationType.Equal, "we", SystemFields.Reference);
			workflowJoin.On.AddTerm("w", SystemFields.Workspace, OperationType.Equal, "we", SystemFields.Workspace);

			// Соединение с рабочей версией маршрута.
			Join workflowWorkJoin = builder.AddJoin(this.WorkflowWorkParameters, "wwp", JoinType.Inner);

			workflowWorkJoin.On.AddTerm("wwp", SystemFields.Code, OperationType.Equal, "we", SystemFields.Code);
			workflowWorkJoin.On.AddTerm("wwp", SystemFields.Workspace, OperationType.Equal, "we", SystemFields.Workspace);


			Join stageJoin = builder.AddJoin(SystemTables.Stages, "s", JoinType.Inner);

			stageJoin.On.AddTerm("s", Fields.Stages.Guid, OperationType.Equal, "wwp", this.WorkflowWorkStage);


			// Only a task in state 1 and a workflow in state 1 qualify.
			builder.Where.AddTerm("m", SystemFields.Code, OperationType.Equal, taskId);
			builder.Where.AddTerm("m", SystemFields.State, OperationType.Equal, 1);
			builder.Where.AddTerm("w", SystemFields.State, OperationType.Equal, 1);

			// Field order fixes the reader ordinals used below: 0 is the workflow code, 1 the
			// stage key and 2 the change-files flag.
			builder.AddField("w", SystemFields.Code, "WorkflowID");
			builder.AddField("s", Fields.Stages.PK, "StageID");
			builder.AddField("wwp", this.WorkflowWorkChangeFilesStage);

			using (new DatabaseSession(this.Database))
			{
				int workflowId = 0;
				int stageId = 0;
				bool changeFiles = false;

				using (DbDataReader reader = builder.ExecuteReader())
				{
					// No matching row means there is nothing to change, so null is returned.
					if (!reader.Read())
						return null;

					workflowId = reader.GetInt32(0);
					stageId = reader.GetInt32(1);
					// The change-files flag only takes effect when a positive stage key was read.
					changeFiles = reader.GetBoolean(2) && stageId > 0;

					// A second row is treated as an error rather than picking one of the rows.
					if (reader.Read())
						throw new InvalidOperationException();
				}

				// Both ids must be positive; otherwise control falls through to the final null.
				if (workflowId > 0 && stageId > 0)
				{
					// Runs inside the open session, so the object lookup uses the same database
					// session as the stage query.
					List<GroupObjects<int>> list = this.GetTaskWorkflowObjects(taskId, workflowId);

					if (list.Count > 0)
					{
						// Linked files are merged into list before the stage change, so they get
						// the same stage and appear among the returned flags.
						if (changeFiles)
							AddFiles(list, this.GetLinkedFiles(list));

						// Yields one flag per object in list, merged files included.
						return this.ChangeObjectsStage(stageId, list);
					}
				}
			}

			// Reached when an id is not positive or when the task and workflow share no objects.
			return null;
		}

		/// <summary>
		/// Выполняет действие "Задать решение" между объектами задачи.
		/// </summary>
		/// <param name="taskId">Код задачи для маршрута.</param>
		/// <param name="resolution">Решение.</param>
		/// <returns>Список объектов, участвующих в объекте согласования, с признаком возможности накладываемого изменения статуса.</returns>
		public ApplySolutionResult ApplySolution(int taskId, Guid solutionGuid, string resolution)
		{
			// Uses the same join chain as SetWorkStage up to the workflow, then joins the
			// element's solutions ws and filters them by the requested solution GUID. Stage and
			// signature type are left joins, so a solution carrying only one of them still
			// produces a row.
			SelectQueryBuilder builder = SelectQueryBuilder.Create(this.MessagesReference, "m", this.Database);

			// Соединение по задачи маршрута.
			Join taskWorkflowJoin = builder.AddJoin(this.MessageTaskParameters, "mt", JoinType.Inner);

			taskWorkflowJoin.On.AddTerm("mt", SystemFields.Code, OperationType.Equal, "m", SystemFields.Code);
			taskWorkflowJoin.On.AddTerm("mt", SystemFields.Workspace, OperationType.Equal, "m", SystemFields.Workspace);

			// Соединение с заданием
			Join taskJoin = builder.AddJoin(this.WorkflowElements, "we", JoinType.Inner);
			taskJoin.On.AddTerm("we", this.WorkflowElementID, OperationType.Equal, "mt", this.TaskWorkflowWorkID);

			// Соединение с маршрутом.
			Join workflowJoin = builder.AddJoin(this.WorkflowReference, "w", JoinType.Inner);

			workflowJoin.On.AddTerm("w", SystemFields.Code, OperationType.Equal, "we", SystemFields.Reference);
			workflowJoin.On.AddTerm("w", SystemFields.Workspace, OperationType.Equal, "we", SystemFields.Workspace);

			// Соединение с решением маршрута.
			Join workflowSolutionJoin = builder.AddJoin(this.WorkflowSolutions, "ws", JoinType.Inner);

			workflowSolutionJoin.On.AddTerm("ws", SystemFields.Reference, OperationType.Equal, "we", SystemFields.Code);
			workflowSolutionJoin.On.AddTerm("ws", SystemFields.Workspace, OperationType.Equal, "we", SystemFields.Workspace);

			// Стадия выбранного решения может быть NULL, поэтому соединение внешнее.
			Join stageJoin = builder.AddJoin(SystemTables.Stages, "s", JoinType.LeftOuter);

			stageJoin.On.AddTerm("s", Fields.Stages.Guid, OperationType.Equal, "ws", this.WorkflowSolutionStage);

			// Сигнатура выбранного решения может быть NULL, поэтому соединение внешнее.
			Join signatureTypeJoin = builder.AddJoin(SystemTables.SignatureTypes, "st", JoinType.LeftOuter);

			signatureTypeJoin.On.AddTerm("st", Fields.SignatureTypes.Guid, OperationType.Equal, "ws", this.WorkflowSolutionSignatureType);


			builder.Where.AddTerm("m", SystemFields.Code, OperationType.Equal, taskId);
			// The solution GUID is escaped by the builder into a literal before being compared.
			builder.Where.AddTerm("ws", SystemFields.Guid, OperationType.Equal, builder.Escape(solutionGuid));
			builder.Where.AddTerm("m", SystemFields.State, OperationType.Equal, 1);
			builder.Where.AddTerm("w", SystemFields.State, OperationType.Equal, 1);

			// Reader ordinals: 0 workflow code, 1 stage key (nullable), 2 signature type key
			// (nullable), 3 change-files flag, 4 sign-files flag.
			builder.AddField("w", SystemFields.Code, "WorkflowID");
			builder.AddField("s", Fields.Stages.PK, "StageID");
			builder.AddField("st", Fields.SignatureTypes.PK, "SignatureTypeID");
			builder.AddField("ws", this.WorkflowSolutionChangeFilesStage);
			builder.AddField("ws", this.WorkflowSolutionSignFiles);

			using (new DatabaseSession(this.Database))
			{
				int workflowId = 0;
				int stageId = 0;
				int signatureTypeId = 0;
				bool changeFiles = false;
				bool signFiles = false;

				using (DbDataReader reader = builder.ExecuteReader())
				{
					if (!reader.Read())
						return null;

					workflowId = reader.GetInt32(0);

					// A NULL from the left join leaves the id at 0, which the checks below treat
					// as "no stage" or "no signature".
					if (!reader.IsDBNull(1))
						stageId = reader.GetInt32(1);

					if (!reader.IsDBNull(2))
						signatureTypeId = reader.GetInt32(2);

					// Each flag only counts when its id resolved; for example, sign-files set with
					// no signature type gives signFiles false.
					changeFiles = reader.GetBoolean(3) && stageId > 0;
					signFiles = reader.GetBoolean(4) && signatureTypeId > 0;

					if (reader.Read())
						throw new InvalidOperationException();
				}

				// At least one action must remain. Workflow 5 with stage 0 and signature type 3
				// continues and only signs; stage 0 with signature type 0 returns null.
				if (workflowId <= 0 || (stageId <= 0 && signatureTypeId <= 0))
					return null;

				List<GroupObjects<int>> objects = this.GetTaskWorkflowObjects(taskId, workflowId);

				if (objects.Count == 0)
					return null;

				GroupObjects<int> files = null;

				// Files are loaded only when a flag will use them, and each later use tests the
				// same flag before touching files.
				if (changeFiles || signFiles)
					files = this.GetLinkedFiles(objects);


				ApplySolutionResult result = new ApplySolutionResult();

				// Накладываем подпись

				if (signatureTypeId > 0)
				{
					// One timestamp is shared by every signature written in this call, for task
					// objects and files alike.
					DateTime actionDate = DateTime.Now;

					// A null resolution becomes an empty string before it is escaped into the
					// insert.
					if (resolution is null)
						resolution = string.Empty;

					// SignatureAdded is only created here, so it stays null when the solution has
					// no signature type; StageChanged likewise stays null without a stage.
					result.SignatureAdded = new List<ObjectFlag>();

					foreach (GroupObjects<int> objects2 in objects)
					{
						this.SignObjects(
							objects2,
							workflowId,
							signatureTypeId,
							actionDate,
							resolution,
							result.SignatureAdded
						);
					}

					// Files are signed as their own group, under the file group's signature
					// settings, after the task objects.
					if (signFiles && files.Objects.Count > 0)
					{
						this.SignObjects(
							files,
							workflowId,
							signatureTypeId,
							actionDate,
							resolution,
							result.SignatureAdded
						);
					}
				}

				// Меняем статус
				if (stageId > 0)
				{
					// Files are merged only after signing, so the signing loop above handled task
					// objects and files as separate groups while the stage change covers both.
					if (changeFiles && files.Objects.Count > 0)
						AddFiles(objects, files);

					result.StageChanged = this.ChangeObjectsStage(stageId, objects);
				}

				return result;
			}
		}

		/// <summary>
		/// Hands the stages gateway new GroupObjects wrappers built by Copy, then reports every
		/// input object in input order with a flag that is true when its key appears among the
		/// returned Values keys. For example, objects {7: [1, 2]} and returned keys {(7,1)} give
		/// [(7,1,true), (7,2,false)].
		/// </summary>
		private List<ObjectFlag> ChangeObjectsStage(int stageId, List<GroupObjects<int>> objects)
		{
			ObjectStagesGateway stagesGateway = new ObjectStagesGateway(this);
			HashSet<ObjectKey> keys = new HashSet<ObjectKey>(stagesGateway.SetObjectsStage(Copy(objects), stageId, string.Empty, Data.Stages.TransitionCheckType.Automatic, false).Values.Keys);
			List<ObjectFlag> result = new List<ObjectFlag>(keys.Count);

			foreach (GroupObjects<int> groupAndObjects in objects)
			{
				foreach (int obj in groupAndObjects.Objects)
				{
					result.Add(new ObjectFlag(groupAndObjects.GroupId, obj, keys.Contains(new ObjectKey(groupAndObjects.GroupId, obj))));
				}
			}

			return result;
		}

		/// <summary>
		/// Writes signature rows with INSERT ... SELECT from the objects' group table, in segments
		/// no larger than the per-insert row limit, skipping objects this user has already signed
		/// with this type. Groups that are not found or do not support signatures are skipped
		/// without adding any flags. Every id in a processed segment gets one flag in
		/// signatureAdded.
		/// </summary>
		private void SignObjects(
				GroupObjects<int> objects,
				int workflowId,
				int signatureTypeId,
				DateTime date,
				string resolution,
				List<ObjectFlag> signatureAdded)
		{
			ParameterGroup group = this._groupsGateway.GetParameterGroup(objects.GroupId, loadParameterDescriptions: true);

			if (group is null || !group.SupportsSignature)
				return;

			foreach (IReadOnlyList<int> segment in objects.Objects.SplitBySegments(this.Database.Features.MaxRowsPerInsert))
			{
				// Values are SQL expressions in string form: numeric ids via ToString, ObjectPK
				// taken from the source row's PK column, and date and resolution escaped as
				// literals.
				InsertSelectQueryBuilder built = InsertSelectQueryBuilder.Create(this.Table(SystemTables.Signatures), this.Table(group), this.Database);

				built.SetFieldValue(Fields.Signatures.SignatureID, signatureTypeId.ToString());
				built.SetFieldValue(Fields.Signatures.UserID, this.UserId.ToString());
				built.SetFieldValue(Fields.Signatures.ReferenceID, group.Key.Id.ToString());
				built.SetFieldValue(Fields.Signatures.ObjectPK, SystemFields.PK);
				built.SetFieldValue(Fields.Signatures.SignatureDate, built.Escape(date));
				built.SetFieldValue(Fields.Signatures.State, 1.ToString());
				built.SetFieldValue(Fields.Signatures.WorkflowID, workflowId.ToString());
				built.SetFieldValue(Fields.Signatures.Resolution, built.Escape(resolution));
				built.SetFieldValue(Fields.Signatures.Actual, 1.ToString());

				built.Where.AddOneOfTerm(SystemFields.Code, segment);

				// For desktop-enabled groups the row filter is built from two term blocks, one for
				// state 1 with client view 0 and one for state 0 with the current client view;
				// other groups only require state 1.
				if (group.SupportsDesktop)
				{
					TermBlock block = built.Where.AddBlockInversed();
					TermBlock iCodeBlock = block.AddBlockInversed();

					iCodeBlock.AddTerm(SystemFields.State, OperationType.Equal, 1);
					iCodeBlock.AddTerm(SystemFields.ClientViewCode, OperationType.Equal, 0);

					TermBlock clientViewCodeBlock = block.AddBlockInversed();

					clientViewCodeBlock.AddTerm(SystemFields.State, OperationType.Equal, 0);
					clientViewCodeBlock.AddTerm(SystemFields.ClientViewCode, OperationType.Equal, this.ClientViewId);
				}
				else
					built.Where.AddTerm(SystemFields.State, OperationType.Equal, 1);

				// Excluding PKs the user already holds an actual signature of this type for means
				// a repeated call inserts nothing for those objects.
				built.Where.AddOneOfTerm(SystemFields.PK, this.BuildGetSignedObjectsSelect(signatureTypeId, group)).Not = true;

				HashSet<int> lockedObjects = null;

				// Fewer inserted rows than ids means some ids were filtered out. The second query
				// reads back the segment's ids matching its term blocks: state 1 under a client
				// view other than 0 and the current one, or already signed by this user; those ids
				// get a false flag.
				if (built.ExecuteNonQuery() < segment.Count)
				{
					SelectQueryBuilder builder2 = SelectQueryBuilder.Create(group, this.Database);

					builder2.AddField(SystemFields.Code);
					builder2.Where.AddOneOfTerm(SystemFields.Code, segment);

					TermBlock block = builder2.Where.AddBlockInversed();
					TermBlock block2 = block.AddBlockInversed();
					block2.AddTerm(SystemFields.State, OperationType.Equal, 1);
					block2.AddOneOfTerm(SystemFields.ClientViewCode, new[] { 0, this.ClientViewId }).Not = true;

					block.AddOneOfTerm(SystemFields.PK, this.BuildGetSignedObjectsSelect(signatureTypeId, group));

					lockedObjects = new HashSet<int>();

					using (DbDataReader reader = builder2.ExecuteReader())
					{
						while (reader.Read())
						{
							lockedObjects.Add(reader.GetInt32(0));
						}
					}
				}

				// When the whole segment was inserted, lockedObjects stays null and every flag is
				// true without the extra query. For four ids with three inserted and id 9 read
				// back, id 9 gets false and the rest get true.
				signatureAdded.AddRange(
					segment.Select(id => new ObjectFlag(objects.GroupId, id, lockedObjects is null || !lockedObjects.Contains(id)))
				);
			}
		}

		/// <summary>
		/// Builds the subquery of object PKs with an actual signature of the given type by the
		/// current user for this group; SignObjects uses it both to exclude rows and to find
		/// already-signed ones.
		/// </summary>
		private SelectQueryBuilder BuildGetSignedObjectsSelect(int signatureTypeId, ParameterGroup reference)
		{
			SelectQueryBuilder selectBuilder = SelectQueryBuilder.Create(SystemTables.Signatures, this.Database);

			selectBuilder.AddField(Fields.Signatures.ObjectPK);
			selectBuilder.Where.AddTerm(Fields.Signatures.ReferenceID, OperationType.Equal, reference.Key.Id);
			selectBuilder.Where.AddTerm(Fields.Signatures.UserID, OperationType.Equal, this.UserId);
			selectBuilder.Where.AddTerm(Fields.Signatures.SignatureID, OperationType.Equal, signatureTypeId);
			selectBuilder.Where.AddTerm(Fields.Signatures.Actual, OperationType.Equal, "1");

			return selectBuilder;
		}

		/// <summary>
		/// Метод получения кодов объектов, привязанных к задаче и маршруту.
		/// </summary>
		/// <param name="taskId">Код задачи.</param>
		/// <param name="workflowId">Код маршрута.</param>
		private List<GroupObjects<int>> GetTaskWorkflowObjects(int taskId, int workflowId)
		{
			// Self-joins the cross-link table on slave group and slave id to find objects linked
			// to the task (link kind from a group fetched by a fixed GUID) and to the workflow
			// (WorkflowObjects link). On both sides the added-view, deleted-view and
			// delete-change-list markers must be zero. DISTINCT plus ordering by group lets one
			// pass build a single entry per group: rows (3,10), (3,11), (5,2) give [3: {10, 11},
			// 5: {2}].
			List<GroupObjects<int>> result = new List<GroupObjects<int>>();

			SelectQueryBuilder builder = SelectQueryBuilder.Create(SystemTables.CrossLinks, "taskObj", this.Database);

			builder.Distinct = true;

			builder.AddField("taskObj", Fields.CrossLinks.SlaveGroupID);
			builder.AddField("taskObj", Fields.CrossLinks.SlaveID);

			Join orderObjectsJoin = builder.AddJoin(SystemTables.CrossLinks, "wfObj", JoinType.Inner);

			orderObjectsJoin.On.AddTerm("wfObj", Fields.CrossLinks.SlaveGroupID, OperationType.Equal, "taskObj", Fields.CrossLinks.SlaveGroupID);
			orderObjectsJoin.On.AddTerm("wfObj", Fields.CrossLinks.SlaveID, OperationType.Equal, "taskObj", Fields.CrossLinks.SlaveID);

			// The link kind for task-to-object links is looked up by a fixed GUID on each call; it
			// is not cached like the properties below.
			ParameterGroup references = this._groupsGateway.GetParameterGroup(new Guid("29522760-518C-4C22-AA78-30551028D21D"), true);

			builder.Where.AddTerm("taskObj", Fields.CrossLinks.LinkID, OperationType.Equal, references.Key.Id);
			builder.Where.AddTerm("taskObj", Fields.CrossLinks.MasterGroupID, OperationType.Equal, MessagesReference.Key.Id);
			builder.Where.AddTerm("taskObj", Fields.CrossLinks.MasterID, OperationType.Equal, taskId);
			builder.Where.AddTerm("taskObj", Fields.CrossLinks.AddedClientViewID, OperationType.Equal, 0);
			builder.Where.AddTerm("taskObj", Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);
			builder.Where.AddTerm("taskObj", Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);

			builder.Where.AddTerm("wfObj", Fields.CrossLinks.LinkID, OperationType.Equal, WorkflowObjects.Key.Id);
			builder.Where.AddTerm("wfObj", Fields.CrossLinks.MasterGroupID, OperationType.Equal, WorkflowReference.Key.Id);
			builder.Where.AddTerm("wfObj", Fields.CrossLinks.MasterID, OperationType.Equal, workflowId);
			builder.Where.AddTerm("wfObj", Fields.CrossLinks.AddedClientViewID, OperationType.Equal, 0);
			builder.Where.AddTerm("wfObj", Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);
			builder.Where.AddTerm("wfObj", Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);

			builder.AddOrder("taskObj", Fields.CrossLinks.SlaveGroupID);

			using (DbDataReader reader = builder.ExecuteReader())
			{
				GroupObjects<int> lastGroupObjects = null;

				while (reader.Read())
				{
					int group = reader.GetInt32(0);

					// Depends on the ORDER BY above: a change of group id starts a new entry, and
					// without the ordering one group could be split over several entries.
					if (lastGroupObjects is null || lastGroupObjects.GroupId != group)
						result.Add(lastGroupObjects = new GroupObjects<int>(group));

					lastGroupObjects.Objects.Add(reader.GetInt32(1));
				}
			}

			return result;
		}

		/// <summary>
		/// Получение объектов, связанных с переданными.
		/// </summary>
		private GroupObjects<int> GetLinkedFiles(List<GroupObjects<int>> objects)
		{
			// Collects ids of files linked to the given objects through link groups that join the
			// objects' group with the file group. For each non-file group it reads the keys of
			// those link groups, loads them, and queries each one in segments, reading the
			// opposite side of the link. The result is a single file group and may be empty.
			ParameterGroup fileReference = this._groupsGateway.GetParameterGroup(SystemParameterGroups.Files, parameters: true);
			HashSet<int> linkedFiles = new HashSet<int>();

			foreach (GroupObjects<int> pair in objects)
			{
				ParameterGroup group = this._groupsGateway.GetParameterGroup(pair.GroupId, loadParameterDescriptions: true);

				// The file group itself is skipped, as are group ids the groups gateway does not
				// resolve.
				if (group != null && group.Key.Id != fileReference.Key.Id)
				{
					// Ищем связи между группой текущих объектов и файлами.
					SelectQueryBuilder builder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, this.Database);

					builder.AddField(Fields.ParameterGroups.PK);
					builder.Distinct = true;

					// The two blocks are joined by OR: the current group as master with files as
					// slave, or files as master with the current group as slave.
					builder.Where.LogicalOperator = LogicalOperatorType.Or;

					TermBlock curGroupIsMasterBlock = builder.Where.AddBlock();

					curGroupIsMasterBlock.AddTerm(Fields.ParameterGroups.MasterGroupID, OperationType.Equal, group.Key.Id);
					curGroupIsMasterBlock.AddTerm(Fields.ParameterGroups.SlaveGroupID, OperationType.Equal, fileReference.Key.Id);

					TermBlock curGroupIsSlaveBlock = builder.Where.AddBlock();

					curGroupIsSlaveBlock.AddTerm(Fields.ParameterGroups.SlaveGroupID, OperationType.Equal, group.Key.Id);
					curGroupIsSlaveBlock.AddTerm(Fields.ParameterGroups.MasterGroupID, OperationType.Equal, fileReference.Key.Id);

					List<int> groupCodeList = new List<int>();

					using (DbDataReader reader = builder.ExecuteReader())
					{
						while (reader.Read())
						{
							groupCodeList.Add(reader.GetInt32(0));
						}
					}

					ParameterGroupCollection groupCollection = this._groupsGateway.GetParameterGroups(
						groupCodeList,
						false,
						true,
						true,
						false
					);

					if (groupCollection.Count > 0)
					{
						foreach (IReadOnlyList<int> segment in pair.Objects.SplitBySegments(this.Database.Features.MaxRowsPerInsert))
						{
							foreach (ParameterGroup linkGroup in groupCollection)
							{
								LinkSystemFields masterField = LinkSystemFields.MasterID;
								LinkSystemFields slaveField = LinkSystemFields.SlaveID;

								// When files are the master side, the objects sit in the slave
								// column and file ids are read from the master column; for
								// example, such a link group filters SlaveID by the segment and
								// returns MasterID.
								if (linkGroup.MasterGroupId == fileReference.Key.Id)
								{
									masterField = LinkSystemFields.SlaveID;
									slaveField = LinkSystemFields.MasterID;
								}

								SelectQueryBuilder linkBuilder = SelectQueryBuilder.Create(linkGroup, this.Database);

								linkBuilder.AddField(slaveField);

								linkBuilder.Where.AddOneOfTerm(masterField, segment);
								linkBuilder.Where.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);
								// Keeps only links with no change-list delete marker and a
								// deleted-view marker of 0 or the current client view id.
								linkBuilder.Where.AddOneOfTerm(LinkSystemFields.DeletedClientViewID, new[] { 0, this.ClientViewId });

								// With an active client view, links added in that same view are
								// left out; with none, only links carrying no added view are kept.
								if (this.ClientViewId > 0)
									linkBuilder.Where.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.NotEqual, this.ClientViewId);
								else
									linkBuilder.Where.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, 0);

								using (DbDataReader reader = linkBuilder.ExecuteReader())
								{
									while (reader.Read())
									{
										linkedFiles.Add(reader.GetInt32(0));
									}
								}
							}
						}
					}
				}
			}

			// Исключаем файлы, которые уже входят в переданные объекты.
			GroupObjects<int> fileObjects = objects.FirstOrDefault(o => o.GroupId == fileReference.Key.Id);

			// For example, if objects already hold files {4} and linked files are {4, 8}, the
			// result holds only {8}.
			if (fileObjects != null && fileObjects.Objects.Count > 0)
			{
				foreach (int obj in fileObjects.Objects)
					linkedFiles.Remove(obj);
			}

			// A group is returned even when empty, which is why callers test Objects.Count before
			// using it.
			return new GroupObjects<int>(fileReference.Key.Id, linkedFiles);
		}

		/// <summary>
		/// Merges files into objects in place: a new entry when no group with the file group id
		/// exists, otherwise only ids not already present are appended. For example, existing {1,
		/// 2} plus files {2, 3} gives {1, 2, 3}.
		/// </summary>
		private static void AddFiles(List<GroupObjects<int>> objects, GroupObjects<int> files)
		{
			GroupObjects<int> objectsFiles = objects.FirstOrDefault(go => go.GroupId == files.GroupId);

			if (objectsFiles is null)
				objects.Add(files);
			else
				objectsFiles.Objects.AddRange(files.Objects.Except(objectsFiles.Objects));
		}

		/// <summary>
		/// Builds one new GroupObjects per entry with the same group id and ids, preserving the
		/// order of groups.
		/// </summary>
		private static List<GroupObjects<int>> Copy(List<GroupObjects<int>> objects)
		{
			return objects.Select(group => new GroupObjects<int>(group.GroupId, group.Objects)).ToList();
		}
		#endregion Methods

		#region Properties

		/// <summary>
		/// Lazily cached: the first read loads the group and stores it in the field, and later
		/// reads return the stored instance.
		/// </summary>
		private ParameterGroup MessagesReference => this._messagesReference ?? (this._messagesReference = this._groupsGateway.GetParameterGroup(SystemParameterGroups.Messages, true));

		private ParameterGroup MessageTaskParameters => this._messageTaskParameters ?? (this._messageTaskParameters = this._groupsGateway.GetParameterGroup(new Guid("1FAB7DA3-3B51-4824-923A-49E495E7539D"), true, true, true, true));

		/// <summary>
		/// Parameter properties are not cached; each read searches the already loaded group's
		/// parameters by a fixed GUID.
		/// </summary>
		private ParameterInfo TaskWorkflowWorkID => this.MessageTaskParameters.Parameters.Find(new Guid("A10F9A9F-571E-4AD4-9630-DA9A2A38FA65"));

		private ParameterGroup WorkflowReference => this._workflowReference ?? (this._workflowReference = this._groupsGateway.GetParameterGroup(SystemParameterGroups.Workflow, true));

		private ParameterGroup WorkflowWorkParameters => this._workflowWorkParameters ?? (this._workflowWorkParameters = this._groupsGateway.GetParameterGroup(new Guid("1525B3C3-AF18-44A5-9E40-C42DAC4F8BD8"), true, true, true, true));

		private ParameterInfo WorkflowWorkStage => this.WorkflowWorkParameters.Parameters.Find(new Guid("8F810BCE-89CB-48C2-9199-6ED966E1EFA2"));

		private ParameterInfo WorkflowWorkChangeFilesStage => this.WorkflowWorkParameters.Parameters.Find(new Guid("DAFF0E12-E029-4097-AFEE-056C9CD256BE"));

		private ParameterGroup WorkflowElements => this._workflowElements ?? (this._workflowElements = this._groupsGateway.GetParameterGroup(new Guid("FF9B502D-7E19-406F-8164-23420A6D5F0A"), true, true, true, true));

		private ParameterInfo WorkflowElementID => this.WorkflowElements.Parameters.Find(new Guid("61FF9836-A216-4FC5-8FBC-AB2EC8DF418D"));

		private ParameterGroup WorkflowSolutions => this._workflowSolutions ?? (this._workflowSolutions = this._groupsGateway.GetParameterGroup(new Guid("2382899D-3433-47F7-8545-A7891C4F714E"), true, true, true, true));

		private ParameterInfo WorkflowSolutionStage => this.WorkflowSolutions.Parameters.Find(new Guid("EEA17E61-74A5-4374-B574-A98DC40A76EB"));

		private ParameterInfo WorkflowSolutionSignatureType => this.WorkflowSolutions.Parameters.Find(new Guid("347DC6B1-F6AF-462C-B5E9-0B95EA5CAD49"));

		private ParameterInfo WorkflowSolutionChangeFilesStage => this.WorkflowSolutions.Parameters.Find(new Guid("795D53B5-A053-4B3F-AF32-07EA1904B40E"));

		private ParameterInfo WorkflowSolutionSignFiles => this.WorkflowSolutions.Parameters.Find(new Guid("903A0E92-181E-436D-A497-AD51CBD5DB05"));

		/// <summary>
		/// Link kind and master group used for every workflow-to-object link written, deleted or
		/// read in this class.
		/// </summary>
		private ParameterGroup WorkflowObjects => this._workflowObjects ?? (this._workflowObjects = this._groupsGateway.GetParameterGroup(new Guid("76D5757B-8F5D-4397-802E-171706889AE6"), true));

		#endregion Properties
	}
}

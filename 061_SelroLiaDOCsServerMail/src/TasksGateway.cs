/*
 * Persists mail-system tasks and drives their lifecycle. It saves a task with its owner, executor
 * and controller rows, changes one executor's state (accept, reject, complete, cancel, suspend,
 * restore, progress), marks rows read and soft-deletes user rows. Each state change first loads
 * the caller's task-user row through GetChangeTaskStatusResult. It then updates that row and,
 * where the task's overall state or progress changes, the task-parameter row, all inside one
 * DatabaseSession, and sends notifications only after commit. Cancellation walks descendant tasks
 * through a recursive query and collects their still-open executors before the update, so
 * notification messages can be addressed to them. Notification delivery and removal of unused
 * tasks run on thread-pool threads with cloned database gateways, so callers do not wait for them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Server.Mail
{
	/// <summary>
	/// Most queries here join three tables, SystemTables 63, 70 and 71, on the task id. That id is
	/// held in field 1 of the user rows (alias mtu) and in field 0 of the item rows (alias m) and
	/// the parameter rows (alias mtp). Table 64 holds attachments. Enum fields are referred to
	/// below by number, as elsewhere in this file.
	/// </summary>
	public class TasksGateway : MailGateway
	{
		/// <summary>
		/// One row read by GetExecutors: a task id, one of its executors, and that user's display
		/// name taken from the users parameter group.
		/// </summary>
		private class MailTaskExecutorInfo
		{
			public int MailTaskId;
			public int UserId;
			public string UserName;
		}

		/// <summary>
		/// One row read by GetChildTasks. The Guid (item field 1) later becomes the notification
		/// thread, and the text (item field 3) is formatted into the notification body.
		/// </summary>
		private class MailTaskInfo
		{
			public int Id;
			public Guid Guid;
			public string Subject;
		}

		/// <summary>
		/// Thrown by GetChangeTaskStatusResult when no user row matches the task-user id, the owner
		/// and field 14 equal to 0.
		/// </summary>
		public class TaskNotExistException : Exception
		{
		}

		/// <summary>
		/// Thrown by GetChangeTaskStatusResult when the joined item's field 4 is null, before any
		/// state change is attempted.
		/// </summary>
		public class TaskNotSentException : Exception
		{
		}

		/// <summary>
		/// Thrown by the executor-side status methods when the caller's row type lacks bit 2.
		/// </summary>
		public class UserIsNotExecutorException : Exception
		{
		}

		/// <summary>
		/// Thrown by Cancel when the caller's row type has neither bit 1 nor bit 4.
		/// </summary>
		public class UserIsNotSenderException : Exception
		{
		}

		/// <summary>
		/// Table aliases shared by the joined queries. The alias given to AddJoin must be the same
		/// one used when naming that table's fields in terms and selected columns, or the generated
		/// SQL refers to an unknown table.
		/// </summary>
		private const string _aliasM = "m";
		private const string _aliasU = "u";

		private const string _aliasMtp = "mtp";
		private const string _aliasMtu = "mtu";

		/// <summary>
		/// Aliases for the two sides of the recursive step in GetChildTasks: child rows from the
		/// item table, joined to base rows already present in the temporary result.
		/// </summary>
		private const string _aliasChild = "child";
		private const string _aliasBase = "base";

		public TasksGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		public TasksGateway(Gateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// Returns null in two cases: the attachment access check for type 2 fails, or the reader
		/// yields no item. The reader is limited to one item, and IgnoreUsers is set before the
		/// using block takes ownership and disposes it.
		/// </summary>
		public MailTask GetAttachedTask(int taskId, bool readBody)
		{
			if (!CheckUserAttachmentAccess(taskId, (AttachmentType)2))
			{
				return null;
			}
			TaskReaderSettings taskReaderSettings = new TaskReaderSettings();
			((MailItemReaderSettings)taskReaderSettings).ItemId = taskId;
			((MailItemReaderSettings)taskReaderSettings).ReadBody = readBody;
			((MailItemReaderSettings)taskReaderSettings).Count = 1;
			TaskReader reader = new TaskReader(taskReaderSettings, Database, base.Session);
			reader.IgnoreUsers = true;
			using (TaskReader taskReader = reader)
			{
				// Only the first item of the first batch is used; an empty batch falls through to
				// the null return.
				if (taskReader.MoveNext() && taskReader.Current.Count > 0)
				{
					return taskReader.Current[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Counts the user's task rows by joining each user row to its item and parameter rows. The
		/// user must match field 2 and field 14 must be 0, so rows DeleteTasks has marked with 1
		/// drop out. Field 6 is also compared with the database's null literal.
		/// </summary>
		public int GetUnreadTaskCount(int userId)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)70, _aliasMtu, Database).SetQueryName("6A4ABF76-A826-46D8-A991-5A2D82DB6BEB")
				.AddField(SysFunc.Count(Field<MailTaskUsers>(_aliasMtu, (MailTaskUsers)1)));
			query.AddJoin((SystemTables)63, _aliasM, (JoinType)1, false).On.AddTerm<MailItems, MailTaskUsers>(_aliasM, (MailItems)0, (OperationType)0, _aliasMtu, (MailTaskUsers)1);
			query.AddJoin((SystemTables)71, _aliasMtp, (JoinType)1, false).On.AddTerm<MailTaskParameters, MailItems>(_aliasMtp, (MailTaskParameters)0, (OperationType)0, _aliasM, (MailItems)0);
			// This block's result is inverted, so rows it matches are left out of the count. It
			// holds parameter field 1 equal to the user and item field 4 compared against null.
			TermBlock inversedBlock = query.Where.AddBlockInversed(string.Empty);
			inversedBlock.AddTerm(_aliasMtp, (MailTaskParameters)1, (OperationType)0, (object)userId);
			inversedBlock.AddTerm(_aliasM, (MailItems)4, (OperationType)7, (object)Database.ValuesManager.NullValueString);
			return query
				.WithTerm(_aliasMtu, (MailTaskUsers)2, (OperationType)0, (object)userId, (LogicalOperatorType)0)
				.WithTerm(_aliasMtu, (MailTaskUsers)6, (OperationType)6, (object)Database.ValuesManager.NullValueString, (LogicalOperatorType)0)
				.WithTerm(_aliasMtu, (MailTaskUsers)14, (OperationType)0, (object)0, (LogicalOperatorType)0)
				.ExecuteInt(true);
		}

		/// <summary>
		/// Saves a task in one Batch and writes nothing until batch.Execute runs. CheckItem sets
		/// two flags. When sent is set, new item, parameter and user rows are inserted. Otherwise
		/// the existing rows are rewritten. When readOnly is set, only the attachment count and a
		/// few parameter fields change. Send queuing and temporary-file handling happen only after
		/// the batch has run.
		/// </summary>
		public TaskSaveResult SaveTask(MailTask task, int ownerId, bool saveFilesDataOnDisk, string folderPath)
		{
			CheckItem(out var sent, out var readOnly, task);
			Batch batch = new Batch(Database);
			BatchQuery firstQuery = null;
			BatchQuery userTaskQuery = null;
			List<TemporaryFile> temporaryFiles;
			TaskSaveResult result;
			if (!readOnly)
			{
				// Found by user id. Its reference is compared in the executor loop so that this
				// entry is not inserted a second time as a plain executor.
				TaskExecutor ownerExecutor = task.Executors?.Find((TaskExecutor e) => e.UserId == ownerId);
				// Owner type is built as bit flags: 1 always, plus 2 when the owner is among the
				// executors, plus 4 when the owner is the controller. An owner who is both gets
				// 1|2|4 = 7.
				TaskUserType ownerType = (TaskUserType)1;
				if (ownerExecutor != null)
				{
					ownerType |= (TaskUserType)2;
				}
				if (task.ControllerId == ownerId)
				{
					ownerType |= (TaskUserType)4;
				}
				if (sent)
				{
					// Insert path: the item insert comes first. The parameter row and the owner's
					// user row are attached as identity-dependent queries, so they receive the new
					// item id when the batch runs.
					firstQuery = BuildAddItemQuery(task, batch);
					InsertQueryBuilder parametersInsert = InsertQueryBuilder.Create((SystemTables)71, Database);
					SetTaskFieldValues(task, ownerId, parametersInsert);
					firstQuery.AddIdentityDependentQuery<MailMessageParameters>((Query)parametersInsert, (MailMessageParameters)0);
					InsertQueryBuilder userInsert = InsertQueryBuilder.Create((SystemTables)70, Database);
					// ReturnIdentity lets the new user-row id be read back after execution through
					// userTaskQuery and returned as UserItemId.
					userInsert.ReturnIdentity = true;
					userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)2, (object)ownerId, (ParameterTypeId?)null);
					// ReceivedDate and ReadDate are read through .Value here, so both must be set
					// on the insert path or Nullable throws InvalidOperationException.
					userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)5, (object)((ParameterManager)userInsert).Escape(task.ReceivedDate.Value), (ParameterTypeId?)null);
					userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)6, (object)((ParameterManager)userInsert).Escape(task.ReadDate.Value), (ParameterTypeId?)null);
					userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)(int)task.Status, (ParameterTypeId?)null);
					userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)4, (object)(int)ownerType, (ParameterTypeId?)null);
					// Executor-only values are written only when the owner is also an executor.
					// Fields 10 and 7 are filled only for a task that has a sent date and status
					// 1.
					if (ownerExecutor != null)
					{
						userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)9, (object)task.PercentComplete, (ParameterTypeId?)null);
						userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)3, (object)((ParameterManager)userInsert).Escape(ownerExecutor.Name), (ParameterTypeId?)null);
						userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)12, (object)((ParameterManager)userInsert).Escape(ownerExecutor.ExtendedType), (ParameterTypeId?)null);
						userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)13, (object)((ParameterManager)userInsert).Escape(ownerExecutor.ExtendedData), (ParameterTypeId?)null);
						if (task.SentDate.HasValue && task.Status == (TaskStatus)1)
						{
							userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)(int)task.Status, (ParameterTypeId?)null);
							userInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)7, (object)((ParameterManager)userInsert).Escape(task.SentDate.Value), (ParameterTypeId?)null);
						}
					}
					userTaskQuery = firstQuery.AddIdentityDependentQuery<MailTaskUsers>((Query)userInsert, (MailTaskUsers)1);
				}
				else
				{
					// Update path: the item and parameter rows are rewritten in place. User rows
					// whose field 2 is matched against ownerId by operator 1 are deleted, the
					// owner's row is updated separately, and all attachment rows are deleted.
					// Executors, controller and attachments are then added again below.
					BuildUpdateItemQuery(task, batch);
					UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
					SetTaskFieldValues(task, ownerId, parametersUpdate);
					parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)((PrimaryKey)task.Key).Id);
					batch.AddQuery((Query)parametersUpdate);
					DeleteQueryBuilder usersDelete = DeleteQueryBuilder.Create((SystemTables)70, Database).DeleteWithRowLock();
					usersDelete.Where.AddTerm((MailTaskUsers)1, (OperationType)0, (object)((PrimaryKey)task.Key).Id);
					usersDelete.Where.AddTerm((MailTaskUsers)2, (OperationType)1, (object)ownerId);
					batch.AddQuery((Query)usersDelete);
					UpdateQueryBuilder userUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
					userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)4, (object)(int)ownerType, (ParameterTypeId?)null);
					// An owner who is no longer an executor has progress reset to 0 and both
					// extended fields set to empty strings.
					if (ownerExecutor == null)
					{
						userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)9, (object)0, (ParameterTypeId?)null);
						userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)12, (object)((ParameterManager)userUpdate).Escape(string.Empty), (ParameterTypeId?)null);
						userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)13, (object)((ParameterManager)userUpdate).Escape(string.Empty), (ParameterTypeId?)null);
					}
					else
					{
						userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)9, (object)task.PercentComplete, (ParameterTypeId?)null);
						userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)12, (object)((ParameterManager)userUpdate).Escape(ownerExecutor.ExtendedType), (ParameterTypeId?)null);
						userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)13, (object)((ParameterManager)userUpdate).Escape(ownerExecutor.ExtendedData), (ParameterTypeId?)null);
						if (task.SentDate.HasValue && task.Status == (TaskStatus)1)
						{
							userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)(int)task.Status, (ParameterTypeId?)null);
							userUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)7, (object)((ParameterManager)userUpdate).Escape(task.SentDate.Value), (ParameterTypeId?)null);
						}
					}
					userUpdate.Where.AddTerm((MailTaskUsers)1, (OperationType)0, (object)((PrimaryKey)task.Key).Id);
					userUpdate.Where.AddTerm((MailTaskUsers)2, (OperationType)0, (object)ownerId);
					batch.AddQuery((Query)userUpdate);
					DeleteQueryBuilder attachmentsDelete = DeleteQueryBuilder.Create((SystemTables)64, Database).DeleteWithRowLock();
					attachmentsDelete.Where.AddTerm((MailAttachments)1, (OperationType)0, (object)((PrimaryKey)task.Key).Id);
					batch.AddQuery((Query)attachmentsDelete);
				}
				// Records that the controller already carries bit 4 on an executor row, which
				// stops a separate controller row from being added below.
				bool controllerIsExecutor = false;
				if (task.Executors != null)
				{
					foreach (TaskExecutor executor in task.Executors)
					{
						if (executor == ownerExecutor)
						{
							continue;
						}
						TaskUserType executorType = (TaskUserType)2;
						// A ControllerId of 0 or less means no controller, so no executor receives
						// bit 4.
						if (task.ControllerId > 0 && executor.UserId == task.ControllerId)
						{
							executorType |= (TaskUserType)4;
							controllerIsExecutor = true;
						}
						InsertQueryBuilder executorInsert = InsertQueryBuilder.Create((SystemTables)70, Database);
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)2, (object)executor.UserId, (ParameterTypeId?)null);
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)3, (object)((ParameterManager)executorInsert).Escape(executor.Name), (ParameterTypeId?)null);
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)4, (object)(int)executorType, (ParameterTypeId?)null);
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)9, (object)task.PercentComplete, (ParameterTypeId?)null);
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)12, (object)((ParameterManager)executorInsert).Escape(executor.ExtendedType), (ParameterTypeId?)null);
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)13, (object)((ParameterManager)executorInsert).Escape(executor.ExtendedData), (ParameterTypeId?)null);
						if (task.SentDate.HasValue && task.Status == (TaskStatus)1)
						{
							executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)(int)task.Status, (ParameterTypeId?)null);
							executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)7, (object)((ParameterManager)executorInsert).Escape(task.SentDate.Value), (ParameterTypeId?)null);
						}
						// On the insert path the task id does not exist until the item insert
						// runs, so the row hangs off firstQuery. On the update path the existing
						// key id is written directly.
						if (sent)
						{
							firstQuery.AddIdentityDependentQuery<MailTaskUsers>((Query)executorInsert, (MailTaskUsers)1);
							continue;
						}
						executorInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)1, (object)((PrimaryKey)task.Key).Id, (ParameterTypeId?)null);
						batch.AddQuery((Query)executorInsert);
					}
				}
				// The separate controller row carries only bit 4. It is skipped when the
				// controller is an executor or the owner, because those rows already carry bit 4.
				// Example: owner 3, executors {5, 7}, controller 9 gives a controller row for 9,
				// while controller 7 gives none.
				if (task.ControllerId > 0 && !controllerIsExecutor && task.ControllerId != ownerId)
				{
					InsertQueryBuilder controllerInsert = InsertQueryBuilder.Create((SystemTables)70, Database);
					controllerInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)2, (object)task.ControllerId, (ParameterTypeId?)null);
					controllerInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)4, (object)4, (ParameterTypeId?)null);
					controllerInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)(int)task.Status, (ParameterTypeId?)null);
					if (sent)
					{
						firstQuery.AddIdentityDependentQuery<MailTaskUsers>((Query)controllerInsert, (MailTaskUsers)1);
					}
					else
					{
						controllerInsert.SetFieldValue<MailTaskUsers>((MailTaskUsers)1, (object)((PrimaryKey)task.Key).Id, (ParameterTypeId?)null);
						batch.AddQuery((Query)controllerInsert);
					}
				}
			}
			else
			{
				// Read-only path: only the attachment count and, on the parameter row, the
				// controller, the field 5 and 6 dates and the extended fields are rewritten. User
				// rows are left untouched.
				BuildUpdateAttachmentCountQuery(task, batch);
				UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)3, (object)task.ControllerId, (ParameterTypeId?)null);
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)5, (object)(task.EndDate.HasValue ? (string)((ParameterManager)parametersUpdate).Escape(task.EndDate.Value) : Database.ValuesManager.NullValueString), (ParameterTypeId?)null);
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)6, (object)(task.CheckDate.HasValue ? (string)((ParameterManager)parametersUpdate).Escape(task.CheckDate.Value) : Database.ValuesManager.NullValueString), (ParameterTypeId?)null);
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)10, (object)((ParameterManager)parametersUpdate).Escape(task.ExtendedType ?? string.Empty), (ParameterTypeId?)null);
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)11, (object)((ParameterManager)parametersUpdate).Escape(task.ExtendedData ?? string.Empty), (ParameterTypeId?)null);
				parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)((PrimaryKey)task.Key).Id);
				batch.AddQuery((Query)parametersUpdate);
			}
			// Attachment queries are added on every path. The negated saveFilesDataOnDisk is
			// passed in, and the returned temporary files are handled after execution.
			temporaryFiles = BuildAddAttachmentQueries(task, sent, batch, firstQuery, !saveFilesDataOnDisk);
			result = new TaskSaveResult(task);
			batch.Execute("SaveTask", IsolationLevel.Unspecified);
			// Only the insert path sets userTaskQuery, so UserItemId is filled only for newly
			// inserted tasks.
			if (userTaskQuery != null)
			{
				((SaveItemResult)result).UserItemId = userTaskQuery.Key.Id;
			}
			if (!readOnly)
			{
				// Send step. Recipients are the executors other than the sender, plus the
				// controller when not already listed. Example: executors {5, 7}, sender 5 and
				// controller 9 give {7, 9}. A non-null Executors list is required here.
				if (task.SentDate.HasValue)
				{
					List<int> recipientIds = new List<int>();
					if (task.Executors == null)
					{
						throw new InvalidOperationException("Executors");
					}
					foreach (TaskExecutor executor in task.Executors)
					{
						if (executor.UserId != task.SenderId)
						{
							recipientIds.Add(executor.UserId);
						}
					}
					if (task.ControllerId > 0 && !recipientIds.Contains(task.ControllerId))
					{
						recipientIds.Add(task.ControllerId);
					}
					MailServerService.QueueSendTask(task, AccountsGateway.GetDOCsAccessUsers(Database, recipientIds, true));
				}
			}
			// When files go to disk, the file attachments and the temporary file paths are passed
			// to SaveFileAttchmentsOnDisk. Otherwise each temporary file is disposed.
			if (temporaryFiles != null)
			{
				if (saveFilesDataOnDisk)
				{
					if (task.Attachments != null)
					{
						SaveFileAttchmentsOnDisk(task.Attachments.OfType<FileAttachment>().ToArray(), folderPath, temporaryFiles.Select((TemporaryFile x) => x.FullPath));
					}
				}
				else
				{
					temporaryFiles.ForEach(delegate(TemporaryFile x)
					{
						x.Dispose();
					});
				}
			}
			return result;
		}

		/// <summary>
		/// Fills the parameter columns shared by the insert and update paths. The owner goes into
		/// field 1, missing dates become the database's null literal, and null extended strings
		/// become empty strings.
		/// </summary>
		private static void SetTaskFieldValues(MailTask task, int ownerId, FieldValuesQueryBuilder query)
		{
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)1, (object)ownerId, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)3, (object)task.ControllerId, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)2, (object)task.OnBehalfId, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)3, (object)task.ControllerId, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)4, (object)(task.StartDate.HasValue ? (string)((ParameterManager)query).Escape(task.StartDate.Value) : ((DatabaseEntityNameCreator)query).Database.ValuesManager.NullValueString), (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)5, (object)(task.EndDate.HasValue ? (string)((ParameterManager)query).Escape(task.EndDate.Value) : ((DatabaseEntityNameCreator)query).Database.ValuesManager.NullValueString), (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)6, (object)(task.CheckDate.HasValue ? (string)((ParameterManager)query).Escape(task.CheckDate.Value) : ((DatabaseEntityNameCreator)query).Database.ValuesManager.NullValueString), (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)7, (object)task.PercentComplete, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)8, (object)(int)task.Priority, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)9, (object)(int)task.Status, (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)10, (object)((ParameterManager)query).Escape(task.ExtendedType ?? string.Empty), (ParameterTypeId?)null);
			query.SetFieldValue<MailTaskParameters>((MailTaskParameters)11, (object)((ParameterManager)query).Escape(task.ExtendedData ?? string.Empty), (ParameterTypeId?)null);
		}

		/// <summary>
		/// Supplies this gateway's item-id subquery. GetTaskActiveExecutorIds uses it to limit
		/// results to the given user's tasks.
		/// </summary>
		protected override SelectQueryBuilder BuildSelectUserItemIdsQuery(int userId)
		{
			return BuildSelectUserTasksIdsQuery(userId);
		}

		/// <summary>
		/// Marks user rows by setting field 14 to 1 rather than deleting them. A row must belong to
		/// ownerId and still have field 14 equal to 0, so repeating the call changes nothing. Ids
		/// are sent in chunks of 500 per statement within one batch.
		/// </summary>
		public bool DeleteTasks(List<int> taskUserIds, int ownerId, bool forceDelete = false)
		{
			Batch batch = new Batch(Database);
			foreach (IReadOnlyList<int> segment in taskUserIds.SplitBySegments(500))
			{
				UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				updateQuery.SetFieldValue<MailTaskUsers>((MailTaskUsers)14, (object)1, (ParameterTypeId?)null);
				updateQuery.Where.AddTerm((MailTaskUsers)2, (OperationType)0, (object)ownerId);
				updateQuery.Where.AddTerm((MailTaskUsers)14, (OperationType)0, (object)0);
				updateQuery.Where.AddOneOfTerm((MailTaskUsers)0, (IEnumerable<int>)segment);
				// Without forceDelete, an inverted block of three inverted sub-blocks filters the
				// rows. The first pairs type bit 1 with tasks whose item field 4 is null. The
				// second pairs type bit 2 with the row's own status 2, 3 or 4. The third checks
				// whether the task-parameter status is 2, 3 or 4.
				if (!forceDelete)
				{
					TermBlock outerBlock = updateQuery.Where.AddBlockInversed(string.Empty);
					TermBlock innerBlock = outerBlock.AddBlockInversed(string.Empty);
					innerBlock.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 1.ToString()), (OperationType)0, (object)1);
					SelectQueryBuilder unsentItemsQuery = SelectQueryBuilder.Create((SystemTables)63, Database);
					unsentItemsQuery.AddField((MailItems)0);
					unsentItemsQuery.Where.AddTerm((MailItems)4, (OperationType)6, (object)Database.ValuesManager.NullValueString);
					innerBlock.AddOneOfTerm((MailTaskUsers)1, (Query)unsentItemsQuery);
					innerBlock = outerBlock.AddBlockInversed(string.Empty);
					innerBlock.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 2.ToString()), (OperationType)0, (object)2);
					innerBlock.AddOneOfTerm((MailTaskUsers)10, (IEnumerable<int>)new int[3] { 2, 3, 4 });
					innerBlock = outerBlock.AddBlockInversed(string.Empty);
					SelectQueryBuilder finishedTasksQuery = SelectQueryBuilder.Create((SystemTables)71, Database);
					finishedTasksQuery.AddField((MailTaskParameters)0);
					finishedTasksQuery.Where.AddOneOfTerm((MailTaskParameters)9, (IEnumerable<int>)new int[3] { 2, 3, 4 });
					innerBlock.AddOneOfTerm((MailTaskUsers)1, (Query)finishedTasksQuery);
				}
				batch.AddQuery((Query)updateQuery);
			}
			// Execute returns the number of changed rows. Any change queues background removal of
			// unused tasks and attachments, and the method then reports true.
			if (batch.Execute("DeleteTasks", IsolationLevel.Unspecified) > 0)
			{
				QueueDeleteUnusedTasks(Database, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Loads the caller's row: it must match the task-user id and ownerId and have field 14
		/// equal to 0, and it comes with its item and parameter rows. Columns are read positionally
		/// with i++, so the AddField order must match the reads exactly; adding or moving one field
		/// shifts every later read. The task id and the row's type bits are returned for the
		/// callers' permission checks.
		/// </summary>
		private ChangeTaskStatusResult GetChangeTaskStatusResult(int taskUserId, int ownerId, out int taskId, out TaskUserType type)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)70, _aliasMtu, Database).SetQueryName("631E4FC9-8511-45B8-B81B-A9CDA75D397E");
			query.AddJoin((SystemTables)63, _aliasM, (JoinType)1, false).On.AddTerm<MailItems, MailTaskUsers>(_aliasM, (MailItems)0, (OperationType)0, _aliasMtu, (MailTaskUsers)1);
			query.AddJoin((SystemTables)71, _aliasMtp, (JoinType)1, false).On.AddTerm<MailTaskParameters, MailTaskUsers>(_aliasMtp, (MailTaskParameters)0, (OperationType)0, _aliasMtu, (MailTaskUsers)1);
			query.Where.AddTerm(_aliasMtu, (MailTaskUsers)0, (OperationType)0, (object)taskUserId);
			query.Where.AddTerm(_aliasMtu, (MailTaskUsers)14, (OperationType)0, (object)0);
			query.Where.AddTerm(_aliasMtu, (MailTaskUsers)2, (OperationType)0, (object)ownerId);
			query.AddField(_aliasM, (MailItems)4);
			query.AddField(_aliasMtp, (MailTaskParameters)0);
			query.AddField(_aliasMtp, (MailTaskParameters)9);
			query.AddField(_aliasMtu, (MailTaskUsers)4);
			query.AddField(_aliasMtu, (MailTaskUsers)2);
			query.AddField(_aliasMtu, (MailTaskUsers)3);
			query.AddField(_aliasMtu, (MailTaskUsers)5);
			query.AddField(_aliasMtu, (MailTaskUsers)6);
			query.AddField(_aliasMtu, (MailTaskUsers)7);
			query.AddField(_aliasMtu, (MailTaskUsers)8);
			query.AddField(_aliasMtu, (MailTaskUsers)9);
			query.AddField(_aliasMtu, (MailTaskUsers)10);
			query.AddField(_aliasMtu, (MailTaskUsers)11);
			query.AddField(_aliasMtu, (MailTaskUsers)12);
			query.AddField(_aliasMtu, (MailTaskUsers)13);
			using (DbDataReader reader = query.ExecuteReader())
			{
				// No row, a row owned by another user, and a row already marked by DeleteTasks all
				// end in TaskNotExistException.
				if (!reader.Read())
				{
					throw new TaskNotExistException();
				}
				int i = 0;
				// The first column is item field 4; a null value means the task is treated as not
				// sent.
				if (reader.IsDBNull(i++))
				{
					throw new TaskNotSentException();
				}
				ChangeTaskStatusResult result = new ChangeTaskStatusResult();
				taskId = reader.GetInt32(i++);
				result.Status = (TaskStatus)reader.GetInt32(i++);
				type = (TaskUserType)reader.GetInt32(i++);
				result.Executor = new TaskExecutor
				{
					UserId = reader.GetInt32(i++),
					Name = reader.GetString(i++),
					ReceivedDate = reader.GetNullableDateTime(i++),
					ReadDate = reader.GetNullableDateTime(i++),
					AcceptDate = reader.GetNullableDateTime(i++),
					CompleteDate = reader.GetNullableDateTime(i++),
					PercentComplete = reader.GetInt32(i++),
					Status = (TaskStatus)reader.GetInt32(i++),
					Comment = reader.GetString(i++),
					ExtendedType = reader.GetString(i++),
					ExtendedData = reader.GetString(i++),
				};
				return result;
			}
		}

		/// <summary>
		/// True when no executor row (type bit 2) of the task remains in status 0, 1 or 5. Example:
		/// executors in statuses {2, 3} give a count of 0 and true, while {2, 5} gives 1 and false.
		/// On database server type 0 the read uses the no-lock hint.
		/// </summary>
		private bool CanComplete(int taskId)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)70, Database).SetQueryName("3012D055-1414-4316-92E6-1C493BC60763");
			query.AddField(SysFunc.Count(Field<MailTaskUsers>((MailTaskUsers)0)));
			query.Where.AddTerm((MailTaskUsers)1, (OperationType)0, (object)taskId);
			query.Where.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 2.ToString()), (OperationType)0, (object)2);
			query.Where.AddOneOfTerm((MailTaskUsers)10, (IEnumerable<int>)new int[3] { 0, 1, 5 });
			if (Database.DatabaseServer == (DatabaseServerType)0)
			{
				query.Hints = SqlDatabaseGateway.HintNoLock;
			}
			return query.ExecuteInt(false) == 0;
		}

		/// <summary>
		/// Only an executor may accept. The loaded state is returned unchanged when the task status
		/// is above 1 or the caller's own status is not 0. All updates run in one session, and the
		/// change event and notification go out only after Commit.
		/// </summary>
		public ChangeTaskStatusResult Accept(int taskUserId, int ownerId, DateTime acceptDate, bool cancelOther, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "AcceptTask", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)2) != (TaskUserType)2)
				{
					throw new UserIsNotExecutorException();
				}
				if ((int)changeTaskStatusResult.Status > 1)
				{
					return changeTaskStatusResult;
				}
				if (changeTaskStatusResult.Executor.Status != 0)
				{
					return changeTaskStatusResult;
				}
				// Active executors are collected before any update, so users whose rows
				// cancelOther is about to set to 4 are still told of the change.
				Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(new int[1] { taskId }, ownerId);
				UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				// Sets the caller's row to status 1 and writes acceptDate into field 7. The result
				// object is then updated to match, so it mirrors the database without a re-read.
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)1, (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)7, (object)((ParameterManager)usersUpdate).Escape(acceptDate), (ParameterTypeId?)null);
				usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)0, (object)taskUserId);
				usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				changeTaskStatusResult.Executor.Status = (TaskStatus)1;
				changeTaskStatusResult.Executor.AcceptDate = acceptDate;
				// A task still at status 0 moves to 1 on its first accept. With cancelOther,
				// executor rows matched against taskUserId by operator 1 go to status 4 and get a
				// read date only if they have none yet.
				if (changeTaskStatusResult.Status == (TaskStatus)0)
				{
					if (cancelOther)
					{
						usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
						usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)4, (ParameterTypeId?)null);
						usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)6, (object)SysFunc.IsNull(Field<MailTaskUsers>((MailTaskUsers)6), (string)((ParameterManager)usersUpdate).Escape(DateTime.Now)), (ParameterTypeId?)null);
						usersUpdate.Where.AddTerm((MailTaskUsers)1, (OperationType)0, (object)taskId);
						usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)1, (object)taskUserId);
						usersUpdate.Where.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 2.ToString()), (OperationType)0, (object)2);
						usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
					}
					UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
					parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)9, (object)1, (ParameterTypeId?)null);
					parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)taskId);
					parametersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
					changeTaskStatusResult.Status = (TaskStatus)1;
				}
				// ReadTask reuses acceptDate as the read date.
				ReadTask(taskUserId, ownerId, changeTaskStatusResult, acceptDate);
				databaseSession.Commit();
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
				SendNotifications(notification);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// Sets the caller's row to status 3 with the comment, under the same preconditions as
		/// Accept.
		/// </summary>
		public ChangeTaskStatusResult Reject(int taskUserId, int ownerId, string comment, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "RejectTask", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)2) != (TaskUserType)2)
				{
					throw new UserIsNotExecutorException();
				}
				if ((int)changeTaskStatusResult.Status > 1)
				{
					return changeTaskStatusResult;
				}
				if (changeTaskStatusResult.Executor.Status != 0)
				{
					return changeTaskStatusResult;
				}
				Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(new int[1] { taskId }, ownerId);
				UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)3, (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)11, (object)((ParameterManager)usersUpdate).Escape(comment), (ParameterTypeId?)null);
				usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)0, (object)taskUserId);
				usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				changeTaskStatusResult.Executor.Status = (TaskStatus)3;
				changeTaskStatusResult.Executor.Comment = comment;
				// Once no executor row is open, a task still at 0 ends at 3, and one already at 1
				// ends at 2 with progress forced to 100. Example: a sole executor rejecting a
				// status-0 task leaves it at 3.
				if (CanComplete(taskId))
				{
					changeTaskStatusResult.Status = ((changeTaskStatusResult.Status != 0) ? ((TaskStatus)2) : ((TaskStatus)3));
					UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
					parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)9, (object)(int)changeTaskStatusResult.Status, (ParameterTypeId?)null);
					if (changeTaskStatusResult.Status == (TaskStatus)2)
					{
						parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)7, (object)(changeTaskStatusResult.PercentComplete = 100), (ParameterTypeId?)null);
					}
					parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)taskId);
					parametersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}
				ReadTask(taskUserId, ownerId, changeTaskStatusResult);
				databaseSession.Commit();
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
				SendNotifications(notification);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// The caller's row may be completed from status 0, 1 or 5. Descendant tasks are cancelled
		/// first, and their notifications are added to the list after the caller's own
		/// notification. Field 7 keeps any earlier value and takes completeDate only when null;
		/// field 8 gets completeDate and progress becomes 100.
		/// </summary>
		public ChangeTaskStatusResult Complete(int taskUserId, int ownerId, string comment, DateTime completeDate, string extendedData, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "CompleteTask", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)2) != (TaskUserType)2)
				{
					throw new UserIsNotExecutorException();
				}
				if ((int)changeTaskStatusResult.Status > 1)
				{
					return changeTaskStatusResult;
				}
				TaskStatus status = changeTaskStatusResult.Executor.Status;
				if ((int)status > 1 && status != (TaskStatus)5)
				{
					return changeTaskStatusResult;
				}
				Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(new int[1] { taskId }, ownerId);
				List<MailMessage> notifications = new List<MailMessage>();
				if (notification != null)
				{
					notifications.Add(notification);
				}
				CancelChildTasks(taskId, notifications);
				UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)2, (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)11, (object)((ParameterManager)usersUpdate).Escape(comment), (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)7, (object)SysFunc.IsNull(Field<MailTaskUsers>((MailTaskUsers)7), (string)((ParameterManager)usersUpdate).Escape(completeDate)), (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)8, (object)((ParameterManager)usersUpdate).Escape(completeDate), (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)9, (object)100, (ParameterTypeId?)null);
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)13, (object)((ParameterManager)usersUpdate).Escape(extendedData), (ParameterTypeId?)null);
				usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)0, (object)taskUserId);
				usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				changeTaskStatusResult.Executor.Status = (TaskStatus)2;
				changeTaskStatusResult.Executor.Comment = comment;
				changeTaskStatusResult.Executor.CompleteDate = completeDate;
				changeTaskStatusResult.Executor.PercentComplete = 100;
				changeTaskStatusResult.Executor.ExtendedData = extendedData;
				UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
				// If no executor row remains open, the task ends at 2 with 100. Otherwise a
				// status-0 task moves to 1 and progress becomes the average from
				// CalcTaskPercentComplete. Field 7 is written in both cases.
				if (CanComplete(taskId))
				{
					changeTaskStatusResult.Status = (TaskStatus)2;
					changeTaskStatusResult.PercentComplete = 100;
					parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)9, (object)2, (ParameterTypeId?)null);
				}
				else
				{
					if (changeTaskStatusResult.Status == (TaskStatus)0)
					{
						parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)9, (object)(int)(changeTaskStatusResult.Status = (TaskStatus)1), (ParameterTypeId?)null);
					}
					changeTaskStatusResult.PercentComplete = CalcTaskPercentComplete(taskId);
				}
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)7, (object)changeTaskStatusResult.PercentComplete, (ParameterTypeId?)null);
				parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)taskId);
				parametersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				ReadTask(taskUserId, ownerId, changeTaskStatusResult, completeDate);
				databaseSession.Commit();
				// Notifications are sent before the change event here, both after commit.
				SendNotifications(notifications);
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// Open to rows carrying bit 1 or bit 4, whether or not the caller is an executor. It does
		/// nothing once the task status is above 1. CancelTask sets the task and its descendants to
		/// 4 and queues its own change event inside that update; only notifications are sent here,
		/// after commit.
		/// </summary>
		public ChangeTaskStatusResult Cancel(int taskUserId, int ownerId, string comment, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "CancelTask", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)1) != (TaskUserType)1 && (type & (TaskUserType)4) != (TaskUserType)4)
				{
					throw new UserIsNotSenderException();
				}
				if ((int)changeTaskStatusResult.Status > 1)
				{
					return changeTaskStatusResult;
				}
				List<MailMessage> notifications = new List<MailMessage>();
				if (notification != null)
				{
					notifications.Add(notification);
				}
				CancelTask(taskId, notifications, comment);
				changeTaskStatusResult.Status = (TaskStatus)4;
				changeTaskStatusResult.Executor.Comment = comment;
				changeTaskStatusResult.Executor.Status = (TaskStatus)4;
				ReadTask(taskUserId, ownerId, changeTaskStatusResult);
				databaseSession.Commit();
				SendNotifications(notifications);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// Allowed only while both the task and the caller's row are at 1. The row moves to 5, the
		/// task status stays as it is, and no task-parameter row is written.
		/// </summary>
		public ChangeTaskStatusResult Suspend(int taskUserId, int ownerId, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "SuspendTask", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)2) != (TaskUserType)2)
				{
					throw new UserIsNotExecutorException();
				}
				if (changeTaskStatusResult.Status != (TaskStatus)1 || changeTaskStatusResult.Executor.Status != (TaskStatus)1)
				{
					return changeTaskStatusResult;
				}
				Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(new int[1] { taskId }, ownerId);
				UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)5, (ParameterTypeId?)null);
				usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)0, (object)taskUserId);
				usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				changeTaskStatusResult.Executor.Status = (TaskStatus)5;
				ReadTask(taskUserId, ownerId, changeTaskStatusResult);
				databaseSession.Commit();
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
				SendNotifications(notification);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// The reverse of Suspend: only a row at 5 on a task at 1 goes back to 1.
		/// </summary>
		public ChangeTaskStatusResult Restore(int taskUserId, int ownerId, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "RestoreTask", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)2) != (TaskUserType)2)
				{
					throw new UserIsNotExecutorException();
				}
				if (changeTaskStatusResult.Status != (TaskStatus)1 || changeTaskStatusResult.Executor.Status != (TaskStatus)5)
				{
					return changeTaskStatusResult;
				}
				Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(new int[1] { taskId }, ownerId);
				UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)1, (ParameterTypeId?)null);
				usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)0, (object)taskUserId);
				usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				changeTaskStatusResult.Executor.Status = (TaskStatus)1;
				ReadTask(taskUserId, ownerId, changeTaskStatusResult);
				databaseSession.Commit();
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
				SendNotifications(notification);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// Allowed while the caller's row is at 1 or 5, whatever the task status. The row's value
		/// is stored as given, and the task's field 7 becomes the recomputed average.
		/// </summary>
		public ChangeTaskStatusResult UpdatePercentComplete(int taskUserId, int ownerId, int percentComplete, MailMessage notification)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "UpdatePercent", true, IsolationLevel.Unspecified))
			{
				ChangeTaskStatusResult changeTaskStatusResult = GetChangeTaskStatusResult(taskUserId, ownerId, out var taskId, out var type);
				if ((type & (TaskUserType)2) != (TaskUserType)2)
				{
					throw new UserIsNotExecutorException();
				}
				TaskStatus status = changeTaskStatusResult.Executor.Status;
				if (status != (TaskStatus)1 && status != (TaskStatus)5)
				{
					return changeTaskStatusResult;
				}
				UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)9, (object)(changeTaskStatusResult.Executor.PercentComplete = percentComplete), (ParameterTypeId?)null);
				usersUpdate.Where.AddTerm((MailTaskUsers)0, (OperationType)0, (object)taskUserId);
				usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				changeTaskStatusResult.PercentComplete = CalcTaskPercentComplete(taskId);
				UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
				parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)7, (object)changeTaskStatusResult.PercentComplete, (ParameterTypeId?)null);
				parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)taskId);
				parametersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				databaseSession.Commit();
				SendNotifications(notification);
				// Active executors are read here after commit, unlike the other status methods, so
				// the event reflects the committed rows.
				Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(new int[1] { taskId }, ownerId);
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
				return changeTaskStatusResult;
			}
		}

		/// <summary>
		/// Reads rows in status 0, 1 or 5 for the given tasks, limited to tasks in the owner's item
		/// ids. It returns a map from task id to that task's distinct user ids and a flat list of
		/// distinct user ids. Example: rows (10,5), (10,7), (11,5) give {10:[5,7], 11:[5]} and
		/// [5,7]. Both parts are empty when nothing matches.
		/// </summary>
		private Tuple<Dictionary<int, List<int>>, List<int>> GetTaskActiveExecutorIds(IEnumerable<int> taskIds, int ownerId)
		{
			Dictionary<int, List<int>> dictionary = new Dictionary<int, List<int>>();
			List<int> list = new List<int>();
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)70, Database).SetQueryName("CB66C86C-3423-4288-B77E-F7C9C4C1264A");
			query.AddField((MailTaskUsers)1);
			query.AddField((MailTaskUsers)2);
			query.Where.AddOneOfTerm((MailTaskUsers)1, taskIds);
			query.Where.AddOneOfTerm((MailTaskUsers)10, (IEnumerable<int>)new int[3] { 1, 0, 5 });
			query.Where.AddOneOfTerm((MailTaskUsers)1, (Query)BuildSelectUserItemIdsQuery(ownerId));
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int taskId = reader.GetInt32(0);
					int userId = reader.GetInt32(1);
					if (dictionary.TryGetValue(taskId, out var value))
					{
						if (!value.Contains(userId))
						{
							value.Add(userId);
						}
					}
					else
					{
						dictionary[taskId] = new List<int> { userId };
					}
					if (!list.Contains(userId))
					{
						list.Add(userId);
					}
				}
			}
			return new Tuple<Dictionary<int, List<int>>, List<int>>(dictionary, list);
		}

		/// <summary>
		/// Marks the caller's row read at readDate, or at the current time when none is given.
		/// result.ReadDate is set only when SetReadDate reports a changed row.
		/// </summary>
		private void ReadTask(int taskUserId, int ownerId, ChangeTaskStatusResult result, DateTime? readDate = null)
		{
			DateTime value = readDate ?? DateTime.Now;
			readDate = value;
			if (SetReadDate(new List<int> { taskUserId }, ownerId, readDate) > 0)
			{
				result.ReadDate = readDate;
			}
		}

		/// <summary>
		/// Cancels every task the reader settings select, in one session. ReadBody is forced on
		/// because each notification body is built from the task text. The reader runs without full
		/// data.
		/// </summary>
		public void CancelTasks(TaskReaderSettings settings)
		{
			using (DatabaseSession databaseSession = new DatabaseSession(Database, "CancelTasks", true, IsolationLevel.Unspecified))
			{
				ParameterGroup parameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(SystemParameterGroups.Users, true, false, true, true);
				ParameterInfo parameterInfo = parameterGroup.Parameters.Find(SystemObjects.UserFullName);
				List<MailMessage> list = new List<MailMessage>();
				string senderName = null;
				// The evretro has a fixed display name. Other senders are looked up, and
				// senderName stays null when no row matches.
				if (((MailItemReaderSettings)settings).UserId == UsersGateway.EvreTroId)
				{
					senderName = UsersGateway.EvreTroName;
				}
				else
				{
					SelectQueryBuilder query = SelectQueryBuilder.Create(parameterGroup, databaseSession.Database);
					query.AddField(parameterInfo);
					query.Where.AddTerm((SystemFields)2, (OperationType)0, (object)((MailItemReaderSettings)settings).UserId);
					query.Where.AddTerm((SystemFields)4, (OperationType)0, (object)1);
					using (DbDataReader reader = query.ExecuteReader())
					{
						while (reader.Read())
						{
							// If several rows match, the last one read wins.
							senderName = reader.GetString(0);
						}
					}
				}
				((MailItemReaderSettings)settings).ReadBody = true;
				using (TaskReader taskReader = new TaskReader(settings, this))
				{
					taskReader.ReadFullData = false;
					while (taskReader.MoveNext())
					{
						List<MailTask> current = taskReader.Current;
						if (current.Count == 0)
						{
							continue;
						}
						int[] taskIds = current.Select((MailTask t) => ((PrimaryKey)t.Key).Id).ToArray();
						// Executors are fetched before the tasks are cancelled, because
						// GetExecutors keeps only rows in status 0 or 1 and cancelling moves them
						// to 4.
						List<MailTaskExecutorInfo> executors = GetExecutors(taskIds, parameterGroup, parameterInfo);
						foreach (MailTask item in current)
						{
							int mailTaskId = ((PrimaryKey)item.Key).Id;
							MailAddress[] recipients = (from e in executors
								where e.MailTaskId == mailTaskId
								select new MailAddress
								{
									Type = (MessageAddressType)1,
									UserId = e.UserId,
									Name = e.UserName
								}).ToArray();
							// Tasks without open executors get no notification. The sender is the
							// settings' user, and the first line formats the sender name and task
							// subject into the cancel text.
							if (recipients.Length != 0)
							{
								MailMessage notification = CreateNotification(item, recipients, ((MailItemReaderSettings)settings).UserId, senderName, Texts.CancelTaskNotificationSubject, Texts.CancelTaskUserNotificationText);
								list.Add(notification);
							}
						}
						// Each batch is cancelled with an empty comment, so its tasks and their
						// descendants share one combined update.
						CancelTasks(taskIds, list, string.Empty);
					}
				}
				databaseSession.Commit();
				SendNotifications(list);
			}
		}

		private void CancelTask(int taskId, List<MailMessage> notifications, string comment)
		{
			CancelTasks(new int[1] { taskId }, notifications, comment);
		}

		/// <summary>
		/// Passes the same array as roots and update list, so the roots are cancelled together with
		/// their descendants.
		/// </summary>
		private void CancelTasks(int[] taskIds, List<MailMessage> notifications, string comment)
		{
			CancelChildTasks(taskIds, taskIds, notifications, comment);
		}

		/// <summary>
		/// Passes null as the update list, so only the descendants are cancelled and the task
		/// itself keeps its status.
		/// </summary>
		private void CancelChildTasks(int taskId, List<MailMessage> notifications)
		{
			CancelChildTasks(new int[1] { taskId }, null, notifications);
		}

		/// <summary>
		/// Cancels every open descendant of taskIds, and the tasks in taskIdsToUpdate when that
		/// list is given. Descendants get a evretro notification naming the child's subject.
		/// Complete passes null here, so the completed task itself is not cancelled.
		/// </summary>
		private void CancelChildTasks(int[] taskIds, int[] taskIdsToUpdate, List<MailMessage> notifications, string comment = null)
		{
			// -1 skips the per-user join and filters in GetChildTasks, so descendants of any owner
			// are found.
			List<MailTaskInfo> childTasks = GetChildTasks(taskIds, -1);
			List<int> list = childTasks.Select((MailTaskInfo t) => t.Id).ToList();
			if (list.Count > 0)
			{
				ParameterGroup systemParameterGroup = new ParameterGroupsGateway(this).GetParameterGroup(SystemParameterGroups.Users, true, false, true, true);
				ParameterInfo userNameParameter = systemParameterGroup.Parameters.Find(SystemObjects.UserFullName);
				// Executors are collected before CancelTaskExecuteUpdate runs, while their rows
				// are still in status 0 or 1 and GetExecutors can still find them.
				List<MailTaskExecutorInfo> executors = GetExecutors(list, systemParameterGroup, userNameParameter);
				foreach (MailTaskInfo childTask in childTasks)
				{
					MailAddress[] recipients = (from e in executors
						where e.MailTaskId == childTask.Id
						select new MailAddress
						{
							Type = (MessageAddressType)1,
							UserId = e.UserId,
							Name = e.UserName
						}).ToArray();
					if (recipients.Length != 0)
					{
						// Descendant notifications come from the evretro, point at the child
						// task's id and Guid, and carry the child's text in the body.
						MailMessage item = CreateNotification(childTask.Id, childTask.Guid, recipients, UsersGateway.EvreTroId, UsersGateway.EvreTroName, Texts.CancelTaskNotificationSubject, string.Format(Texts.CancelTaskNotificationText, childTask.Subject));
						notifications.Add(item);
					}
				}
			}
			// With a comment, the roots are updated on their own so the comment lands only on
			// their rows. Without one, they join the descendant list and share one update.
			if (taskIdsToUpdate != null)
			{
				if (!string.IsNullOrWhiteSpace(comment))
				{
					CancelTaskExecuteUpdate(taskIdsToUpdate.ToList(), comment);
				}
				else
				{
					list.AddRange(taskIdsToUpdate);
				}
			}
			// Also runs with an empty list; CancelTaskExecuteUpdate then returns at once.
			CancelTaskExecuteUpdate(list);
		}

		/// <summary>
		/// Reads distinct rows of task id, user id and display name. Rows must be executor rows
		/// (bit 2) in status 0 or 1 whose user has field 4 equal to 1 in the users group. One id
		/// uses an equality term and more use a one-of term. Reads are positional, so the AddField
		/// order must match them.
		/// </summary>
		private List<MailTaskExecutorInfo> GetExecutors(IEnumerable<int> taskIds, ParameterGroup usersGroup, ParameterInfo userNameParameter)
		{
			int count = taskIds.Count();
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)70, _aliasMtu, Database).SetQueryName("10D15575-5DEF-46CE-BCF3-E2BD69652D9F")
				.AddField(_aliasMtu, (MailTaskUsers)1)
				.AddField(_aliasMtu, (MailTaskUsers)2)
				.AddField(_aliasU, userNameParameter)
				.Distinct(true);
			query.AddJoin(usersGroup, _aliasU, (JoinType)1).On.AddTerm<MailTaskUsers, SystemFields>(_aliasMtu, (MailTaskUsers)2, (OperationType)0, _aliasU, (SystemFields)2);
			if (count == 1)
			{
				query.Where.AddTerm(_aliasMtu, (MailTaskUsers)1, (OperationType)0, (object)taskIds.ElementAt(0));
			}
			else
			{
				query.Where.AddOneOfTerm(_aliasMtu, (MailTaskUsers)1, taskIds);
			}
			query.Where.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 2.ToString()), (OperationType)0, (object)2);
			query.Where.AddOneOfTerm((MailTaskUsers)10, (IEnumerable<int>)new int[2] { 0, 1 });
			query.Where.AddTerm(_aliasU, (SystemFields)4, (OperationType)0, (object)1);
			// The capacity is only a starting guess of two executors per task.
			List<MailTaskExecutorInfo> list = new List<MailTaskExecutorInfo>(count * 2);
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int index = 0;
					list.Add(new MailTaskExecutorInfo
					{
						MailTaskId = reader.GetInt32(index++),
						UserId = reader.GetInt32(index++),
						UserName = reader.GetString(index++)
					});
				}
			}
			return list;
		}

		/// <summary>
		/// Recursive query over items. The anchor picks items with field 2 equal to 1 whose field 9
		/// is one of taskIds, and the recursive step adds items whose field 9 equals an id already
		/// found. The roots themselves are not returned: for chain A → B → C with taskIds {A} the
		/// result holds B and C. The outer select keeps only tasks whose parameter status is 0 or
		/// 1, distinct by id, Guid and text.
		/// </summary>
		private List<MailTaskInfo> GetChildTasks(int[] taskIds, int taskUserId)
		{
			// Name of the temporary result. The outer FROM, the CTE definition and the recursive
			// join must all use it.
			string tableName = Table("tmp_MailItems", true);
			SelectQueryBuilder query = SelectQueryBuilder.Create(Database);
			query.TableName = ((DatabaseEntityNameCreator)query).Table(tableName, _aliasM, true);
			query.AddField(_aliasM, (MailItems)0).AddField(_aliasM, (MailItems)1).AddField(_aliasM, (MailItems)3)
				.Distinct(true);
			query.AddJoin((SystemTables)71, _aliasMtp, (JoinType)1, false).On.AddTerm<MailTaskParameters, MailItems>(_aliasMtp, (MailTaskParameters)0, (OperationType)0, _aliasM, (MailItems)0);
			// A taskUserId above 0 joins user rows and keeps those for that user with field 4
			// equal to 1.
			if (taskUserId > 0)
			{
				query.AddJoin((SystemTables)70, _aliasMtu, (JoinType)1, false).On.AddTerm<MailTaskUsers, MailItems>(_aliasMtu, (MailTaskUsers)1, (OperationType)0, _aliasM, (MailItems)0);
			}
			query.RecursiveQuery = new CTEQueryBuilder(tableName, query);
			query.RecursiveQuery.AddField<MailItems>((MailItems)0);
			query.RecursiveQuery.AddField<MailItems>((MailItems)1);
			query.RecursiveQuery.AddField<MailItems>((MailItems)9);
			query.RecursiveQuery.AddField<MailItems>((MailItems)3);
			SelectQueryBuilder unionSelect = query.RecursiveQuery.RecursiveUnion.AddSelect((SystemTables)63).WithNoLock()
				.AddField((MailItems)0)
				.AddField((MailItems)1)
				.AddField((MailItems)9)
				.AddField((MailItems)3)
				.WithTerm((MailItems)2, (OperationType)0, (object)1, (LogicalOperatorType)0)
				.WithNoLock();
			if (taskIds.Length == 1)
			{
				unionSelect.Where.AddTerm((MailItems)9, (OperationType)0, (object)taskIds[0]);
			}
			else
			{
				unionSelect.Where.AddOneOfTerm((MailItems)9, (IEnumerable<int>)taskIds);
			}
			unionSelect = query.RecursiveQuery.RecursiveUnion.AddSelect((SystemTables)63, _aliasChild).WithNoLock();
			unionSelect.AddField(_aliasChild, (MailItems)0);
			unionSelect.AddField(_aliasChild, (MailItems)1);
			unionSelect.AddField(_aliasChild, (MailItems)9);
			unionSelect.AddField(_aliasChild, (MailItems)3);
			unionSelect.AddTemporaryTableJoin(tableName, _aliasBase, (JoinType)1).On.AddTerm<MailItems, MailItems>(_aliasBase, (MailItems)0, (OperationType)0, _aliasChild, (MailItems)9);
			query.Where.AddOneOfTerm(_aliasMtp, (MailTaskParameters)9, (IEnumerable<int>)new int[2] { 0, 1 });
			if (taskUserId > 0)
			{
				query.Where.AddTerm(_aliasMtu, (MailTaskUsers)4, (OperationType)0, (object)1);
				query.Where.AddTerm(_aliasMtu, (MailTaskUsers)2, (OperationType)0, (object)taskUserId);
			}
			List<MailTaskInfo> list = new List<MailTaskInfo>();
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int index = 0;
					list.Add(new MailTaskInfo
					{
						Id = reader.GetInt32(index++),
						Guid = reader.GetGuid(index++),
						Subject = reader.GetString(index++)
					});
				}
			}
			return list;
		}

		/// <summary>
		/// Sets the given tasks to status 4 in two steps. Parameter rows change only where status
		/// is 0 or 1; if none change, the method stops, leaving user rows alone and queuing no
		/// event. Otherwise executor rows in 0, 1 or 5 go to 4, with the comment written only when
		/// not blank.
		/// </summary>
		private void CancelTaskExecuteUpdate(List<int> taskIds, string comment = null)
		{
			if (taskIds.IsNullOrEmpty())
			{
				return;
			}
			// Collected before either update so the event still reaches executors whose rows are
			// about to change. It is limited to the session user's tasks.
			Tuple<Dictionary<int, List<int>>, List<int>> taskActiveExecutorIds = GetTaskActiveExecutorIds(taskIds, base.UserId);
			UpdateQueryBuilder parametersUpdate = UpdateQueryBuilder.Create((SystemTables)71, Database).UpdateWithRowLock();
			parametersUpdate.SetFieldValue<MailTaskParameters>((MailTaskParameters)9, (object)4, (ParameterTypeId?)null);
			if (taskIds.Count == 1)
			{
				parametersUpdate.Where.AddTerm((MailTaskParameters)0, (OperationType)0, (object)taskIds[0]);
			}
			else
			{
				parametersUpdate.Where.AddOneOfTerm((MailTaskParameters)0, (IEnumerable<int>)taskIds);
			}
			parametersUpdate.Where.AddOneOfTerm((MailTaskParameters)9, (IEnumerable<int>)new int[2] { 0, 1 });
			if (parametersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified) <= 0)
			{
				return;
			}
			UpdateQueryBuilder usersUpdate = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
			usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)10, (object)4, (ParameterTypeId?)null);
			if (!string.IsNullOrWhiteSpace(comment))
			{
				usersUpdate.SetFieldValue<MailTaskUsers>((MailTaskUsers)11, (object)((ParameterManager)usersUpdate).Escape(comment), (ParameterTypeId?)null);
			}
			if (taskIds.Count == 1)
			{
				usersUpdate.Where.AddTerm((MailTaskUsers)1, (OperationType)0, (object)taskIds[0]);
			}
			else
			{
				usersUpdate.Where.AddOneOfTerm((MailTaskUsers)1, (IEnumerable<int>)taskIds);
			}
			usersUpdate.Where.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 2.ToString()), (OperationType)0, (object)2);
			usersUpdate.Where.AddOneOfTerm((MailTaskUsers)10, (IEnumerable<int>)new int[3] { 0, 1, 5 });
			// The event is queued only when at least one executor row changed.
			if (usersUpdate.ExecuteNonQuery(false, IsolationLevel.Unspecified) > 0)
			{
				MailServerService.QueueTaskChanged(taskActiveExecutorIds.Item1, AccountsGateway.GetDOCsAccessUsers(Database, taskActiveExecutorIds.Item2, true), base.UserId);
			}
		}

		/// <summary>
		/// Builds one HTML message to the given addresses, with the sender added as a type-0
		/// address. It attaches one item pointing at the task and uses the task's Guid as thread
		/// and its id as parent. Returns null when there are no recipients. SendNotificationsThread
		/// later saves it once per type-1 address.
		/// </summary>
		private static MailMessage CreateNotification(int taskId, Guid taskGuid, IEnumerable<MailAddress> to, int userId, string userName, string subject, string body)
		{
			if (!to.Any())
			{
				return null;
			}
			MailMessage notification = new MailMessage
			{
				Addresses = new MailAddressCollection()
			};
			notification.Addresses.AddRange(to);
			notification.Addresses.Add(new MailAddress
			{
				Type = (MessageAddressType)0,
				UserId = userId,
				Name = userName
			});
			notification.Subject = subject;
			notification.Attachments = new List<Attachment>
			{
				new MailItemAttachment
				{
					Key = new PrimaryKey(taskId)
				}
			};
			notification.AttachmentCount = 1;
			notification.VisibleAttachmentCount = 1;
			notification.ThreadGuid = taskGuid;
			notification.ParentId = taskId;
			notification.SentDate = DateTime.Now;
			notification.BodyType = (MailBodyType)1;
			notification.Body = body;
			return notification;
		}

		/// <summary>
		/// Builds the body by inserting a header right after the opening body tag of the task's
		/// HTML. The first line formats userName into {0} and the task subject into {1}. An
		/// optional comment follows, then a label ahead of the task text.
		/// </summary>
		private static MailMessage CreateNotification(MailTask mailTask, IEnumerable<MailAddress> to, int userId, string userName, string subject, string firstLineFormat, string comment = null)
		{
			if (!to.Any())
			{
				return null;
			}
			string body = InsertBodyHtml(mailTask, delegate(StringBuilder builder)
			{
				builder.Append("<p>").AppendFormat(firstLineFormat, userName, mailTask.Subject)
					.AppendLine("</p>");
				if (!string.IsNullOrWhiteSpace(comment))
				{
					// Splits on both newline characters and removes empty entries, so "a\r\n\r\nb"
					// gives two lines and blank lines vanish. A single line is written without a
					// <br />.
					string[] lines = comment.Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
					if (lines.Length != 0)
					{
						builder.AppendLine().Append("<p><b>").Append(Texts.UserCommentText)
							.Append(":</b> ");
						if (lines.Length == 1)
						{
							builder.Append(lines[0]);
						}
						else
						{
							foreach (string value in lines)
							{
								builder.Append(value).AppendLine("<br />");
							}
						}
						builder.AppendLine("</p>");
					}
				}
				builder.Append("<p><b>").Append(Texts.TaskBodyText).AppendLine(":</b></p>");
			}, false);
			return CreateNotification(((PrimaryKey)mailTask.Key).Id, mailTask.Key.Guid, to, userId, userName, subject, body);
		}

		/// <summary>
		/// Inserts the fragment into the task body converted to HTML. Without an opening body tag,
		/// a new html/body wrapper holds the fragment followed by GetText's text. Example: in
		/// "&lt;html&gt;&lt;body class=x&gt;hi&lt;/body&gt;&lt;/html&gt;" the tag starts at 6 and
		/// its '&gt;' is at 19; with insertInEnd false the fragment goes in at index 20, before
		/// "hi".
		/// </summary>
		private static string InsertBodyHtml(MailTask mailTask, Action<StringBuilder> appendHtml, bool insertInEnd = true)
		{
			string text = ConvertToHtml(mailTask);
			StringBuilder stringBuilder = new StringBuilder();
			// Despite its name, this first holds the start of "<body" and only then the index of
			// the '>' that closes it.
			int bodyTagEnd = text.IndexOf("<body", StringComparison.InvariantCultureIgnoreCase);
			if (bodyTagEnd >= 0)
			{
				bodyTagEnd = text.IndexOf(">", bodyTagEnd);
			}
			if (bodyTagEnd < 0)
			{
				stringBuilder.Append("<html><body>");
			}
			else
			{
				stringBuilder.AppendLine();
			}
			appendHtml(stringBuilder);
			if (bodyTagEnd < 0)
			{
				stringBuilder.Append(GetText(mailTask));
				stringBuilder.Append("</body></html>");
				return stringBuilder.ToString();
			}
			int bodyEndIndex = text.IndexOf("</body>", StringComparison.InvariantCultureIgnoreCase);
			// Because the check is bodyEndIndex > 0, a </body> at index 0 falls back to the position after
			// the opening tag.
			int startIndex = ((insertInEnd && bodyEndIndex > 0) ? bodyEndIndex : (bodyTagEnd + 1));
			return text.Insert(startIndex, stringBuilder.ToString());
		}

		/// <summary>
		/// Reached only when the converted text has no body tag. It returns the raw body for body
		/// type 0, and an empty string for a null body or any other type.
		/// </summary>
		private static string GetText(MailTask mailTask)
		{
			if (mailTask.Body == null)
			{
				return string.Empty;
			}
			if (mailTask.BodyType == (MailBodyType)0)
			{
				return mailTask.Body;
			}
			return string.Empty;
		}

		/// <summary>
		/// Body type 0 is wrapped as HTML in one paragraph, with lines split as in the comment
		/// handling and joined with &lt;br /&gt;. Type 1 is returned as it is. Any other type gives
		/// an empty string, which InsertBodyHtml treats as having no body tag.
		/// </summary>
		private static string ConvertToHtml(MailTask mailTask)
		{
			string body = mailTask.Body;
			switch (mailTask.BodyType)
			{
			case (MailBodyType)0:
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("<html><body>");
				if (!string.IsNullOrWhiteSpace(body))
				{
					string[] lines = body.Split(new char[2] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
					if (lines.Length != 0)
					{
						stringBuilder.AppendLine().AppendLine("<p>");
						if (lines.Length == 1)
						{
							stringBuilder.Append(lines[0]);
						}
						else
						{
							foreach (string value in lines)
							{
								stringBuilder.Append(value).AppendLine("<br />");
							}
						}
						stringBuilder.AppendLine("</p>");
					}
				}
				stringBuilder.Append("</body></html>");
				return stringBuilder.ToString();
			}
			case (MailBodyType)1:
				return body;
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Progress is the sum of field 9 divided by the row count, both computed in the database
		/// over the task's executor rows (bit 2) after filtering field 10 against 3. Example: rows
		/// at 100, 50 and 0 give 150 / 3 = 50.
		/// </summary>
		private int CalcTaskPercentComplete(int taskId)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)70, Database).SetQueryName("F7467B1B-B093-4CBC-B29A-A42A8D328024");
			query.AddField(string.Format("{0} / {1}", SysFunc.Sum(Field<MailTaskUsers>((MailTaskUsers)9)), SysFunc.Count(Field<MailTaskUsers>((MailTaskUsers)0))));
			query.Where.AddTerm((MailTaskUsers)1, (OperationType)0, (object)taskId);
			query.Where.AddTerm(SysFunc.GetFlag(Field<MailTaskUsers>((MailTaskUsers)4), 2.ToString()), (OperationType)0, (object)2);
			query.Where.AddTerm((MailTaskUsers)10, (OperationType)1, (object)3);
			return query.ExecuteInt(false);
		}

		/// <summary>
		/// Sets or clears field 6 on the owner's rows, in chunks of 500 ids within one batch. The
		/// extra term on field 6 switches operator with readDate, so rows are picked by their
		/// current read-date value. The changed-row count is returned, and a positive count queues
		/// a read-status event for the owner.
		/// </summary>
		public int SetReadDate(List<int> taskUserIds, int ownerId, DateTime? readDate)
		{
			Batch batch = new Batch(Database);
			foreach (IReadOnlyList<int> segment in taskUserIds.SplitBySegments(500))
			{
				UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create((SystemTables)70, Database).UpdateWithRowLock();
				updateQuery.SetFieldValue<MailTaskUsers>((MailTaskUsers)6, (object)(readDate.HasValue ? (string)((ParameterManager)updateQuery).Escape(readDate.Value) : Database.ValuesManager.NullValueString), (ParameterTypeId?)null);
				updateQuery.Where.AddTerm((MailTaskUsers)2, (OperationType)0, (object)ownerId);
				updateQuery.Where.AddOneOfTerm((MailTaskUsers)0, (IEnumerable<int>)segment);
				updateQuery.Where.AddTerm((MailTaskUsers)6, readDate.HasValue ? ((OperationType)6) : ((OperationType)7), (object)Database.ValuesManager.NullValueString);
				batch.AddQuery((Query)updateQuery);
			}
			int changedCount = batch.Execute("SetReadDate", IsolationLevel.Unspecified);
			if (changedCount > 0)
			{
				MailServerService.QueueReadStatusChanged(AccountsGateway.GetDOCsAccessUsers(Database, new List<int> { ownerId }, true));
			}
			return changedCount;
		}

		/// <summary>
		/// Wraps a single message; null is ignored.
		/// </summary>
		private void SendNotifications(MailMessage notification)
		{
			if (notification != null)
			{
				SendNotifications(new List<MailMessage>(1) { notification });
			}
		}

		/// <summary>
		/// Hands the list and this gateway to a pool thread and returns without waiting. Nothing is
		/// queued for a null or empty list.
		/// </summary>
		private void SendNotifications(List<MailMessage> notifications)
		{
			if (notifications != null && notifications.Count != 0)
			{
				ThreadPool.QueueUserWorkItem(SendNotificationsThread, new Tuple<TasksGateway, List<MailMessage>>(this, notifications));
			}
		}

		private static void SendNotificationsThread(object state)
		{
			TasksGateway gateway = ((Tuple<TasksGateway, List<MailMessage>>)state).Item1;
			// This runs on a pool thread after the caller's transaction has committed. It
			// therefore uses its own evretro session and a cloned database connection, which
			// is disconnected in finally.
			using (ClientSessionData session = new ClientSessionData(gateway.Session, UsersGateway.EvreTroId, SystemObjects.EvreTro))
			{
				MessagesGateway messagesGateway = new MessagesGateway(gateway.Database.Clone(), session);
				try
				{
					foreach (MailMessage notification in ((Tuple<TasksGateway, List<MailMessage>>)state).Item2)
					{
						// Addresses and From are read before the inner loop because each pass
						// replaces notification.Addresses, while the loop keeps walking the
						// original collection.
						MailAddressCollection addresses = notification.Addresses;
						MailAddress from = notification.From;
						foreach (MailAddress address in addresses)
						{
							// The same object is saved once for each type-1 address, each time
							// with a new key, a zero user item id, and an address list of just the
							// sender and that recipient. A message to users 5 and 7 is therefore
							// saved twice.
							if (address.Type == (MessageAddressType)1)
							{
								notification.Key = new GuidKey();
								notification.UserItemId = 0;
								notification.Addresses = new MailAddressCollection { from, address };
								messagesGateway.SaveMessage(notification, from.UserId);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// An exception ends the remaining saves and is only logged.
					Fault.LogError(ex);
				}
				finally
				{
					((DatabaseEntityNameCreator)messagesGateway).Database.Disconnect();
				}
			}
		}

		/// <summary>
		/// Runs the removal on a pool thread using a clone of the database gateway. The clone is
		/// passed as state and disposed in finally, and failures are only logged.
		/// </summary>
		public static void QueueDeleteUnusedTasks(DatabaseGateway database, bool deleteUnusedAttachments = false)
		{
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				try
				{
					DeleteUnusedTasks((DatabaseGateway)state);
					if (deleteUnusedAttachments)
					{
						MailGateway.DeleteUnusedAttachments((DatabaseGateway)state);
					}
				}
				catch (Exception ex)
				{
					Fault.LogError(ex);
				}
				finally
				{
					((DatabaseGateway)state).Dispose();
				}
			}, database.Clone());
		}

		/// <summary>
		/// Nests three selects into one delete and runs it in its own session. The command timeout
		/// is raised to 36000 for the duration of the using block.
		/// </summary>
		public static void DeleteUnusedTasks(DatabaseGateway database)
		{
			MailServerLogger.NLog.Info("TasksGateway.DeleteUnusedTasks START");
			SelectQueryBuilder tasksInUseSelect = BuildTasksInUseSelectQuery(database);
			SelectQueryBuilder tasksAsAttachmentsSelect = BuildTasksAsAttachmentsSelectQuery(database);
			SelectQueryBuilder tasksToDeleteSelect = BuildTasksToDeleteSelectQuery(database, tasksInUseSelect, tasksAsAttachmentsSelect);
			DeleteQueryBuilder deleteQuery = BuildDeleteUnusedTasksQuery(database, tasksToDeleteSelect);
			using (new FixValue<int>(database, "CommandTimeout", 36000, true))
			{
				using (DatabaseSession databaseSession = database.CreateSession("DeleteUnusedTasks", true, IsolationLevel.Unspecified))
				{
					deleteQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified);
					databaseSession.Commit();
					MailServerLogger.NLog.Info("TasksGateway.DeleteUnusedTasks DONE");
				}
			}
		}

		private static DeleteQueryBuilder BuildDeleteUnusedTasksQuery(DatabaseGateway database, SelectQueryBuilder tasksToDeleteSelect)
		{
			// Deletes item rows whose field 0 is returned by the select of unused tasks.
			return DeleteQueryBuilder.Create((SystemTables)63, database).DeleteWithRowLock()
				.WithOneOfTerm((MailItems)0, (Query)tasksToDeleteSelect, (LogicalOperatorType)0);
		}

		/// <summary>
		/// Selects items with field 2 equal to 1 that match neither join: no visible user row other
		/// than the evretro's, and no type-2 attachment pointing at them.
		/// </summary>
		private static SelectQueryBuilder BuildTasksToDeleteSelectQuery(DatabaseGateway database, SelectQueryBuilder tasksInUseSelect, SelectQueryBuilder tasksAsAttachmentsSelect)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create((SystemTables)63, "mi", database).WithNoLock().AddField((MailItems)0)
				.WithTerm((MailItems)2, (OperationType)0, (object)1, (LogicalOperatorType)0);
			query.AddJoinQuery((Query)tasksInUseSelect, "tasksInUseSelect", (JoinType)2).On.AddTerm((MailMessageUsers)1, (OperationType)0, (object)((DatabaseEntityNameCreator)query).Field<MailItems>((MailItems)0));
			query.AddJoinQuery((Query)tasksAsAttachmentsSelect, "tasksAsAttachmentsSelect", (JoinType)2).On.AddTerm((MailAttachments)2, (OperationType)0, (object)((DatabaseEntityNameCreator)query).Field<MailItems>((MailItems)0));
			query.WhenIsNull(((DatabaseEntityNameCreator)query).Field<MailMessageUsers>("tasksInUseSelect", (MailMessageUsers)1), (LogicalOperatorType)0)
				.WhenIsNull(((DatabaseEntityNameCreator)query).Field<MailAttachments>("tasksAsAttachmentsSelect", (MailAttachments)2), (LogicalOperatorType)0);
			return query;
		}

		private static SelectQueryBuilder BuildTasksAsAttachmentsSelectQuery(DatabaseGateway database)
		{
			// Selects field 2 of attachment rows of type 2, the same type GetAttachedTask checks,
			// so a task attached anywhere is kept.
			return SelectQueryBuilder.Create((SystemTables)64, database).WithNoLock().AddField((MailAttachments)2)
				.WithTerm((MailAttachments)3, (OperationType)0, (object)2, (LogicalOperatorType)0);
		}

		/// <summary>
		/// A row of the evretro alone does not keep a task alive.
		/// </summary>
		private static SelectQueryBuilder BuildTasksInUseSelectQuery(DatabaseGateway database)
		{
			// Only rows with field 14 equal to 0 count, so rows DeleteTasks marked with 1 no
			// longer keep a task. Once every row but the evretro's is marked, the task becomes
			// deletable.
			return SelectQueryBuilder.Create((SystemTables)70, database).WithNoLock().AddField((MailTaskUsers)1)
				.WithTerm((MailTaskUsers)14, (OperationType)0, (object)0, (LogicalOperatorType)0)
				.WithTerm((MailMessageUsers)3, (OperationType)1, (object)UsersGateway.EvreTroId, (LogicalOperatorType)0);
		}
	}
}

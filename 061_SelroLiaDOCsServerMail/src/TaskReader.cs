/*
 * Reads task mail items visible to the current user from the database, one page at a time. Before
 * the base reader opens, ReceiveTasks stamps a received date on the user's unreceived sent tasks;
 * the base reader then runs the query built in BuildSelectQuery and hands each row to ReadRow.
 * ReadRow reads columns by a running index in exactly the order BuildSelectQuery added them. The
 * ReadFullData, IgnoreUsers and ReadBody flags must therefore not change between building the
 * query and reading rows, or every later column shifts. After each page, ReadPage loads addresses,
 * categories and extended data in bulk for the page's item ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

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
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Server.Mail.Cache;

using NLog;

namespace SelroLia.DOCs.Server.Mail
{
	public class TaskReader : MailItemReader<MailTask>
	{
		private TaskReaderSettings _settings;

		/// <summary>
		/// Runs once for the type, before its first use, adding the category, recipient, status,
		/// percent and common filters to the static Filters collection.
		/// </summary>
		static TaskReader()
		{
			Filters.Add(CategoryFilter.Instance);
			Filters.Add(ToFilter.Instance);
			Filters.Add(StatusFilter.Instance);
			Filters.Add(PercentFilter.Instance);
			Filters.Add(CommonFilter.Instance);
		}

		public TaskReader(TaskReaderSettings settings, DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
			Initialize(settings);
		}

		public TaskReader(TaskReaderSettings settings, Gateway gateway) : base(gateway)
		{
			Initialize(settings);
		}

		/// <summary>
		/// Both constructors end here, so ReadFullData starts as true and a caller must clear it
		/// after construction to get the reduced column set.
		/// </summary>
		private void Initialize(TaskReaderSettings settings)
		{
			this._settings = settings;
			ReadFullData = true;
		}

		protected override MailItemReaderSettings Settings
		{
			get { return this._settings; }
		}

		protected override MailItemType ItemType
		{
			get { return MailItemType.Task; }
		}

		/// <summary>
		/// When set, the query drops the current-user conditions and the per-user columns, and
		/// ReadRow skips reading those columns.
		/// </summary>
		internal bool IgnoreUsers { get; set; }

		internal bool ReadFullData { get; set; }

		/// <summary>
		/// ReceiveTasks is called before the base opening step, so received dates are written
		/// before any page query runs.
		/// </summary>
		protected override bool OnReaderOpening()
		{
			ReceiveTasks();

			return base.OnReaderOpening();
		}

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			// On SQL Server the task-user and category functions are joined with CROSS APPLY and
			// their value columns are selected. PostgreSql selects the function calls directly as
			// fields. Any other server gets an empty string column instead, so the column count
			// stays the same.
			var oldSchema = Database.DatabaseServer == DatabaseServerType.SqlServer;

			var query = base.BuildSelectQuery();

			// Join

			var mailTaskParametersTableAlias = MailCache.Aliases[SystemTables.MailTaskParameters];
			var mailItemsTableAlias          = MailCache.Aliases[SystemTables.MailItems];
			var mailTaskUsersTableAlias      = MailCache.Aliases[SystemTables.MailTaskUsers];

			query
				.AddJoin(SystemTables.MailTaskParameters, mailTaskParametersTableAlias, JoinType.Inner).On
				.AddTerm(mailTaskParametersTableAlias, MailTaskParameters.PK, OperationInTerm.Equal, mailItemsTableAlias, MailItems.PK);

			var getTaskUsers      = Func(DatabaseObjects.Functions.GetTaskUsers, Field(mailTaskParametersTableAlias, MailTaskParameters.PK));
			// The function is passed the task-user key through the literal alias "mtu" and the
			// Recipient user type.
			var getMailItemValues = Func(DatabaseObjects.Functions.GetMailItemCategories, Field("mtu", MailTaskUsers.PK), (int)MailUserType.Recipient);

			if (oldSchema)
			{
				query.AddJoin(getTaskUsers, Field("GetTaskUsers"), JoinType.CrossApply);
			}

			query
				.AddJoin(SystemTables.MailTaskUsers, mailTaskUsersTableAlias, JoinType.Inner).On
				.AddTerm(mailTaskUsersTableAlias, MailTaskUsers.ItemID, OperationInTerm.Equal, mailItemsTableAlias, MailItems.PK);

			if (oldSchema)
			{
				query.AddJoin(getMailItemValues, Field("GetMailItemCategories"), JoinType.CrossApply);
			}

			// The evretro listing more than one item sees only tasks that are not suspended,
			// completed or cancelled; a single-item read still returns a task in any status.
			if (Settings.Count != 1 && GetCurrentUserId() == UsersGateway.EvreTroId)
			{
				query.Where.AddOneOfTerm(mailTaskParametersTableAlias, MailTaskParameters.Status, (int)TaskStatus.Suspended, (int)TaskStatus.Completed, (int)TaskStatus.Cancelled)		.Not = true;
			}

			if (!IgnoreUsers)
			{
				// The sender and sent-date terms are grouped in an inversed block, so they act as
				// one negated condition next to the user-id term that follows.
				var termBlock = query.Where.AddBlockInversed();
				termBlock.AddTerm(mailTaskParametersTableAlias,   MailTaskParameters.SenderID,	OperationInTerm.Equal,		GetCurrentUserId());
				termBlock.AddTerm(mailItemsTableAlias,            MailItems.SentDate,				OperationInTerm.IsNotNull,	Database.ValuesManager.NullValueString);
				
				query.Where.AddTerm(mailTaskUsersTableAlias,      MailTaskUsers.UserID,             OperationInTerm.Equal,      GetCurrentUserId());

			}

			// Applies whether or not IgnoreUsers is set, keeping only task-user rows whose
			// GroupMemberId is 0.
			query.Where.AddTerm(mailTaskUsersTableAlias, MailTaskUsers.GroupMemberId, OperationInTerm.Equal,  0);

			// This order is the contract with ReadRow. With ReadFullData and ReadBody both set,
			// column 0 is PK, 1 is ObjectGuid, 2 is Subject, 3 is SentDate, 4 is BodyType and 5 is
			// Body.
			query
				.AddField(mailItemsTableAlias, MailItems.PK)
				.AddField(mailItemsTableAlias, MailItems.ObjectGuid)
				.AddField(mailItemsTableAlias, MailItems.Subject);

			if (ReadFullData)
				query.AddField(mailItemsTableAlias, MailItems.SentDate);

			query.AddField(mailItemsTableAlias, MailItems.BodyType);

			if (_settings.ReadBody)
				query.AddField(mailItemsTableAlias, MailItems.Body);

			if (ReadFullData)
			{
				query
					.AddField(mailItemsTableAlias, MailItems.AttachmentCount)
					.AddField(mailItemsTableAlias, MailItems.VisibleAttachmentCount)
					.AddField(mailItemsTableAlias, MailItems.ParentID)
					.AddField(mailItemsTableAlias, MailItems.ThreadGUID)
					
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.SenderID)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.OnBehalfID)					
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.ControllerID)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.StartDate)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.EndDate)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.CheckDate)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.PercentComplete)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.Priority)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.Status)
					.AddField(mailTaskParametersTableAlias, MailTaskParameters.ExtendedType);

				if (oldSchema)
				{
					query.AddField(Field("GetTaskUsers", "value"));
				}
				else if (Database.DatabaseServer == DatabaseServerType.PostgreSql)
				{
					query.AddField(getTaskUsers);								
				}
				else
				{
					// The empty placeholder keeps the addresses column in place. ReadRow reads it
					// with GetNullableStringAsNull.
					query.AddValueField("''", Field(mailTaskParametersTableAlias, MailTaskParameters.PK, "mtp_empty"));
				}

				if (!IgnoreUsers)
				{

					query.AddField(mailTaskUsersTableAlias, MailTaskUsers.PK);
					query.AddField(mailTaskUsersTableAlias, MailTaskUsers.ReceivedDate);
					query.AddField(mailTaskUsersTableAlias, MailTaskUsers.ReadDate);

					if (oldSchema)
					{
						query.AddField(Field("GetMailItemCategories", "value"));
					}
					else if (Database.DatabaseServer == DatabaseServerType.PostgreSql)
					{
						query.AddField(getMailItemValues);
					}
					else
					{
						query.AddValueField("''", Field("mtu", MailTaskUsers.PK, "mtu_empty"));
					}
				}

				// These three columns are added even when IgnoreUsers is set. ReadRow reads them
				// as the user type flags, the user's status and the user's percent complete.
				query.AddField(mailTaskUsersTableAlias, MailTaskUsers.Roles);
				query.AddField(mailTaskUsersTableAlias, MailTaskUsers.Status);
				query.AddField(mailTaskUsersTableAlias, MailTaskUsers.PercentComplete);
			}

			return query;
		}

		protected override List<MailTask> ReadPage(out int count)
		{
			// When the page is empty, the three bulk reads below are skipped.
			var tasks = base.ReadPage(out count);
			if (count <= 0)
				return tasks;

			// The ids are extracted once, in page order, and passed to both bulk reads alongside
			// the same tasks cast to each interface.
			var itemsIds = tasks.ConvertAll(t => t.Key.Id);
			ReadCopyTo(tasks.ConvertAll(m => (IMailItemAddresses)m), itemsIds);
			ReadCategories(tasks.ConvertAll(m => (IMailItemCategories)m), itemsIds);

			ReadExtendedData(tasks);

			return tasks;
		}

		protected override Boolean ReadRow(DbDataReader reader, List<MailTask> objects)
		{
			int index = 0;

			var task = new MailTask();

			// Each read advances index, so every conditional read here must mirror a conditional
			// AddField in BuildSelectQuery.
			task.Key = new GuidKey(reader.GetInt32(index++), reader.GetGuid(index++));
			task.Subject = reader.GetString(index++);
			if (ReadFullData)
				task.SentDate = reader.GetNullableDateTime(index++);
			task.BodyType = (MailBodyType)reader.GetInt32(index++);
			if (_settings.ReadBody)
				task.Body = reader.GetString(index++);
			if (ReadFullData)
			{
				task.AttachmentCount = reader.GetInt32(index++);
				task.VisibleAttachmentCount = reader.GetInt32(index++);
				task.ParentId = reader.GetInt32(index++);
				task.ThreadGuid = reader.GetGuid(index++);

				task.SenderId = reader.GetInt32(index++);
				task.OnBehalfId = reader.GetInt32(index++);
				task.ControllerId = reader.GetInt32(index++);
				task.StartDate = reader.GetNullableDateTime(index++);
				task.EndDate = reader.GetNullableDateTime(index++);
				task.CheckDate = reader.GetNullableDateTime(index++);

				task.PercentComplete = reader.GetInt32(index++);
				task.Priority = (TaskPriorityType)reader.GetInt32(index++);
				task.Status = (TaskStatus)reader.GetInt32(index++);
				task.ExtendedType = reader.GetString(index++);
				// ExtendedData is left empty here; ReadPage calls ReadExtendedData for the whole
				// page after all rows are read.
				task.ExtendedData = string.Empty;
				task.AddressesXml = reader.GetNullableStringAsNull(index++);

				if (!IgnoreUsers)
				{
					task.UserItemId = reader.GetInt32(index++);
					task.ReceivedDate = reader.GetNullableDateTime(index++);
					task.ReadDate = reader.GetNullableDateTime(index++);
					task.CategoriesXml = reader.GetNullableStringAsNull(index++);
				}

				var userType = (TaskUserType)reader.GetInt32(index++);

				var userStatus = (TaskStatus)reader.GetInt32(index++);

				// For a Common user row, the user's own status and percent replace the task's when
				// the current user is neither sender nor controller, or when the user status is
				// NotStarted, InProgress or Resumed. For example, if the sender reads a row whose
				// user status is Completed, the task keeps its own status and percent.
				if (userType.HasFlag(TaskUserType.Common))
				{
					if (task.SenderId != GetCurrentUserId() && task.ControllerId != GetCurrentUserId() ||
						userStatus == TaskStatus.NotStarted || userStatus == TaskStatus.InProgress || userStatus == TaskStatus.Resumed)
					{
						task.Status = userStatus;
						// The percent column is read only on this branch, which works because it
						// is the last column selected.
						task.PercentComplete = reader.GetInt32(index++);
					}
				}
			}

			objects.Add(task);

			return true;
		}

		/// <summary>
		/// Sets ReceivedDate to the local current time on each of the current user's task-user rows
		/// that still has no received date and belongs to a sent task. When Settings.ItemId is
		/// positive, only that one item is updated. Rows that already have a date are never
		/// touched. System sessions skip the update entirely.
		/// </summary>
		private void ReceiveTasks()
		{
			if (Session.IsSystem)
				return;

			var mailItemIdQuery = SelectQueryBuilder.Create(SystemTables.MailItems, Database)
				.AddField(MailItems.PK)
				.WithTerm(MailItems.Type, OperationType.Equal, (Int32)MailItemType.Task)
				.WhenIsNotNull(MailItems.SentDate)
				.WithTermIf(Settings.ItemId > 0, MailItems.PK, OperationType.Equal, Settings.ItemId);

			var updateQuery = UpdateQueryBuilder.Create(SystemTables.MailTaskUsers, Database);

			updateQuery
				.UpdateWithRowLock()
				.WhenIsNull(MailTaskUsers.ReceivedDate)
				.WithTerm(MailTaskUsers.UserID, OperationType.Equal, GetCurrentUserId())
				.WithOneOfTerm(MailTaskUsers.ItemID, mailItemIdQuery)

				.SetFieldValue(MailTaskUsers.ReceivedDate, updateQuery.Escape(DateTime.Now));

			// The update runs through ServerRequest with Database.Retry(4, 4000) as its retry
			// policy, under the row lock requested above.
			ServerRequest.Execute(() => updateQuery.ExecuteNonQuery(), Database.Retry(4, 4000));
		}
	}
}

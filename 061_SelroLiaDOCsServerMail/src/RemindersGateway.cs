/*
 * Saves, deletes and reads per-user reminders. Each reminder is a row in the Reminders table plus
 * a link row in either RemindersObjects or RemindersMailItems, chosen by its item type.
 * SaveReminder inserts or updates the main row inside a DatabaseSession, adds the link row only
 * for new reminders, then commits. SaveReminder and DeleteReminder both queue
 * MailServerService.QueueSendRemindersChanged with the user and reminder id. The three readers
 * select from Reminders joined to the link tables and read columns by position, so the reader
 * indexes must follow the order of the AddField calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.Server.Mail
{
	/// <summary>
	/// Gateway over the reminder tables; every update, delete and select here is filtered by the
	/// user id passed in.
	/// </summary>
	public class RemindersGateway : Gateway
	{
		public RemindersGateway(DatabaseGateway database, ClientSessionData session) :
			base(database, session)
		{
		}

		public RemindersGateway(Gateway gateway) :
			base(gateway)
		{
		}

		/// <summary>
		/// An Id of 0 means insert; any other Id updates the row matching both Id and userID, so an
		/// id owned by another user changes nothing. Link rows are written only on insert, so an
		/// update cannot change what the reminder points to. Returns the stored id, or the
		/// non-positive result of a failed insert.
		/// </summary>
		public int SaveReminder(int userID, ReminderData data)
		{
			int id = data.Id;
			bool isNew = (id == 0);

			// All writes share this session, and Commit is reached only when every step succeeds;
			// an early return or exception leaves the using block without Commit.
			using (DatabaseSession session = new DatabaseSession(this.Database))
			{
				FieldValuesQueryBuilder queryBuilder;
				if (isNew)
				{
					queryBuilder = InsertQueryBuilder.Create(SystemTables.Reminders, this.Database);
					((InsertQueryBuilder)queryBuilder).ReturnIdentity = true;
				}
				else
				{
					queryBuilder = UpdateQueryBuilder.Create(SystemTables.Reminders, this.Database);
					((UpdateQueryBuilder)queryBuilder).Where.AddTerm(Fields.Reminders.PK, "=", id);
					((UpdateQueryBuilder)queryBuilder).Where.AddTerm(Fields.Reminders.UserID, "=", userID);
				}

				// The same four values serve insert and update; on update UserID is rewritten to
				// the value already required by the where term.
				queryBuilder.SetFieldValue(Fields.Reminders.UserID, userID);
				// Date and Text pass through the builder's Escape, while the integer fields are
				// set directly.
				queryBuilder.SetFieldValue(Fields.Reminders.DateTime, queryBuilder.Escape(data.Date));
				queryBuilder.SetFieldValue(Fields.Reminders.Text, queryBuilder.Escape(data.Text));
				queryBuilder.SetFieldValue(Fields.Reminders.Type, (int)data.ItemType);

				if (isNew)
				{
					id = queryBuilder.ExecuteInt(false);
					// Leaves without Commit and without queueing the change notification.
					if (id <= 0)
						return id;
				}
				else
				{
					// The affected-row count is ignored, so updating a missing or foreign reminder
					// still commits and queues a notification.
					queryBuilder.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}

				if (isNew)
				{
					// An item type other than these two cases gets no link row.
					switch (data.ItemType)
					{
						case ReminderItemType.ReferenceObject:
							{
								// The runtime class must match ItemType; a mismatch throws after
								// the main insert has run but before Commit.
								ReferenceObjectReminderData reminderData = data as ReferenceObjectReminderData ??
									throw new ArgumentException(nameof(data));

								queryBuilder = InsertQueryBuilder.Create(SystemTables.RemindersObjects, this.Database);
								queryBuilder.SetFieldValue(Fields.RemindersObjects.ReminderID, id);
								queryBuilder.SetFieldValue(Fields.RemindersObjects.ReferenceID, reminderData.ReferenceId);
								queryBuilder.SetFieldValue(Fields.RemindersObjects.ReferenceObjectID, reminderData.ReferenceObjectId);

								queryBuilder.ExecuteNonQuery(false, IsolationLevel.Unspecified);
							}
							break;

						case ReminderItemType.MailItem:
							{
								MailItemReminderData reminderData = data as MailItemReminderData ??
									throw new ArgumentException(nameof(data));

								queryBuilder = InsertQueryBuilder.Create(SystemTables.RemindersMailItems, this.Database);
								queryBuilder.SetFieldValue(Fields.RemindersMailItems.ReminderID, id);
								queryBuilder.SetFieldValue(Fields.RemindersMailItems.MailItemID, reminderData.MailItemID);
								queryBuilder.SetFieldValue(Fields.RemindersMailItems.OwnerID, reminderData.OwnerId);

								queryBuilder.ExecuteNonQuery(false, IsolationLevel.Unspecified);
							}
							break;
					}
				}

				session.Commit();

				// Queued only after Commit, with the new id for inserts.
				MailServerService.QueueSendRemindersChanged(userID, id);
			}

			return id;
		}

		/// <summary>
		/// Deletes only the Reminders row matching both id and userID; the link tables are not
		/// touched here, and no Commit is called on this session.
		/// </summary>
		public bool DeleteReminder(int userID, int id)
		{
			DeleteQueryBuilder queryBuilder = DeleteQueryBuilder.Create(SystemTables.Reminders, this.Database);
			queryBuilder.Where.AddTerm(Fields.Reminders.PK, "=", id);
			queryBuilder.Where.AddTerm(Fields.Reminders.UserID, "=", userID);

			bool result;
			using (new DatabaseSession(this.Database))
			{
				// True when at least one row was deleted.
				result = (queryBuilder.ExecuteNonQuery(false, IsolationLevel.Unspecified) > 0);
			}

			// Queued whether or not a row was deleted.
			MailServerService.QueueSendRemindersChanged(userID, id);

			return result;
		}

		/// <summary>
		/// Left outer joins keep every reminder of the user, with NULLs in whichever link columns
		/// do not apply. The column order is 0–3 for the reminder, 4–5 for the object link and 6–7
		/// for the mail link.
		/// </summary>
		public List<ReminderData> GetRemindersForUser(int userID)
		{
			SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(SystemTables.Reminders, "reminders", this.Database);
			queryBuilder.AddField("reminders", Fields.Reminders.PK);
			queryBuilder.AddField("reminders", Fields.Reminders.Type);
			queryBuilder.AddField("reminders", Fields.Reminders.DateTime);
			queryBuilder.AddField("reminders", Fields.Reminders.Text);

			TermBlock joinTerm = queryBuilder.AddJoin(SystemTables.RemindersObjects, "objects",
				JoinType.LeftOuter).On;
			joinTerm.AddTerm("objects", Fields.RemindersObjects.ReminderID, "=", "reminders", Fields.Reminders.PK);
			queryBuilder.AddField("objects", Fields.RemindersObjects.ReferenceID);
			queryBuilder.AddField("objects", Fields.RemindersObjects.ReferenceObjectID);

			joinTerm = queryBuilder.AddJoin(SystemTables.RemindersMailItems, "mailItems",
				JoinType.LeftOuter).On;
			joinTerm.AddTerm("mailItems", Fields.RemindersMailItems.ReminderID, "=", "reminders", Fields.Reminders.PK);
			queryBuilder.AddField("mailItems", Fields.RemindersMailItems.MailItemID);
			queryBuilder.AddField("mailItems", Fields.RemindersMailItems.OwnerID);
			
			queryBuilder.Where.AddTerm("reminders", Fields.Reminders.UserID, "=", userID);

			List<ReminderData> result = new List<ReminderData>();

			using (new DatabaseSession(this.Database))
			using (DbDataReader reader = queryBuilder.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					ReminderItemType itemType = (ReminderItemType)reader.GetInt32(1);
					DateTime date = reader.GetDateTime(2);
					string text = reader.IsDBNull(3) ? null : reader.GetString(3);

					ReminderData data = null;
					// A row is dropped when its type is neither case or when its link columns are
					// NULL; for example, a MailItem reminder with no RemindersMailItems row has
					// column 6 NULL and is left out.
					switch (itemType)
					{
						case ReminderItemType.ReferenceObject:
							if (!reader.IsDBNull(4))
							{
								// Assigning inside Add lets the shared fields be filled in once
								// below, for either subtype.
								result.Add(data = new ReferenceObjectReminderData
								{
									ReferenceId = reader.GetInt32(4),
									ReferenceObjectId = reader.GetInt32(5),
								});
							}
							break;

						case ReminderItemType.MailItem:
							if (!reader.IsDBNull(6))
							{
								result.Add(data = new MailItemReminderData
								{
									MailItemID = reader.GetInt32(6),
									OwnerId = reader.GetInt32(7),
								});
							}
							break;
					}

					if (data != null)
					{
						data.Date = date;
						data.Text = text;
						data.Id = id;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Inner join with the reference and object filters, so only reminders linked to that
		/// object match; only the first row is read. Returns null when there is no match or the
		/// stored type is not ReferenceObject.
		/// </summary>
		public ReferenceObjectReminderData GetReminderForReferenceObject(int userID, int referenceId, int objectID)
		{
			SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(SystemTables.Reminders, "reminders", this.Database);
			queryBuilder.AddField("reminders", Fields.Reminders.PK);
			queryBuilder.AddField("reminders", Fields.Reminders.Type);
			queryBuilder.AddField("reminders", Fields.Reminders.DateTime);
			queryBuilder.AddField("reminders", Fields.Reminders.Text);

			TermBlock joinTerm = queryBuilder.AddJoin(SystemTables.RemindersObjects, "objects",
				JoinType.Inner).On;
			joinTerm.AddTerm("objects", Fields.RemindersObjects.ReminderID, "=", "reminders", Fields.Reminders.PK);
			queryBuilder.AddField("objects", Fields.RemindersObjects.ReferenceID);
			queryBuilder.AddField("objects", Fields.RemindersObjects.ReferenceObjectID);

			queryBuilder.Where.AddTerm("reminders", Fields.Reminders.UserID, "=", userID);
			queryBuilder.Where.AddTerm("objects", Fields.RemindersObjects.ReferenceID, "=", referenceId);
			queryBuilder.Where.AddTerm("objects", Fields.RemindersObjects.ReferenceObjectID, "=", objectID);

			ReferenceObjectReminderData result = null;

			using (new DatabaseSession(this.Database))
			using (DbDataReader reader = queryBuilder.ExecuteReader())
			{
				if (reader.Read())
				{
					int id = reader.GetInt32(0);
					switch ((ReminderItemType)reader.GetInt32(1))
					{
						case ReminderItemType.ReferenceObject:
							break;

						default:
							// Returning here still disposes the reader and the session through the
							// using blocks.
							return null;
					}
					DateTime date = reader.GetDateTime(2);
					string text = reader.IsDBNull(3) ? null : reader.GetString(3);

					// The inner join normally makes column 4 non-null, but the check leaves result
					// null if it is NULL.
					if (!reader.IsDBNull(4))
					{
						result = new ReferenceObjectReminderData
						{
							ReferenceId = reader.GetInt32(4),
							ReferenceObjectId = reader.GetInt32(5),
						};
					}

					if (result != null)
					{
						result.Date = date;
						result.Text = text;
						result.Id = id;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Same pattern as GetReminderForReferenceObject, but for a mail item. With only one join,
		/// columns 4 and 5 here are MailItemID and OwnerID, not the indexes 6 and 7 used in
		/// GetRemindersForUser.
		/// </summary>
		public MailItemReminderData GetReminderForMailItem(int userID, int mailID)
		{
			SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(SystemTables.Reminders, "reminders", this.Database);
			queryBuilder.AddField("reminders", Fields.Reminders.PK);
			queryBuilder.AddField("reminders", Fields.Reminders.Type);
			queryBuilder.AddField("reminders", Fields.Reminders.DateTime);
			queryBuilder.AddField("reminders", Fields.Reminders.Text);

			TermBlock joinTerm = queryBuilder.AddJoin(SystemTables.RemindersMailItems, "mailItems",
				JoinType.Inner).On;
			joinTerm.AddTerm("mailItems", Fields.RemindersMailItems.ReminderID, "=", "reminders", Fields.Reminders.PK);
			queryBuilder.AddField("mailItems", Fields.RemindersMailItems.MailItemID);
			queryBuilder.AddField("mailItems", Fields.RemindersMailItems.OwnerID);

			queryBuilder.Where.AddTerm("reminders", Fields.Reminders.UserID, "=", userID);
			queryBuilder.Where.AddTerm("mailItems", Fields.RemindersMailItems.MailItemID, "=", mailID);

			MailItemReminderData result = null;

			using (new DatabaseSession(this.Database))
			using (DbDataReader reader = queryBuilder.ExecuteReader())
			{
				// If several reminders of this user point at the same mail item, only the first
				// row returned is used.
				if (reader.Read())
				{
					int id = reader.GetInt32(0);
					switch ((ReminderItemType)reader.GetInt32(1))
					{
						case ReminderItemType.MailItem:
							break;

						default:
							return null;
					}
					DateTime date = reader.GetDateTime(2);
					string text = reader.IsDBNull(3) ? null : reader.GetString(3);

					if (!reader.IsDBNull(4))
					{
						result = new MailItemReminderData
						{
							MailItemID = reader.GetInt32(4),
							OwnerId = reader.GetInt32(5),
						};
					}

					if (result != null)
					{
						result.Date = date;
						result.Text = text;
						result.Id = id;
					}
				}
			}

			return result;
		}
	}
}

/*
 * Reads and writes the events, event handlers and per-class handler inheritance overrides of
 * parameter groups, all kept in database system tables. The Load methods fill the lists of many
 * groups in one query, and the Get methods return fresh lists for a single group. Every Save,
 * Delete and Set method first runs CheckAccess on the affected group. After a write it either
 * evicts the group from ParameterGroupCache or updates GroupClassesCache, and the handler methods
 * can also send a change notification. The optional Disabled and Data columns are probed through a
 * shared columns cache: LoadEventHandlers keeps the probe result in static flags, while
 * GetEventHandlers and SaveEventHandler probe again on each call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Builds its queries against the Database inherited from Gateway and opens a short
	/// DatabaseSession around each database step instead of holding one connection for the whole
	/// call.
	/// </summary>
	public class EventHandlersGateway : Gateway
	{
		#region Конструкторы

		public EventHandlersGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		/// <summary>
		/// CheckAccess uses this constructor to build a ParameterGroupsGateway on the same gateway.
		/// </summary>
		public EventHandlersGateway(Gateway gateway)
			: base(gateway)
		{
		}

		#endregion

		#region Методы

		public void LoadEvents(List<ParameterGroup> groups)
		{
			// Only groups whose UserEvents is still null take part, so groups that are already
			// loaded are never queried or overwritten. Two groups with the same Key.Id make
			// ToDictionary throw an ArgumentException.
			var parameterGroupsDictionary = groups
				.Where(group => group.UserEvents == null)
				.ToDictionary(key => key.Key.Id, value => value);
			// Every selected group starts with an empty list. A group with no event rows therefore
			// ends with an empty list rather than null, and a second call will skip it.
			parameterGroupsDictionary.ForEach(group => group.Value.UserEvents = new List<ParameterGroupEvent>());
			var parameterGroupIds = parameterGroupsDictionary.Keys;

			var query = SelectQueryBuilder.Create(SystemTables.Events, Database);

			// The reader below reads columns by position 0 to 4 as id, guid, group id, name and
			// button data, so the first five members of Fields.Events must stay in that order.
			for (int i = 0; i < 5; i++)
				query.AddField((Fields.Events)i);
			query.Where.AddOneOfTerm(Fields.Events.GroupID, parameterGroupIds);

			using (new DatabaseSession(Database))
			{
				using (DbDataReader dbDataReader = query.ExecuteReader())
				{
					while (dbDataReader.Read())
					{
						var groupEvent = new ParameterGroupEvent
						{
							Key = new GuidKey { Id = dbDataReader.GetInt32(0), Guid = dbDataReader.GetGuid(1) },
							GroupId = dbDataReader.GetInt32(2),
							Name = dbDataReader.GetString(3),
							ButtonData = dbDataReader.GetString(4)
						};

						// The IN filter on group id means each row belongs to a key in the
						// dictionary. A row for any other group would throw KeyNotFoundException
						// here.
						parameterGroupsDictionary[groupEvent.GroupId].UserEvents.Add(groupEvent);
					}
				}
			}
		}

		/// <summary>
		/// Mirrors LoadEvents for handlers: only groups with a null EventHandlers list are loaded,
		/// each gets an empty list first, and duplicate group ids make ToDictionary throw.
		/// </summary>
		public void LoadEventHandlers(List<ParameterGroup> groups)
		{
			var parameterGroupsDictionary = groups
				.Where(group => group.EventHandlers == null)
				.ToDictionary(key => key.Key.Id, value => value);
			parameterGroupsDictionary.ForEach(group => group.Value.EventHandlers = new List<ParameterGroupEventHandler>());
			var parameterGroupIds = parameterGroupsDictionary.Keys;

			using (new DatabaseSession(Database))
			{
				// The probe runs once per process. After the flag is cleared the stored result is
				// reused, so a column added later is not seen by this method until restart. Two
				// threads arriving together may both probe, which only repeats the same lookup.
				if (_checkExistsFieldDisabled)
				{
					_existsFieldDisabled = _columnsCache.CheckColumnExists(Database, SystemTables.EventHandlers, Fields.EventHandlers.Disabled, true);
					_checkExistsFieldDisabled = false;
				}

				if (_checkExistsFieldData)
				{
					_existsFieldData = _columnsCache.CheckColumnExists(Database, SystemTables.EventHandlers, Fields.EventHandlers.Data, true);
					_checkExistsFieldData = false;
				}

				var query = SelectQueryBuilder.Create(SystemTables.EventHandlers, Database);

				// Walks the first eleven members of Fields.Events' handler enum and leaves out
				// Disabled or Data when the table lacks them, so the query never names a missing
				// column.
				for (int i = 0; i < 11; i++)
				{
					var field = (Fields.EventHandlers)i;
					if (!_existsFieldDisabled && field == Fields.EventHandlers.Disabled)
						continue;
					if (!_existsFieldData && field == Fields.EventHandlers.Data)
						continue;
					query.AddField(field);
				}
				query.Where.AddOneOfTerm(Fields.EventHandlers.GroupID, parameterGroupIds);

				using (DbDataReader dbDataReader = query.ExecuteReader())
				{
					// Ordinals are looked up by field because a skipped optional column changes
					// the positions of the columns after it. The Disabled and Data ordinals are
					// only used when their column exists.
					int pkOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.PK);
					int groupIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.GroupID);
					int classIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.ClassID);
					int typeOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Type);
					int eventIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.EventID);
					int handlerIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.HandlerID);
					int entryPointOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.EntryPoint);
					int priorityOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Priority);
					int runOnlyOnClientOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.RunOnlyOnClient);
					int disabledOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Disabled);
					int dataOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Data);

					while (dbDataReader.Read())
					{
						var handler = new ParameterGroupEventHandler
						{
							Id = dbDataReader.GetInt32(pkOrdinal),
							GroupId = dbDataReader.GetInt32(groupIdOrdinal),
							ClassId = dbDataReader.GetInt32(classIdOrdinal),
							Type = (EventType)dbDataReader.GetInt32(typeOrdinal),
							EventId = dbDataReader.GetInt32(eventIdOrdinal),
							HandlerId = dbDataReader.GetGuid(handlerIdOrdinal),
							EntryPoint = dbDataReader.GetString(entryPointOrdinal),
							Priority = dbDataReader.GetInt32(priorityOrdinal),
							RunOnlyOnClient = dbDataReader.GetBoolean(runOnlyOnClientOrdinal),
						};
						// When Disabled is absent the handler keeps its default value for
						// Disabled.
						if (_existsFieldDisabled)
							handler.Disabled = dbDataReader.GetBoolean(disabledOrdinal);
						// GetValue followed by the as cast turns a DBNull or any non-binary value
						// into a null Data array instead of throwing.
						if (_existsFieldData)
							handler.Data = dbDataReader.GetValue(dataOrdinal) as byte[];

						parameterGroupsDictionary[handler.GroupId].EventHandlers.Add(handler);
					}
				}
			}
		}

		/// <summary>
		/// Reads the same five columns as LoadEvents, but for one group and into a new list that is
		/// not attached to any group. The list is empty when the group has no events.
		/// </summary>
		public List<ParameterGroupEvent> GetEvents(int groupId)
		{
			var query = SelectQueryBuilder.Create(SystemTables.Events, Database);

			for (int i = 0; i < 5; i++)
				query.AddField((Fields.Events)i);
			query.Where.AddTerm(Fields.Events.GroupID, "=", groupId);

			var userEvents = new List<ParameterGroupEvent>();
			using (new DatabaseSession(Database))
			{
				using (DbDataReader dbDataReader = query.ExecuteReader())
				{
					while (dbDataReader.Read())
					{
						var groupEvent = new ParameterGroupEvent();
						groupEvent.Key = new GuidKey();
						groupEvent.Key.Id = dbDataReader.GetInt32(0);
						groupEvent.Key.Guid = dbDataReader.GetGuid(1);
						groupEvent.GroupId = dbDataReader.GetInt32(2);
						groupEvent.Name = dbDataReader.GetString(3);
						groupEvent.ButtonData = dbDataReader.GetString(4);

						userEvents.Add(groupEvent);
					}
				}
			}

			return userEvents;
		}

		public List<ParameterGroupEventHandler> GetEventHandlers(int groupId)
		{
			var handlers = new List<ParameterGroupEventHandler>();

			using (new DatabaseSession(Database))
			{
				// Unlike LoadEventHandlers, both columns are probed on every call, so this method
				// does not depend on or change the static flags.
				bool existsFieldDisabled = _columnsCache.CheckColumnExists(Database, SystemTables.EventHandlers, Fields.EventHandlers.Disabled, true);
				bool existsFieldData = _columnsCache.CheckColumnExists(Database, SystemTables.EventHandlers, Fields.EventHandlers.Data, true);

				var query = SelectQueryBuilder.Create(SystemTables.EventHandlers, Database);

				for (int i = 0; i < 11; i++)
				{
					var field = (Fields.EventHandlers)i;
					if (!existsFieldDisabled && field == Fields.EventHandlers.Disabled)
						continue;
					if (!existsFieldData && field == Fields.EventHandlers.Data)
						continue;
					query.AddField(field);
				}
				// The query is the same as in LoadEventHandlers, but it is filtered by a single
				// group id, and the rows are collected into one returned list.
				query.Where.AddTerm(Fields.EventHandlers.GroupID, "=", groupId);

				using (DbDataReader dbDataReader = query.ExecuteReader())
				{
					int pkOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.PK);
					int groupIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.GroupID);
					int classIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.ClassID);
					int typeOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Type);
					int eventIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.EventID);
					int handlerIdOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.HandlerID);
					int entryPointOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.EntryPoint);
					int priorityOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Priority);
					int runOnlyOnClientOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.RunOnlyOnClient);
					int disabledOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Disabled);
					int dataOrdinal = dbDataReader.GetFieldIndex(Fields.EventHandlers.Data);

					while (dbDataReader.Read())
					{
						var handler = new ParameterGroupEventHandler
						{
							Id = dbDataReader.GetInt32(pkOrdinal),
							GroupId = dbDataReader.GetInt32(groupIdOrdinal),
							ClassId = dbDataReader.GetInt32(classIdOrdinal),
							Type = (EventType)dbDataReader.GetInt32(typeOrdinal),
							EventId = dbDataReader.GetInt32(eventIdOrdinal),
							HandlerId = dbDataReader.GetGuid(handlerIdOrdinal),
							EntryPoint = dbDataReader.GetString(entryPointOrdinal),
							Priority = dbDataReader.GetInt32(priorityOrdinal),
							RunOnlyOnClient = dbDataReader.GetBoolean(runOnlyOnClientOrdinal),
						};
						if (existsFieldDisabled)
							handler.Disabled = dbDataReader.GetBoolean(disabledOrdinal);
						if (existsFieldData)
							handler.Data = dbDataReader.GetValue(dataOrdinal) as byte[];

						handlers.Add(handler);
					}
				}
			}

			return handlers;
		}

		/// <summary>
		/// Looks up the event by guid and returns its integer id. Top 1 limits the lookup to the
		/// first matching row.
		/// </summary>
		public int GetEventId(Guid guid)
		{
			var query = SelectQueryBuilder.Create(SystemTables.Events, Database);

			query.Top = 1;
			query.AddField(Fields.Events.PK);
			query.Where.AddTerm(Fields.Events.Guid, "=", query.Escape(guid));

			using (new DatabaseSession(Database))
			{
				return query.ExecuteInt(false);
			}
		}

		public int SaveEvent(ParameterGroupEvent groupEvent, bool clearCache = true)
		{
			// An empty key always means insert. A non-empty key is resolved against the table by
			// id or guid, and if that yields an id of zero or less the event is inserted instead,
			// keeping its guid.
			bool isNew = groupEvent.Key.IsEmpty;

			if (!isNew)
			{
				var selectQuery = SelectQueryBuilder.Create(SystemTables.Events, Database);

				selectQuery.Top = 1;
				selectQuery.AddField(Fields.Events.PK);
				selectQuery.AddKeyTerm(groupEvent.Key, Fields.Events.PK, Fields.Events.Guid);

				using (new DatabaseSession(Database))
					groupEvent.Key.Id = selectQuery.ExecuteInt(false);

				// Example: a key whose guid has no row resolves to an id of 0, so isNew becomes
				// true and the insert branch below runs.
				isNew = groupEvent.Key.Id <= 0;
			}

			// Access is checked on the group named by the object before anything is written.
			CheckAccess(groupEvent.GroupId);

			if (!isNew)
			{
				var groupQuery = SelectQueryBuilder.Create(SystemTables.Events, Database);

				groupQuery.Top = 1;
				groupQuery.AddField(Fields.Events.GroupID);
				groupQuery.Where.AddTerm(Fields.Events.PK, "=", groupEvent.Key.Id);

				int storedGroupId;
				using (new DatabaseSession(Database))
					storedGroupId = groupQuery.ExecuteInt(false);

				// When the stored row belongs to a different group, edit access on that stored
				// group is required as well.
				if (storedGroupId > 0 && storedGroupId != groupEvent.GroupId)
					CheckAccess(storedGroupId);
			}

			FieldValuesQueryBuilder query = null;

			if (isNew)
			{
				query = InsertQueryBuilder.Create(SystemTables.Events, Database);

				(query as InsertQueryBuilder).ReturnIdentity = true;

				// A guid is generated only when none was supplied. It is written back to the key,
				// so the caller sees the guid that was stored.
				if (groupEvent.Key.Guid == Guid.Empty)
					groupEvent.Key.Guid = Guid.NewGuid();
				// GroupID is written only on insert. An update sets only Name and ButtonData and
				// leaves the stored group unchanged.
				query.SetFieldValue(Fields.Events.Guid, query.Escape(groupEvent.Key.Guid));
				query.SetFieldValue(Fields.Events.GroupID, groupEvent.GroupId);
			}
			else
			{
				query = UpdateQueryBuilder.Create(SystemTables.Events, Database);

				query.AddKeyTerm(groupEvent.Key, Fields.Events.PK, Fields.Events.Guid);
			}

			// A null name or button data is stored as an empty string. The name is escaped with a
			// length argument of 255.
			query.SetFieldValue(Fields.Events.Name, query.Escape(groupEvent.Name ?? String.Empty, 255));
			query.SetFieldValue(Fields.Events.ButtonData, query.Escape(groupEvent.ButtonData ?? String.Empty));

			using (new DatabaseSession(Database))
			{
				// Because ReturnIdentity is set on the insert, ExecuteInt yields the new row's id,
				// which becomes the key's id and the return value.
				if (isNew)
					groupEvent.Key.Id = query.ExecuteInt(false);
				else
					query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}

			// When clearCache is false, the group's entry in ParameterGroupCache is left in place.
			if (clearCache)
				UpdateCachedEvents(groupEvent.GroupId);

			return groupEvent.Key.Id;
		}

		public bool DeleteEvent(int id)
		{
			using (var dbSession = new DatabaseSession(Database))
			{
				var selectQuery = SelectQueryBuilder.Create(SystemTables.Events, Database);
				selectQuery.AddField(Fields.Events.GroupID);
				selectQuery.Where.AddTerm(Fields.Events.PK, "=", id);

				// The group id is read first so access can be checked. When it is zero or less the
				// method returns false without deleting anything.
				int groupId = selectQuery.ExecuteInt();
				if (groupId > 0)
					CheckAccess(groupId);
				else
					return false;

				// The batch removes the event row, every handler bound to it through EventID, and
				// its inheritance overrides. The cache is evicted only when Execute reports a
				// positive count.
				var batch = new Batch(Database);

				var query = DeleteQueryBuilder.Create(SystemTables.Events, Database);
				query.Where.AddTerm(Fields.Events.PK, "=", id);
				batch.AddQuery(query);

				query = DeleteQueryBuilder.Create(SystemTables.EventHandlers, Database);
				query.Where.AddTerm(Fields.EventHandlers.EventID, "=", id);
				batch.AddQuery(query);

				// The session is passed only so the helper can take its Database.
				query = BuildDeleteEventHandlerInheritanceQuery(dbSession, id);
				batch.AddQuery(query);

				if (batch.Execute("DeleteEvent", IsolationLevel.Unspecified) > 0)
				{
					UpdateCachedEvents(groupId);
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Сохраняет обработчик события параметрической группы
		/// </summary>
		/// <param name="eventHandler">Обработчик события</param>
		/// <returns>Идентификатор обработчика события</returns>
		public int SaveEventHandler(ParameterGroupEventHandler eventHandler, bool saveDisabledFlag = true, bool canNotify = true)
		{
			// Access is checked on the handler's group before the stored group is looked up or
			// anything is written.
			CheckAccess(eventHandler.GroupId);

			// A non-zero id means an existing row. If that row is stored under another group, edit
			// access on that group is required too.
			if (eventHandler.Id != 0)
			{
				var groupQuery = SelectQueryBuilder.Create(SystemTables.EventHandlers, Database);

				groupQuery.Top = 1;
				groupQuery.AddField(Fields.EventHandlers.GroupID);
				groupQuery.Where.AddTerm(Fields.EventHandlers.PK, "=", eventHandler.Id);

				int storedGroupId;
				using (new DatabaseSession(Database))
					storedGroupId = groupQuery.ExecuteInt(false);

				if (storedGroupId > 0 && storedGroupId != eventHandler.GroupId)
					CheckAccess(storedGroupId);
			}

			FieldValuesQueryBuilder query = null;

			// GroupID, ClassID, Type and EventID are set only on insert. An update leaves these
			// columns as stored and rewrites only the fields set below.
			if (eventHandler.Id == 0)
			{
				query = InsertQueryBuilder.Create(SystemTables.EventHandlers, Database);

				(query as InsertQueryBuilder).ReturnIdentity = true;

				query.SetFieldValue(Fields.EventHandlers.GroupID, eventHandler.GroupId);
				query.SetFieldValue(Fields.EventHandlers.ClassID, eventHandler.ClassId);
				query.SetFieldValue(Fields.EventHandlers.Type, (int)eventHandler.Type);
				query.SetFieldValue(Fields.EventHandlers.EventID, eventHandler.EventId);
			}
			else
			{
				query = UpdateQueryBuilder.Create(SystemTables.EventHandlers, Database);

				query.Where.AddTerm(Fields.EventHandlers.PK, "=", eventHandler.Id);
			}

			query.SetFieldValue(Fields.EventHandlers.HandlerID, query.Escape(eventHandler.HandlerId));
			query.SetFieldValue(Fields.EventHandlers.EntryPoint, query.Escape(eventHandler.EntryPoint ?? String.Empty, 255));
			query.SetFieldValue(Fields.EventHandlers.Priority, eventHandler.Priority);
			query.SetFieldValue(Fields.EventHandlers.RunOnlyOnClient, query.Escape(eventHandler.RunOnlyOnClient));
			// When saveDisabledFlag is false, an update keeps the stored Disabled value, and an
			// insert gets whatever default the table has.
			if (saveDisabledFlag)
				query.SetFieldValue(Fields.EventHandlers.Disabled, query.Escape(eventHandler.Disabled));
			bool existsFieldData;
			// The Data column is probed in its own short session before the write session, and
			// Data is written only when the column exists.
			using (new DatabaseSession(Database))
				existsFieldData = _columnsCache.CheckColumnExists(Database, SystemTables.EventHandlers, Fields.EventHandlers.Data, true);
			if (existsFieldData)
				query.SetFieldValue(Fields.EventHandlers.Data, query.Escape(eventHandler.Data));

			using (new DatabaseSession(Database))
			{
				// Id 0 inserts the handler and writes the returned identity back to
				// eventHandler.Id. Any other id runs an update filtered by primary key.
				if (eventHandler.Id == 0)
					eventHandler.Id = query.ExecuteInt(false);
				else
					query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}

			// The group is evicted from the cache on every save. A ReferenceCatalog change
			// notification for the group follows unless canNotify is false.
			UpdateCachedEvents(eventHandler.GroupId);

			if (canNotify)
			{
				NotificationManager.Notify(Data.NotificationType.ReferenceCatalog, eventHandler.GroupId, ChangeType.Changed, ClientViewId, true);
			}

			return eventHandler.Id;
		}


		/// <summary>
		/// Удаляет обработчик события с указанным идентификатором
		/// </summary>
		/// <param name="id">Идентификатор удаляемого обработчика события</param>
		/// <returns>Возвращает true, если указанный обработчик был удалён, false в противном случае</returns>
		public bool DeleteEventHandler(int id)
		{
			// Discards the group id that the overload reports.
			return DeleteEventHandler(id, out _);
		}

		/// <summary>
		/// groupId receives whatever the lookup returned, even when the method returns false, so
		/// callers should read it only after a true result.
		/// </summary>
		public bool DeleteEventHandler(int id, out int groupId)
		{
			using (new DatabaseSession(Database))
			{
				var query = SelectQueryBuilder.Create(SystemTables.EventHandlers, Database);
				query.AddField(Fields.EventHandlers.GroupID);
				query.Where.AddTerm(Fields.EventHandlers.PK, "=", id);

				groupId = query.ExecuteInt();
				if (groupId > 0)
					CheckAccess(groupId);
				else
					return false;

				var deleteQuery = DeleteQueryBuilder.Create(SystemTables.EventHandlers, Database);
				deleteQuery.Where.AddTerm(Fields.EventHandlers.PK, "=", id);

				// Cache eviction and the notification happen only when the delete reports affected
				// rows. A row removed concurrently after the lookup leads to false with no
				// notification.
				if (deleteQuery.ExecuteNonQuery(false, IsolationLevel.Unspecified) > 0)
				{
					UpdateCachedEvents(groupId);

					NotificationManager.Notify(Data.NotificationType.ReferenceCatalog, groupId, ChangeType.Changed, ClientViewId, true);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the override rows for one class as event id mapped to inherit flag. An event
		/// with no row has no entry, which the null case of SetEventHandlersInheritance produces.
		/// </summary>
		public IReadOnlyDictionary<int, bool> GetEventHandlersInheritance(int classObjectId)
		{
			using (var dbSession = new DatabaseSession(Database))
			{
				var query = SelectQueryBuilder.Create(SystemTables.EventHandlersInheritance, dbSession.Database);
				query.AddField(Fields.EventHandlersInheritance.EventId);
				query.AddField(Fields.EventHandlersInheritance.Inherit);
				query.Where.AddTerm(Fields.EventHandlersInheritance.ClassId, "=", classObjectId);
				return query.ExecuteDictionary<int, bool>(0, 1);
			}
		}

		/// <summary>
		/// The result maps class id to event id to inherit flag. A class with no rows is absent
		/// from the outer dictionary rather than mapped to an empty one.
		/// </summary>
		public Dictionary<int, Dictionary<int, bool>> GetEventHandlersInheritance(IEnumerable<int> classObjectIds)
		{
			using (var dbSession = new DatabaseSession(Database))
			{
				var query = SelectQueryBuilder.Create(SystemTables.EventHandlersInheritance, dbSession.Database);
				query.AddField(Fields.EventHandlersInheritance.ClassId);
				query.AddField(Fields.EventHandlersInheritance.EventId);
				query.AddField(Fields.EventHandlersInheritance.Inherit);
				query.Where.AddOneOfTerm(Fields.EventHandlersInheritance.ClassId, classObjectIds);
				query.AddOrder(Fields.EventHandlersInheritance.ClassId, null);

				var list = new List<(int classObjectId, int eventId, bool inherit)>();
				using (DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						// All rows are read into a list first, and the dictionaries are built only
						// after the reader is exhausted.
						list.Add((reader.GetInt32(0), reader.GetInt32(1), reader.GetBoolean(2)));
					}

					var dictionary = new Dictionary<int, Dictionary<int, bool>>();
					foreach (var grouping in list.GroupBy(x => x.classObjectId))
					{

						// Two rows with the same event id for one class make ToDictionary throw an
						// ArgumentException.
						var subDictionary = grouping.ToDictionary(x => x.eventId, x => x.inherit);
						dictionary.Add(grouping.Key, subDictionary);
					}
					return dictionary;
				}
			}
		}

		/// <summary>
		/// A null inherit removes the override row, and true or false inserts or updates it. Both
		/// paths run in one session that is committed before the cache is touched.
		/// </summary>
		public void SetEventHandlersInheritance(int groupId, int classObjectId, int eventId, bool? inherit)
		{
			CheckAccess(groupId);

			using (var dbSession = new DatabaseSession(Database, nameof(SetEventHandlersInheritance), true, IsolationLevel.Unspecified))
			{
				if (!inherit.HasValue)
				{
					DeleteQueryBuilder.Create(SystemTables.EventHandlersInheritance, dbSession.Database)
						.WithTerm(Fields.EventHandlersInheritance.ClassId, "=", classObjectId)
						.WithTerm(Fields.EventHandlersInheritance.EventId, "=", eventId)
						.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}
				else
				{
					var selectQuery = SelectQueryBuilder.Create(SystemTables.EventHandlersInheritance, dbSession.Database);
					selectQuery.AddField(Fields.EventHandlersInheritance.ClassId);
					selectQuery.Where.AddTerm(Fields.EventHandlersInheritance.ClassId, "=", classObjectId);
					selectQuery.Where.AddTerm(Fields.EventHandlersInheritance.EventId, "=", eventId);

					FieldValuesQueryBuilder query;
					// Existence is judged by the selected class id being positive. This relies on
					// class ids above zero, because a row with a class id of zero or less would
					// look missing and be inserted again.
					if (selectQuery.ExecuteInt(false) > 0)
					{
						query = UpdateQueryBuilder.Create(SystemTables.EventHandlersInheritance, dbSession.Database);
						query.Where.AddTerm(Fields.EventHandlersInheritance.ClassId, "=", classObjectId);
						query.Where.AddTerm(Fields.EventHandlersInheritance.EventId, "=", eventId);
					}
					else
					{
						query = InsertQueryBuilder.Create(SystemTables.EventHandlersInheritance, dbSession.Database);
						query.SetFieldValue(Fields.EventHandlersInheritance.ClassId, classObjectId);
						query.SetFieldValue(Fields.EventHandlersInheritance.EventId, eventId);
					}

					query.SetFieldValue(Fields.EventHandlersInheritance.Inherit, query.Escape(inherit.Value));
					query.ExecuteNonQuery(false, IsolationLevel.Unspecified);
				}

				// The commit comes before the cache update, so GroupClassesCache never reflects a
				// change that was not committed.
				dbSession.Commit();

				// The cache entry is updated in place with the same nullable value, null meaning
				// the override was removed, instead of being evicted.
				GroupClassesCache.UpdateEventHandlerInheritance(groupId, classObjectId, eventId, inherit);
			}
		}

		/// <summary>
		/// Builds, but does not run, a delete of every inheritance override for the event across
		/// all classes. DeleteEvent adds it to its batch.
		/// </summary>
		private static DeleteQueryBuilder BuildDeleteEventHandlerInheritanceQuery(DatabaseSession session, int eventId)
		{
			var query = DeleteQueryBuilder.Create(SystemTables.EventHandlersInheritance, session.Database);
			query.Where.AddTerm(Fields.EventHandlersInheritance.EventId, "=", eventId);
			return query;
		}


		void UpdateCachedEvents(int groupId)
		{
			// Eviction drops the whole group entry, so events, handlers and other group data are
			// reloaded on the next cache read.
			ParameterGroupCache.Remove(groupId);
		}

		/// <summary>
		/// Метод проверяет, имеет ли текущий сеанс связи стандартные права для сохранения параметрической группы.
		/// То есть, что данный пользователь входит в группы с правами на сохранение параметрической группы.
		/// </summary>
		void CheckAccess(int parameterGroupId)
		{
			// A group that GetParameterGroup cannot find returns without any check. Otherwise the
			// decision is left to CheckSaveParameterGroupAccess with the ObjectEdit command, and
			// this method itself returns nothing.
			var gateway = new ParameterGroupsGateway(this);
			ParameterGroup parameterGroup = gateway.GetParameterGroup(parameterGroupId, true);
			if (parameterGroup == null)
				return;
			gateway.CheckSaveParameterGroupAccess(parameterGroup, AccessCommandId.ObjectEdit);
		}

		/// <summary>
		/// These fields are static, so one columns cache and one set of probe flags are shared by
		/// every instance in the process.
		/// </summary>
		static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
		/// <summary>
		/// The check flags start true and are cleared by the first LoadEventHandlers call after it
		/// stores the matching exists flag.
		/// </summary>
		static volatile bool _checkExistsFieldDisabled = true;
		static volatile bool _checkExistsFieldData = true;
		/// <summary>
		/// The exists flags default to false and are trusted only after the check flags have been
		/// cleared.
		/// </summary>
		static volatile bool _existsFieldDisabled;
		static volatile bool _existsFieldData;


		#endregion
	}
}

/*
 * Stores and reads server tasks and server event handlers through query builders on Database,
 * using Session for the current user and access rights. Tasks are read, saved and deleted behind
 * an access check, and each run's outcome is recorded by Guid. Saving an event handler writes the
 * handler row and its conditions in one session. A new onset-date handler also seeds
 * RaisedServerEvents rows whose Date is DateTime.MaxValue; GetNewOnsetDateEvents finds those rows,
 * UpdateOnsetDateRaisedEvents fills in real dates, and GetRaisedEvents and DeleteProcessedEvents
 * read and remove due events. Export turns local integer ids into Guids, and import maps them back
 * before saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.ServerEvents;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Declares no fields of its own; every method builds queries against Database and reads the
    /// user and access rights from Session and UserId provided by the base Gateway.
    /// </summary>
    public class ServerTasksGateway : Gateway
    {
        public ServerTasksGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public ServerTasksGateway(Gateway gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Returns one task by key, or null for a null or empty key and when no visible row
        /// matches. The same user filter as the list query applies, so a task owned by someone else
        /// reads as missing for a restricted caller.
        /// </summary>
        public ServerTask GetTask(GuidKey key)
        {
            if (key is null || key.IsEmpty)
                return null;

            var query = BuildGetTaskQuery();
            query.AddKeyTerm<ServerTasks, ServerTasks>(key, ServerTasks.PK, ServerTasks.Guid);

            using (new DatabaseSession(Database))
            using (var reader = query.ExecuteReader())
                return reader.Read() ? ReadTaskFromDbDataReader(reader) : null;
        }

        /// <summary>
        /// Returns the builder without executing it, so the caller decides how to run it. Its
        /// columns follow the ordinal layout that ReadTaskFromDbDataReader expects.
        /// </summary>
        public SelectQueryBuilder GetTasksQuery(ServerTaskLoadSettings settings)
        {
            SelectQueryBuilder query = BuildGetTaskQuery();
            AddFilterTerms(query, settings);
            return query;
        }

        private SelectQueryBuilder BuildGetTaskQuery()
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create<SystemTables>(SystemTables.ServerTasks, Database);

            // Adds the first 14 ServerTasks members by enum value, so column ordinal i is member
            // i; ReadTaskFromDbDataReader depends on this order when it reads ordinals 0 through
            // 13.
            for (int i = 0; i < 14; i++)
                query.AddField((ServerTasks)i);

            // The EvreTroId user sees every task, and so does an administrator while
            // AccessRightsChecksAdmins is off. Everyone else gets a UserID filter; for example, a
            // non-administrator with UserId 7 only sees rows whose UserID is 7.
            if (UserId != UsersGateway.EvreTroId)
            {
                if (!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
                    query.Where.AddTerm(ServerTasks.UserID, "=", UserId);
            }

            return query;
        }

        /// <summary>
        /// Applies the optional process filter; a null settings object or an empty ProcessGuid
        /// leaves the query unfiltered.
        /// </summary>
        private static void AddFilterTerms(SelectQueryBuilder query, ServerTaskLoadSettings settings)
        {
            if (settings is null)
                return;

            if (settings.ProcessGuid != Guid.Empty)
            {
                string actionTypeName = string.IsNullOrEmpty(settings.ActionTypeName) ? null : settings.ActionTypeName;

                // Rows without action XML or action type are excluded before the XML comparison is
                // applied.
                query.Where.AddTerm(ServerTasks.ActionXml, "", "IS NOT NULL");
                query.Where.AddTerm(ServerTasks.ActionType, "", "IS NOT NULL");

                // With ActionTypeName "Foo" the XML path becomes "Foo/SerializableData"; a null or
                // empty name gives "/SerializableData".
                string xmlPath = actionTypeName + "/SerializableData";

                // The builder escapes the Guid text, which is then compared as nvarchar(36), the
                // length of a Guid's standard hyphenated form, against the ProcessGuid element
                // under that path.
                EscapedValue processGuid = query.Escape(settings.ProcessGuid.ToString());
                XMLTermFactory.AddXmlTermCompareValue(query.Where, "", "ActionXml", "nvarchar(36)", xmlPath, "ProcessGuid", "=", (string)processGuid);
            }
        }

        /// <summary>
        /// Maps one row by ordinal in the field order set by BuildGetTaskQuery: ordinal 2 is
        /// UserID, and 3 and 4 are Name and Comment. Null execution times become DateTime.MinValue;
        /// the other columns are read without null checks.
        /// </summary>
        private static ServerTask ReadTaskFromDbDataReader(DbDataReader reader)
        {
            return new ServerTask
            {
                Id = reader.GetInt32(0),
                Guid = reader.GetGuid(1),
                Name = reader.GetString(3),
                Comment = reader.GetString(4),
                Enabled = reader.GetBoolean(5),
                UserId = reader.GetInt32(2),
                TriggerType = reader.GetString(6),
                TriggerXml = reader.GetString(7),
                ActionType = reader.GetString(8),
                ActionXml = reader.GetString(9),
                LastSuccessExecuteTime = reader.IsDBNull(10) ? DateTime.MinValue : reader.GetDateTime(10),
                LastExecuteTime = reader.IsDBNull(11) ? DateTime.MinValue : reader.GetDateTime(11),
                LastExecuteResult = reader.GetString(12),
                ExecuteCount = reader.GetInt32(13)
            };
        }

        /// <summary>
        /// Inserts a new task or updates an existing one found by Guid, and returns its key. Null
        /// means nothing was written, either because the stored task equals the given one or
        /// because the update affected no row. The caller's task object gets its Guid (when new)
        /// and Id filled in.
        /// </summary>
        public GuidKey SaveTask(ServerTask task)
        {
            // Access is checked before any query, so a denied caller gets the exception even for
            // an unchanged task.
            ThrowIfAccessDenied();

            using (new DatabaseSession(Database))
            {
                FieldValuesQueryBuilder query;

                int id = 0;

                // An empty Guid marks a new task; a fresh Guid is assigned here and written on
                // insert.
                if (task.Guid == Guid.Empty)
                {
                    task.Guid = Guid.NewGuid();
                }
                else
                {
                    ServerTask oldTask = GetTask(new GuidKey(task.Guid));

                    // An unchanged task skips the write entirely. The comparison uses the caller's
                    // values before the stored execution statistics are copied over.
                    if (task.Equals(oldTask))
                        return null;

                    // With no stored row, id stays 0 and the task is inserted under the Guid it
                    // already carries.
                    id = oldTask?.Id ?? 0;

                    if (oldTask != null)
                    {
                        // Execution results are not among the columns written below; copying them
                        // keeps the caller's task object in step with what is stored.
                        task.LastExecuteResult = oldTask.LastExecuteResult;
                        task.LastExecuteTime = oldTask.LastExecuteTime;
                        task.LastSuccessExecuteTime = oldTask.LastSuccessExecuteTime;
                    }
                }

                // A positive id means an existing row, which is updated in place by primary key
                // under a row lock; otherwise a new row is inserted and its identity is read back.
                if (id > 0)
                {
                    query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.ServerTasks, Database)
                        .UpdateWithRowLock();
                    query.Where.AddTerm(ServerTasks.PK, "=", id);
                }
                else
                {
                    query = InsertQueryBuilder.Create<SystemTables>(SystemTables.ServerTasks, Database);
                    ((InsertQueryBuilder)query).ReturnIdentity = true;
                    query.SetFieldValue<ServerTasks>(ServerTasks.Guid, query.Escape(task.Guid));
                    // Guid and owner are written only on insert, so an update never changes a
                    // task's owner. An owner of 0 is replaced by UsersGateway.EvreTroId.
                    query.SetFieldValue<ServerTasks>(ServerTasks.UserID, query.Escape(task.UserId == 0 ? UsersGateway.EvreTroId : task.UserId));
                }

                // These editable columns are set for both insert and update.
                query.SetFieldValue<ServerTasks>(ServerTasks.Name, query.Escape(task.Name));
                query.SetFieldValue<ServerTasks>(ServerTasks.Comment, query.Escape(task.Comment));
                query.SetFieldValue<ServerTasks>(ServerTasks.Enabled, query.Escape(task.Enabled));
                query.SetFieldValue<ServerTasks>(ServerTasks.TriggerType, query.Escape(task.TriggerType));
                query.SetFieldValue<ServerTasks>(ServerTasks.TriggerXml, query.Escape(task.TriggerXml));
                query.SetFieldValue<ServerTasks>(ServerTasks.ActionType, query.Escape(task.ActionType));
                query.SetFieldValue<ServerTasks>(ServerTasks.ActionXml, query.Escape(task.ActionXml));

                if (id > 0)
                {
                    // When no row is affected, the save reports null.
                    if (query.ExecuteNonQuery() <= 0)
                        return null;
                }
                else
                {
                    // For inserts, ExecuteInt returns the identity value requested through
                    // ReturnIdentity.
                    id = query.ExecuteInt();
                }

                task.Id = id;

                // The key carries both the numeric id and the Guid; a non-positive identity yields
                // null.
                return id > 0 ? new GuidKey(id, task.Guid) : null;
            }
        }

        /// <summary>
        /// Deletes one task by primary key and reports whether a row was removed. Ids of 0 or below
        /// return false without a query, though the access check still runs first.
        /// </summary>
        public bool DeleteTask(int id)
        {
            ThrowIfAccessDenied();

            if (id <= 0)
                return false;

            var query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.ServerTasks, Database)
                .DeleteWithRowLock();
            query.Where.AddTerm(ServerTasks.PK, "=", id);

            using (new DatabaseSession(Database))
                return query.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Deletes every task whose primary key is in ids in a single statement, and returns true
        /// when at least one row was removed.
        /// </summary>
        public bool DeleteTasks(int[] ids)
        {
            ThrowIfAccessDenied();
            var query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.ServerTasks, Database)
                .DeleteWithRowLock();
            query.Where.AddOneOfTerm(ServerTasks.PK, ids);

            using (new DatabaseSession(Database))
                return query.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Records one run of the task found by Guid. The execution time and result are always
        /// written, the success time only when success is true. ExecuteCount is raised by a
        /// database expression, so the new value derives from the stored one rather than from a
        /// value read earlier.
        /// </summary>
        public bool OnExecuted(Guid taskGuid, bool success, DateTime executeTime, string executeResult)
        {
            var taskUpdate = UpdateQueryBuilder.Create<SystemTables>(SystemTables.ServerTasks, Database)
                .UpdateWithRowLock();
            
            if (success)
                taskUpdate.SetFieldValue(ServerTasks.LastSuccessExecuteTime, taskUpdate.Escape(executeTime));
            taskUpdate.SetFieldValue(ServerTasks.LastExecuteTime, taskUpdate.Escape(executeTime));
            taskUpdate.SetFieldValue(ServerTasks.LastExecuteResult, taskUpdate.Escape(executeResult));
            // The value is raw SQL text, not an escaped literal: a stored count of 5 becomes 5 + 1
            // = 6.
            taskUpdate.SetFieldValue(Field(ServerTasks.ExecuteCount), Field(ServerTasks.ExecuteCount) + " + 1");
            
            taskUpdate.Where.AddTerm(ServerTasks.Guid, "=", taskUpdate.Escape(taskGuid));

            using (new DatabaseSession(Database))
                return ServerRequest.Execute(() => taskUpdate.ExecuteNonQuery() > 0, RequestHandler.Retry(Database, 4, 4000));
        }

        /// <summary>
        /// Administrators get every handler; other users get common handlers plus their own,
        /// through the getAllPersonal flag.
        /// </summary>
        public List<ServerEventHandler> GetEventHandlers()
        {
            return GetEventHandlers(Database, userId: UserId, getAllPersonal: Session.Access.IsAdministrator);
        }

        /// <summary>
        /// Inserts or updates a handler found by Guid, then rewrites its conditions and, for new
        /// onset-date handlers, seeds RaisedServerEvents rows. Returns null if the main row write
        /// fails.
        /// </summary>
        public ServerEventHandlerSaveResult SaveEventHandler(ServerEventHandler eventHandler)
        {
            FieldValuesQueryBuilder query;
            bool insert = false;

            // A caller-supplied Guid is resolved to the stored Id. If the Id is not positive
            // afterwards, the save becomes an insert under that Guid.
            if (eventHandler.Guid == Guid.Empty)
                eventHandler.Guid = Guid.NewGuid();
            else
                eventHandler.Id = GetRecordId<SystemTables, ServerEventHandlers, ServerEventHandlers>(SystemTables.ServerEventHandlers, ServerEventHandlers.PK, ServerEventHandlers.Guid, eventHandler.Guid);

            if (eventHandler.Id > 0)
            {
                query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlers, Database)
                    .UpdateWithRowLock();
                query.Where.AddTerm(ServerEventHandlers.PK, "=", eventHandler.Id);
            }
            else
            {
                insert = true;
                query = InsertQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlers, Database);
                ((InsertQueryBuilder)query).ReturnIdentity = true;
                query.SetFieldValue(ServerEventHandlers.Guid, query.Escape(eventHandler.Guid));
            }

            query.SetFieldValue(ServerEventHandlers.Name, query.Escape(eventHandler.Name));
            query.SetFieldValue(ServerEventHandlers.Comment, query.Escape(eventHandler.Comment));
            query.SetFieldValue(ServerEventHandlers.EventType, query.Escape(eventHandler.EventType));
            query.SetFieldValue(ServerEventHandlers.EventSource, query.Escape(eventHandler.EventSource));
            query.SetFieldValue(ServerEventHandlers.Reference, query.Escape(eventHandler.Reference));
            query.SetFieldValue(ServerEventHandlers.Object, query.Escape(eventHandler.Object));
            query.SetFieldValue(ServerEventHandlers.ActionType, query.Escape(eventHandler.ActionType));
            query.SetFieldValue(ServerEventHandlers.ActionXml, query.Escape(eventHandler.ActionXml));
            query.SetFieldValue(ServerEventHandlers.Enabled, query.Escape(eventHandler.Enabled));
            query.SetFieldValue(ServerEventHandlers.UserId, query.Escape(eventHandler.UserId));
            query.SetFieldValue(ServerEventHandlers.Filter, query.Escape(eventHandler.Filter));
            query.SetFieldValue(ServerEventHandlers.IsCommon, query.Escape(eventHandler.IsCommon));

            // CreationDate is set only on insert; on update the column is left alone, and the
            // result reports whatever CreationDate the caller passed.
            if (insert)
            {
                DateTime creationDate = DateTime.Now;
                eventHandler.CreationDate = creationDate;
                query.SetFieldValue(ServerEventHandlers.CreationDate, query.Escape(creationDate));
            }

            // All writes below share one session, which is committed only after the handler row,
            // its conditions and any seeded events are written. The early null return leaves it
            // uncommitted.
            using (var session = new DatabaseSession(Database, "SaveServerEventHandler", true))
            {
                bool saved;
                // On insert, the new identity is stored in eventHandler.Id before the conditions
                // are written, because they reference it.
                if (insert)
                    saved = (eventHandler.Id = query.ExecuteInt()) > 0;
                else
                    saved = query.ExecuteNonQuery() > 0;

                if (!saved)
                    return null;

                UpdateEventHandlerConditions(eventHandler);

                // EventType is treated as flags. Seeding happens only for newly inserted handlers
                // with the OnsetDate bit, so updating a handler adds no rows.
                if (insert && ((ServerEventType)eventHandler.EventType).HasFlag(ServerEventType.OnsetDate))
                    PopulateDateRaisedServerEvents(eventHandler);

                session.Commit();
            }

            return new ServerEventHandlerSaveResult { Id = eventHandler.Id, Guid = eventHandler.Guid, CreationDate = eventHandler.CreationDate };
        }

        /// <summary>
        /// Seeds RaisedServerEvents rows with Date set to DateTime.MaxValue for the objects the
        /// handler watches. GetNewOnsetDateEvents later finds rows by that value, and
        /// UpdateOnsetDateRaisedEvents replaces it with a real date. Event sources outside the
        /// three cases insert nothing.
        /// </summary>
        private void PopulateDateRaisedServerEvents(ServerEventHandler handler)
        {
            var pgGateway = new ParameterGroupsGateway(this);
            ParameterGroup referenceGroup = pgGateway.GetParameterGroup(handler.Reference, true);
            switch ((ServerEventSource)handler.EventSource)
            {
                // The object source gets exactly one row, for handler.Object.
                case ServerEventSource.Object:
                    var query = InsertQueryBuilder.Create<SystemTables>(SystemTables.RaisedServerEvents, Database);
                    query.SetFieldValue(RaisedServerEvents.ObjectId, query.Escape(handler.Object));
                    // The handler id is an integer, so its text is written without escaping.
                    query.SetFieldValue(RaisedServerEvents.EventHandlerId, handler.Id.ToString());
                    query.SetFieldValue(RaisedServerEvents.Date, query.Escape(DateTime.MaxValue));
                    query.ExecuteNonQuery();
                    break;
                case ServerEventSource.Reference:
                    // The reference source uses an insert from a select, producing one row per
                    // FileObject in the reference group's table, each carrying that row's Id.
                    var referenceQuery = InsertSelectQueryBuilder.Create(Table<SystemTables>(SystemTables.RaisedServerEvents), Table(referenceGroup, Alias(referenceGroup)), Database);
                    referenceQuery.SetFieldValue(RaisedServerEvents.ObjectId, Field(Alias(referenceGroup), SystemFields.Id));
                    referenceQuery.Where.AddTerm(Alias(referenceGroup), SystemFields.ObjectType, "=", ObjectTypes.FileObject);
                    referenceQuery.SetFieldValue(RaisedServerEvents.EventHandlerId, handler.Id.ToString());
                    referenceQuery.SetFieldValue(RaisedServerEvents.Date, referenceQuery.Escape(DateTime.MaxValue));
                    referenceQuery.ExecuteNonQuery();
                    break;
                // The folder source inserts handler.Object and its FileObject descendants, taken
                // from the recursive query built by BuildHierarchyQuery.
                case ServerEventSource.Folder:
                    // если это пользовательская группа, то значит это накладка на иерархию, и ID необходимо вытащить из рекурсивного запроса 
                    var hierarchyQuery = InsertSelectQueryBuilder.Create<SystemTables>(SystemTables.RaisedServerEvents, Database);
                    string field = BuildHierarchyQuery(hierarchyQuery.Select, referenceGroup, pgGateway, handler.Object);
                    hierarchyQuery.SetFieldValue(RaisedServerEvents.ObjectId, field);
                    hierarchyQuery.SetFieldValue(RaisedServerEvents.EventHandlerId, handler.Id.ToString());
                    hierarchyQuery.SetFieldValue(RaisedServerEvents.Date, hierarchyQuery.Escape(DateTime.MaxValue));
                    hierarchyQuery.ExecuteNonQuery();
                    break;
            }
        }

        /// <summary>
        /// Turns selectQuery into a distinct select over a recursive CTE and returns the qualified
        /// CTE Id field for the caller to insert. The anchor part picks objectId itself, and the
        /// recursive part adds every row whose ParentId is already in the CTE, both limited to
        /// FileObject rows. For example, object 10 with children 11 and 12, and 13 under 11, yields
        /// 10, 11, 12 and 13.
        /// </summary>
        private string BuildHierarchyQuery(SelectQueryBuilder selectQuery, ParameterGroup referenceGroup, ParameterGroupsGateway pgGateway, int objectId)
        {
            // A Complex hierarchy group is replaced by its hierarchy group, found by the reference
            // group's primary key id; other groups are walked directly.
            ParameterGroup hierarchyGroup = referenceGroup.HierarchyType == ParameterGroupHierarchyType.Complex
                ? pgGateway.GetHierarchyGroup((referenceGroup.Key as PrimaryKey).Id, false)
                : referenceGroup;

            string cteName = Database.Naming.GetTableName("hierarchy", true);
            string idFieldName = Database.Naming.GetFieldName(SystemFields.Id.ToString());

            // The outer select reads from the CTE by name, so the CTE is attached to the same
            // builder that the caller executes.
            selectQuery.TableName = cteName;
            selectQuery.Distinct = true;
            selectQuery.RecursiveQuery = new CTEQueryBuilder(cteName, selectQuery);
            selectQuery.RecursiveQuery.AddField(idFieldName);

            string hierarchyAlias = selectQuery.Alias(hierarchyGroup);

            // Нам нужен и документ, и иерархия.
            SelectQueryBuilder documentSelect = selectQuery.RecursiveQuery.RecursiveUnion.AddSelect(hierarchyGroup, hierarchyAlias);
            documentSelect.AddField(hierarchyAlias, SystemFields.Id);
            // The anchor is the starting object, which must itself be a FileObject.
            documentSelect.Where.AddTerm(SystemFields.Id, "=", documentSelect.Escape(objectId));
            documentSelect.Where.AddTerm(SystemFields.ObjectType, "=", ObjectTypes.FileObject);

            SelectQueryBuilder hierarchySelect = selectQuery.RecursiveQuery.RecursiveUnion.AddSelect(hierarchyGroup, hierarchyAlias);
            hierarchySelect.AddField(hierarchyAlias, SystemFields.Id);
            // The recursive step joins back to the CTE on ParentId = Id, so each pass adds the
            // next level of children.
            hierarchySelect.AddJoin(cteName)
                .On.AddTerm(hierarchyAlias, SystemFields.ParentId, "=", cteName, idFieldName);
            hierarchySelect.Where.AddTerm(SystemFields.ObjectType, "=", ObjectTypes.FileObject);

            return Field(cteName, idFieldName);
        }

        /// <summary>
        /// Replaces the handler's conditions wholesale: all rows for handler.Id are deleted, then
        /// each current condition is inserted. A null or empty list leaves the handler with none.
        /// It runs inside the caller's session.
        /// </summary>
        private void UpdateEventHandlerConditions(ServerEventHandler handler)
        {
            // delete old
            var delete = DeleteQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlerConditions, Database)
                .DeleteWithRowLock();
            delete.Where.AddTerm(ServerEventHandlerConditions.EventHandlerID, "=", handler.Id);
            delete.ExecuteNonQuery();

            if (handler.Conditions.IsNullOrEmpty())
                return;

            // insert new conditions
            foreach (var condition in handler.Conditions)
            {
                var query = InsertQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlerConditions, Database);
                query.SetFieldValue(ServerEventHandlerConditions.EventHandlerID, query.Escape(handler.Id));
                query.SetFieldValue(ServerEventHandlerConditions.ParameterID, query.Escape(condition.ParameterId));
                query.SetFieldValue(ServerEventHandlerConditions.LinkGroupID, query.Escape(condition.LinkGroupId));
                query.SetFieldValue(ServerEventHandlerConditions.Condition, query.Escape(condition.Condition));
                query.SetFieldValue(ServerEventHandlerConditions.Value, query.Escape(condition.Value));

                query.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the handler row by Guid and reports whether one was removed.
        /// </summary>
        public bool DeleteEventHandler(Guid eventHandler)
        {
            var query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlers, Database)
                .DeleteWithRowLock();
            query.Where.AddTerm(ServerEventHandlers.Guid, "=", query.Escape(eventHandler));

            using (var session = new DatabaseSession(Database))
                return query.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Returns raised events dated at or before dateTime, plus those with a null Date, each
        /// joined to its handler's Guid. The where terms are OR-ed, so a row qualifies by either
        /// test. The DateTime.MaxValue placeholders from onset-date seeding are excluded for any
        /// dateTime earlier than MaxValue.
        /// </summary>
        public List<RaisedServerEvent> GetRaisedEvents(DateTime dateTime)
        {
            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.RaisedServerEvents, "re", Database);
            query.AddField("re", RaisedServerEvents.PK);
            query.AddField("re", RaisedServerEvents.ObjectId);
            query.AddField("re", RaisedServerEvents.Date);
            query.AddField("re", RaisedServerEvents.EventArgs);
            query.AddField("seh", ServerEventHandlers.Guid);
            query.AddJoin(SystemTables.ServerEventHandlers, "seh")
                .On.AddTerm("re", RaisedServerEvents.EventHandlerId, "=", "seh", ServerEventHandlers.PK);
            query.Where.LogicalOperator = LogicalOperatorType.Or;
            query.Where.AddTerm(RaisedServerEvents.Date, "<=", query.Escape(dateTime));
            query.Where.AddTerm(RaisedServerEvents.Date, "is", "NULL");

            using (DatabaseSession session = new DatabaseSession(this.Database))
            using (DbDataReader reader = query.ExecuteReader())
            {
                List<RaisedServerEvent> events = new List<RaisedServerEvent>();
                while (reader.Read())
                {
                    // Ordinals follow the AddField order above; ordinal 4 is the handler Guid from
                    // the join.
                    RaisedServerEvent e = new RaisedServerEvent
                    {
                        Id = reader.GetInt32(0),
                        Object = reader.GetInt32(1),
                        Date = reader.IsDBNull(2) ? (DateTime?)null : reader.GetDateTime(2),
                        EventArgs = reader.IsDBNull(3) ? null : reader.GetString(3),
                        Handler = reader.GetGuid(4),
                    };
                    events.Add(e);
                }

                return events;
            }
        }

        /// <summary>
        /// Returns only rows whose Date equals DateTime.MaxValue, that is, seeded onset-date events
        /// whose real date has not been filled in yet. EventArgs is not selected here, so ordinal 3
        /// is the handler Guid.
        /// </summary>
        public List<RaisedServerEvent> GetNewOnsetDateEvents()
        {
            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.RaisedServerEvents, "re", Database);
            query.AddField("re", RaisedServerEvents.PK);
            query.AddField("re", RaisedServerEvents.ObjectId);
            query.AddField("re", RaisedServerEvents.Date);
            query.AddField("seh", ServerEventHandlers.Guid);
            query.AddJoin(SystemTables.ServerEventHandlers, "seh")
                .On.AddTerm("re", RaisedServerEvents.EventHandlerId, "=", "seh", ServerEventHandlers.PK);
            query.Where.LogicalOperator = LogicalOperatorType.Or;
            query.Where.AddTerm(RaisedServerEvents.Date, "=", query.Escape(DateTime.MaxValue));

            using (DatabaseSession session = new DatabaseSession(this.Database))
            using (DbDataReader reader = query.ExecuteReader())
            {
                List<RaisedServerEvent> events = new List<RaisedServerEvent>();
                while (reader.Read())
                {
                    RaisedServerEvent e = new RaisedServerEvent
                    {
                        Id = reader.GetInt32(0),
                        Object = reader.GetInt32(1),
                        Date = reader.IsDBNull(2) ? (DateTime?)null : reader.GetDateTime(2),
                        Handler = reader.GetGuid(3),
                    };
                    events.Add(e);
                }

                return events;
            }
        }

        /// <summary>
        /// Writes each event's Date back by primary key in one batch, skipping events with no Date
        /// or a non-positive Id. For example, Ids 5 (date set), 0 and 7 (no date) produce a single
        /// update, for Id 5.
        /// </summary>
        public void UpdateOnsetDateRaisedEvents(List<RaisedServerEvent> events)
        {
            var batch = new Batch(Database);
            foreach (RaisedServerEvent e in events.Where(e => e.Date.HasValue && e.Id > 0))
            {
                var query = UpdateQueryBuilder.Create<SystemTables>(SystemTables.RaisedServerEvents, Database)
                    .UpdateWithRowLock();
                query.SetFieldValue(RaisedServerEvents.Date, query.Escape(e.Date.Value));
                query.Where.AddTerm(RaisedServerEvents.PK, "=", e.Id);
                batch.AddQuery(query);
            }
            batch.Execute("UpdateOnsetDateRaisedEvents");
        }

        /// <summary>
        /// Deletes raised events in the segments returned by SplitBySegments for
        /// Database.Features.MaxRowsPerDelete. Each segment runs as its own statement in its own
        /// session, so segments deleted before a failure stay deleted.
        /// </summary>
        public void DeleteProcessedEvents(List<int> ids)
        {
            foreach (IReadOnlyList<int> idsSegment in ids.SplitBySegments(Database.Features.MaxRowsPerDelete))
            {
                var query = DeleteQueryBuilder.Create<SystemTables>(SystemTables.RaisedServerEvents, Database)
                    .DeleteWithRowLock();
                query.Where.AddOneOfTerm(RaisedServerEvents.PK, idsSegment);
                using (DatabaseSession session = new DatabaseSession(this.Database))
                    query.ExecuteNonQuery();    
            }
        }

        /// <summary>
        /// Loads handlers in two passes within one session: first the handler rows keyed by Id,
        /// then their conditions through an inner join. The ids list limits both passes by Guid.
        /// When getAllPersonal is false, the first pass keeps only common handlers or handlers
        /// owned by userId.
        /// </summary>
        internal static List<ServerEventHandler> GetEventHandlers(DatabaseGateway database, List<Guid> ids = null, int userId = 0, bool getAllPersonal = true)
        {
            var handlers = new Dictionary<int, ServerEventHandler>();
            var query = SelectQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlers, database);
            // Adds the first 15 ServerEventHandlers members by enum value; ReadServerEventHandler
            // reads them at ordinals 0 through 14 in that order.
            for (int i = 0; i < 15; i++)
                query.AddField((ServerEventHandlers)i);
            if (!ids.IsNullOrEmpty())
                query.Where.AddOneOfTerm(ServerEventHandlers.Guid, ids);
            if (!getAllPersonal)
            {
                // The OR block makes the visibility test IsCommon = true or UserId = userId,
                // combined with the other where terms.
                var block = query.Where.AddBlock(LogicalOperatorType.Or);
                block.AddTerm(ServerEventHandlers.IsCommon, "=", query.Escape(true));
                block.AddTerm(ServerEventHandlers.UserId, "=", userId);
            }
            using (new DatabaseSession(database))
            {
                using (var reader = query.ExecuteReader())
                    while (reader.Read())
                    {
                        var handler = ReadServerEventHandler(reader);
                        handlers[handler.Id] = handler;
                    }

                // The condition pass does not repeat the user filter, so it can return conditions
                // of handlers excluded above; the TryGetValue check below drops those. Handlers
                // with no conditions produce no joined rows and keep an empty list.
                query = SelectQueryBuilder.Create<SystemTables>(SystemTables.ServerEventHandlers, "handlers", database);
                if (!ids.IsNullOrEmpty())
                    query.Where.AddOneOfTerm(ServerEventHandlers.Guid, ids);
                query.AddField("handlers", ServerEventHandlers.PK);
                query.AddJoin(SystemTables.ServerEventHandlerConditions, "cond")
                    .On.AddTerm("handlers", ServerEventHandlers.PK, "=", "cond", ServerEventHandlerConditions.EventHandlerID);
                query.AddField("cond", ServerEventHandlerConditions.ParameterID);
                query.AddField("cond", ServerEventHandlerConditions.LinkGroupID);
                query.AddField("cond", ServerEventHandlerConditions.Condition);
                query.AddField("cond", ServerEventHandlerConditions.Value);

                using (var reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var eventHandlerId = reader.GetInt32(0);
                        ServerEventHandler currentEventHandler;
                        if (handlers.TryGetValue(eventHandlerId, out currentEventHandler))
                        {
                            var condition = new ServerEventHandlerCondition
                            {
                                ParameterId = reader.GetInt32(1),
                                LinkGroupId = reader.GetInt32(2),
                                Condition = reader.GetInt32(3),
                                Value = reader.GetString(4)
                            };
                            currentEventHandler.Conditions.Add(condition);
                        }
                    }
                } 
            }

            return new List<ServerEventHandler>(handlers.Values);
        }

        /// <summary>
        /// Maps the 15 handler columns starting at offset; with offset 3, Id is read from ordinal 3
        /// and Guid from 4. A null Filter becomes an empty string, and Conditions starts as an
        /// empty list for the condition pass to fill.
        /// </summary>
        private static ServerEventHandler ReadServerEventHandler(DbDataReader reader, int offset = 0)
        {
            return new ServerEventHandler
            {
                Id = reader.GetInt32(offset),
                Guid = reader.GetGuid(1 + offset),
                Name = reader.GetString(2 + offset),
                Comment = reader.GetString(3 + offset),
                EventType = reader.GetInt32(4 + offset),
                EventSource = reader.GetInt32(5 + offset),
                Reference = reader.GetInt32(6 + offset),
                Object = reader.GetInt32(7 + offset),
                ActionType = reader.GetString(8 + offset),
                ActionXml = reader.GetString(9 + offset),
                Enabled = reader.GetBoolean(10 + offset),
                UserId = reader.GetInt32(11 + offset),
                CreationDate = reader.GetDateTime(12 + offset),
                Filter = reader.IsDBNull(13 + offset) ? string.Empty: reader.GetString(13 + offset),
                IsCommon = reader.GetBoolean(14 + offset),
                Conditions = new List<ServerEventHandlerCondition>()
            };
        }

        /// <summary>
        /// Returns an indented UTF-8 XML stream with a ServerEventHandlers root holding one
        /// serialized handler per Guid found, or null when none are found. PrepareForExport first
        /// turns local ids into Guids so that ImportEventHandlers can map them back.
        /// </summary>
        public Stream ExportEventHandlers(List<Guid> eventHandlers)
        {
            var handlers = GetEventHandlers(Database, eventHandlers);
            if (handlers.Count == 0)
                return null;

            PrepareForExport(handlers);

            var ns = new XmlSerializerNamespaces();
            // The empty prefix and namespace stop the serializer from writing its default xmlns
            // declarations on each element.
            ns.Add(string.Empty, string.Empty);
            var stream = new MemoryStream();
            var settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
            // Disposing the writer flushes it; with default settings it does not close the
            // MemoryStream, which stays usable.
            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("ServerEventHandlers");
                foreach (var eventHandler in handlers)
                    Export.Serialization.Serializers[16].Serialize(writer, eventHandler, ns);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            // Rewinds the stream so the caller reads from the start.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Reads handlers from XML in the form ExportEventHandlers writes, maps their Guids to
        /// local ids, saves each one and returns the saved list. Handlers that PrepareForImport
        /// cannot map are neither saved nor returned.
        /// </summary>
        public List<ServerEventHandler> ImportEventHandlers(Stream stream)
        {
            var settings = new XmlReaderSettings
            {
                IgnoreWhitespace = true,
                IgnoreProcessingInstructions = true,
                IgnoreComments = true
            };
            using (var reader = XmlReader.Create(stream, settings))
            {
                var handlers = new List<ServerEventHandler>();
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.XmlDeclaration)
                    reader.Read();
                // IsEmptyElement must be read before ReadStartElement moves past the root, because
                // an empty root such as <ServerEventHandlers/> has no end tag to read.
                var isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement("ServerEventHandlers");
                if (!isEmpty)
                {
                    // Each Deserialize call consumes one child element, so the loop stops at the
                    // root's end tag.
                    while (reader.NodeType == XmlNodeType.Element)
                    {
                        var o = (ServerEventHandler)Export.Serialization.Serializers[16].Deserialize(reader);
                        handlers.Add(o);
                    }
                    reader.ReadEndElement();
                }
                var importedHandlers = PrepareForImport(handlers);
                
                // Handlers keep their exported Guid, so SaveEventHandler updates a stored handler
                // with the same Guid instead of adding a copy. Its return value is not checked
                // here.
                foreach (var handler in importedHandlers)
                    SaveEventHandler(handler);
                return importedHandlers;
            }
        }

        /// <summary>
        /// Fills ReferenceGuid, ObjectGuid and condition Guids from local ids, reading each
        /// reference group's objects with a single query.
        /// </summary>
        private void PrepareForExport(List<ServerEventHandler> handlers)
        {
            var pgGateway = new ParameterGroupsGateway(this);
            var pGateway = new ParametersGateway(this);
            // Groups are indexed by their primary key id, which is what handler.Reference holds.
            var groups = pgGateway.GetParameterGroups(handlers.Select(o => o.Reference).Distinct().ToArray(), false)
                .ToDictionary(pg => (pg.Key as PrimaryKey).Id);

            using (new DatabaseSession(Database))
                foreach (var group in handlers.GroupBy(h => h.Reference))
                {
                    ParameterGroup gr = groups[group.Key];
                    Dictionary<int, Guid> guids = new Dictionary<int, Guid>();
                    // Object ids are looked up only in the reference group's own table and only
                    // among FileObject rows; an object that is not found leaves ObjectGuid unset.
                    if (group.Any(h => h.Object > 0))
                    {
                        var select = SelectQueryBuilder.Create(gr, Database);
                        select.AddField(SystemFields.Id);
                        select.AddField(SystemFields.Guid);
                        select.Where.AddOneOfTerm(SystemFields.Id, group.Where(o => o.Object > 0).Select(o => o.Object).ToArray());
                        select.Where.AddTerm(SystemFields.ObjectType, "=", ObjectTypes.FileObject);

                        using (var reader = select.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                guids[reader.GetInt32(0)] = reader.GetGuid(1);
                            }
                        }
                    }

                    foreach (var eventHandler in group)
                    {
                        eventHandler.ReferenceGuid = groups[group.Key].Key.Guid;
                        Guid guid;
                        if (guids.TryGetValue(eventHandler.Object, out guid))
                            eventHandler.ObjectGuid = guid;

                        if (eventHandler.Conditions != null)
                        {
                            foreach (var condition in eventHandler.Conditions)
                            {
                                // A positive ParameterId takes precedence; LinkGroupId is
                                // translated only when no parameter is set.
                                if (condition.ParameterId > 0)
                                {
                                    ParameterInfo parameter = pGateway.GetParameter(condition.ParameterId);
                                    if (parameter != null)
                                        condition.ParameterGuid = parameter.Key.Guid;
                                }
                                else if (condition.LinkGroupId > 0)
                                {
                                    ParameterGroup group1 = pgGateway.GetParameterGroup(condition.LinkGroupId, true);
                                    if (group1 != null)
                                        condition.LinkGroupGuid = group1.Key.Guid;
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Reverses PrepareForExport by resolving ReferenceGuid to a local group, ObjectGuid to a
        /// local object id, and condition Guids to parameter or group ids. A whole group is skipped
        /// when its Guid is unknown locally, and a handler is dropped when its ObjectGuid has no
        /// matching FileObject. Handlers without an ObjectGuid are kept.
        /// </summary>
        private List<ServerEventHandler> PrepareForImport(List<ServerEventHandler> handlers)
        {
            var importedHandlers = new List<ServerEventHandler>();
            var pgGateway = new ParameterGroupsGateway(this);
            var pGateway = new ParametersGateway(this);
            var groups = pgGateway.GetParameterGroups(handlers.Select(h => h.ReferenceGuid).Distinct().ToArray(), false)
                .ToDictionary(pg => pg.Key.Guid);

            using (new DatabaseSession(Database))
            {
                foreach (var group in handlers.GroupBy(h => h.ReferenceGuid))
                {
                    ParameterGroup parameterGroup;
                    if (!groups.TryGetValue(group.Key, out parameterGroup))
                        continue;

                    Dictionary<Guid, int> ids = new Dictionary<Guid, int>();
                    if (group.Any(h => h.ObjectGuid != Guid.Empty))
                    {
                        Guid[] guids = group.Where(h => h.ObjectGuid != Guid.Empty).Select(h => h.ObjectGuid).ToArray();
                        var select = SelectQueryBuilder.Create(parameterGroup, Database);
                        select.AddField(SystemFields.Id);
                        select.AddField(SystemFields.Guid);
                        select.Where.AddOneOfTerm(SystemFields.Guid, guids);
                        select.Where.AddTerm(SystemFields.ObjectType, "=", ObjectTypes.FileObject);

                        using (var reader = select.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                ids[reader.GetGuid(1)] = reader.GetInt32(0);
                            }
                        }
                    }
                    foreach (var h in group)
                    {
                        // Every imported handler is re-owned by the importing user, disabled and
                        // stamped with the current time, whatever the file said.
                        h.Reference = (parameterGroup.Key as PrimaryKey).Id;
                        h.Enabled = false;
                        h.UserId = Session.UserId;
                        h.CreationDate = DateTime.Now;
                        if (h.ObjectGuid != Guid.Empty)
                        {
                            int id;
                            // Skipping here also skips the condition mapping, since this handler
                            // is not imported.
                            if (!ids.TryGetValue(h.ObjectGuid, out id))
                                continue;

                            h.Object = id;
                            importedHandlers.Add(h);
                        }
                        else
                            importedHandlers.Add(h);

                        if (h.Conditions != null)
                        {
                            foreach (var condition in h.Conditions)
                            {
                                if (condition.ParameterGuid != Guid.Empty)
                                {
                                    int id = pGateway.GetRecordId<SystemTables, Fields.Parameters, Fields.Parameters>(SystemTables.Parameters, Fields.Parameters.PK, Fields.Parameters.Guid, condition.ParameterGuid);
                                    if (id > 0)
                                        condition.ParameterId = id;
                                }
                                else if (condition.LinkGroupGuid != Guid.Empty)
                                {
                                    int id = pgGateway.GetRecordId<SystemTables, Fields.ParameterGroups, Fields.ParameterGroups>(SystemTables.ParameterGroups, Fields.ParameterGroups.PK, Fields.ParameterGroups.Guid, condition.LinkGroupGuid);
                                    if (id >= 0)
                                        condition.LinkGroupId = id;
                                }
                            }
                        }
                    }
                }
            }

            return importedHandlers;
        }

        /// <summary>
        /// Guards SaveTask, DeleteTask and DeleteTasks. Administrators pass unchecked while
        /// AccessRightsChecksAdmins is off; anyone else needs the SystemManageServerTasks command,
        /// or an InvalidOperationException with the ServerTasksAccessDenied text is thrown.
        /// </summary>
        private void ThrowIfAccessDenied()
        {
            if (Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
                return;

            var accessGateway = new AccessGateway(Database, Session);
            if (!accessGateway.IsCommandAllowed(AccessCommandId.SystemManageServerTasks, 0, 0, out _))
                throw new InvalidOperationException(Strings.Texts.ServerTasksAccessDenied);
        }
    }
}

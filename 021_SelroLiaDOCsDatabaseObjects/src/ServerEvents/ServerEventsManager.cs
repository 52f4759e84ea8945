/*
 * Keeps the enabled server event handlers in memory and routes raised events to the reference,
 * desktop and project management managers it owns. InitManagerInstance creates the single
 * Instance, whose constructor loads handlers immediately. LoadEventHandlers can later rebuild the
 * list and two lookup sets under a writer lock, while ContainsHandler and GetEventHandlers read
 * under a reader lock. Processed events are written to the raised-events table as inserts or
 * updates, then the caller's callback runs. It also checks with a recursive query whether one
 * object lies above another in a hierarchy group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.ServerEvents.Managers;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents
{
    public sealed class ServerEventsManager : IDisposable
    {
        /// <summary>
        /// Guards _handlers, _handlersMap and _referencesMap; the project management manager's own
        /// handler check runs outside it.
        /// </summary>
        private ReaderWriterLock _lock = null;
        private ReferenceEventsManager _referenceEventsManager = null;
        private DesktopEventsManager _desktopEventsManager = null;
        private ProjectManagementManager _projectManagementManager = null;

        private List<ServerEventHandler> _handlers = null;
        /// <summary>
        /// Holds one key per reference and single event flag, so a handler subscribed to Changed
        /// and Created contributes two keys.
        /// </summary>
        private HashSet<HandlerKey> _handlersMap = null;
        /// <summary>
        /// Ids of every reference with at least one enabled handler, whatever its event flags.
        /// </summary>
        private HashSet<int> _referencesMap = null;

        private Action _onServerEventRaised = null;

        public static ServerEventsManager Instance { get; private set; }

        public static void InitManagerInstance(
            Database.DatabaseGateway database,
            Action onServerEventRaised,
            Action updateHandler)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            // Doubles the timeout on the caller's gateway object itself, so two calls with the
            // same gateway take it from 30 to 60 to 120.
            database.CommandTimeout *=  2;

            // The constructor loads handlers from the database, so a load failure propagates from
            // here and Instance keeps its previous value.
            Instance = new ServerEventsManager(database, onServerEventRaised, updateHandler);
        }

        private struct HandlerKey
        {
            public int ReferenceId;
            public int EventType;

            public override bool Equals(object obj)
            {
                if (!(obj is HandlerKey))
                    return false;

                HandlerKey key = (HandlerKey)obj;
                return key.ReferenceId == this.ReferenceId && key.EventType == this.EventType;
            }

            /// <summary>
            /// For ReferenceId 5 and EventType 2 the hash is ((13 * 17) + 5) * 17 + 2 = 3844;
            /// larger values wrap around inside unchecked instead of throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hash = 13;
                    hash = (hash * 17) + ReferenceId;
                    hash = (hash * 17) + EventType;
                    return hash;
                }
            }
        }

        private ServerEventsManager(Database.DatabaseGateway database,
            Action onServerEventRaised,
            Action updateHandler)
        {
            Database = database;

            _onServerEventRaised = onServerEventRaised;

            _handlers = new List<ServerEventHandler>();
            _handlersMap = new HashSet<HandlerKey>();
            _referencesMap = new HashSet<int>();

            _lock = new ReaderWriterLock();

            // The sub-managers receive this instance, so the collections and lock are created
            // before them and handlers are loaded last.
            _referenceEventsManager = new ReferenceEventsManager(this);
            _desktopEventsManager = new DesktopEventsManager(this);
            _projectManagementManager = new ProjectManagementManager(this, updateHandler);

            LoadEventHandlers();
        }

        /// <summary>
        /// Stops the reference and desktop managers before disposing them; Instance itself stays
        /// assigned.
        /// </summary>
        public static void StopManager()
        {
            Instance?.StopEventManagers();
            Instance?.Dispose();
        }

        private void StopEventManagers()
        {
            _referenceEventsManager?.Stop();
            _desktopEventsManager?.Stop();
        }

        internal Database.DatabaseGateway Database { get; }

        internal bool ContainsHandler(int referenceId)
        {
            using (ReaderLock.Lock(_lock))
                return _referencesMap.Contains(referenceId);
        }

        internal bool ContainsHandler(int referenceId, ServerEventType eventType)
        {
            bool contains;
            using (ReaderLock.Lock(_lock))
                contains = _handlersMap.Contains(new HandlerKey { ReferenceId = referenceId, EventType = (int)eventType });

            // When no loaded handler matches, the project management manager decides, and its
            // check runs after the reader lock is released.
            if (!contains)
                return _projectManagementManager.ContainsHandler(referenceId, eventType);

            return true;
        }

        internal void ServerEventRaised(int referenceId, int objectId, int version)
        {
            // Version-based notifications go only to the desktop manager.
            _desktopEventsManager.ServerEventRaised(referenceId, objectId, version);
        }

        internal void ServerEventRaised(int referenceId, int objectId, ChangedReferenceData changedData, ServerEventType serverEventType)
        {
            _referenceEventsManager.ServerEventRaised(referenceId, objectId, changedData, serverEventType);
            // The project management manager receives only the changed parameters, or null when no
            // change data was passed.
            _projectManagementManager.ServerEventRaised(referenceId, changedData?.Parameters, serverEventType);
        }

        public void LoadEventHandlers()
        {
            // The writer lock stays held during the database fetch, so readers block until the
            // reload completes; if the fetch throws, the collections stay empty.
            using (WriterLock.Lock(_lock))
            {
                _handlers.Clear();
                _handlersMap.Clear();
                _referencesMap.Clear();

                // Загружаем обработчики

                _handlers.AddRange(
                    Gateways.ServerTasksGateway.GetEventHandlers(Database, null, 0, true)
                        .Where(h => h.Enabled)
                    );

                foreach (var h in _handlers)
                {
                    var eventType = (ServerEventType)h.EventType;

                    // Each set flag becomes its own key so ContainsHandler can look up one event
                    // type at a time.
                    if (eventType.HasFlag(ServerEventType.Changed))
                        _handlersMap.Add(new HandlerKey { ReferenceId = h.Reference, EventType = (int)ServerEventType.Changed });

                    if (eventType.HasFlag(ServerEventType.Created))
                        _handlersMap.Add(new HandlerKey { ReferenceId = h.Reference, EventType = (int)ServerEventType.Created });

                    if (eventType.HasFlag(ServerEventType.Deleted))
                        _handlersMap.Add(new HandlerKey { ReferenceId = h.Reference, EventType = (int)ServerEventType.Deleted });

                    _referencesMap.Add(h.Reference);
                }
            }
        }

        internal IEnumerable<ServerEventHandler> GetEventHandlers()
        {
            // Returns an array copy so callers can enumerate after the lock is released, even
            // while a reload replaces the list.
            using (ReaderLock.Lock(_lock))
                return _handlers.ToArray();
        }

        internal IEnumerable<ServerEventHandler> GetEventHandlers(Func<ServerEventHandler, bool> predicate)
        {
            // The predicate runs while the reader lock is held, and the filtered result is copied
            // before release.
            using (ReaderLock.Lock(_lock))
                return _handlers.Where(predicate).ToArray();
        }

        internal void SaveProcessedEvents(List<ProcessedEventInfo> processedEvents)
        {
            // An empty list writes nothing and skips the callback.
            if (processedEvents.Count == 0)
                return;

            var queries = new List<Database.ChangingData.FieldValuesQueryBuilder>(processedEvents.Count);
            using (new Database.DatabaseSession(Database))
            {
                // AddRange materialises all queries inside the session because CreateQuery may run
                // a lookup select for each event.
                queries.AddRange(processedEvents.Select(e => CreateQuery(e)));
                ExecuteQueries(queries);
            }

            // The callback fires only after the writes have completed and the session is closed.
            if (_onServerEventRaised != null)
                _onServerEventRaised();
        }

        internal SelroLia.DOCs.Data.ParameterInfoCollection GetParametersInfo(int[] parameters)
        {
            // The administrator session is disposed after the parameters are fetched.
            using (ClientSessionData clientSession = ClientSessionData.CreateAdministratorSession(Database))
            {
                var parameterProvider = new ParametersGateway(this.Database, clientSession);
                return parameterProvider.GetParameters(parameters);
            }
        }

        /// <summary>
        /// Runs action until it succeeds or attempts run out, keeping the last exception; it always
        /// runs at least once, so attempts 3 allows three runs and 0 or less still allows one.
        /// </summary>
        internal static bool TryExecute(Action action, int attempts, out Exception exception)
        {
            exception = null;

            while (true)
            {
                try
                {
                    action();
                    return true;
                }
                catch(Exception ex)
                {
                    --attempts;
                    exception = ex;
                    if (attempts <= 0)
                        return false;
                }
            }
        }

        internal bool CheckParentId(int childId, int parentId, int referenceId)
        {
            using (ClientSessionData clientSession = ClientSessionData.CreateAdministratorSession(Database))
            {
                var groupProvider = new ParameterGroupsGateway(this.Database, clientSession);

                // A missing group, or any hierarchy type other than Simple or Complex, answers
                // false.
                var group = groupProvider.GetParameterGroup(referenceId, true);
                if (group == null)
                    return false;

                switch (group.HierarchyType)
                {
                    case ParameterGroupHierarchyType.Simple:
                        return CheckParents(childId, parentId, group);

                    case ParameterGroupHierarchyType.Complex:
                        // For Complex groups the walk runs over a separate hierarchy group loaded
                        // by this group's key.
                        var hierarchyGroup = groupProvider.GetHierarchyGroup(group.Key.Id, false);
                        return CheckParents(childId, parentId, hierarchyGroup);

                    default:
                        return false;
                }
            }
        }
       
        private bool CheckParents(int childId, int parentId, ParameterGroup group)
        {
            var hierarchyTable = Database.Naming.GetTableName("hierarchy", true);

            var query = SelectQueryBuilder.Create(hierarchyTable, Database);
            query.AddField(Database.Naming.GetFieldName("Id"));
			query.Distinct = true;
			
			// The recursive CTE is named after the hierarchy table and exposes one Id column,
			// which the outer query reads without duplicates.
			query.RecursiveQuery = new CTEQueryBuilder(hierarchyTable, query);
			query.RecursiveQuery.AddField(Database.Naming.GetFieldName("Id"));
            
			var groupAlias = query.Alias(group);
            // The anchor part takes ParentKey from rows whose SecondaryKey is childId and
            // IsSecondary is 1, giving the direct parents.
            var hierarchySelect = query.RecursiveQuery.RecursiveUnion.AddSelect(group, groupAlias);
            hierarchySelect.AddField(groupAlias, SystemFields.ParentKey);
            hierarchySelect.Where.AddTerm(SystemFields.SecondaryKey, "=", hierarchySelect.Escape(childId));
            hierarchySelect.Where.AddTerm(SystemFields.IsSecondary, "=", 1);

            var recursiveHierarchySelect = query.RecursiveQuery.RecursiveUnion.AddSelect(group, groupAlias);
            recursiveHierarchySelect.AddField(groupAlias, SystemFields.ParentKey);

            // Each recursive step joins rows whose SecondaryKey equals an Id already found and
            // adds their ParentKey, climbing one level per step until no rows remain.
            recursiveHierarchySelect.AddJoin(hierarchyTable)
                .On.AddTerm(groupAlias, SystemFields.SecondaryKey, "=", hierarchyTable, "Id");
            recursiveHierarchySelect.Where.AddTerm(SystemFields.IsSecondary, "=", 1);

            List<int> hierarchy = new List<int>();
            using (new Database.DatabaseSession(Database))
            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Null parent keys, such as at the top of a chain, are skipped.
                    if (!reader.IsDBNull(0))
                        hierarchy.Add(reader.GetInt32(0));
                }
            }

            // True for a direct or indirect ancestor: for a chain child, 7, 3, both parentId 7 and
            // parentId 3 match.
            return hierarchy.Contains(parentId);
        }

        private Database.ChangingData.FieldValuesQueryBuilder CreateQuery(ProcessedEventInfo processedEventInfo)
        {
            int existId = 0;

            // With UpdateIfExist the row for the same handler and object is looked up, so a
            // repeated event updates it instead of adding a row.
            if (processedEventInfo.UpdateIfExist)
            {
                var query = SelectQueryBuilder.Create(SystemTables.RaisedServerEvents, Database);
                query.AddField(Fields.RaisedServerEvents.PK);
                query.Where.AddTerm(Fields.RaisedServerEvents.EventHandlerId, "=", processedEventInfo.HandlerId);
                query.Where.AddTerm(Fields.RaisedServerEvents.ObjectId, "=", processedEventInfo.ObjectId);

                existId = query.ExecuteInt(false);
            }

            Database.ChangingData.FieldValuesQueryBuilder insert = null;

            // An id of zero or less means no row exists, which leads to an insert.
            if (existId > 0)
            {
                insert = UpdateQueryBuilder.Create(SystemTables.RaisedServerEvents, Database);
                insert.Where.AddTerm(Fields.RaisedServerEvents.PK, "=", existId);
            }
            else
                insert = InsertQueryBuilder.Create(SystemTables.RaisedServerEvents, Database);

            insert.SetFieldValue(Fields.RaisedServerEvents.EventHandlerId, processedEventInfo.HandlerId);
            insert.SetFieldValue(Fields.RaisedServerEvents.ObjectId, processedEventInfo.ObjectId);

            // Date and EventArgs are set only when present, so an update leaves earlier values of
            // those columns unchanged.
            if (processedEventInfo.Date.HasValue)
                insert.SetFieldValue(Fields.RaisedServerEvents.Date, insert.Escape(processedEventInfo.Date.Value));

            // Если есть связи - записываем в поле EventArgs

            if (!processedEventInfo.ChangedLinks.IsNullOrEmpty())
            {
                string eventArgs = RaisedServerEvent.SerializeExtendedInfo(processedEventInfo.ChangedLinks);
                insert.SetFieldValue(Fields.RaisedServerEvents.EventArgs, insert.Escape(eventArgs));
            }

            return insert;
        }

        private void ExecuteQueries(List<Database.ChangingData.FieldValuesQueryBuilder> queries)
        {
            // A single query runs on its own; two or more go through one Batch.
            if (queries.Count == 1)
            {
                queries[0].ExecuteNonQuery(false, IsolationLevel.Unspecified);
            }
            else
            {
                var batch = new Database.Batch(Database);
                foreach (var query in queries)
                    batch.AddQuery(query);
                batch.Execute(null, IsolationLevel.Unspecified);
            }
        }

        public void Dispose()
        {
            // Only the reference and desktop managers are disposed here.
            _referenceEventsManager?.Dispose();
            _desktopEventsManager?.Dispose();
        }
    }
}

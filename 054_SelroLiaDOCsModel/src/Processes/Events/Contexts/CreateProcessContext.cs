/*
 * Prepares the data needed to start a process from a procedure. The constructors store the inputs
 * and, unless told not to, unregister the procedure's extended data manager. They then call
 * Initialize, which builds the routing table (unless one was supplied) and then the predefined
 * executors. RoleNames and AvailablePredefinedExecutors are cached, and on each read they are
 * rebuilt when the managed states (from ManagedMap and the routing table) no longer match the
 * cached snapshot. CheckRunOnCondition and its async twin query the processes reference with the
 * procedure's run condition, narrowed to the engaged objects when DontReRunOnObjects is set; any
 * match blocks the start and yields a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Objects.Procedure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
    // Контекст для создания процесса по процедуре.
    public abstract class CreateProcessContext : EventContext
    {
        /// <summary>
        /// Created lazily by the ObjectsRoutingTable getter; Initialize fills it from begin states
        /// unless a table was already assigned.
        /// </summary>
        private RoutingTable _objectsRoutingTable;

        /// <summary>
        /// Computed once on first ManagedMap access and then reused; nothing here resets it, so
        /// later edits to the procedure graph are not seen.
        /// </summary>
        private Dictionary<StateObject, IEnumerable<StateObject>> _managedMap;

        /// <summary>
        /// Holds one entry per state with an active executor, filled by
        /// InitializePredefinedExecutors; the available collection below reuses these items.
        /// </summary>
        private PredefinedExecutorCollection _predefinedExecutors;
        /// <summary>
        /// Filtered view of the predefined executors for managed, non-exception states, replaced by
        /// a new instance whenever it is rebuilt.
        /// </summary>
        private PredefinedExecutorCollection _availablePredefinedExecutors;

        /// <summary>
        /// Role names cached together with _roleStates, the managed state set they were computed
        /// from; both are assigned in InitializeRoleNames.
        /// </summary>
        private string[] _roleNames;

        private HashSet<StateObject> _roleStates;

        /// <summary>
        /// Optional start state; when null, every state of class Begin in the procedure gets its
        /// own routing transition.
        /// </summary>
        private readonly StateObject _beginState;

        /// <summary>
        /// Used only while building the routing table; the routing-table constructor leaves both of
        /// these null, so its transitions get empty subtables.
        /// </summary>
        private readonly IEnumerable<ReferenceObject> _outOfTableEngagedObjects;
        private readonly IEnumerable<ReferenceObject> _outOfTableAppendantObjects;

        public abstract string ProcessName { get; set; }

        /// <exception cref="ValidationException">Поля процесса невалидны, подробности можно узнать из исключения.</exception>
        public abstract bool ValidateData(bool throwException);

        #region Constructors

        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> == null.</exception>
        public CreateProcessContext(ProcedureReferenceObject procedure)
            : this(procedure, false)
        {
        }

        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> == null.</exception>
        protected internal CreateProcessContext(ProcedureReferenceObject procedure, bool lockUpdateVariables)
            : this(procedure, Array.Empty<ReferenceObject>(), Array.Empty<ReferenceObject>(), lockUpdateVariables)
        {
        }

        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> == null.</exception>
        public CreateProcessContext(
            ProcedureReferenceObject procedure,
            IEnumerable<ReferenceObject> engagedObjects,
            IEnumerable<ReferenceObject> appendantObjects,
            StateObject beginState = null)
            : this(procedure, engagedObjects, appendantObjects, false, beginState)
        {
        }

        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> == null.</exception>
        private CreateProcessContext(
            ProcedureReferenceObject procedure,
            IEnumerable<ReferenceObject> engagedObjects,
            IEnumerable<ReferenceObject> appendantObjects,
            bool lockUpdateVariables,
            StateObject beginState = null)
            : base(procedure)
        {
            // The base constructor has already received procedure by the time this check runs.
            if (procedure == null)
            {
                throw new ArgumentNullException(nameof(procedure));
            }

            // Copied once here, so later changes to the procedure's send mode do not reach this
            // context.
            TaskSendMode = procedure.TaskSendMode;

            _beginState = beginState;

            _outOfTableEngagedObjects = engagedObjects;
            _outOfTableAppendantObjects = appendantObjects;

            // Every public constructor passes false, so only the internal constructor can keep the
            // extended data manager registered.
            if (!lockUpdateVariables)
            {
                (procedure.ExtendedDataAdapter as ProcedureExtendedDataAdapter)?.UnregisterExtendedDataManager();
            }

            // Initialize is virtual and runs inside the base constructor chain, so a derived
            // override executes before the derived class's own constructor body and field
            // initializers in that body.
            Initialize();
        }

        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> == null.</exception>
        public CreateProcessContext(ProcedureReferenceObject procedure, IEnumerable<ReferenceObject> engagedObjects, StateObject beginState = null)
            : this(procedure, engagedObjects, null, beginState)
        {
        }

        /// <exception cref="ArgumentNullException"><paramref name="procedure"/> == null.</exception>
        public CreateProcessContext(ProcedureReferenceObject procedure, RoutingTable routingTable)
            : base(procedure)
        {
            // Unlike the other path, this constructor always unregisters the extended data
            // manager.
            if (procedure == null)
            {
                throw new ArgumentNullException(nameof(procedure));
            }

            (procedure.ExtendedDataAdapter as ProcedureExtendedDataAdapter)?.UnregisterExtendedDataManager();

            TaskSendMode = procedure.TaskSendMode;

            // Assigning before Initialize makes InitializeObjectsRoutingTable return early and
            // keep this table; if routingTable is null, the field stays null and a table with one
            // empty transition per begin state is built instead.
            ObjectsRoutingTable = routingTable;
            Initialize();
        }

        #endregion

        /// <summary>
        /// Null when the base reference object is not a ProcedureReferenceObject; most members
        /// below dereference it without a check.
        /// </summary>
        public ProcedureReferenceObject Procedure => ReferenceObject as ProcedureReferenceObject;

        public ActiveActionReferenceObject ParentActiveAction { get; set; }

        // Список предопределенных исполнителей.
        public PredefinedExecutorCollection PredefinedExecutors
        {
            // Lazily created so the property never returns null, even before
            // InitializePredefinedExecutors has run.
            get { return _predefinedExecutors ?? (_predefinedExecutors = new PredefinedExecutorCollection()); }
        }

        // Список доступных для переопределения исполнителей.
        public PredefinedExecutorCollection AvailablePredefinedExecutors
        {
            get
            {
                // Reading this property can replace the collection, so a reference obtained
                // earlier may be stale after managed states change.
                LoadAvailablePredefinedExecutors();
                return _availablePredefinedExecutors;
            }
        }

        // Таблица маршрутизации.
        public RoutingTable ObjectsRoutingTable
        {
            get
            {
                // The getter never returns null; assigning null here makes the next read create an
                // empty table, not a begin-state table.
                return _objectsRoutingTable ?? (_objectsRoutingTable = new RoutingTable());
            }
            set
            {
                _objectsRoutingTable = value;
            }
        }

        // Список названий ролей.
        public string[] RoleNames
        {
            get
            {
                // May rebuild the names when the managed states differ from those the names were
                // computed from.
                LoadRoleNames();
                return _roleNames;
            }
        }

        // Карта связанных состояний процесса. Включает выходные состояния всех подпроцессов.
        protected Dictionary<StateObject, IEnumerable<StateObject>> ManagedMap
        {
            get
            {
                // Built on first access from the procedure and all non-independent subprocedures,
                // then cached.
                return _managedMap ?? (_managedMap = InitializeManagedMap());
            }
        }

        public TaskSendMode TaskSendMode { get; internal set; }

        public bool Canceled { get; internal set; }

        public Exception Exception { get; internal set; }

        /// <summary>
        /// Order matters only for derived overrides: the routing table exists before predefined
        /// executors are set, and both precede any later managed-state query.
        /// </summary>
        protected virtual void Initialize()
        {
            InitializeObjectsRoutingTable();
            InitializePredefinedExecutors();
        }

        /// <exception cref="ValidationException">Поля процесса невалидны, подробности можно узнать из исключения.</exception>
        public bool ValidateData()
        {
            // Throwing variant: invalid data surfaces as ValidationException instead of a false
            // result.
            return ValidateData(true);
        }

        protected Dictionary<StateObject, IEnumerable<StateObject>> InitializeManagedMap()
        {
            // Visited procedure Guids guard the recursion, so a procedure that starts itself
            // directly or through a chain is expanded only once.
            var checkedItems = new HashSet<Guid>();
            return InitializeManagedMap(Procedure, checkedItems);
        }

        private static Dictionary<StateObject, IEnumerable<StateObject>> InitializeManagedMap(ProcedureReferenceObject procedure, HashSet<Guid> checkedItems)
        {
            // Null procedures and procedures already visited contribute an empty map, which ends
            // the recursion.
            if (procedure == null || checkedItems.Contains(procedure.Guid))
            {
                return new Dictionary<StateObject, IEnumerable<StateObject>>();
            }

            checkedItems.Add(procedure.Guid);

            var map = ProcedureGraphAnalyzer.GetManagedMap(procedure, true, null);

            // Distinct initiation objects are taken from all mapped values; only those not marked
            // IndependentRun have their storage procedure's map merged in.
            foreach (var item in map.SelectMany(p => p.Value).OfType<ProcessInitiationObject>().ToHashSet())
            {
                if (!item.IndependentRun)
                {
                    foreach (var pair in InitializeManagedMap(item.StorageProcedure, checkedItems))
                    {
                        // Dictionary.Add throws ArgumentException if a key is already present, so
                        // a state appearing in two merged maps stops the merge.
                        map.Add(pair.Key, pair.Value);
                    }
                }
            }

            return map;
        }

        protected HashSet<StateObject> GetManagedStates(bool onlyMainProcedure = false)
        {
            // With onlyMainProcedure the analyzer is asked to limit the result to the top
            // procedure rather than the merged subprocess states.
            return ProcedureGraphAnalyzer.GetManagedStates(ManagedMap, ObjectsRoutingTable, onlyMainProcedure);
        }

        private void LoadAvailablePredefinedExecutors()
        {
            // Если объект еще не инициализирован – делаем полную инициализацию.
            if (_availablePredefinedExecutors == null)
            {
                // The first read builds the collection from scratch; no comparison is possible
                // yet.
                InitializeAvailablePredefinedExecutors();
                return;
            }

            var managedStates = GetManagedStates();

            // Example: stored {A,B}, managed {A,B,C} with C a non-exception state with an active
            // executor gives a rebuild; stored {A}, managed {A,B} with B an exception gives none.
            var isManagedStatesEmpty = managedStates.Count == 0;

            // A rebuild happens when exactly one side is empty, when a stored state is no longer
            // among the managed states, or when a managed state with an active executor is not stored.
            var storedPredefinedExecutors = _availablePredefinedExecutors.Count == 0
                ? Array.Empty<StateObject>()
                : _availablePredefinedExecutors.Select(e => e.State).ToArray();

            var isStoredAvailablePredefinedExecutorsEmpty = storedPredefinedExecutors.Length == 0;

            // Если не нужно ничего пересчитывать – выходим.
            if (isManagedStatesEmpty && isStoredAvailablePredefinedExecutorsEmpty)
            {
                // Both sides empty means the cached empty collection is still correct.
                return;
            }

            // Если как минимум один из двух массивов пуст
            //                  или
            // в обоих массивах остались объекты, которые нужно добавить
            if (isManagedStatesEmpty || isStoredAvailablePredefinedExecutorsEmpty ||
                storedPredefinedExecutors.Any(s => !managedStates.Contains(s)) ||
                Procedure.GetStatesWithActiveExecutor().Values.Any(s => managedStates.Contains(s) && !(s is ExceptionObject) && !storedPredefinedExecutors.Contains(s)))
            {
                // Passing the already computed set avoids a second GetManagedStates call.
                InitializeAvailablePredefinedExecutors(managedStates);
            }
        }

        private void InitializeAvailablePredefinedExecutors(HashSet<StateObject> managedStates = null)
        {
            // A fresh collection each time, so entries dropped from the managed set disappear
            // entirely.
            _availablePredefinedExecutors = new PredefinedExecutorCollection();

            if (managedStates == null)
            {
                managedStates = GetManagedStates();
            }

            // Only states with an active executor that are also managed are offered for
            // overriding.
            var availableExecutorStates = Procedure
                .GetStatesWithActiveExecutor().Select(s => s.Value)
                .Where(managedStates.Contains)
                .ToList();

            foreach (var state in availableExecutorStates)
            {
                // Для исключений исполнителя не переопределяем.
                if (state is ExceptionObject)
                {
                    // Exception states never appear in the available collection, although they may
                    // have entries in PredefinedExecutors.
                    continue;
                }

                // Получаем предопределенного исполнителя по состоянию.
                var predefinedExecutor = PredefinedExecutors.FirstOrDefault(e => e.State == state) ??
                                         new PredefinedExecutorItem(state);

                // Добавляем предопределенного исполнителя.
                _availablePredefinedExecutors.Add(predefinedExecutor);
            }
        }

        private void LoadRoleNames()
        {
            // Если объект еще не инициализирован – делаем полную инициализацию.
            if (_roleNames == null)
            {
                // First read; _roleStates is also set there, so it is non-null in the comparison
                // below.
                InitializeRoleNames();
                return;
            }

            var managedStates = GetManagedStates();

            var isManagedStatesEmpty = managedStates.Count == 0;
            // _roleStates is the set stored by the previous build, compared element-wise with the
            // current managed states.
            var isStoredRoleStatesEmpty = _roleStates.Count == 0;

            // Если не нужно ничего пересчитывать – выходим.
            if (isManagedStatesEmpty && isStoredRoleStatesEmpty)
            {
                // Both empty means the cached names still stand.
                return;
            }

            // Если как минимум один из двух массивов пуст
            //                  или
            // в обоих массивах остались объекты, которые нужно добавить
            if (isManagedStatesEmpty || isStoredRoleStatesEmpty ||
                _roleStates.Any(s => !managedStates.Contains(s)) ||
                managedStates.Any(s => !_roleStates.Contains(s)))
            {
                // Any difference in either direction rebuilds, unlike the executor check, which
                // ignores exception states.
                InitializeRoleNames(managedStates);
            }
        }

        private void InitializeRoleNames(HashSet<StateObject> managedStates = null)
        {
            if (managedStates == null)
            {
                managedStates = GetManagedStates();
            }

            // Maps each role name to the states that use it.
            var roleStates = Procedure.GetRoleStatesMap();

            // A role is kept if any of its states is managed. Example: R1 to {A}, R2 to {D},
            // managed {A,B} gives names ["R1"].
            _roleNames = roleStates.Where(r => managedStates.Any(s => r.Value.Contains(s))).Select(r => r.Key).ToArray();
            // Stores the very set returned by GetManagedStates as the snapshot for the next
            // comparison.
            _roleStates = managedStates;
        }

        protected void InitializeObjectsRoutingTable()
        {
            // Keeps a table passed to the constructor or assigned earlier; Initialize therefore
            // never overwrites it.
            if (_objectsRoutingTable != null)
            {
                return;
            }

            var routingTable = new RoutingTable();
            // Looked up even when _beginState is given, though then the result is not used.
            var beginState = Procedure.ProcedureStatesReference.FindByClass<StateObject>(StateTypes.Keys.Begin).ToArray();
            if (_beginState != null)
            {
                // An explicit begin state yields exactly one transition.
                AppendObjectsInRoutingTable(_beginState, routingTable);
            }
            else
            {
                // Each Begin state gets its own transition carrying the same objects, so with two
                // begin states and one engaged object GetObjects returns that object twice.
                foreach (var state in beginState)
                {
                    AppendObjectsInRoutingTable(state, routingTable);
                }
            }

            ObjectsRoutingTable = routingTable;
        }

        private void AppendObjectsInRoutingTable(StateObject beginState, RoutingTable routingTable)
        {
            // Создаем переход маршрутизации
            var transitionRoutingObject = new TransitionRoutingTableObject(beginState);

            // Добавляем объекты в таблицу маршрутизации, которые внедрены в процедуру
            if (_outOfTableEngagedObjects != null)
            {
                foreach (var reference in _outOfTableEngagedObjects)
                {
                    // Engaged objects use the constructor's default; GetObjects and
                    // GetObjects(int) separate groups by IsEngaged.
                    var workflowObjectRoutingTable = new WorkflowObjectRoutingTableObject(transitionRoutingObject, reference);
                    transitionRoutingObject.SubTable.Add(workflowObjectRoutingTable);
                }
            }

            // Добавляем присоединяемые объекты в таблицу маршрутизации
            if (_outOfTableAppendantObjects != null)
            {
                foreach (var reference in _outOfTableAppendantObjects)
                {
                    // The false argument distinguishes appendant entries from the engaged ones
                    // added above.
                    var workflowObjectRoutingTable = new WorkflowObjectRoutingTableObject(transitionRoutingObject, reference, false);
                    transitionRoutingObject.SubTable.Add(workflowObjectRoutingTable);
                }
            }

            // Добавляем сформированный переход маршрутизации в маршрутизатор
            routingTable.Add(transitionRoutingObject);
        }

        // Инициализация предопределенных исполнителей процесса.
        protected virtual void InitializePredefinedExecutors()
        {
            // Пользователь, запустивший процедуру процесса.
            UserReferenceObject initiator = null;

            // Если запуск осуществляется в отладочном режиме, в качестве пользователя для назначения сразу сохраняем текущего.
            if (Procedure.IsDebugMode)
            {
                // In debug mode a non-system current user becomes the executor for every state
                // with an active executor, of any state type, and the lookup below is skipped.
                var user = Connection.ClientView.GetUser();

                if (!user.IsSystem)
                {
                    initiator = user;
                }
            }

            // Evaluated once; when a debug user was found, every state gets that same user.
            var isInitiatorEmpty = initiator == null;

            // Проходимся по состояниям с активными исполнителями.
            foreach (var state in Procedure.GetStatesWithActiveExecutor().Values)
            {
                // Если пользователь для назначения не определен, тогда ищем предопределенного исполнителя.
                if (isInitiatorEmpty)
                {
                    // Reset per state so the previous state's single executor is not carried over.
                    initiator = null;

                    bool useRoles;
                    IEnumerable<UserReferenceObject> executors;

                    switch (state)
                    {
                        case WorkObject workObject:
                            useRoles = workObject.UsingRoles;
                            executors = workObject.StorageExecutors;
                            break;

                        case ExceptionObject exceptionObject:
                            useRoles = exceptionObject.UseRoles;
                            executors = exceptionObject.StorageExecutors;
                            break;

                        default:
                            // Without a debug user, states other than work and exception objects
                            // get no entry at all.
                            continue;
                    }

                    // Получаем список исполнителей на основе активных исполнителей процедуры.
                    var currentExecutors = GetCurrentExecutors(useRoles, executors);

                    // Если в списке один исполнитель, устанавливаем его в качестве предопределенного.
                    if (currentExecutors.Length == 1)
                    {
                        // Exactly one candidate becomes the predefined executor; zero or several
                        // leave it null.
                        initiator = currentExecutors[0];
                    }

                    // Если список пуст, исключение пропускаем.
                    else if (currentExecutors.Length == 0 && state.Class.IsException)
                    {
                        // Exceptions with no candidates get no entry, while a work object with
                        // none still gets a null entry, as does an exception with several.
                        continue;
                    }
                }

                // Добавляем нового предопределенного исполнителя.
                PredefinedExecutors[state] = initiator;
            }
        }

        private static UserReferenceObject[] GetCurrentExecutors(bool useRoles, IEnumerable<UserReferenceObject> executors)
        {
            IEnumerable<UserReferenceObject> internalExecutors;

            // With roles the stored executors are used as they are, without expanding groups.
            if (useRoles)
            {
                internalExecutors = executors;
            }
            else
            {
                var users = new List<UserReferenceObject>();

                foreach (var executor in executors)
                {
                    // Roles and individual users are kept; anything else is expanded into its
                    // internal users.
                    if (executor is WorkflowRole || executor.IsUser)
                    {
                        users.Add(executor);
                    }
                    else
                    {
                        // The false argument is passed unchanged to GetAllInternalUsers for every
                        // expanded executor.
                        users.AddRange(executor.GetAllInternalUsers(false));
                    }
                }

                // Duplicates from overlapping groups are removed by the Distinct below.
                internalExecutors = users;
            }

            // Оставляем только подключенных пользователей без повторов.
            return internalExecutors
                .Where(o => !o.Class.IsDisconnectedUser)
                .Distinct()
                .ToArray();
        }

        public ReferenceObject[] GetObjects()
        {
            // Engaged objects only.
            return GetObjects(true, false);
        }

        public ReferenceObject[] GetAppendantObjects()
        {
            // Appendant objects only.
            return GetObjects(false, true);
        }

        public ReferenceObject[] GetAllObjects()
        {
            // Engaged and appendant objects in routing table order.
            return GetObjects(true, true);
        }

        /// <summary>
        /// Transitions without a subtable and entries whose Value is null are skipped; duplicates
        /// across transitions are kept.
        /// </summary>
        protected ReferenceObject[] GetObjects(bool getEngaged, bool getAppendant)
        {
            var result = new List<ReferenceObject>();

            foreach (var transitionTable in ObjectsRoutingTable.OfType<TransitionRoutingTableObject>().Where(t => t.SubTable != null))
            {
                foreach (var workflowObjectTable in transitionTable.SubTable.OfType<WorkflowObjectRoutingTableObject>())
                {
                    if ((workflowObjectTable.IsEngaged && getEngaged) || (!workflowObjectTable.IsEngaged && getAppendant))
                    {
                        var value = workflowObjectTable.Value;

                        if (value != null)
                        {
                            result.Add(value);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Only engaged entries are considered, filtered by the Id of each value's reference.
        /// </summary>
        public List<ReferenceObject> GetObjects(int referenceId)
        {
            var result = new List<ReferenceObject>();

            foreach (var transitionTable in ObjectsRoutingTable.OfType<TransitionRoutingTableObject>().Where(t => t.SubTable != null))
            {
                foreach (var workflowObjectTable in transitionTable.SubTable.OfType<WorkflowObjectRoutingTableObject>())
                {
                    if (workflowObjectTable.IsEngaged)
                    {
                        var value = workflowObjectTable.Value;

                        if (value != null && value.Reference.Id == referenceId)
                        {
                            result.Add(value);
                        }
                    }
                }
            }

            return result;
        }

        public bool CheckRunOnCondition()
            => CheckRunOnCondition(out _);

        public bool CheckRunOnCondition(out string message)
        {
            message = null;

            var procedure = Procedure;
            // With no rerun restriction and no run condition, the start is allowed without
            // querying processes.
            if (!procedure.DontReRunOnObjects.Value && procedure.RunCondition.IsEmpty)
            {
                return true;
            }

            var withObject = false;
            var withObjects = false;

            var connection = procedure.Reference.Connection;

            var processesReference = GetProcessesReference(connection, procedure);

            // The using declaration disposes the filter when the method returns.
            using var filter = CreateCheckRunOnConditionFilter(connection, procedure, processesReference, ref withObject, ref withObjects);

            // An empty filter allows the start; this happens when the run condition is empty and
            // no engaged objects exist. Otherwise any matching process blocks it.
            if (filter.Terms.Count == 0 || processesReference.Find(filter).Count == 0)
            {
                return true;
            }

            // The message is built only on refusal; on success it stays null.
            message = GetProcessCannotBeRunMessage(withObject, withObjects);
            return false;
        }

        public async ValueTask<(bool Result, string Message)> CheckRunOnConditionAsync(CancellationToken token = default)
        {
            var procedure = Procedure;
            // Same logic as CheckRunOnCondition, returning the message in the tuple instead of an
            // out parameter.
            if (!procedure.DontReRunOnObjects.Value && procedure.RunCondition.IsEmpty)
            {
                return (true, null);
            }

            var withObject = false;
            var withObjects = false;

            var connection = procedure.Reference.Connection;

            var processesReference = GetProcessesReference(connection, procedure);

            using var filter = CreateCheckRunOnConditionFilter(connection, procedure, processesReference, ref withObject, ref withObjects);

            // ConfigureAwait(false) lets the continuation run without the captured context.
            if (filter.Terms.Count == 0 || (await processesReference.FindAsync(filter, null, token).ConfigureAwait(false)).Count == 0)
            {
                return (true, null);
            }

            return (false, GetProcessCannotBeRunMessage(withObject, withObjects));
        }

        private static ProcessesReference GetProcessesReference(ServerConnection connection, ProcedureReferenceObject procedure)
        {
            // Uses the storage's processes reference when the procedure's reference has one,
            // otherwise a new reference on the connection.
            var referencesStorage = procedure.Reference.FindStorageInReference();

            var processesReference = referencesStorage == null
                ? new ProcessesReference(connection)
                : referencesStorage.Get<ProcessesReference>(true);

            return processesReference;
        }

        private Filter CreateCheckRunOnConditionFilter(ServerConnection connection, ProcedureReferenceObject procedure,
            ProcessesReference processesReference, ref bool withObject, ref bool withObjects)
        {
            // An empty run condition starts from a blank filter on the processes parameter group;
            // otherwise the stored condition is deserialized.
            var filter = procedure.RunCondition.IsEmpty ? new Filter(processesReference.ParameterGroup) : Filter.Deserialize(procedure.RunCondition.Value, connection);
            {
                // Only engaged objects (GetObjects) restrict the query; appendant objects are
                // ignored.
                if (procedure.DontReRunOnObjects)
                {
                    var associatedObjects = GetObjects();
                    if (associatedObjects.Length != 0)
                    {
                        // The flags record whether one or several objects were used, so the
                        // message can name the right reason.
                        if (associatedObjects.Length == 1)
                        {
                            withObject = true;
                        }
                        else
                        {
                            withObjects = true;
                        }
                        // IsOneOf matches processes linked to any of the associated objects.
                        var objectCondition = new ReferenceObjectTerm(filter.Terms)
                        {
                            Operator = ComparisonOperator.IsOneOf,
                            Value = associatedObjects,
                        };
                        // The term's path goes through the processes' Objects relation, so it
                        // compares against each process's linked objects.
                        var link = processesReference.ParameterGroup.AnyReferenceLinks.Find(ProcessReferenceObject.Relations.Objects);
                        objectCondition.Path.AddGroup(link);
                    }
                }
                return filter;
            }
        }

        private static string GetProcessCannotBeRunMessage(bool withObject, bool withObjects)
        {
            // Example: with two associated objects withObjects is true, giving the
            // AlreadyRunningProcessWithSuchObjects reason.
            string reason;
            if (withObject)
            {
                reason = Resources.Strings.Texts.AlreadyRunningProcessWithSuchObject;
            }
            else if (withObjects)
            {
                reason = Resources.Strings.Texts.AlreadyRunningProcessWithSuchObjects;
            }
            else
            {
                // Neither flag set means the block came from the run condition alone.
                reason = Resources.Strings.Texts.FilterNotMatchRunConditions;
            }

            // The general refusal text and the specific reason are joined with a period and a
            // space.
            return $"{Resources.Strings.Texts.ProcessCannotBeRun}. {reason}";
        }
    }
}

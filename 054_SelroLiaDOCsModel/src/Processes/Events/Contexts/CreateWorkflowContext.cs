/*
 * Builds and checks the data needed to start a business process from a procedure. That data covers
 * which user fills each role, the process name, the process variables and the typical roles maps
 * that apply. Initialize fills UsedExecutors from the procedure's roles, the author role and
 * predefined state executors, then builds the variable collection. AvailableUsedExecutors narrows
 * those assignments to roles of the procedure and of managed states, rebuilding whenever that
 * state set changes. ValidateData checks the rules, the run-on condition and the enter-start
 * event. UpdateRolesMaps selects matching roles maps, and CopyDataFrom or CopyUsedExecutorsFrom
 * carry assignments over from another context or an existing process.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search;
using CommonTexts = SelroLia.DOCs.Resources.Strings.Texts;
using Conditions = SelroLia.DOCs.References.RolesMaps.TypicalRolesMaps.Conditions;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
    /// <summary>
    /// Контекст выполнения создания процесса.
    /// </summary>
    public class CreateWorkflowContext : CreateProcessContext
    {
        #region Поля

        /// <summary>
        /// Extra rules that ValidateData merges with the registered rules. It stays null until
        /// AdditionalRules is first read.
        /// </summary>
        private List<Rule> _additionalRules;
        /// <summary>
        /// Role-to-executor assignments for the whole procedure. It is created lazily and filled by
        /// InitializeUsedExecutors, CopyDataFrom and CopyUsedExecutorsFrom.
        /// </summary>
        private RoleExecutorCollection _usedExecutors;
        /// <summary>
        /// Assignments limited to roles of the procedure, of managed states and of predefined
        /// executors. It stays null until AvailableUsedExecutors is first read.
        /// </summary>
        private RoleExecutorCollection _availableUsedExecutors;
        /// <summary>
        /// State keys used when _availableUsedExecutors was last built. LoadAvailableUsedExecutors
        /// compares them with the current managed states to decide whether to rebuild.
        /// </summary>
        private HashSet<StateObject> _availableUsedExecutorsStates;
        private ProcessVariableCollection _variableCollection;
        /// <summary>
        /// Roles maps accepted by InitializeRolesMaps or copied from another context. Contains
        /// checks before each Add keep duplicates out.
        /// </summary>
        private List<TypicalRolesMapsReferenceObject> _rolesMaps;
        private Dictionary<string, object> _additionalRoles;
        private Dictionary<string, TypicalRolesMapsReferenceObject> _conflictRolesMap;
        /// <summary>
        /// Cached process name. Null or empty makes the getter compute it again. Being internal, it
        /// can be set within the assembly without the setter writing the name back into a variable.
        /// </summary>
        internal string _processName;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор контекста создания процесса.
        /// </summary>
        /// <param name="procedure">Процедура, котоаря является источником информации для создаваемого процесса.</param>
        public CreateWorkflowContext(BusinessProcedureReferenceObject procedure)
            : base(procedure)
        {

        }

        /// <summary>
        /// Forwards lockUpdateVariables to the base constructor. This class does not read it.
        /// </summary>
        protected internal CreateWorkflowContext(BusinessProcedureReferenceObject procedure, bool lockUpdateVariables)
            : base(procedure, lockUpdateVariables)
        {

        }

        /// <summary>
        /// Конструктор контекста создания процесса.
        /// </summary>
        /// <param name="procedure">Процедура, котоаря является источником информации для создаваемого процесса.</param>
        /// <param name="objects">Коллекция основных объектов создаваемого процесса.</param>
        public CreateWorkflowContext(ProcedureReferenceObject procedure, IEnumerable<ReferenceObject> objects, StateObject beginState = null)
            : base(procedure, objects, beginState)
        {

        }

        /// <summary>
        /// Конструктор контекста создания процесса.
        /// </summary>
        /// <param name="procedure">Процедура, котоаря является источником информации для создаваемого процесса.</param>
        /// <param name="objects">Коллекция основных объектов создаваемого процесса.</param>
        /// <param name="appendantObjects">Коллекция дополнительных объектов создаваемого процесса.</param>
        public CreateWorkflowContext(ProcedureReferenceObject procedure, IEnumerable<ReferenceObject> objects, IEnumerable<ReferenceObject> appendantObjects, StateObject beginState = null)
            : base(procedure, objects, appendantObjects, beginState)
        {

        }

        /// <summary>
        /// Конструктор контекста создания процесса.
        /// </summary>
        /// <param name="procedure">Процедура, котоаря является источником информации для создаваемого процесса.</param>
        /// <param name="routingTable">Таблица маршрутизации создаваемого процесса.</param>
        public CreateWorkflowContext(ProcedureReferenceObject procedure, RoutingTable routingTable)
            : base(procedure, routingTable)
        {
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Назначения исполнителей ролей.
        /// </summary>
        public RoleExecutorCollection UsedExecutors
        {
            // Created on first read, so this property never returns null.
            get { return _usedExecutors ?? (_usedExecutors = new RoleExecutorCollection()); }
        }


        /// <summary>
        /// Returns assignments for group roles of the procedure, managed states and predefined
        /// executors, with the author added last. Each read checks whether the managed state set
        /// has changed and rebuilds the result if it has.
        /// </summary>
        public RoleExecutorCollection AvailableUsedExecutors
        {
            get
            {
                // Must run before the return, because on first access it is what creates
                // _availableUsedExecutors. Later calls may replace that collection.
                LoadAvailableUsedExecutors();

                return _availableUsedExecutors;
            }
        }

        public List<TypicalRolesMapsReferenceObject> RolesMaps
        {
            // Created on first read, so callers can add to it without a null check.
            get { return _rolesMaps ?? (_rolesMaps = new List<TypicalRolesMapsReferenceObject>()); }
        }

        public Dictionary<string, object> AdditionalRoles
        {
            // Created on first read. CopyDataFrom overwrites entries by key.
            get { return _additionalRoles ?? (_additionalRoles = new Dictionary<string, object>()); }
        }

        public Dictionary<string, TypicalRolesMapsReferenceObject> ConflictRolesMap
        {
            // Created on first read. CopyDataFrom overwrites entries by key.
            get { return _conflictRolesMap ?? (_conflictRolesMap = new Dictionary<string, TypicalRolesMapsReferenceObject>()); }
        }

        /// <summary>
        /// Hides the base Procedure with an as-cast, which yields null when the base procedure is
        /// of another type. The members below dereference it directly, so they expect a business
        /// procedure.
        /// </summary>
        public new BusinessProcedureReferenceObject Procedure
        {
            get { return base.Procedure as BusinessProcedureReferenceObject; }
        }

        public ProcessVariableCollection Variables
        {
            // Built on first read against Connection. Assigning null through the setter makes the
            // next read create a new empty collection.
            get { return _variableCollection ?? (_variableCollection = new ProcessVariableCollection(Connection)); }
            set { _variableCollection = value; }
        }

        /// <summary>
        /// Формируемое имя процесса.
        /// </summary>
        public override string ProcessName
        {
            // The name is computed once and cached. An empty result is not treated as cached, so
            // it is computed again on the next read.
            get
            {
                if (string.IsNullOrEmpty(_processName))
                {
                    // The procedure may store the name as parameter values. These are used only
                    // when every stored value is valid for this context.
                    ParameterValue[] parameterValues = Procedure.GetParameterValue(ProcedureReferenceObject.FieldKeys.ProcessName);
                    if (parameterValues != null && parameterValues.All(o => o.IsValid(this)))
                    {
                        // Takes the first parameter for the name field that does not support many
                        // values. FirstOrDefault gives null when no such parameter exists, and the
                        // descriptor is built from that result.
                        ProcessParameterInfo parameter = ParametersProvider.GetParameter(Procedure,
                            ProcedureReferenceObject.FieldKeys.ProcessName).FirstOrDefault(o => !o.SupportManyValues);

                        ProcessParameterDescriptor descriptor = new ProcessParameterDescriptor(Procedure, parameter);
                        // The value is evaluated inside an EventContext that wraps
                        // starting-process data built from this context.
                        BaseStartingBusinessProcessContextData eventData = new BaseStartingBusinessProcessContextData(this);
                        EventContext eventContext = new EventContext(Procedure, eventData);

                        // Only the first stored value is evaluated. A null result becomes an empty
                        // name.
                        object value = parameterValues.First().GetValue(eventContext, descriptor);
                        _processName = value != null ? value.ToString() : string.Empty;
                    }
                    else
                    {
                        // Falls back to the name stored on the procedure itself.
                        _processName = Procedure.GetProcessName();
                    }
                    // Null is turned into empty, so the getter never returns null.
                    if (_processName == null)
                    {
                        _processName = string.Empty;
                    }
                }

                return _processName;
            }
            set
            {
                // Assigning the current value does nothing, so the variable is not written again.
                if (_processName == value)
                {
                    return;
                }

                // When the name parameter's first value is a ParameterVariableValue, the new name
                // is converted to that variable's type and written into it. This keeps the
                // variable in step with the name.
                ParameterValue[] parameterValues = Procedure.GetParameterValue(ProcedureReferenceObject.FieldKeys.ProcessName);
                if (parameterValues != null && parameterValues.All(o => o.IsValid(this)))
                {
                    ParameterVariableValue parameter = parameterValues.First() as ParameterVariableValue;
                    if (parameter != null)
                    {
                        var variable = FindVariable(parameter.VariableName);
                        variable.Value = variable.ConvertFrom(value);
                    }
                }

                // The value is stored after the write-back. Setting null or empty makes the next
                // read compute the name again.
                _processName = value;
            }
        }

        #endregion

        #region AdditionalRules

        /// <summary>
        /// Дополнительные правила запуска процесса.
        /// </summary>
        public List<Rule> AdditionalRules
        {
            // Created on first read. Null entries are allowed, because ValidateData filters them
            // out.
            get { return _additionalRules ?? (_additionalRules = new List<Rule>()); }
        }

        #endregion AdditionalRules

        #region Методы

        /// <summary>
        /// Returns true only when every rule passes, the run-on condition holds and the enter-start
        /// event is not cancelled. Any failure is stored in Exception. It is then either rethrown
        /// or registered with ExceptionManager and reported as false.
        /// </summary>
        public override bool ValidateData(bool throwException)
        {
            try
            {
                // Правила запуска процесса
                Rule[] rules = RulesManager.GetRules<CreateWorkflowContext>(false);
                // Дополнительные правила запуска процесса
                if (_additionalRules?.Count > 0)
                {
                    // Distinct drops duplicates, so a rule that is both registered and added here
                    // is checked once.
                    rules = rules.Concat(_additionalRules.Where(r => r != null)).Distinct().ToArray();
                }
                // Проверка правил запуска процесса
                List<KeyValuePair<Rule, FailureRuleResult>> breakedRules = RulesManager.CheckRules(rules, this);
                // выдаем исключение 
                if (breakedRules.Count > 0)
                {
                    // The raised ValidateRulesException lists the class, name and text of every
                    // failure detail from every broken rule.
                    throw CreateValidationException(breakedRules);
                }

                // The run-on condition is checked only after all rules pass, and its message
                // becomes the exception text.
                if (!CheckRunOnCondition(out string message))
                {
                    throw new ValidateRulesException(message);
                }

                return RaiseEnterStart();
            }
            catch (Exception exception)
            {
                // Exception is set before deciding whether to rethrow, so callers can inspect it
                // in both modes.
                Exception = exception;
                if (throwException)
                {
                    // A bare throw keeps the original stack trace.
                    throw;
                }
                ExceptionManager.RegisterException(exception);
                return false;
            }
        }

        /// <summary>
        /// A MacroException with Cancel set means the start was cancelled, and it becomes false
        /// instead of an error. Any other MacroException propagates to the catch in ValidateData.
        /// </summary>
        protected bool RaiseEnterStart()
        {
            try
            {
                return RaiseEnterStartEvent();
            }
            catch (MacroException exception)
            {
                if (exception.Cancel)
                {
                    return false;
                }

                throw;
            }
        }

        protected virtual bool RaiseEnterStartEvent()
        {
            // The event data is disposed once the event returns. Only the result member of the
            // returned value is used.
            using (StartingBusinessProcessContextData data = new StartingBusinessProcessContextData(this) { Procedure = Procedure as BusinessProcedureReferenceObject })
            {
                return RaiseProcedureEvent(ProcessEventsProvider.EnterStartProcessEvent, data).result;
            }
        }

        /// <summary>
        /// The message is built as a heading line, a blank line, then one block per failure detail.
        /// Each block shows the class, name and text on separate lines; for example, two rules with
        /// one detail each give two blocks. The method raises the exception itself rather than
        /// returning it.
        /// </summary>
        private static ValidateRulesException CreateValidationException(List<KeyValuePair<Rule, FailureRuleResult>> breakedRules)
        {
            string message = string.Format("{0}.{1}{1}{2}",
                Texts.SomeRulesToRunBusinessProcessIsNotPerformedMessage, Environment.NewLine,
                string.Join(Environment.NewLine, breakedRules
                    .SelectMany(r => r.Value.Details)
                    .Select(r => string.Format("{4}: {0}{3} {5}: {1}{3} {6}: {2}{3}",
                        r.Type, r.Name, r.Text, Environment.NewLine, CommonTexts.Class, CommonTexts.NameText, CommonTexts.Text))));

            throw new ValidateRulesException(message);
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitializeUsedExecutors();
            InitializeVariables();
        }

        /// <summary>
        /// Assigns an executor to every role set on the procedure, then to the author role, then
        /// overrides group roles named by predefined state executors. When searching, a role gets a
        /// user only if it resolves to exactly one connected internal user. For example, a role
        /// with two connected users gets null, but with one of them disconnected it gets the other.
        /// </summary>
        protected virtual void InitializeUsedExecutors()
        {
            User user = Connection.ClientView.GetUser();
            User executor = user;
            // Признак режима отладки процедуры
            bool debug = Procedure.IsDebugMode;
            // && binds tighter than ||, so single executors are searched for unless the procedure
            // is in debug mode and the current user is not a evretro. In that debug case every
            // role keeps the current user as its executor.
            bool searchUser = debug && user.IsSystem || !debug;

            var roles = Procedure.GetSetRoles(true);
            foreach (UserReferenceObject role in roles)
            {
                if (searchUser)
                {
                    executor = null;
                    // Disconnected users are removed before counting, so they never count toward
                    // the single-user rule.
                    List<User> users = role.GetAllInternalUsers(false).Where(o => !o.Class.IsDisconnectedUser).ToList();
                    if (users.Count == 1)
                    {
                        executor = users.First();
                    }
                }
                UsedExecutors.Add(role, executor);
            }

            // Роль автора всегда имеется
            UserReferenceObject author = Connection.References.Users.Find(WorkflowRole.Author);
            // The author role always gets the current user, whatever the debug or search mode.
            UsedExecutors.Add(author, user);
            // Reset to the current user, so when no search is made the predefined roles below also
            // get the current user.
            executor = user;
            //предустановленные исполнители состояний

            var predefinedExecutors = AvailablePredefinedExecutors;
            // Predefined executors are applied only when at least one exists and every item has an
            // executor. A single empty item skips them all.
            if (predefinedExecutors.Count != 0 && predefinedExecutors.All(o => o.Executor != null))
            {
                foreach (var predefinedExecutor in predefinedExecutors)
                {
                    var role = predefinedExecutor.Executor;
                    // Individual users and the author role are skipped. Only group roles are
                    // resolved, using the same single-user rule as above.
                    if (!role.IsUser && role.Guid != WorkflowRole.Author)
                    {
                        if (searchUser)
                        {
                            executor = null;
                            List<User> users = role.GetAllInternalUsers(false).Where(o => !o.Class.IsDisconnectedUser).ToList();
                            if (users.Count == 1)
                            {
                                executor = users.First();
                            }
                        }
                        // The indexer overwrites any executor assigned to this role in the first
                        // loop.
                        UsedExecutors[role] = executor;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the set on first call. Later calls rebuild only when the managed states differ
        /// from the stored ones, compared in both directions. For example, stored {S1, S2} against
        /// current {S1} misses S2 and triggers a rebuild, while both sets being empty keeps the
        /// current data.
        /// </summary>
        private void LoadAvailableUsedExecutors()
        {
            if (_availableUsedExecutors == null)
            {
                InitializeAvailableUsedExecutors();
                return;
            }

            HashSet<StateObject> managedStates = GetManagedStates(false);
            bool isFirstEmpty = managedStates.Count == 0;
            bool isSecondEmpty = _availableUsedExecutorsStates.Count == 0;
            if (isFirstEmpty && isSecondEmpty)
            {
                return;
            }

            if (isFirstEmpty || isSecondEmpty ||
                _availableUsedExecutorsStates.Any(s => !managedStates.Contains(s)) ||
                managedStates.Any(s => !_availableUsedExecutorsStates.Contains(s)))
            {
                InitializeAvailableUsedExecutors(managedStates);
                return;
            }
        }

        /// <summary>
        /// The managedStates parameter lets a caller that already fetched the states avoid a second
        /// GetManagedStates call.
        /// </summary>
        private void InitializeAvailableUsedExecutors(HashSet<StateObject> managedStates = null)
        {
            _availableUsedExecutors = new RoleExecutorCollection();

            if (managedStates == null)
            {
                managedStates = GetManagedStates(false);
            }

            // Keeps the role sets of the procedure itself and of managed states. Role sets of
            // other states are dropped.
            Dictionary<ISupportRoles, HashSet<UserReferenceObject>> stateRoles = Procedure.GetSetRolesMap(true)
                .Where(r => (r.Key is ProcedureReferenceObject) || (r.Key is StateObject state && managedStates.Contains(state)))
                .ToDictionary(p => p.Key, p => p.Value);

            // Each predefined executor's role is added to its state's set even if that state is
            // not managed. That state then also becomes part of the tracked state keys.
            foreach (PredefinedExecutorItem item in 
                AvailablePredefinedExecutors.Where(e => e.Executor != null))
            {
                ISupportRoles state = (ISupportRoles)item.State;
                if (!stateRoles.ContainsKey(state))
                {
                    stateRoles.Add(state, new HashSet<UserReferenceObject>());
                }
                stateRoles[state].Add(item.Executor);
            }

            // Only StateObject keys are remembered, and the procedure key is left out. The change
            // check in LoadAvailableUsedExecutors therefore compares states only.
            _availableUsedExecutorsStates = new HashSet<StateObject>(stateRoles.Select(r => r.Key).OfType<StateObject>());

            // Merges the collected roles with every predefined group executor, removes duplicates
            // and drops individual users, leaving only group roles.
            var roles = stateRoles.SelectMany(r => r.Value).Union(
                PredefinedExecutors.Where(e => e.Executor != null && !e.Executor.IsUser)
                    .Select(e => e.Executor))
                .Distinct()
                .Where(r => !r.IsUser)
                .ToArray();

            for (int i = 0; i < roles.Length; i++)
            {
                UserReferenceObject role = roles[i];
                // Reuses the item from UsedExecutors when the role is there, keeping its chosen
                // user. Otherwise the role is added with no user.
                RoleExecutorCollectionItem previous = UsedExecutors.FirstOrDefault(e => e.Role == role);
                if (previous != null)
                {
                    _availableUsedExecutors.Add(previous);
                }
                else
                {
                    _availableUsedExecutors.Add(role, default(User));
                }
            }

            // The author item is appended last. First throws when UsedExecutors has no author
            // entry, so InitializeUsedExecutors must have run before this.
            _availableUsedExecutors.Add(UsedExecutors.First(re => re.Role.Guid == WorkflowRole.Author));
        }

        internal void InitializeVariables()
        {
            // Fills Variables from the procedure's variable definitions, then attaches a
            // collection context for the procedure.
            BaseVariablesHelper.CreateVariablesCollection(Variables, Procedure, null, null);
            Variables.Context = new ProcessVariableCollectionContext(Procedure, null, null);
        }

        /// <summary>
        /// Overwrites the executor for each role the process reports. Roles the process does not
        /// report keep their current executor, and a null process changes nothing.
        /// </summary>
        internal void CopyUsedExecutorsFrom(WorkflowReferenceObject process)
        {
            if (process == null)
            {
                return;
            }

            foreach (WorkflowReferenceObject.RoleExecutor executor in process.GetRoleExecutorsData())
            {
                UsedExecutors[executor.Role] = executor.User;
            }
        }

        /// <summary>
        /// Merges another context into this one: its name, executors that have a role, predefined
        /// executors, roles maps not already held, and both dictionaries. On a key clash the source
        /// wins, and a null context changes nothing.
        /// </summary>
        internal void CopyDataFrom(CreateWorkflowContext context)
        {
            if (context == null)
            {
                return;
            }

            // This goes through the setter, so a name bound to a variable also updates that
            // variable. Reading the source's name may compute it on the source context.
            ProcessName = context.ProcessName;
            foreach (RoleExecutorCollectionItem roleExecutor in context.UsedExecutors.Where(e => e.Role != null))
            {
                UsedExecutors[roleExecutor.Role] = roleExecutor.User;
            }

            foreach (PredefinedExecutorItem predefinedExecutor in context.PredefinedExecutors)
            {
                PredefinedExecutors[predefinedExecutor.State] = predefinedExecutor.Executor;
            }

            foreach (var rolesMap in context.RolesMaps)
            {
                if (!RolesMaps.Contains(rolesMap))
                {
                    RolesMaps.Add(rolesMap);
                }
            }

            foreach (var role in context.AdditionalRoles)
            {
                AdditionalRoles[role.Key] = role.Value;
            }

            foreach (var conflictRolesMap in context.ConflictRolesMap)
            {
                ConflictRolesMap[conflictRolesMap.Key] = conflictRolesMap.Value;
            }
        }

        /// <summary>
        /// Looks the name up in the related collection for a new procedure context. It returns null
        /// when that related collection is null or the name is not found.
        /// </summary>
        internal virtual ProcessVariable FindVariable(string variableName)
        {
            if (this.Variables == null)
            {
                return null;
            }

            return this.Variables.GetRelatedCollection(new ProcessVariableCollectionContext(Procedure, null, null))
                ?.Find(variableName);
        }

        /// <summary>
        /// Roles maps are searched only when the procedure has roles in its set. Subclasses can
        /// change this test.
        /// </summary>
        protected virtual bool IsInitializeRolesMaps()
        {
            return Procedure.HaveRolesInSet();
        }

        /// <summary>
        /// Queries roles maps with a condition matching a reference type of the process objects,
        /// carrying a user filter, or listing users. Each map not yet accepted is then checked
        /// against the current user and the objects. A map with no conditions is accepted outright.
        /// </summary>
        private void InitializeRolesMaps()
        {
            if (!IsInitializeRolesMaps())
            {
                return;
            }

            ReferenceObject[] objects = GetObjects();

            TypicalRolesMapsReference reference = new TypicalRolesMapsReference(Procedure.Reference.ParameterGroup.Connection);

            using (Filter filter = new Filter(reference.ParameterGroup.ReferenceInfo))
            {
                ParameterGroup conditionGroup = reference.ParameterGroup.OneToManyTables
                    .Find(TypicalRolesMapsReferenceObject.GroupKeys.Conditions);

                // The reference-type term is added only when there are objects. The two user terms
                // that follow are joined with Or.
                ReferencePath path = null;
                if (objects.Length > 0)
                {
                    path = new ReferencePath(reference.ParameterGroup.ReferenceInfo);
                    path.AddGroup(conditionGroup);
                    path.AddParameter(conditionGroup.OneToOneParameters.Find(Conditions.RolesMapConditionsReferenceObject.FieldKeys.ReferenceId));
                    // The compared values are the distinct reference GUIDs of the process objects.
                    filter.Terms.Add(new ReferenceObjectTerm
                    {
                        Path = path,
                        Operator = ComparisonOperator.IsOneOf,
                        Value = objects.Select(o => o.Reference.ParameterGroup.ReferenceInfo.Guid).Distinct().ToArray()
                    });
                }

                path = new ReferencePath(reference.ParameterGroup.ReferenceInfo);
                path.AddGroup(conditionGroup);
                path.AddParameter(conditionGroup.OneToOneParameters.Find(Conditions.RolesMapConditionsReferenceObject.FieldKeys.UserCondition));
                filter.Terms.Add(new ReferenceObjectTerm(LogicalOperator.Or)
                {
                    Path = path,
                    Operator = ComparisonOperator.IsNotEmptyString
                });

                path = new ReferencePath(reference.ParameterGroup.ReferenceInfo);
                path.AddGroup(conditionGroup);
                path.AddGroup(conditionGroup.OneToManyLinks.Find(Conditions.RolesMapConditionsReferenceObject.RelationKeys.Users));
                filter.Terms.Add(new ReferenceObjectTerm(LogicalOperator.Or)
                {
                    Path = path,
                    Operator = ComparisonOperator.IsNotNull
                });

                // Distinct ensures each map appears once in the result.
                var objFilter =
                    reference.Find(filter)
                        .OfType<TypicalRolesMapsReferenceObject>()
                        .Distinct()
                        .ToArray();

                User user = Procedure.Reference.ParameterGroup.Connection.ClientView.GetUser();
                foreach (TypicalRolesMapsReferenceObject rolesMaps in objFilter.Where(o => !RolesMaps.Contains(o)))
                {
                    // A map is accepted when any one of its conditions passes, and the loop stops
                    // at the first that does.
                    bool result = rolesMaps.Conditions.Length == 0;
                    foreach (var condition in rolesMaps.Conditions)
                    {
                        IEnumerable<User> storageUsers = condition.StorageUsers;

                        // A user list applies when users are stored or UseUsers is set. The list
                        // check passes when the user is listed and UseUsers is set, or not listed
                        // and UseUsers is clear. For example, an unlisted user with UseUsers clear
                        // and one other user stored passes.
                        bool useUsers = storageUsers.Any() || condition.UseUsers;

                        // Входит ли текущий пользователь в список пользователей условия
                        bool isUser = storageUsers.Contains(user);

                        // Условие по списку пользователей выполнено
                        bool isUserCondition = useUsers && ((isUser && condition.UseUsers) || (!isUser && !condition.UseUsers));

                        bool isUserConditionResult = false;
                        bool validConditionUser = false;

                        // The stored user filter is tried only when the list check did not pass. A
                        // filter that fails to deserialise counts as absent.
                        if (!isUserCondition)
                        {
                            using (Filter conditionUserFilter =
                                Filter.Deserialize(condition.UserCondition.Value, user.Reference.ParameterGroup.Connection))
                            {
                                if (conditionUserFilter != null)
                                {
                                    validConditionUser = true;
                                    isUserConditionResult = conditionUserFilter.Match(user);
                                }
                            }
                        }

                        // When neither a user list nor a valid user filter applies, the user part
                        // sets no requirement. Otherwise, if the user part fails, checking moves
                        // on to the next condition.
                        if (useUsers || validConditionUser)
                        {
                            result = isUserCondition || isUserConditionResult;
                            if (!result)
                            {
                                continue;
                            }
                        }

                        // A condition with no reference id accepts the map once its user part has
                        // passed.
                        if (condition.ReferenceId.IsEmpty)
                        {
                            result = true;
                            break;
                        }

                        using (Filter conditionFilter = Filter.Deserialize(condition.Condition, Procedure.Reference.ParameterGroup.Connection))
                        {
                            bool validFilter = conditionFilter != null;

                            // With no process objects, the condition passes without any object
                            // check.
                            result = objects.Length == 0;
                            if (result)
                            {
                                break;
                            }

                            foreach (ReferenceObject obj in objects)
                            {
                                // Only objects from the condition's reference are checked. A
                                // missing or unreadable filter accepts any such object.
                                if (obj.Reference.ParameterGroup.ReferenceInfo.Guid == condition.ReferenceId)
                                {
                                    if (!validFilter || (conditionFilter.Match(obj)))
                                    {
                                        result = true;
                                        break;
                                    }
                                }
                            }
                            if (result)
                            {
                                break;
                            }
                        }
                    }

                    // Accepted maps are appended. Maps accepted earlier stay, because the loop
                    // skipped them.
                    if (result)
                    {
                        RolesMaps.Add(rolesMaps);
                    }
                }
            }
        }

        /// <summary>
        /// Each call can only add maps to RolesMaps and never removes any.
        /// </summary>
        public void UpdateRolesMaps()
        {
            InitializeRolesMaps();
        }

        /// <summary>
        /// Marked obsolete as an error, so calls fail at compile time. If reached some other way,
        /// the body throws NotSupportedException.
        /// </summary>
        [Obsolete("Use Procedure.GetEventHandlers()", true)]
        public IEnumerable<KeyValuePair<ReferenceObject, IEnumerable<ProcessEventHandlerCollection>>> GetHandlers()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same as the overload above: obsolete as an error and always throwing
        /// NotSupportedException.
        /// </summary>
        [Obsolete("Use Procedure.GetEventHandlers()", true)]
        public IEnumerable<ProcessEventHandlerCollection> GetHandlers(ReferenceObject ro)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

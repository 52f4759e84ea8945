/*
 * A workflow state that waits for a notification to be sent and lets users decide on it. Its
 * parameters and links are read from ParameterValues and the link managers under fixed Guid keys:
 * decision access mode, duration, duration override, allowed users and calendar. CheckIsDeny turns
 * the allowed-users link into concrete users through an event context, then uses that set as an
 * allow list or a deny list depending on the access mode. The Exit overloads check the active
 * action against this state, clear cached active actions, build exit context data and raise the
 * exit event. ResetEntries and ChangeEntry keep the duration override in step with entry changes,
 * opening a change session only when none is already open.
 */
namespace SelroLia.DOCs.Model.References.Procedures
{
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

    /// <summary>
    /// Представляет объект типа состояние.
    /// Состояние ожидания отправки уведомления.
    /// </summary>
    public class WaitNotificationObject : StateObject, ISupportDialogs
    {
        #region Поля

        /// <summary>
        /// Keys into ParameterValues; each property below casts the looked-up value to one
        /// parameter type, so each key must map to a parameter of that type.
        /// </summary>
        public class Fields
        {
            /// <summary>
            /// Предоставить возможность принимать решение об отправке уведомления
            /// </summary>
            public static readonly Guid SolutionAccess = new Guid("20748cab-5efc-4bce-be95-2a72b8fbbd64");

            /// <summary>
            /// Длительность отправки уведомления
            /// </summary>
            public static readonly Guid Duration = new Guid("2e136196-cd26-4186-a98a-69a54ff4bb88");

            /// <summary>
            /// Если задано, то оно имеет приоритет над значением длительности из параметра Длительность
            /// </summary>
            public static readonly Guid DurationException = new Guid("6cfe6b4c-57cb-4b72-a24a-5160b245aa46");
        }

        #endregion

        #region Связи

        /// <summary>
        /// Keys of the link groups that hold the allowed users and the calendar for counting the
        /// duration.
        /// </summary>
        public class Relations
        {
            /// <summary>
            /// Пользователи, которым доступно состояние
            /// </summary>
            public static readonly Guid UsersAccess = new Guid("125d505c-1f9e-405f-bfef-1dfd7d1888e9");
            
            /// <summary>
            /// Календарь для отсчёта длительности
            /// </summary>
            public static readonly Guid Calendar = new Guid("187ce987-4fe0-4f12-96da-3f4ad765c2aa");
        }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Internal, so instances are only created inside this assembly, each bound to the given
        /// state reference.
        /// </summary>
        internal WaitNotificationObject(StateReference reference)
            : base(reference)
        {
        }

        #endregion

        #region Реализация DesktopObject

        /// <inheritdoc/>
        public override bool IsUserDecides
        {
            // Always true, so this state is always treated as one where a user makes the decision.
            get
            {
                return true;
            }
        }

        #endregion

        #region Реализация StateObject

        /// <inheritdoc/>
        public override bool SupportSolutions => true;

        #endregion

        #region Параметры

        /// <summary>
        /// Предоставить возможность принимать решение об отправке уведомления.
        /// </summary>
        public Int32Parameter SolutionAccess => (Int32Parameter)ParameterValues[Fields.SolutionAccess];

        #endregion

        #region Отношения

        /// <summary>
        /// Пользователи, которым доступно состояние.
        /// </summary>
        public OneToManyRelation UsersAccessLink => ((RelationManager<OneToManyRelation>)Links.ToMany)[Relations.UsersAccess];

        /// <summary>
        /// Пользователи, которым доступно состояние.
        /// </summary>
        public UserReferenceObject[] UsersAccess => UsersAccessLink.OfType<UserReferenceObject>().ToArray();

        /// <summary>
        /// Пользователи, которым доступно состояние.
        /// </summary>
        public IEnumerable<UserReferenceObject> StorageUsersAccess => this.GetStorageLinkedObjects<UserReferenceObject>(Relations.UsersAccess);

        /// <summary>
        /// Длительность отправки уведомления.
        /// </summary>
        public DurationParameter Duration => (DurationParameter)ParameterValues[Fields.Duration];

        /// <summary>
        /// Если задано, то оно имеет приоритет над значением длительности из параметра Длительность.
        /// </summary>
        public GuidParameter DurationException => (GuidParameter)ParameterValues[Fields.DurationException];

        /// <summary>
        /// Календарь для отсчёта длительности.
        /// </summary>
        public CalendarReferenceObject Calendar
        {
            // The as cast yields null both when no calendar is linked and when the linked object
            // is not a calendar.
            get => GetObject(Relations.Calendar) as CalendarReferenceObject;
            // Writes the link through SetLinkedObject; the getter reads it back through GetObject.
            set => SetLinkedObject(Relations.Calendar, value);
        }

        /// <summary>
        /// Календарь для отсчёта длительности.
        /// </summary>
        public CalendarReferenceObject StorageCalendar => this.GetStorageLinkedObject<CalendarReferenceObject>(Relations.Calendar);

        #endregion

        #region Методы

        /// <summary>
        /// Проверяет, заполнены ли основные параметры состояния.
        /// </summary>
        /// <inheritdoc/>
        internal override CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems, Dictionary<Guid, bool> checkedData)
        {
            // Add returns false for an already visited state, so a rule walk that reaches this
            // state again returns Success and reports its errors only once.
            if (!checkedItems.Add(Guid))
            {
                return CheckRuleResult.Success;
            }

            List<FailureRuleResultDetail> errors = new List<FailureRuleResultDetail>();

            // An empty stored user list is an error only in allow mode (non-zero SolutionAccess);
            // in deny mode (0) an empty list simply denies nobody.
            if (SolutionAccess.Value != 0 && !StorageUsersAccess.Any())
            {
                // The error is skipped when GetParameterValue returns a non-null value for either
                // the user link or the access parameter.
                if (GetParameterValue(this, Relations.UsersAccess) == null &&
                    GetParameterValue(this, Fields.SolutionAccess) == null)
                {
                    errors.Add(new EmptyToManyRelationResultDetail(this, UsersAccessLink.LinkGroup));
                }
            }

            return CheckRuleResult.Get(errors);
        }

        /// <inheritdoc/>
        public bool CheckIsDeny(ActiveActionReferenceObject activeAction, User user)
        {
            if (activeAction == null)
            {
                throw new ArgumentNullException(nameof(activeAction));
            }

            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            var process = activeAction.StorageProcess;

            // An active action with no stored process is always denied.
            if (process == null)
            {
                return true;
            }

            // в режиме отладки, проверяем условия отправки только для пользователя, запустившего процесс
            if (OwnerProcedure.IsDebugMode)
            {
                // In debug mode the access list and mode are ignored: only the owner of the
                // process is allowed.
                return user != process.GetOwner();
            }

            (process.ExtendedDataAdapter as ProcessExtendedDataAdapter)?.UnregisterExtendedDataManager();
            // The user link is evaluated through an event context built for this state and active
            // action, not read from storage as in IsMainParametersSet.
            var data = new StateContextData(this, activeAction);
            var eventContext = new EventContext(this, data);

            var users = eventContext
                .GetToManyValue<UserReferenceObject>(this, Relations.UsersAccess);

            // A linked entry whose Guid equals WorkflowRole.Author is treated as the author role,
            // not as one concrete user.
            UserReferenceObject author = users
                .FirstOrDefault(u => u.Guid == WorkflowRole.Author);

            // Direct users are kept as they are; every non-user entry is expanded to its internal
            // users, with disconnected users dropped, and Union merges both without duplicates.
            var nominatedUsers = users.OfType<User>()
                .Union(users.Where(o => !o.IsUser)
                    .SelectMany(o => o.GetAllInternalUsers(false)
                        .Where(u => !u.Class.IsDisconnectedUser)));

            // The author role is resolved to the users executing that role only when the process
            // is a workflow; in any other case it adds no users.
            var authorUsers = (author != null && process is WorkflowReferenceObject workflow)
                ? workflow.GetRoleExecutorsData().Where(e => e.Role.Guid == author.Guid).Select(e => e.User)
                : Array.Empty<User>();

            var users2 = nominatedUsers.Union(authorUsers).Distinct();

            // Example: with mode 0 a listed user gets true (denied) and an unlisted user false;
            // with any non-zero mode a listed user gets false and an unlisted user true.
            if (SolutionAccess.Value == 0)
            {
                // доступ запрещается указанным пользователям
                if (users2.Contains(user))
                {
                    return true;
                }
            }
            else
            {
                // доступ разрешается только указанным пользователям
                if (!users2.Contains(user))
                {
                    return true;
                }
            }

            // Reached when the user passes the check for the current mode, so access is not
            // denied.
            return false;
        }

        /// <inheritdoc/>
        public override void ResetEntries(IEnumerable<Guid> set)
        {
            // Records whether this method owns the change session, so it only ends or cancels a
            // session it opened itself and leaves a caller's open session alone.
            var internalChanges = !Changing;

            try
            {
                // срок исполнения действия
                if (!set.Contains((Guid)DurationException))
                {
                    if (!Changing)
                    {
                        BeginChanges(false);
                    }

                    DurationException.Value = Guid.Empty;
                }

                // If no change was needed no session was opened, Changing stays false and
                // EndChanges is skipped.
                if (internalChanges && Changing)
                {
                    EndChanges();
                }
            }
            catch
            {
                // On failure a session this method opened is cancelled, then the original
                // exception is rethrown.
                if (internalChanges && Changing)
                {
                    CancelChanges();
                }

                throw;
            }
        }

        /// <inheritdoc/>
        public override void ChangeEntry(Guid oldGuid, Guid newGuid)
        {
            // The base class handles its own entries first; this override then follows the
            // replaced entry in the duration override.
            base.ChangeEntry(oldGuid, newGuid);

            var internalChanges = !Changing;

            try
            {
                // срок исполнения действия
                if ((Guid)DurationException == oldGuid)
                {
                    if (!Changing)
                    {
                        BeginChanges(false);
                    }

                    DurationException.Value = newGuid;
                }

                // Same session rule as in ResetEntries: end only a session this call opened.
                if (internalChanges && Changing)
                {
                    EndChanges();
                }
            }
            catch
            {
                if (internalChanges && Changing)
                {
                    CancelChanges();
                }

                throw;
            }
        }


        /// <inheritdoc/>
        public bool Exit(
            ActiveActionReferenceObject activeAction,
            IReadOnlyCollection<ReferenceObject> objects,
            IReadOnlyCollection<Guid> transitions,
            User user,
            string comment,
            ProcessVariableCollection variablesChanges)
        {
            // Forwards to the full overload with no next-user information.
            return Exit(activeAction, objects, transitions, null, user, comment, variablesChanges);
        }

        /// <inheritdoc/>
        public bool Exit(
            ActiveActionReferenceObject activeAction,
            IReadOnlyCollection<ReferenceObject> objects,
            IReadOnlyCollection<Guid> transitions,
            IReadOnlyCollection<NextUserInfo> nextUsers,
            User user,
            string comment,
            ProcessVariableCollection variablesChanges)
        {
            // Returns false without raising any event when the active action is missing, belongs
            // to another step, or no objects are given.
            if (activeAction == null || (Guid)activeAction.StepGuid != Guid || objects.IsNullOrEmpty())
            {
                return false;
            }

            // Cached active actions for objects are cleared before the exit event runs.
            ActiveActionsReference.ClearCachedActiveActionsForObjects(Reference.Connection);

            var data = CreateExitStateContextData(
                this, activeAction, objects, transitions, nextUsers, user, comment, variablesChanges);

            // The result of running the exit event is returned as the result of Exit.
            return DoEventAction(data, ExitEventName);
        }

        /// <inheritdoc/>
        public bool Exit(ExitWaitNotificationContextData data)
        {
            if (data == null)
            {
                return false;
            }

            // Unlike the other overload, objects are not checked here; the prepared data is used
            // as it is.
            if (data.ActiveAction == null || (Guid)data.ActiveAction.StepGuid != Guid)
            {
                return false;
            }

            ActiveActionsReference.ClearCachedActiveActionsForObjects(Reference.Connection);

            return DoEventAction(data, ExitEventName);
        }

        /// <summary>
        /// Создаёт данные выполнения действия выхода из состояния.
        /// </summary>
        /// <remarks>
        /// Этот метод является переопределяемым.
        /// </remarks>
        protected virtual StateContextData CreateExitStateContextData(
            StateObject state,
            ActiveActionReferenceObject activeAction,
            IReadOnlyCollection<ReferenceObject> objects,
            IReadOnlyCollection<Guid> transitions,
            IReadOnlyCollection<NextUserInfo> nextUsers,
            User executor,
            string comment,
            ProcessVariableCollection variablesChanges)
        {
            // Calls the nine-argument override with this state; the as cast only succeeds while
            // that override returns ExitWaitNotificationContextData.
            var result = CreateExitStateContextData(
                this,
                activeAction,
                transitions,
                null,
                nextUsers,
                variablesChanges,
                null,
                executor,
                null) as ExitWaitNotificationContextData;

            // Each object is added through ObjectInfo.Create with both flags set to true.
            foreach (var obj in objects)
            {
                result.Objects.Add(ObjectInfo.Create(obj, true, true));
            }

            // A null or empty comment leaves Comment at the value the data was created with.
            if (!string.IsNullOrEmpty(comment))
            {
                result.Comment = comment;
            }

            return result;
        }

        /// <inheritdoc/>
        protected override StateContextData CreateExitStateContextData(
            StateObject state,
            ActiveActionReferenceObject activeAction,
            IReadOnlyCollection<Guid> transitions,
            IReadOnlyCollection<ObjectInfo> nextObjects,
            IReadOnlyCollection<NextUserInfo> nextUsers,
            ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges,
            User executor,
            IReadOnlyCollection<CommentInfo> comments)
        {
            // A state that is not a WaitNotificationObject becomes null through the as cast;
            // MakeDecisionTime is the local DateTime.Now at the moment the data is built, and
            // comments go through CommentInfo.Check.
            return new ExitWaitNotificationContextData(state as WaitNotificationObject, activeAction, executor)
            {
                TransitionGuids = transitions?.TakeList(),
                NextObjects = nextObjects?.TakeList(),
                NextUsers = nextUsers?.TakeList(),
                VariableChanges = variableChanges,
                LocalVariableChanges = localVariableChanges,
                Executor = executor,
                Comments = CommentInfo.Check(comments),
                MakeDecisionTime = DateTime.Now
            };
        }

        #endregion

        #region Реализация ISupportDialogs

        /// <summary>
        /// Explicit interface members expose the owning procedure and its dialogs only through
        /// ISupportDialogs.
        /// </summary>
        ProcedureReferenceObject ISupportDialogs.Procedure => OwnerProcedure;

        DialogUsingCollection ISupportDialogs.Dialogs => Dialogs;

        #endregion
    }
}

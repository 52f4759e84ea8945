/*
 * Handles the server-side Enter and Exit events of work states. Enter raises the enter-state
 * event, works out the task duration, resolves and checks executors, then sends the task either as
 * a mail task or as an assignment, depending on the process send mode. After a successful send it
 * registers executors and both durations from the start date that the send reports. Exit handles
 * replan requests on their own path. Otherwise it updates variables, resolves the chosen branches,
 * clears pending server tasks on administrative exits, and walks each branch, ending the current
 * step at most once.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common.Extensions;
    using Contexts;
    using Contexts.Data;
    using Contexts.Data.Internal;
    using Objects;
    using Objects.Exceptions;
    using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
    using SelroLia.DOCs.Model.Processes.Dispatching;
    using SelroLia.DOCs.Model.Processes.Mail;
    using SelroLia.DOCs.Model.Processes.Mail.Extensions;
    using SelroLia.DOCs.Model.Processes.Events.Handlers;
    using SelroLia.DOCs.Model.Processes.Notification;
    using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal;
    using SelroLia.DOCs.Model.References.ActiveAction;
    using SelroLia.DOCs.Model.References.ActiveActions;
    using SelroLia.DOCs.Model.References.Assignments;
    using SelroLia.DOCs.Model.References.Procedures;
    using SelroLia.DOCs.Model.References.Users;

    // ReSharper disable once ClassNeverInstantiated.Global
    // Вызывается с помощью Reflection через метод Register
    internal sealed class WorkEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        #region ProcessSystemEventHandlerProviderItem'3

        /// <summary>
        /// Регистрирует обработчики событий состояния работы
        /// </summary>
        protected override void RegisterDelegates()
        {
            // Both handlers are bound to the work state key, so Enter receives StateContextData
            // and Exit receives ExitUserStateContextData only for work states.
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Work);
            Register<EventContext, ExitUserStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Work);
        }

        #endregion

        #region Work's event handlers

        /// <summary>
        /// Name under which the Enter delegate is registered.
        /// </summary>
        private const string _enterEventHandlerName = "\"Work\" state \"Enter\" event handler";

        /// <summary>
        /// Обработчик события входа в состояние работы (на уровне сервера)
        /// </summary>
        /// <param name="context">
        /// Контекст события
        /// </param>
        /// <param name="data">
        /// Дополнительные данные контекста
        /// </param>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();

            // A false result from the enter-state event stops the handler before any duration,
            // executor or task work is done.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false, true))
            {
                return;
            }

            // The cast relies on the handler being registered for work states. Any other state
            // object would throw InvalidCastException here.
            WorkObject state = (WorkObject)data.State;
            ActiveActionData currentActionData = data.ActiveAction.GetData();

            // Подсчёт длительности
            DateTime? duration = ProcessNativeManager.CalculateDuration(context, state, WorkObject.Fields.Duration, WorkObject.Relations.Calendar);
            // Получение ответственных
            bool indirectExecutor = !state.ExecutorProvider.IsEmpty && state.ExecutorProvider.Value != Guid.Empty;
            // The executor provider counts as set only when it has a value and that value isn't
            // Guid.Empty. In that case executors come from the indirect manager. Otherwise they
            // are read from the state and the process.
            List<User> executors = indirectExecutor
                ? IndirectExecutorsManager.GetExecutors(context, data, state).ToList()
                : EventHandlerHelper.GetExecutors(context, state, data.Process);
            // When the executor check fails, no task is created. The state's NoExecutorException
            // flag is passed to the check.
            if (!EventHandlerHelper.CheckExecutors(executors, data, state.NoExecutorException))
            {
                return;
            }

            // Получение предопределённых исполнителей
            PredefinedExecutorReferenceObject[] predefinedExecutors = data.Process.PredefinedExecutors;
            // Получение ветвей
            BranchObject[] branches = state.StateBranches;

            // Because && binds tighter than ||, a matching work state (CheckExecutorType 2) counts
            // in either of two cases. It counts if it has no solutions and is the target of one of
            // this state's branches. It also counts if one of its solutions equals a branch guid,
            // as long as it either doesn't reuse executors or has no predefined executor. For
            // example, a state with no solutions that is targeted by a branch gives true whatever
            // its ReUseExecutor is. The result is passed to SendTask as isSetNextUser.
            bool hasInitSolutions = state.OwnerProcedure.ProcedureStatesReference
                .FindByClass<WorkObject>(StateTypes.Keys.Work)
                .Where(w => w.CheckExecutorType.Value == 2)
                .Any(w =>
                    (w.Solutions.Length == 0 && branches.Select(b => b.TargetState.Value).Contains(w.Guid)) ||
                    w.Solutions.Select(s => s.Solution.Value).Any(g => branches.Select(b => b.Guid).Contains(g)) &&
                    (!w.ReUseExecutor ||
                        !predefinedExecutors.Any(e => e.State.Value == w.Guid)));

            // Создание задачи
            User sender = EventHandlerHelper.GetSender(context, data, WorkObject.Relations.Sender);

            // Called back by the sender with the new task id. It stores runtime data with that id
            // and the resolved executors, then saves the context data.
            Action<ActiveActionData, int> beforeSendAction = (activeActionData, taskId) =>
            {
                ActiveActionManager.SetRuntimeData(activeActionData, taskId, executors);
                EventHandlerHelper.SaveData(activeActionData, data);
            };

            // A false result ends the handler, so executors and durations are registered only
            // after a successful send.
            if (!SendTask(
                context, 
                data, 
                currentActionData, 
                sender, 
                executors, 
                out DateTime startDate, 
                duration,
                hasInitSolutions,
                beforeSendAction))
            {
                return;
            }

            // Executors are registered here only when there is exactly one executor and the state
            // has no custom acceptance.
            if (executors.Count == 1 && !state.CustomAccept)
            {
                EventsManager.Executors.Register(executors);
            }

            // The local duration is counted from the start date that SendTask reports.
            EventsManager.Duration.Register(data, startDate, duration);

            // The global duration uses the GlobalDuration field, the same calendar relation and an
            // extra true argument. It is registered from the same start date.
            DateTime? globalDuration = ProcessNativeManager.CalculateDuration(context, state, WorkObject.Fields.GlobalDuration, WorkObject.Relations.Calendar, true);
            EventsManager.Duration.RegisterGlobal(data, startDate, globalDuration);
        }

        /// <summary>
        /// Отправляет задачу исполнителю
        /// </summary>
        /// <param name="context">
        /// Контекст события
        /// </param>
        /// <param name="data">
        /// Данные контекста
        /// </param>
        /// <param name="activeActionData">
        /// Данные для создания экземпляра activeAction
        /// </param>
        /// <param name="sender">
        /// Инициатор
        /// </param>
        /// <param name="executors">
        /// Список исполнителей
        /// </param>
        /// <param name="startDate">
        /// Дата и время начала выполнения задачи
        /// </param>
        /// <param name="endDate">
        /// Дата и время, до которых разрешено выполнять задачу
        /// </param>
        /// <param name="isSetNextUser">
        /// Устанавливает получателей на этапе формирования задачи
        /// </param>
        /// <param name="beforeSendAction">
        /// Выполняет действия перед отправкой задачи
        /// </param>
        /// <returns>
        /// true, если поток выполнения должен быть приостановлен 
        /// (в других случая код выполнения нужно немедленно завершить).
        /// </returns>
        private static bool SendTask(
            EventContext context,
            StateContextData data,
            ActiveActionData activeActionData,
            User sender,
            List<User> executors,
            out DateTime startDate,
            DateTime? endDate,
            bool isSetNextUser,
            Action<ActiveActionData, int> beforeSendAction)
        {
            // The send mode is taken from the process, so all work states of one process use the
            // same delivery path.
            TaskSendMode sendMode = data.Process.TaskSendMode;
            switch (sendMode)
            {
                case TaskSendMode.MailTasks:
                    // The mail task is disposed when the using block ends. SetParameters must run
                    // before StartDate is read, because the start date comes from the configured
                    // task.
                    using (WorkMailTask task = new WorkMailTask(context.Connection))
                    {
                        // Инициализация свойств объекта задачи для создания письма.
                        task.SetParameters(context, data, activeActionData, sender, executors, endDate, isSetNextUser);
                        startDate = task.StartDate.Value;
                        return task.SendTask(data, activeActionData, beforeSendAction);
                    }

                case TaskSendMode.Assignments:
                    // For assignments, the start date is read before the parameters are applied.
                    // SetParameters is handed to SendTask as a delegate rather than called here.
                    WorkProcessAssignmentReferenceObject assignment = AssignmentManager.Create<WorkProcessAssignmentReferenceObject>(data);
                    assignment.SetDependentTask(activeActionData);

                    startDate = assignment.StartDate;

                    return assignment.SendTask(
                        data, 
                        activeActionData, 
                        beforeSendAction,
                        () => assignment.SetParameters(context, data, activeActionData, sender, executors, endDate, isSetNextUser));

                default:
                    // Any mode other than mail tasks or assignments throws, with the mode's text
                    // as the message.
                    throw new NotSupportedException(data.Process.TaskSendMode.EnumToString());
            }
        }

        /// <summary>
        /// Name under which the Exit delegate is registered.
        /// </summary>
        private const string _exitEventHandlerName = "\"Work\" state \"Exit\" event handler";

        /// <summary>
        /// Обработчик события выхода из состояния работы
        /// </summary>
        /// <param name="context">
        /// Контекст события
        /// </param>
        /// <param name="data">
        /// Дополнительные данные контекста
        /// </param>
        public void Exit(EventContext context, ExitUserStateContextData data)
        {
            // Exit does nothing at all when CheckExecuting returns false.
            if (!CheckExecuting())
            {
                return;
            }

            // Обработка события выбора "Повторить еще раз" в почтовом письме обработчика исключений
            if (data is ReplanExitStateContextData replanExitStateData)
            {
                // A replan request is handled entirely by the mail manager. Variables, branches
                // and transitions are skipped.
                ExceptionHandlerMailManager.Replan(context, replanExitStateData);
                return;
            }

            UpdateVariables();
            UpdateLocalVariables();

            SetNextUsers();
            // When no transitions can be resolved, the handler stops here, after variables and
            // next users have already been updated.
            if (!EventHandlerHelper.TryGetTransitions(data, out HashSet<BranchObject> branches))
            {
                return;
            }

            // Удаление заданий состояния до отправки заданий по переходам, 
            // чтобы они не были удалены после вызова UpdateInitiallyStartedLongActions(false) и TargetState.Enter->Pair->EndPrevious->TaskCompleted->RegisterIfNoTasks(context.Task).
            if (data is AdministrativeExitStateContextData)
            {
                // Picks this process's server tasks that belong to the current notification task
                // and whose action data refer to the same active action.
                var tasks = new ProcessServerTaskManager(context.Connection).GetTasks(data.ProcessGuid)
                    .Where(t =>
                        t.Guid == NotificationsManager.CurrentTask.Guid &&
                        t.Action is ProcessesTaskAction processAction &&
                        processAction.Data is ProcessActionContextData actionData &&
                        actionData.ActiveActionGuid == data.ActiveActionGuid)
                    .ToArray();

                WorkflowDispatcher.DeleteSequenceTasks(tasks);
                // Process action tasks for this action are also cancelled, asynchronously.
                TaskManager.CancelProcessActionTasksAsync(context.Connection, data.Process, data.ProcessActionGuid);
            }

            WorkObject currentState = (WorkObject)data.State;
            // Becomes true once a branch that ends the previous state has used the current step.
            // Every later branch then runs on a new step from Branch().
            var pairExist = false;

            UpdateComments();

            // Регистрация исполнителей следующих состояний
            foreach (BranchObject branch in branches)
            {
                // Executors for every branch are registered before any branch is walked.
                EventsManager.Executors.Register(
                    context.Connection, data.ProcessGuid, data.ExecutorGuid, data.StateGuid, branch.Guid);
            }

            // Привязка ветвей к родительскому экземпляру
            foreach (BranchObject branch in branches)
            {
                bool endPreviousState = branch.EndPreviousState;

                // Only the first branch that ends the previous state reuses the current active
                // action, and every other branch takes the last step from Branch(). For example,
                // with branch A ending the previous state and branch B not: B uses
                // Branch().Last(), and A uses data.ActiveAction, whichever comes first.
                ActiveActionReferenceObject nextStep = endPreviousState && !pairExist ? data.ActiveAction : data.ActiveAction.Branch().Last();
                EventsManager.Objects.Register(data.Process, nextStep, data.NextObjects);

                // A false result from the decision event aborts this branch and every branch not
                // yet walked.
                if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.MakeDecisionBranchEvent, data, branch, false, true))
                {
                    return;
                }

                // Once pairExist is set it stays true, so UnregisterState and the work exit event
                // run at most once per exit.
                if (!pairExist)
                {
                    // Important to unregister state only once
                    if (endPreviousState)
                    {
                        pairExist = true;
                    }

                    // ReSharper disable once InvertIf
                    // ReSharper disable once SimplifyConditionalOperator
                    // ReSharper disable once ConvertIfStatementToConditionalReturnStatement
                    if (pairExist && endPreviousState)
                    {
                        UnregisterState();

                        // If the work exit event fails, the handler returns before changes are
                        // applied and before this branch's transition.
                        if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.WorkExitStateEvent, context, false, true))
                        {
                            return;
                        }
                    }
                }

                // Changes are applied before each branch's transition, so every transition runs on
                // saved data.
                ApplyChanges(data);

                // Проход по переходу
                nextStep.GoTransitions(data, branch.Guid);
            }
        }

        #endregion
    }
}

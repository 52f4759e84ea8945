/*
 * Handles the "Client side macro" process state by sending a task to its executors and then
 * processing the exit once they respond. Enter raises the enter event and resolves the executors,
 * returning without sending if the executor check fails. It then resolves the sender and sends
 * either a mail task or an assignment, chosen by the process's TaskSendMode. A callback passed to
 * the sender stores runtime data and saves state before sending. Exit returns early on an expired
 * deadline or a replan request; otherwise it updates variables, unregisters, raises the exit
 * event, applies changes and follows transitions.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Класс, предоставляющий методы обратных вызовов для события "Выполнение клиентского макроса".
    /// </summary>
    internal sealed class ClientSideMacrosEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        private const string _enterEventHandlerName = "\"Client side macro\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Client side macro\" state \"Exit\" event handler";

        /// <inheritdoc />
        protected override void RegisterDelegates()
        {
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.ClientSideMacros);
            // Exit takes ExitUserStateContextData because it is triggered by an executor, whose
            // GUID it reads.
            Register<EventContext, ExitUserStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.ClientSideMacros);
        }

        #region Обработчик события входа в состояние "Выполнение клиентского макроса"
        /// <summary>
        /// Метод-обработчик события входа в состояние "Выполнение клиентского макроса".
        /// </summary>
        /// <param name="context">Контекст события процесса.</param>
        /// <param name="data">Данные контекста входа в состояние.</param>
        public void Enter(EventContext context, StateContextData data)
        {
            // This is paired with the Unregister call in Exit.
            Register();

            // Генерация события входа в состояние "Выполнение клиентского макроса"
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false))
            {
                // Завершить шаг
                return;
            }

            ClientSideMacrosObject state = (ClientSideMacrosObject)data.State;

            List<User> executors = EventHandlerHelper.GetExecutors(context, state, data.Process);
            // If the check fails, Enter ends with no task sent.
            if (!EventHandlerHelper.CheckExecutors(executors, data))
            {
                return;
            }

            ActiveActionData activeActionData = data.ActiveAction.GetData();
            User sender = EventHandlerHelper.GetSender(context, data, ClientSideMacrosObject.Relations.Sender);
            // The lambda's activeActionData is its own parameter, not the outer local. The sending
            // code invokes it with the data and a task id to record runtime data for the executors
            // and save.
            Action<ActiveActionData, int> beforeSendAction = (activeActionData, taskId) =>
            {
                ActiveActionManager.SetRuntimeData(activeActionData, taskId, executors);
                
                // Сохранить данные
                EventHandlerHelper.SaveData(activeActionData, data);
            };

            // The bool result of SendTask is discarded here.
            SendTask(context, data, activeActionData, sender, executors, beforeSendAction);
        }

        // Метод для отправки задания
        private static bool SendTask(EventContext context, StateContextData data, ActiveActionData activeActionData,
            User sender, List<User> executors, Action<ActiveActionData, int> beforeSendAction)
        {
            TaskSendMode sendMode = data.Process.TaskSendMode;
            switch (sendMode)
            {
                case TaskSendMode.MailTasks:
                {
                    using MacroMailTask task = new MacroMailTask(context.Connection);
                    task.SetParameters(context, data, activeActionData, sender, executors);
                    return task.SendTask(data, activeActionData, beforeSendAction);
                }
                case TaskSendMode.Assignments:
                {
                    MacroProcessAssignmentReferenceObject assignment = AssignmentManager.Create<MacroProcessAssignmentReferenceObject>(data);
                    assignment.SetDependentTask(activeActionData);
                    // Parameters are set inside the callback given to SendTask rather than
                    // beforehand. Send errors are thrown because throwExceptionIfSendError is
                    // true.
                    return assignment.SendTask(data, activeActionData, beforeSendAction, () =>
                    {
                        assignment.SetParameters(context, data, activeActionData, sender, executors);
                    }, throwExceptionIfSendError: true);
                }
                default:
                    // Any send mode other than the two handled above throws.
                    throw new NotSupportedException(data.Process.TaskSendMode.EnumToString());
            }
        }
        #endregion

        #region Обработчик события выхода из состояния "Выполнение клиентского макроса"
        /// <summary>
        /// Метод-обработчик события выхода из состояния "Выполнение клиентского макроса".
        /// </summary>
        /// <param name="context">Контекст события процесса.</param>
        /// <param name="data">Данные контекста выхода из состояния.</param>
        public void Exit(EventContext context, ExitUserStateContextData data)
        {
            // Если истек срок выполнения, то сразу выйти
            if (!CheckExecuting(data.ActiveAction.GetData()))
            {
                // When CheckExecuting returns false, nothing is updated and no transition happens.
                return;
            }
        
            // Возникла ошибка и необходимо перепланировать процесс
            if (data is ReplanExitStateContextData reason)
            {
                // A replan request is handed to ExceptionHandlerMailManager and skips the normal
                // exit.
                ExceptionHandlerMailManager.Replan(context, reason);
                return;
            }

            // The executor is registered with a null branch.
            EventsManager.Executors.Register(context.Connection, data.ProcessGuid, data.ExecutorGuid, (BranchObject)null);

            // Variables, local variables and comments are updated before Unregister and before the
            // exit event.
            UpdateVariables();
            UpdateLocalVariables();
            UpdateComments();

            Unregister();

            // Генерация события выхода из состояния "Выполнение клиентского макроса"
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
            {
                // Завершить шаг
                return;
            }

            // Changes are applied only when the exit event returns true, and transitions follow
            // after them.
            ApplyChanges(data);

            data.ActiveAction.GoTransitions(data);
        }
        #endregion
    }
}
